/*
 * Enumerations of the value choices used in methods; most members carry a Description attribute
 * giving their display text.
 */
namespace Brimerel.MethodEditor.Generic
{
	using System.ComponentModel;

	/// <summary>
	/// Specifies the type (profile or centroid) of scan results.
	/// </summary>
	public enum SpectrumDataType
	{
		[Description("Profile")]Profile,

		[Description("Centroid")]Centroid
	}

	/// <summary>
	/// None and Simple share the values of Classic and APD, so each pair compares equal.
	/// </summary>
	public enum ChargeDetectionAlgorithmType
	{
		Classic,
		APD,

		/// <summary>
		/// The preselection names of the two algorithms: None is Classic, Simple is APD.
		/// </summary>
		None = Classic,
		Simple = APD
	}

	public enum PolaritySwitching
	{
		[Description("positive")]Positive,

		[Description("negative")]Negative,

		[Description("switching")]Switching
	}

	/// <summary>
	/// Off is 0, and the other members are the powers of two 1, 2 and 4.
	/// </summary>
	public enum LockMassInjection
	{
		[Description("―")] Off = 0,
		[Description("Full MS")] FullMS = 1,
		[Description("MS²")] MS2 = 2,
		[Description("SIM")] SIM = 4
	}

	public enum HonourLockMass
	{
		[Description("off")] Off,
		[Description("best")] Best,
		[Description("if all present")] IfAllPresent
	}

	public enum PeptideMatchType
	{
		[Description("―")] Off,
		[Description("on")] On,
		[Description("preferred")] Preferred
	}

	public enum PolarityState
	{
		Positive = 0,
		Negative = 1,
		PositiveMaster = 10,
		NegativeSlave = 11
	}

	public enum OnOffType : int
	{
		[Description("off")] Off = 0,
		[Description("on")] On = 1
	}

	public enum MultipleChargeStatesType : int
	{
		[Description("all")] All = 0,
		[Description("one charge state only")] MostIntense = 1
	}

	/// <summary>
	/// PlainAifView shows some properties only for Advanced, unless their value moves off its usual
	/// one.
	/// </summary>
	public enum UserRole : int
	{
		[Description("Standard")] Standard = 0,
		[Description("Advanced")] Advanced = 1
	}
}
