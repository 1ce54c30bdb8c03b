using System;
using System.ComponentModel;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link.PropertyGrids;


namespace Brimerel.MethodEditor.Deukalion.TargetedSim
{
	// ==========================================================================================
	//  TgtSimFullscanView 
	// ==========================================================================================
	/// <summary>
	/// The one and only view of the master object of a targeted SIM method,
	/// including settings such as multiplexing.
	/// </summary>
	[CategorySort("General;" + General + ";" + SIM)]
	internal class TargetedSimFullscanView : PrometheusActionView
	{
		// ==========================================================================================
		//  static definitions 
		// ==========================================================================================
		#region definitions

		private const string TM  = "General";
		/// <summary>
		/// These are category names. They must match the groups stacked in Inform and the
		/// CategorySort list on the class.
		/// </summary>
		private const string General = "General";
		private const string SIM = "SIM";
		#endregion






		#region fields

		/// <summary>to my model</summary>
		private TargetedSimFullscan m_parent;

		/// <summary>The mass range factory</summary>
		private IUiRange m_massFactory;

		/// <summary>The time factory</summary>
		private IUiRange m_timeFactory;

		/// <summary>Shortcut</summary>
		private InstrumentValues m_instrumentValues;

		#endregion






		#region constructors

		/// <summary>
		/// Constructor called once from our model.
		/// </summary>
		/// <param name="parent">the spectral algorithm record</param>
		internal TargetedSimFullscanView(TargetedSimFullscan parent)
		{
			// Called from the model's constructor. Its InstrumentValues and Toolbox are already
			// set, but the range handlers are not yet attached.
			m_parent = parent;

			// shortcut
			m_instrumentValues = m_parent.InstrumentValues;

			// to check range
			m_massFactory = new MassRangePresenterWithLowerCutOff(MassRangeMinimum, MassRangeMaximum,				// overall instrument limits
				IsolationRangeMinimumCutOff, MinimumRangeWidth,					// our extra limits
					m_instrumentValues.MassRangeFractionsRange,
					m_instrumentValues.MassRangeRatioMaximum,
					true);

			// to check rangw width
			m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 2,
				m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
		}
		#endregion







		/// <summary>
		/// These limit helpers are passed as delegates to the mass range presenter, so limits are
		/// read from the instrument values whenever a range is checked. Browsable(false) keeps them
		/// off the grid.
		/// </summary>
		[Browsable(false)]
		private decimal MassRangeMinimum() { return m_instrumentValues.MassRangeMinimum; }
		[Browsable(false)]
		private decimal MassRangeMaximum() { return m_instrumentValues.MassRangeMaximum; }
		[Browsable(false)]
		private decimal IsolationRangeMinimumCutOff() { return m_instrumentValues.IsolationRangeMinimumCutOff; }
		/// <summary>
		/// The narrowest scan range is the isolation switching span plus the mass epsilon. A
		/// permitted scan range can therefore hold the widest isolation window, which is capped at
		/// the switching span.
		/// </summary>
		[Browsable(false)]
		private decimal MinimumRangeWidth() { return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange; }



		/// <summary>Check our parameters and correct if necessary</summary>
		internal void Recheck()
		{
			// Clamps the isolation window into IsolationWindowMinimum to IsolationWindowMaximum,
			// and the outer Min lets the maximum win if the bounds cross. Example: scan width 5,
			// minimum span 0.4 and switching span 20 give bounds 0.4 to 5, so an End of 8 becomes
			// 5.
			m_parent.IsolationRange.End    = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);

			// Clamps the offset to the symmetric range of plus or minus IsolationOffsetMaximum.
			// With a maximum of 2, an offset of -3 becomes -2.
			m_parent.IsolationOffset    = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
		}



		/// <summary>
		/// The scan duration (view wrapper).
		/// </summary>
		[Category(General)]
		[DisplayName("Runtime")]
		[DescriptionNameAttribute("Runtime")]
		public IUiRange TimeRange { get { return m_timeFactory.CreateFrom(m_parent.Runtime); } set { m_parent.Runtime.Set(value); } }


		/// <summary>
		/// The polarity (view wrapper).
		/// </summary>
		[Category(General)]
		[DisplayName("Polarity")]
		[DescriptionNameAttribute("Polarity")]
		public InstrumentPolarity Polarity { get { return m_parent.Polarity; } set { m_parent.Polarity = value; } }



		/// <summary>
		/// In-Source-CID (view wrapper).
		/// </summary>
		[Browsable(false)]
		internal bool ShowSourceEnergy { get { return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced; } }

		/// <summary>
		/// The in-source CID energy (view wrapper).
		/// </summary>
		[Category(General)]
		[DisplayName("In-source CID")]
		[DescriptionNameAttribute("In-source CID")]
		[NumericCheck("0", "100", 1, Units = "eV")]
		[ShowIf("ShowSourceEnergy")]
		public decimal? SourceEnergy { get { var item = m_parent.SourceEnergy; return item.HasValue ? item.Value : 0; } set { m_parent.SourceEnergy = value; } }



		/// <summary>
		/// The inclusion off or on (view wrapper).
		/// </summary>
		[Category(General)]
		[DisplayName("Inclusion")]
		[DescriptionNameAttribute("Inclusion")]
		[NumericSelection("0", "―")]
		[NumericSelection("1", "on")]
		[ReadOnly(true)]
		public int Inclusion { get { return m_parent.Inclusion; } set { m_parent.Inclusion = value; } }




		/// <summary>
		/// Whether to individually show microscans (view wrapper).
		/// </summary>
		[Browsable(false)]
		internal bool ShowMicroscans { get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; } }

		/// <summary>
		/// The microscans (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Microscans")]
		[DescriptionNameAttribute("Microscans")]
		[NumericCheck("1", "10", 0)]
		[ShowIf("ShowMicroscans")]
		public int Microscans { get { return m_parent.Microscans; } set { m_parent.Microscans = value; } }



		/// <summary>
		/// Resolution (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Resolution")]
		[DescriptionNameAttribute("Resolution")]
		[NumericSelection(17500,  "{0:N0}")]
		[NumericSelection(35000,  "{0:N0}")]
		[NumericSelection(70000,  "{0:N0}")]
		[NumericSelection(140000, "{0:N0}")]
		[NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
		[ShowIf("HasD20", ShowIfComparison.IsNotEqual, "1")]
		public decimal Resolution { get { return m_parent.Resolution; } set { m_parent.Resolution = (int)value; } }

		/// <summary>
		/// Resolution down to 7.5k (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Resolution")]
		[DescriptionNameAttribute("Resolution")]
		[NumericSelection( 7500, "{0:N0}", If = "HasLetterbox")]
		[NumericSelection(15000, "{0:N0}")]
		[NumericSelection(30000, "{0:N0}")]
		[NumericSelection(45000, "{0:N0}")]
		[NumericSelection(60000, "{0:N0}")]
		[NumericSelection(120000, "{0:N0}")]
		[NumericSelection(240000, "{0:N0}")]
		[ShowIf("HasD20", ShowIfComparison.IsEqual, "1")]
		public decimal ResolutionD20 { get { return m_parent.Resolution; } set { m_parent.Resolution = (int)value; } }



		/// <summary>
		/// The AGC oprimum (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("AGC target")]
		[DescriptionNameAttribute("AGC target")]
		[NumericSelection(    20000, "{0:0e0}")]
		[NumericSelection(    50000, "{0:0e0}")]
		[NumericSelection(   100000, "{0:0e0}")]
		[NumericSelection(   200000, "{0:0e0}")]
		[NumericSelection(   500000, "{0:0e0}")]
		[NumericSelection(  1000000, "{0:0e0}")]
		[NumericSelection(  3000000, "{0:0e0}")]
		[NumericSelection(  5000000, "{0:0e0}")]
		public int AgcTarget { get { return m_parent.AgcTarget; } set { m_parent.AgcTarget = value; } }


		/// <summary>shortcut</summary>
		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }

		/// <summary>
		/// The maximum injection time (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Maximum IT")]
		[DescriptionNameAttribute("Maximum IT")]
		[NumericCheck("1", "MaxInjectTimeMaximum",0, Units = "ms;s=1000")]
		public decimal MaxInjectTime { get { return m_parent.MaxInjectTime; } set { m_parent.MaxInjectTime = value; } }


		/// <summary>
		/// Whether to individually show loops (view wrapper).
		/// </summary>
		[Browsable(false)]
		internal bool ShowLoopCount { get { return Loop_Count > 1 || m_parent.UserRole == UserRole.Advanced; } }

		/// <summary>
		/// The number of MSN scans per cycle (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Loop count")]
		[DescriptionNameAttribute("Loop count")]
		[NumericCheck("1", "100", 0)]
		[ShowIf("ShowLoopCount")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int Loop_Count { get { return m_parent.Loop_Count; } set { m_parent.Loop_Count = value; } }






		/// <summary>
		/// Whether to individually show multiplexing settings (view wrapper).
		/// </summary>
		[Browsable(false)]
		internal bool ShowMsxCount { get { return MsxCount > 1 || m_parent.UserRole == UserRole.Advanced; } }

		/// <summary>
		/// Shortcut to instrument backsack value.
		/// </summary>
		[Browsable(false)]
		internal int MsxCountMaximum { get { return m_instrumentValues.MsxCountMaximum; } }

		/// <summary>
		/// The multiplexing count (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("MSX count")]
		[DescriptionNameAttribute("MSX count")]
		[NumericCheck("1", "MsxCountMaximum",0)]
		[RefreshProperties(RefreshProperties.All)]
		[ShowIf("ShowMsxCount")]
		public int MsxCount { get { return m_parent.MsxCount; } set { m_parent.MsxCount = value; } }






		/// <summary>
		/// iw min
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMinimum { get { return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan); } }

		/// <summary>
		/// iw max
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMaximum { get { return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeSwitchingSpan); } }

		/// <summary>
		/// The overall isolated mass range (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Isolation window")]
		[DescriptionNameAttribute("Isolation window")]
		[NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public decimal IsolationWindow { get { return m_parent.IsolationRange.End; } set { m_parent.IsolationRange.End = value; } }





		/// <summary>
		/// lowest iso window position offset min
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMinimum { get { return -m_instrumentValues.IsolationOffsetMaximum; } }

		/// <summary>
		/// lowest iso window position offset max
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMaximum { get { return m_instrumentValues.IsolationOffsetMaximum; } }

		/// <summary>
		/// Whether to individually show iso position offset setting (view wrapper).
		/// </summary>
		[Browsable(false)]
		private bool ShowIsolationOffset { get { return IsolationOffset != 0 || m_parent.UserRole == UserRole.Advanced; } }

		/// <summary>
		/// lowest iso window position offset
		/// </summary>
		[Category(SIM)]
		[DisplayName("Isolation offset")]
		[DescriptionNameAttribute("Isolation offset")]
		[ShowIf("ShowIsolationOffset")]
		[NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
		public decimal IsolationOffset { get { return m_parent.IsolationOffset; } set { m_parent.IsolationOffset = value; } }





		/// <summary>
		/// Whether to individually show multiplexing settings (view wrapper).
		/// </summary>
		[Browsable(false)]
		internal bool ShowMassRange { get { return MsxCount > 1; } }

		/// <summary>
		/// The overall scan range (view wrapper).
		/// </summary>
		[Category(SIM)]
		[DisplayName("Scan range")]
		[DescriptionNameAttribute("Scan range")]
		[ShowIf("ShowMassRange")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public IUiRange MassRange { get { return m_massFactory.CreateFrom(m_parent.MassRange); } set { m_parent.MassRange.Set(value); } }






		/// <summary>
		/// Whether to individually show spectrumdatatype.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSpectrumDataType { get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; } }

		/// <summary>
		/// Centroid or profile.
		/// </summary>
		[Category(SIM)]
		[DisplayName("Spectrum data type")]
		[DescriptionNameAttribute("Spectrum data type")]
		[ShowIf("ShowSpectrumDataType")]
		public SpectrumDataType SpectrumDataType { get { return m_parent.SpectrumDataType; } set { m_parent.SpectrumDataType = value; } }






		#region Report
		/// <summary>
		/// Report what we want users to see (OUR variant).
		/// </summary>
		/// <param name="reporter">receiver</param>
		public override void Inform(Reporter reporter)
		{
			// transform gets displayed with the objects group. .. explicitly attach this masters group to action summary
			reporter.StackNewGroups(General);
			// Runtime is attached to the General group by stacking that group around this one
			// value.
			reporter.AddValue("TimeRange", PrometheusElements.Runtime);
			reporter.PopStackNewGroups(General);
			reporter.AddValue("Polarity", PrometheusElements.Polarity);
			reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
			// Inclusion is listed only when the reporter does not support CFR 21.
			if (!reporter.SupportsCfr21)
				reporter.AddValue("Inclusion", PrometheusElements.Inclusion);



			reporter.PopStackNewGroups(SIM);

			reporter.AddValue("Microscans", PrometheusElements.Microscans);
			// Reports whichever resolution property the grid shows. Their ShowIf conditions on
			// HasD20 choose between the list starting at 7,500 and the standard one.
			reporter.AddValue(HasD20? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
			reporter.AddValue("AgcTarget",       PrometheusElements.AgcTarget);
			reporter.AddValue("MaxInjectTime",   PrometheusElements.MaxInjectTime);
			// The bounds 1 to MsxCountMaximum match the NumericCheck on MsxCount.
			reporter.AddValue("MsxCount",        PrometheusElements.MsxCount,       1, MsxCountMaximum);
			// The isolation window is passed by value: the current End, IsolationRangeBackup.End,
			// and the same bounds the grid checks.
			reporter.AddValue(this,   "IsolationWindow", (decimal?)m_parent.IsolationRange.End, m_parent.IsolationRangeBackup.End, IsolationWindowMinimum, IsolationWindowMaximum);
			// Uses the same bounds as the grid's NumericCheck on IsolationOffset.
			reporter.AddValue("IsolationOffset",         PrometheusElements.IsolationOffset, IsolationOffsetMinimum, IsolationOffsetMaximum);
			reporter.AddValue("MassRange",               PrometheusElements.MassRange);
			reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
		}
		#endregion




		/// <summary>
		/// hint to model object
		/// </summary>
		[Browsable(false)]
		public override PrometheusAction Node { get { return m_parent; } }
	}
}
