namespace Brimerel.MethodEditor.Generic
{
	using System;

	/// <summary>
	/// Prometheus elements
	/// </summary>
	[Flags]
	public enum PrometheusElements:long
	{
		/// <summary>
		/// No element.
		/// </summary>
		None=0,

		/// <summary>
		/// Bit flags backed by long; members past 0x80000000 need the 64-bit base type.
		/// </summary>
		MasterId=1,

		/// <summary>
		/// RunTime (Clock)
		/// </summary>
		Runtime =2,

		/// <summary>
		/// Mass range of the scan
		/// </summary>
		MassRange =4,

		/// <summary>
		/// Isolation range
		/// </summary>
		IsolationRange =8,

		/// <summary>
		/// Resolution
		/// </summary>
		Resolution =0x10,

		/// <summary>
		/// AGC target
		/// </summary>
		AgcTarget =0x20,

		/// <summary>
		/// HCD Energy
		/// </summary>
		HcdEnergy =0x40,

		/// <summary>
		/// Source Energy
		/// </summary>
		SourceEnergy =0x80,


		/// <summary>
		/// Polarity
		/// </summary>
		Polarity =0x100,

		/// <summary>
		/// Maximum Ion Injection Time
		/// </summary>
		MaxInjectTime =0x200,

		/// <summary>
		/// Microscans
		/// </summary>
		Microscans =0x400,

		/// <summary>
		/// Stepped Collision Energy
		/// </summary>
		SteppedCollisionEnergy =0x800,

		/// <summary>
		/// Loop Count
		/// </summary>
		Loop_Count =0x1000,

		/// <summary>
		/// Loop Count, under the name the experiments use.
		/// </summary>
		LoopCount = Loop_Count,

		/// <summary>
		/// MSX Count
		/// </summary>
		MsxCount =0x2000,

		/// <summary>
		/// Underfill Ratio
		/// </summary>
		UnderfillRatio = 0x4000,

		/// <summary>
		/// Default Charge State
		/// </summary>
		DefaultChargeState =0x8000,

		/// <summary>
		/// Intensity Threshold Lower
		/// </summary>
		IntensityThresholdMinimum =0x10000,

		/// <summary>
		/// Intensity Threshold Upper
		/// </summary>
		IntensityThresholdMaximum =0x20000,

		/// <summary>
		/// Each member has its own bit, so masks such as Relevant can be joined and cleared by bit.
		/// </summary>
		IsotopicPattern =0x40000,

		Tags = 0x80000,

		ProductIons =0x100000,

		Inclusion =0x200000,

		Exclusion =0x400000,

		ExcludeIsotopes=0x800000,

		DynamicExclusion=0x1000000,

		ChargeExclusionMask =0x2000000,

		LcHoldoff = 0x4000000,

		DdFirstMass = 0x8000000,

		PickOtherIfIdle = 0x10000000,

		RequirePeptideIsodistance = 0x20000000,

		DdMasterId = 0x40000000,

		/// <summary>
		/// Highest bit that fits in 32 bits; the members below need long.
		/// </summary>
		MwInsteadOfMz = 0x80000000,

		DdCompareId = 0x100000000,

		NeutralLoss=0x200000000,

		SpectrumDataType=0x400000000,

		TargetSorting=0x800000000,

		MsxIsochronousInjections=0x1000000000,

		MsxCountSuggestion=0x2000000000,

		/// <summary>
		/// Offset/shift of the isolation window
		/// </summary>
		IsolationOffset=0x4000000000,

		AutoMsxDetectMassRange=0x8000000000,

		MultipleChargeStates = 0x10000000000,

		DynamicRt = 0x20000000000,

		ChargeDetectionAlgorithm = 0x40000000000,

		/// <summary>
		/// Highest bit in use; a new member takes the next power of two.
		/// </summary>
		DesolvationVoltage = 0x80000000000,

		/// <summary>
		/// Elements that revision 1 of the full scan does not store. They are of later instrument
		/// generations and none of this plug-in's experiments sets them, so clearing them leaves
		/// the stored elements as they are.
		/// </summary>
		AtLeastCFtTable = 0x100000000000,

		/// <summary>
		/// Data-dependent settings left out by revision 1 of the TopN full scan; of a later
		/// generation and set by none of this plug-in's experiments.
		/// </summary>
		DdSettings = 0x200000000000,

		/// <summary>
		/// FAIMS compensation voltage; set by none of this plug-in's experiments.
		/// </summary>
		FaimsCv = 0x400000000000,

		/// <summary>
		/// Extended properties, not checked on load; set by none of this plug-in's experiments.
		/// </summary>
		ExtendedProperties = 0x800000000000,

		/// <summary>
		/// Choice between an MS1 and an MS2 trigger, not checked on load; set by none of this
		/// plug-in's experiments.
		/// </summary>
		Choose_MS1_Or_MS2 = 0x1000000000000
	}
}
