namespace Brimerel.MethodEditor.Generic
{
	using System;

	/// <summary>
	/// Bit flags for global settings; each member needs its own bit.
	/// </summary>
	[Flags]
	public enum GlobalSettingsElements: long
	{
		HonourLockMasses = 1L,

		LockMassInjection = 2L,

		ChromPeakWidth = 4L,

		MassTolerance = 8L,

		LockMassesTolerance = 0x10L,

		InclusionTolerance = 0x20L,

		ExclusionTolerance = 0x40L,

		NeutralLossTolerance = 0x80L,

		MassTagsTolerance = 0x100L,

		DynamicExclusionTolerance = 0x200L
	}
}
