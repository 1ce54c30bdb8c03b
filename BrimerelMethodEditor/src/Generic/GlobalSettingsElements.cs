namespace Brimerel.MethodEditor.Generic
{
	using System;

	/// <summary>
	/// Bit flags for global settings; each member needs its own bit.
	/// </summary>
	[Flags]
	public enum GlobalSettingsElements: long
	{
		None = 0L,

		HonourLockMasses = 1L,

		LockMassInjection = 2L,

		ChromPeakWidth = 4L,

		MassTolerance = 8L,

		LockMassesTolerance = 0x10L,

		InclusionTolerance = 0x20L,

		ExclusionTolerance = 0x40L,

		NeutralLossTolerance = 0x80L,

		MassTagsTolerance = 0x100L,

		DynamicExclusionTolerance = 0x200L,

		/// <summary>
		/// Maximum injection times; no global setting of this plug-in reads it.
		/// </summary>
		MaxInjectionTimes = 0x400L,

		/// <summary>
		/// Whether MS² times include the reaction time; no global setting of this plug-in reads it.
		/// </summary>
		Ms2IncludeReactionTime = 0x800L,

		/// <summary>
		/// Whether MS³ times include the reaction time; no global setting of this plug-in reads it.
		/// </summary>
		Ms3IncludeReactionTime = 0x1000L,

		/// <summary>
		/// Offline recalibration of low-resolution scans; no global setting of this plug-in reads it.
		/// </summary>
		OfflineRecalibrationLowRes = 0x2000L,

		/// <summary>
		/// Offline recalibration of high-resolution scans; no global setting of this plug-in reads it.
		/// </summary>
		OfflineRecalibrationHighRes = 0x4000L,

		/// <summary>
		/// Threshold of the internal mass calibration; no global setting of this plug-in reads it.
		/// </summary>
		InternalCalibrationThreshold = 0x8000L,

		/// <summary>
		/// The settings that full scans need: the lock masses.
		/// </summary>
		InFullScanLimited = HonourLockMasses | LockMassInjection | LockMassesTolerance,

		/// <summary>
		/// The settings that data-dependent scans need: the lock masses, the chromatographic peak
		/// width, the mass tolerance and the tolerances of the lists and of dynamic exclusion.
		/// </summary>
		InDataDependentLimited = InFullScanLimited | ChromPeakWidth | MassTolerance | InclusionTolerance
			| ExclusionTolerance | NeutralLossTolerance | MassTagsTolerance | DynamicExclusionTolerance,

		/// <summary>
		/// The settings that selected ion monitoring needs: the lock masses and the inclusion
		/// tolerance.
		/// </summary>
		InSelectedIonMonitoringLimited = InFullScanLimited | InclusionTolerance,

		/// <summary>
		/// The settings that generic experiments need: all of them.
		/// </summary>
		InGenericLimited = InDataDependentLimited
	}
}
