/*
 * A property-grid view over an HmrFullscan experiment that stores no values of its own: each
 * public property reads or writes the matching value on the parent, and the range properties wrap
 * the parent's ranges in presenters built once in the constructor. The Show* predicates hide most
 * fields from non-advanced users until the value moves off its default. Inform lists the same
 * properties by name, so it must stay in step with them.
 */
namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr.FS
{
#region Using Directives

using System.ComponentModel;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;

#endregion

[CategorySort("General;General;Full MS")]
internal class HmrFullscanView : PrometheusActionView
{
	#region Private Constants

	private const string TM = "General";
	private const string GEN = "General";
	private const string FS = "Full MS";

	#endregion

	#region Private Variables

	private readonly HmrFullscan m_parent;
	private readonly IUiRange m_massFactory;
	private readonly IUiRange m_timeFactory;
	private readonly InstrumentValues m_instrumentValues;

	#endregion

	#region Constructor, Dispose

	internal HmrFullscanView(HmrFullscan parent)
	{
		m_parent = parent;
		m_instrumentValues = m_parent.InstrumentValues;
		// The four bound methods are passed as delegates, not values, so the instrument limits are
		// read whenever the presenter calls them.
		m_massFactory = new MassRangePresenterWithLowerCutOff(MassRangeMinimum, MassRangeMaximum, IsolationRangeMinimumCutOff, MinimumRangeWidth,
		                                                      m_instrumentValues.MassRangeFractionsRange, 100000, true);
		// This reads m_instrumentValues right away, so the field must be assigned before this
		// line.
		m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration,
		                                                          false, "min");
	}

	#endregion

	#region Public Properties

	[Browsable(false)]
	private decimal MassRangeMinimum()
	{
		return m_instrumentValues.MassRangeHmrMinimum;
	}

	[Browsable(false)]
	private decimal MassRangeMaximum()
	{
		return m_instrumentValues.MassRangeHmrMaximum;
	}

	[Browsable(false)]
	private decimal IsolationRangeMinimumCutOff()
	{
		return m_instrumentValues.IsolationRangeMinimumCutOff;
	}

	[Browsable(false)]
	private decimal MinimumRangeWidth()
	{
		return m_instrumentValues.MassRangeHmrMinimumSpan;
	}

	[Category(TM)]
	[DisplayName("Runtime")]
	[DescriptionName("Runtime")]
	public IUiRange TimeRange
	{
		// Each read wraps the parent's current Runtime in a new presenter. Writes copy the edited
		// range back into the parent's own range object.
		get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
		set { m_parent.Runtime.Set(value); }
	}

	[Category(TM)]
	[DisplayName("Polarity")]
	[DescriptionName("Polarity")]
	public InstrumentPolarity Polarity
	{
		get { return m_parent.Polarity; }
		set { m_parent.Polarity = value; }
	}

	[Browsable(false)]
	internal bool ShowSourceEnergy
	{
		// Because the SourceEnergy getter turns null into 0, an unset energy counts as zero here
		// and stays hidden for non-advanced users.
		get { return SourceEnergy > decimal.Zero || m_parent.UserRole == UserRole.Advanced; }
	}

	[Browsable(false)]
	internal decimal SourceEnergyMaximum
	{
		get { return m_instrumentValues.SourceCidSketchHmrMaximum; }
	}

	[Category(TM)]
	[DisplayName("In-source CID")]
	[DescriptionName("In-source CID", typeof(HmrDescriptions))]
	[NumericCheck("0", "SourceEnergyMaximum", 1, Units = "eV")]
	[ShowIf("ShowSourceEnergy")]
	public decimal? SourceEnergy
	{
		// The property is nullable but never returns null. An unset parent value reads as 0, which
		// matches the NumericCheck lower bound of 0.
		get { var value = m_parent.SourceEnergy; return value == null ? 0 : value.Value; }
		set { m_parent.SourceEnergy = value; }
	}

	[Browsable(false)]
	internal bool ShowMicroscans
	{
		// Shown when the count is 2 or more, or for advanced users, so the usual single microscan
		// stays hidden.
		get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
	}

	[Category(FS)]
	[DisplayName("Microscans")]
	[DescriptionName("Microscans")]
	[NumericCheck("1", "10", 0)]
	[ShowIf("ShowMicroscans")]
	public int Microscans
	{
		get { return m_parent.Microscans; }
		set { m_parent.Microscans = value; }
	}

	/// <summary>
	/// Resolution and ResolutionD20 edit the same parent value. The ShowIf on HasD20 shows exactly
	/// one of them, each with its own list of choices.
	/// </summary>
	[Category(FS)]
	[DisplayName("Resolution")]
	[DescriptionName("Resolution")]
	[NumericSelection(17500, "{0:N0}")]
	[NumericSelection(35000, "{0:N0}")]
	[NumericSelection(70000, "{0:N0}")]
	[NumericSelection(140000, "{0:N0}")]
	[NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
	[ShowIf("HasD20", ShowIfComparison.Different, "1")]
	public decimal Resolution
	{
		get { return m_parent.Resolution; }
		// The cast drops any fraction, so 17500.9 would be stored as 17500.
		set { m_parent.Resolution = (int)value; }
	}

	[Category(FS)]
	[DisplayName("Resolution")]
	[DescriptionName("Resolution")]
	[NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
	[NumericSelection(15000, "{0:N0}")]
	[NumericSelection(30000, "{0:N0}")]
	[NumericSelection(45000, "{0:N0}")]
	[NumericSelection(60000, "{0:N0}")]
	[NumericSelection(120000, "{0:N0}")]
	[NumericSelection(240000, "{0:N0}")]
	[ShowIf("HasD20", ShowIfComparison.Equal, "1")]
	public decimal ResolutionD20
	{
		get { return m_parent.Resolution; }
		set { m_parent.Resolution = (int)value; }
	}

	/// <summary>
	/// HmrFullscan.AgcTargetDefault is the AGC target that New sets, so the AGC target only appears
	/// for non-Guru users once it has been moved off the experiment default.
	/// </summary>
	[Browsable(false)]
	internal bool ShowAgcTarget
	{
		get { return AgcTarget != HmrFullscan.AgcTargetDefault || m_parent.UserRole == UserRole.Advanced; }
	}

	/// <summary>
	/// The "0e0" format shows each choice in exponent form, so 3000000 displays as 3e6.
	/// </summary>
	[Category(FS)]
	[DisplayName("AGC target")]
	[DescriptionName("AGC target")]
	[NumericSelection(20000, "{0:0e0}")]
	[NumericSelection(50000, "{0:0e0}")]
	[NumericSelection(100000, "{0:0e0}")]
	[NumericSelection(200000, "{0:0e0}")]
	[NumericSelection(500000, "{0:0e0}")]
	[NumericSelection(1000000, "{0:0e0}")]
	[NumericSelection(3000000, "{0:0e0}")]
	[NumericSelection(5000000, "{0:0e0}")]
	[ShowIf("ShowAgcTarget")]
	public int AgcTarget
	{
		get { return m_parent.AgcTarget; }
		set { m_parent.AgcTarget = value; }
	}

	[Browsable(false)]
	internal bool ShowMaxInjectTime
	{
		// The field is hidden only while it sits exactly at the parent's minimum and the user is
		// not advanced.
		get { return MaxInjectTime != MaxInjectTimeMinimum || m_parent.UserRole == UserRole.Advanced; }
	}

	[Browsable(false)]
	internal decimal MaxInjectTimeMaximum
	{
		get { return m_instrumentValues.MaxInjectTimeMaximum; }
	}

	[Browsable(false)]
	internal decimal MaxInjectTimeMinimum
	{
		get { return m_parent.MaxInjectTimeMinimum; }
	}

	[Category(FS)]
	[DisplayName("Maximum IT")]
	[DescriptionName("Maximum IT")]
	[NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
	[ShowIf("ShowMaxInjectTime")]
	public decimal MaxInjectTime
	{
		// This goes through MaxInjectTimeAutoGui rather than the parent's MaxInjectTime property.
		get { return m_parent.MaxInjectTimeAutoGui; }
		set { m_parent.MaxInjectTimeAutoGui = value; }
	}

	[Category(FS)]
	[DisplayName("Scan range")]
	[DescriptionName("Scan range", typeof(HmrDescriptions))]
	public IUiRange MassRange
	{
		// Like TimeRange, each read builds a new presenter with the HMR limits. Writes are copied
		// into the parent's MassRange.
		get { return m_massFactory.CreateFrom(m_parent.MassRange); }
		set { m_parent.MassRange.Set(value); }
	}

	[Browsable(false)]
	internal bool ShowSpectrumDataType
	{
		// Shown for advanced users, or whenever the data type differs from the instrument default.
		get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
	}

	[Category(FS)]
	[DisplayName("Spectrum data type")]
	[DescriptionName("Spectrum data type")]
	[ShowIf("ShowSpectrumDataType")]
	public SpectrumDataType SpectrumDataType
	{
		get { return m_parent.SpectrumDataType; }
		set { m_parent.SpectrumDataType = value; }
	}

	#endregion

	#region Methods of 'PrometheusActionView'

	public override void Inform(Reporter reporter)
	{
		// Runtime is reported inside the General group. Polarity and source energy are added after
		// that group is popped.
		reporter.StackNewGroups(GEN);
		reporter.AddValue("TimeRange", PrometheusElements.Runtime);
		reporter.PopStackNewGroups(GEN);
		reporter.AddValue("Polarity", PrometheusElements.Polarity);
		reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

		reporter.PopStackNewGroups(FS);
		reporter.AddValue("Microscans", PrometheusElements.Microscans);
		// Reports whichever resolution property is shown for this instrument, so the reported name
		// matches the visible field.
		reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
		reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
		// The IT bounds are passed along with the value, unlike the other entries.
		reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
		// Each AddValue names a view property by string, so renaming a property here also needs
		// this string changed.
		reporter.AddValue("MassRange", PrometheusElements.MassRange);
		reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
	}

	#endregion

	#region Methods of 'IPrometheusActionView'

	[Browsable(false)]
	public override PrometheusAction Node
	{
		// Returns the experiment that this view edits.
		get { return m_parent; }
	}

	#endregion
}
}
