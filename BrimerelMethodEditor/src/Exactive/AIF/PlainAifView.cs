/*
 * Property-grid view of a PlainAif in which each public property reads from and writes to the
 * parent experiment. Attributes set each property's category, label, limits, allowed choices and
 * visibility. The constructor builds presenters for the scan range and the runtime from the
 * instrument values. Hidden helper members supply bounds, defaults and ShowIf flags, which the
 * attributes refer to by name. Inform reports the same values to a Reporter under the names of the
 * properties that show them.
 */
namespace Brimerel.MethodEditor.Exactive.AIF
{
	using System.ComponentModel;
	using System.Drawing.Design;

	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Generic.Editors;
	using Brimerel.MethodEditor.Link.PropertyGrids;

	/// <summary>
	/// Both constants are General, so the sort string is General;General;AIF.
	/// </summary>
	[CategorySort("General;" + PlainAif.Templates + ";" + PlainAif.ExperimentName)]
	internal class PlainAifView : PrometheusActionView
	{
		private const string TM = "General";
		private const string GEN = "General";
		private const string AIF = "AIF";
		private readonly PlainAif m_parent;
		private readonly IUiRange m_massFactory;
		private readonly IUiRange m_timeFactory;
		private readonly InstrumentValues m_instrumentValues;

		internal PlainAifView(PlainAif parent)
		{
			m_parent = parent;
			m_instrumentValues = m_parent.InstrumentValues;

			// The four bound methods are passed as delegates, not as values, so the presenter
			// reads the instrument values each time it calls them.
			m_massFactory = new MassRangePresenterWithLowerCutOff(MassRangeMinimum, MassRangeMaximum,
				IsolationRangeMinimumCutOff, MinimumRangeWidth, m_instrumentValues.MassRangeFractionsRange,
				m_instrumentValues.MassRangeRatioMaximum, true);
			// Runtime presenter from 0 up to the instrument's method time maximum, labelled in
			// minutes.
			m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0m,
				m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min",
				null, null);
		}

		/// <summary>
		/// Hidden from the grid; these methods exist only to be passed to the mass range presenter.
		/// </summary>
		[Browsable(false)]
		private decimal MassRangeMinimum()
		{
			return m_instrumentValues.MassRangeMinimum;
		}

		[Browsable(false)]
		private decimal MassRangeMaximum()
		{
			return m_instrumentValues.MassRangeMaximum;
		}

		[Browsable(false)]
		private decimal IsolationRangeMinimumCutOff()
		{
			return m_instrumentValues.IsolationRangeMinimumCutOff;
		}

		[Browsable(false)]
		private decimal MinimumRangeWidth()
		{
			return m_instrumentValues.IsolationRangeMinimumSpan;
		}

		#region General

		[Category(GEN)]
		[DisplayName("Runtime")]
		[DescriptionName("Runtime")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public IUiRange TimeRange
		{
			// Each read builds a fresh presenter range from the parent's Runtime, and a write
			// copies the edited range back with Set.
			get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
			set { m_parent.Runtime.Set(value); }
		}

		[Category(GEN)]
		[DisplayName("Polarity")]
		[DescriptionName("Polarity")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public InstrumentPolarity Polarity
		{
			get { return m_parent.Polarity; }
			set { m_parent.Polarity = value; }
		}

#pragma warning disable 168
		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			// Drives ShowIf on SourceEnergy: true for Advanced users, or once the energy is above
			// 0, for example 5 eV for a Standard user.
			get { return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced; }
		}
#pragma warning restore 168

		[Category(GEN)]
		[DisplayName("In-source CID")]
		[DescriptionName("In-source CID")]
		[NumericCheck("0", "100", 1, Units = "eV")]
		[ShowIf("ShowSourceEnergy")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public decimal? SourceEnergy
		{
			// A null parent value reads as 0 in the grid, while a write passes null through to the
			// parent unchanged.
			get { return m_parent.SourceEnergy ?? 0m; }
			set { m_parent.SourceEnergy = value; }
		}

		#endregion General

		#region TM Scan

#pragma warning disable 168
		[Browsable(false)]
		internal bool ShowMicroscans
		{
			// Drives ShowIf on Microscans: true for Advanced users, or when more than one
			// microscan is set, for example 3.
			get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
		}
#pragma warning restore 168

		[Category(AIF)]
		[DisplayName("Microscans")]
		[DescriptionName("Microscans")]
		[NumericCheck("1", "10", 0)]
		[ShowIf("ShowMicroscans")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public int Microscans
		{
			get { return m_parent.Microscans; }
			set { m_parent.Microscans = value; }
		}

		/// <summary>
		/// Resolution and ResolutionD20 wrap the same parent value with different choice lists.
		/// ShowIf on HasD20 shows exactly one of them, and Inform reports that one. The setter
		/// casts to int, dropping any fraction.
		/// </summary>
		[Category(AIF)]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution")]
		[NumericSelection(17500, "{0:N0}")]
		[NumericSelection(35000, "{0:N0}")]
		[NumericSelection(70000, "{0:N0}")]
		[NumericSelection(140000, "{0:N0}")]
		[NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		[ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
		public decimal Resolution
		{
			get { return m_parent.Resolution; }
			set { m_parent.Resolution = (int)value; }
		}

		[Category(AIF)]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution")]
		[NumericSelection(15000, "{0:N0}")]
		[NumericSelection(30000, "{0:N0}")]
		[NumericSelection(60000, "{0:N0}")]
		[NumericSelection(120000, "{0:N0}")]
		[NumericSelection(240000, "{0:N0}")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		[ShowIf("HasD20", ShowIfComparison.Equal, "1")]
		public decimal ResolutionD20
		{
			get { return m_parent.Resolution; }
			set { m_parent.Resolution = (int)value; }
		}

		/// <summary>
		/// The AGC target of 3000000 that PlainAif.New sets is one of these choices.
		/// </summary>
		[Category(AIF)]
		[DisplayName("AGC target")]
		[DescriptionName("AGC target")]
		[NumericSelection(500000, "{0:0e0}")]
		[NumericSelection(1000000, "{0:0e0}")]
		[NumericSelection(3000000, "{0:0e0}")]
		[NumericSelection(5000000, "{0:0e0}")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public int AgcTarget
		{
			get { return m_parent.AgcTarget; }
			set { m_parent.AgcTarget = value; }
		}

#pragma warning disable 168
		/// <summary>
		/// Named in MaxInjectTime's NumericCheck as its upper bound, so the limit follows the
		/// instrument values.
		/// </summary>
		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum
		{
			get { return m_instrumentValues.MaxInjectTimeMaximum; }
		}
#pragma warning restore 168

		[Category(AIF)]
		[DisplayName("Maximum IT")]
		[DescriptionName("Maximum IT")]
		[NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public decimal MaxInjectTime
		{
			get { return m_parent.MaxInjectTime; }
			set { m_parent.MaxInjectTime = value; }
		}

#pragma warning disable 168
		/// <summary>
		/// Named by DefaultValueFor on HcdEnergyAif, so the default comes from the instrument's
		/// default collision energy mode.
		/// </summary>
		[Browsable(false)]
		internal decimal DefaultValueHcd
		{
			get { return m_instrumentValues.GetCollisionEnergyDefaultUi(m_instrumentValues.CollisionEnergyModeDefault); }
		}
#pragma warning restore 168

		[Category(AIF)]
		[DisplayName("CE / stepped CE")]
		[DescriptionName("CE / stepped CE")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
		[Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
		[Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter))]
		public CollisionEnergies HcdEnergyAif
		{
			get { return m_parent.HcdEnergies; }
			set { m_parent.HcdEnergies = value; }
		}

		[Category(AIF)]
		[DisplayName("Scan range")]
		[DescriptionName("Scan range")]
		public IUiRange MassRange
		{
			// Each read builds a fresh presenter range. A write goes through the parent's
			// MassRange.Set, and PlainAif copies MassRange into IsolationRange on its Changed
			// event.
			get { return m_massFactory.CreateFrom(m_parent.MassRange); }
			set { m_parent.MassRange.Set(value); }
		}

#pragma warning disable 168
		[Browsable(false)]
		internal bool ShowSpectrumDataType
		{
			// Shown to Advanced users, or to any user whose value differs from the instrument's
			// default data type.
			get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
		}
#pragma warning restore 168

		[Category(AIF)]
		[DisplayName("Spectrum data type")]
		[DescriptionName("Spectrum data type")]
		[ShowIf("ShowSpectrumDataType")]
		[Lend(typeof(PlainAifView), ParentCollect = true)]
		public SpectrumDataType SpectrumDataType
		{
			get { return m_parent.SpectrumDataType; }
			set { m_parent.SpectrumDataType = value; }
		}

		#endregion TM Scan

		/// <summary>
		/// Values are reported in grid order, General first and then AIF, each under the name of
		/// the view property that shows it. HasD20 picks the resolution name, just as ShowIf does
		/// in the grid.
		/// </summary>
		public override void Inform(Generic.Reporter.Reporter reporter)
		{
			reporter.StackNewGroups(GEN);
			reporter.AddValue("TimeRange", PrometheusElements.Runtime);
			reporter.PopStackNewGroups(GEN);
			reporter.AddValue("Polarity", PrometheusElements.Polarity);
			reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

			reporter.PopStackNewGroups(AIF);
			reporter.AddValue("Microscans", PrometheusElements.Microscans);
			reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
			reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
			reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
			reporter.AddValue("HcdEnergyAif", PrometheusElements.HcdEnergy);
			reporter.AddValue("MassRange", PrometheusElements.MassRange);
			reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
		}

		/// <summary>
		/// Hidden from the grid; gives the grid the experiment that this view edits.
		/// </summary>
		[Browsable(false)]
		public override PrometheusAction Node
		{
			get { return m_parent; }
		}
	}
}
