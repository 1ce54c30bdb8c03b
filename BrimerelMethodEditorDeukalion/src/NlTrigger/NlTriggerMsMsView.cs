/*
 * Presents the settings of an NlTriggerMsMs node as properties for a property grid, mostly passing
 * each read and write straight through to the parent node. Hidden helper properties supply the
 * limits that NumericCheck attributes name as strings, and the flags that ShowIf attributes name.
 * Instrument limits come from the parent's InstrumentValues, captured once in the constructor,
 * which also builds the two range presenters used for Runtime and LcHoldoff. Some limits depend on
 * other settings, such as the mass range and the AGC target, and are recomputed on each read.
 * Recheck clamps three stored values back into those limits, but only when the parent node sits
 * under an NlTriggerFullscan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Brimerel.MethodEditor;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Generic.Reporter;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
	/// <summary>
	/// Grid view over one NlTriggerMsMs; each Lend attribute ties a property to
	/// NlTriggerFullscanView with ParentCollect set.
	/// </summary>
	internal class NlTriggerMsMsView : PrometheusActionView
	{
		/// <summary>
		/// Node being edited; every setting is read from and written to it.
		/// </summary>
		private NlTriggerMsMs m_parent;
		/// <summary>
		/// Presenter that turns the parent's Runtime into an editable range in minutes.
		/// </summary>
		private IUiRange m_timeFactory;
		/// <summary>
		/// Presenter for the apex trigger (LcHoldoff) range, with second-based units and dash
		/// substitutions.
		/// </summary>
		private IUiRange m_lcHoldoffTimeFactory;
		/// <summary>
		/// Instrument limits captured from the parent at construction; later reads use this same
		/// reference.
		/// </summary>
		private InstrumentValues m_instrumentValues;

		internal NlTriggerMsMsView(NlTriggerMsMs parent)
		{
			m_parent = parent;
			m_instrumentValues = m_parent.InstrumentValues;
			// Runtime range spans 0 up to the instrument's maximum method time, with the
			// scan-event minimum duration passed as a limit and "min" as the display unit.
			m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0.0M, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
			// Units are relative to seconds: 1 ms = 0.001 s, 1 min = 60 s, 1 h = 3600 s, so
			// entering 2 min yields 120 s.
			IList<IUnit> unitsMsx = m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
			// A dash entry stands for the value 0; the same list is passed for both substitution
			// arguments.
			List<IValueReplacement> substitutionMsx = new List<IValueReplacement>(new IValueReplacement[] { new ValueReplacement("―", 0.0M) });
			m_lcHoldoffTimeFactory = m_parent.Toolbox.CreateRangePresenter(m_instrumentValues.LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum, m_instrumentValues.LcHoldoffRangeFractionsRange, 0.0M, false, unitsMsx, substitutionMsx, substitutionMsx, null, null);
			// Typing a dash, in any letter case, is read as the empty range 0 to 0.
			m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―", StringComparison.CurrentCultureIgnoreCase, 0.0M, 0.0M, false));
			// A blank entry is also accepted as the range 0 to 0.
			m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("", StringComparison.CurrentCultureIgnoreCase, 0.0M, 0.0M, false));
		}

		/// <summary>
		/// Clamps isolation window, fixed first mass and isolation offset into their current
		/// limits. It does nothing unless the parent's parent is an NlTriggerFullscan. Call it
		/// after changes that move those limits, such as the mass range.
		/// </summary>
		internal void Recheck()
		{
			if (m_parent.Parent is NlTriggerFullscan)
			{
				// Max before Min: with minimum 0.4 and maximum 2.0, an End of 0.2 becomes 0.4 and
				// 3.0 becomes 2.0.
				m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
				// The instrument's "off" value is kept unchanged; any other first mass is clamped
				// into DdFirstMassMinimum..DdFirstMassMaximum.
				m_parent.DdFirstMass = (m_parent.DdFirstMass == m_instrumentValues.DdFirstMassOff) ? m_instrumentValues.DdFirstMassOff : Math.Min(Math.Max(m_parent.DdFirstMass, DdFirstMassMinimum), DdFirstMassMaximum);
				// Offset is clamped into the symmetric range ±IsolationOffsetMaximum.
				m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
			}
		}

		#region Settings

		[Category("General")]
		[DisplayName("Runtime")]
		[Generic.DescriptionName("Runtime")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public IUiRange TimeRange
		{
			get
			{
				// A fresh presenter range is built from the parent's Runtime on every read; the
				// setter copies the edited range back with Set.
				return m_timeFactory.CreateFrom(m_parent.Runtime);
			}
			set
			{
				m_parent.Runtime.Set(value);
			}
		}

		
		[Category("General")]
		[DisplayName("Polarity")]
		[Generic.DescriptionName("Polarity")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public InstrumentPolarity Polarity
		{
			get
			{
				return m_parent.Polarity;
			}
			set
			{
				m_parent.Polarity = value;
			}
		}

		
		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			get
			{
				// In-source CID stays visible whenever a nonzero energy is set, so a nonzero value
				// is never hidden from a non-advanced user.
				return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced;
			}
		}

		
		[Category("General")]
		[DisplayName("In-source CID")]
		[Generic.DescriptionName("In-source CID")]
		[NumericCheck("0", "100", 1, Units = "eV")]
		[ShowIf("ShowSourceEnergy")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public decimal? SourceEnergy
		{
			get
			{
				// A null energy on the parent is shown as 0; the setter stores whatever arrives,
				// null included.
				return m_parent.SourceEnergy ?? 0;
			}
			set
			{
				m_parent.SourceEnergy = value;
			}
		}

		
		[Browsable(false)]
		public decimal DefaultChargeStateMaximum
		{
			get
			{
				// Upper limit for DefaultChargeState, referenced by name in its NumericCheck.
				return m_instrumentValues.DefaultChargeStateMaximum;
			}
		}


		[Category("General")]
		[DisplayName("Default charge state")]
		[Generic.DescriptionName("Default charge state")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("1", "DefaultChargeStateMaximum", 0)]
		public int DefaultChargeState
		{
			get
			{
				return m_parent.DefaultChargeState;
			}
			set
			{
				m_parent.DefaultChargeState = value;
			}
		}

		
		/// <summary>
		/// Read-only in the grid; 0 is displayed as a dash and 1 as "on".
		/// </summary>
		[Category("General")]
		[DisplayName("Neutral loss")]
		[Generic.DescriptionName("Neutral loss")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericSelection("0", "―")]
		[NumericSelection("1", "on")]
		[ReadOnly(true)]
		public int NeutralLoss
		{
			get
			{
				return m_parent.NeutralLoss;
			}
			set
			{
				m_parent.NeutralLoss = value;
			}
		}

		[Browsable(false)]
		public bool ShowExclusion
		{
			get
			{
				// Exclusion stays visible while it is switched on, or for advanced users.
				return m_parent.Exclusion != 0 || m_parent.UserRole == UserRole.Advanced;
			}
		}


		[Category("General")]
		[DisplayName("Exclusion")]
		[Generic.DescriptionName("Exclusion")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericSelection("0", "―")]
		[NumericSelection("1", "on")]
		[ShowIf("ShowExclusion")]
		public int Exclusion
		{
			get
			{
				return m_parent.Exclusion;
			}
			set
			{
				m_parent.Exclusion = value;
			}
		}


		[Browsable(false)]
		internal bool ShowMicroscansMsMs
		{
			get
			{
				// Microscans are shown when more than one is set or for advanced users.
				return MicroscansMsMs > 1 || m_parent.UserRole == UserRole.Advanced;
			}
		}


		[Category("MS²")]
		[DisplayName("Microscans")]
		[Generic.DescriptionName("Microscans")]
		[NumericCheck("1", "10", 0)]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[ShowIf("ShowMicroscansMsMs")]
		public int MicroscansMsMs
		{
			get
			{
				return m_parent.Microscans;
			}
			set
			{
				m_parent.Microscans = value;
			}
		}


		/// <summary>
		/// Both resolution properties read and write the same parent Resolution. HasD20 decides
		/// which choice list is shown. 280,000 is offered only when HasEnhancedResolution holds.
		/// </summary>
		[Category("MS²")]
		[DisplayName("Resolution")]
		[Generic.DescriptionName("Resolution")]
		[NumericSelection(17500, "{0:N0}")]
		[NumericSelection(35000, "{0:N0}")]
		[NumericSelection(70000, "{0:N0}")]
		[NumericSelection(140000, "{0:N0}")]
		[NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[ShowIf("HasD20", ShowIfComparison.Unlike, "1")]
		public decimal ResolutionMsMs
		{
			get
			{
				return (decimal)m_parent.Resolution;
			}
			set
			{
				// The decimal is cast to int, so any fractional part is dropped.
				m_parent.Resolution = (int)value;
			}
		}


		/// <summary>
		/// Choice list used when HasD20 equals 1. 7,500 is offered only when HasLetterbox holds.
		/// </summary>
		[Category("MS²")]
		[DisplayName("Resolution")]
		[Generic.DescriptionName("Resolution")]
		[NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
		[NumericSelection(15000, "{0:N0}")]
		[NumericSelection(30000, "{0:N0}")]
		[NumericSelection(45000, "{0:N0}")]
		[NumericSelection(60000, "{0:N0}")]
		[NumericSelection(120000, "{0:N0}")]
		[NumericSelection(240000, "{0:N0}")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[ShowIf("HasD20", ShowIfComparison.Like, "1")]
		public decimal ResolutionD20MsMs
		{
			get
			{
				return (decimal)m_parent.Resolution;
			}
			set
			{
				m_parent.Resolution = (int)value;
			}
		}


		/// <summary>
		/// Repaint is needed because MinimumAgcTargetMaximum and IntensityThreshold are derived
		/// from this value.
		/// </summary>
		[Category("MS²")]
		[DisplayName("AGC target")]
		[Generic.DescriptionName("AGC target")]
		[NumericSelection(2 * 10000, "{0:0e0}")]
		[NumericSelection(5 * 10000, "{0:0e0}")]
		[NumericSelection(1 * 100000, "{0:0e0}")]
		[NumericSelection(2 * 100000, "{0:0e0}")]
		[NumericSelection(5 * 100000, "{0:0e0}")]
		[NumericSelection(1 * 1000000, "{0:0e0}")]
		[NumericSelection(3 * 1000000, "{0:0e0}")]
		[NumericSelection(5 * 1000000, "{0:0e0}")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int AgcTargetMsMs
		{
			get
			{
				return m_parent.AgcTarget;
			}
			set
			{
				m_parent.AgcTarget = value;
			}
		}

		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum
		{
			get
			{
				return m_instrumentValues.MaxInjectTimeMaximum;
			}
		}
		
		/// <summary>
		/// Limit is 1 ms up to the instrument maximum; input in seconds is scaled by 1000.
		/// </summary>
		[Category("MS²")]
		[DisplayName("Maximum IT")]
		[Generic.DescriptionName("Maximum IT")]
		[NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public decimal MaxInjectTimeMsMs
		{
			get
			{
				return m_parent.MaxInjectTime;
			}
			set
			{
				m_parent.MaxInjectTime = value;
			}
		}


		/// <summary>
		/// Repaint refreshes TopN, which is derived from this count.
		/// </summary>
		[Category("MS²")]
		[DisplayName("Loop count")]
		[Generic.DescriptionName("Loop count")]
		[NumericCheck("1", "100", 0)]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int Loop_CountMsMs
		{
			get
			{
				return m_parent.Loop_Count ;
			}
			set
			{
				m_parent.Loop_Count  = value;
			}
		}


		[Browsable(false)]
		internal bool ShowMsxCount
		{
			get
			{
				// MSX count is visible when above 1 or for advanced users.
				return MsxCountMsMs > 1 || m_parent.UserRole == UserRole.Advanced;
			}
		}


		[Browsable(false)]
		internal decimal MsxCountMaximum
		{
			get
			{
				return m_instrumentValues.MsxCountMaximum;
			}
		}


		[Category("MS²")]
		[DisplayName("MSX count")]
		[Generic.DescriptionName("MSX count")]
		[NumericCheck("1", "MsxCountMaximum", 0)]
		[ShowIf("ShowMsxCount")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int MsxCountMsMs
		{
			get
			{
				return m_parent.MsxCount;
			}
			set
			{
				m_parent.MsxCount = value;
			}
		}


		/// <summary>
		/// Display only: TopN is Loop count times MSX count, for example 10 × 2 = 20. The setter
		/// discards what it receives.
		/// </summary>
		[Category("MS²")]
		[DisplayName("TopN")]
		[Generic.DescriptionName("TopN")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("0", "2000000000", 0)]
		[ReadOnly(true)]
		public int TopN_CountMsMs
		{
			get
			{
				return m_parent.Loop_Count * m_parent.MsxCount;
			}
			set
			{
			}
		}

		
		/// <summary>
		/// The isolation window minimum is capped by the mass range width. With a width of 0.3 and
		/// an instrument minimum span of 0.4, the minimum becomes 0.3.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMinimum
		{
			get
			{
				return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan);
			}
		}
		
		/// <summary>
		/// Upper limit is the smaller of the mass range width and the instrument switching span.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMaximum
		{
			get
			{
				return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeSwitchingSpan);
			}
		}

		/// <summary>
		/// The window width is stored as the End of the parent's IsolationRange.
		/// </summary>
		[Category("MS²")]
		[DisplayName("Isolation window")]
		[Generic.DescriptionName("Isolation window")]
		[NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public decimal IsolationWindowMsMs
		{
			get
			{
				return m_parent.IsolationRange.End;
			}
			set
			{
				m_parent.IsolationRange.End = value;
			}
		}

		
		/// <summary>
		/// Minimum is the negated instrument maximum, giving a range symmetric about zero.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMinimum
		{
			get
			{
				return -m_instrumentValues.IsolationOffsetMaximum;
			}
		}

		[Browsable(false)]
		public decimal IsolationOffsetMaximum
		{
			get
			{
				return m_instrumentValues.IsolationOffsetMaximum;
			}
		}

		[Browsable(false)]
		private bool ShowIsolationOffset
		{
			get
			{
				// The offset is shown when nonzero or for advanced users.
				return IsolationOffsetMsMs != 0.0M || m_parent.UserRole == UserRole.Advanced;
			}
		}

		[Category("MS²")]
		[DisplayName("Isolation offset")]
		[Generic.DescriptionName("Isolation offset")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
		[ShowIf("ShowIsolationOffset")]
		public decimal IsolationOffsetMsMs
		{
			get
			{
				return m_parent.IsolationOffset;
			}
			set
			{
				m_parent.IsolationOffset = value;
			}
		}

		
		[Browsable(false)]
		public decimal DdFirstMassMinimum
		{
			get
			{
				return m_instrumentValues.DdFirstMassMinimum;
			}
		}
		
		/// <summary>
		/// Fixed first mass may not exceed the end of the mass range, nor the instrument maximum.
		/// </summary>
		[Browsable(false)]
		public decimal DdFirstMassMaximum
		{
			get
			{
				return Math.Min(m_parent.MassRange.End, m_instrumentValues.DdFirstMassMaximum);
			}
		}

		/// <summary>
		/// A dash, a blank entry or the text "dynamic first mass" is accepted as 0.
		/// </summary>
		[Category("MS²")]
		[DisplayName("Fixed first mass")]
		[Generic.DescriptionName("Fixed first mass")]
		[NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public decimal DdFirstMassMsMs
		{
			get
			{
				return m_parent.DdFirstMass;
			}
			set
			{
				m_parent.DdFirstMass = value;
			}
		}


		/// <summary>
		/// Default for the collision-energy properties, resolved by name through DefaultValueFor
		/// with Indirect set.
		/// </summary>
		[Browsable(false)]
		internal decimal DefaultValueHcd
		{
			get
			{
				return NlTriggerMsMs.DefaultNce;
			}
		}


		/// <summary>
		/// Both collision-energy properties edit the same parent HcdEnergies.
		/// HasLabileCompoundSupport decides which one is shown, and so whether
		/// CollisionEnergyConverter or LowCollisionEnergyConverter formats the value.
		/// </summary>
		[Category("MS²")]
		[DisplayName("(N)CE / stepped (N)CE")]
		[Generic.DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
		[Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
		[Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter))]
		[ShowIf("HasLabileCompoundSupport", Link.PropertyGrids.ShowIfComparison.Unlike, "True")]
		public CollisionEnergies HcdEnergyMsMs
		{
			get
			{
				return m_parent.HcdEnergies;
			}
			set
			{
				m_parent.HcdEnergies = value;
			}
		}

		[Category("MS²")]
		[DisplayName("(N)CE / stepped (N)CE")]
		[Generic.DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
		[Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
		[Editor(typeof(LowCollisionEnergyConverter), typeof(TypeConverter))]
		[ShowIf("HasLabileCompoundSupport")]
		public CollisionEnergies HcdEnergyMsMsLow
		{
			get
			{
				return m_parent.HcdEnergies;
			}
			set
			{
				m_parent.HcdEnergies = value;
			}
		}




		[Browsable(false)]
		internal bool ShowSpectrumDataType
		{
			get
			{
				// Visible for advanced users, or whenever the data type differs from the
				// instrument default.
				return m_parent.UserRole == UserRole.Advanced || !(SpectrumDataTypeMsMs == m_instrumentValues.SpectrumDataTypeDefault);
			}
		}
		
		[Category("MS²")]
		[DisplayName("Spectrum data type")]
		[Generic.DescriptionName("Spectrum data type")]
		[ShowIf("ShowSpectrumDataType")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public SpectrumDataType SpectrumDataTypeMsMs
		{
			get
			{
				return m_parent.SpectrumDataType;
			}
			set
			{
				m_parent.SpectrumDataType = value;
			}
		}
		

		[Browsable(false)]
		public int MinimumAgcTargetMinimum
		{
			get
			{
				return m_instrumentValues.MinimumAgcTargetMinimum;
			}
		}
		
		/// <summary>
		/// Minimum AGC target cannot exceed the current AGC target.
		/// </summary>
		[Browsable(false)]
		public int MinimumAgcTargetMaximum
		{
			get
			{
				return m_parent.AgcTarget;
			}
		}


		[Category("dd Settings")]
		[DisplayName("Minimum AGC target")]
		[Generic.DescriptionName("Minimum AGC target")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("MinimumAgcTargetMinimum", "MinimumAgcTargetMaximum", 2, Format = "e+")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int MinimumAgcTarget
		{
			get
			{
				return m_parent.MinimumAgcTarget;
			}
			set
			{
				m_parent.MinimumAgcTarget = value;
			}
		}

		/// <summary>
		/// No practical upper limit; the intensity threshold is read-only anyway.
		/// </summary>
		[Browsable(false)]
		public decimal IntensityThresholdMaximum
		{
			get
			{
				return decimal.MaxValue;
			}
		}


		[Category("dd Settings")]
		[DisplayName("Intensity threshold")]
		[Generic.DescriptionName("Intensity threshold")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("0", "IntensityThresholdMaximum", 1, Format = "e+")]
		[ReadOnly(true)]
		public decimal IntensityThreshold
		{
			// Derived as UnderfillRatio / 100 × AGC target / Maximum IT × 1000. Example: ratio 1,
			// AGC 100,000 and IT 50 ms give 0.01 × 100,000 / 50 × 1000 = 20,000.
			get
			{
				return m_parent.UnderfillRatio / 100 * AgcTargetMsMs / MaxInjectTimeMsMs * 1000;
			}
		}


		[Category("dd Settings")]
		[DisplayName("Apex trigger")]
		[Generic.DescriptionName("Apex trigger")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public IUiRange LcHoldoff
		{
			get
			{
				// Built fresh from the parent's LcHoldoff on each read; the setter copies the edit
				// back with Set.
				return m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff);
			}
			set
			{
				m_parent.LcHoldoff.Set(value);
			}
		}

		[Browsable(false)]
		public decimal ChargeExclusionMaskMaximum
		{
			get
			{
				return m_instrumentValues.ChargeExclusionMaskMaximum;
			}
		}

		[Category("dd Settings")]
		[DisplayName("Charge exclusion")]
		[Generic.DescriptionName("Charge exclusion")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("0", "ChargeExclusionMaskMaximum", 0)]
		[Editor(typeof(Editors.ChargeSetEditor) , typeof(UITypeEditor))]
		[Editor(typeof(Editors.ChargeSetConverter), typeof(TypeConverter))]
		public int ChargeExclusionMask
		{
			get
			{
				return m_parent.ChargeExclusionMask;
			}
			set
			{
				m_parent.ChargeExclusionMask = value;
			}
		}

		[Browsable(false)]
		public bool MultipleChargeStatesVisible
		{
			get
			{
				// Shown only on instruments with letterbox support, and there only when not set to
				// All, or for advanced users.
				return m_instrumentValues.InstrumentProperties.HasLetterbox && (m_parent.MultipleChargeStates != MultipleChargeStatesType.All || m_parent.UserRole == UserRole.Advanced);
			}
		}

		[Category("dd Settings")]
		[DisplayName("Multiple charge states")]
		[Generic.DescriptionName("Multiple charge states")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[ShowIf("MultipleChargeStatesVisible")]
		public MultipleChargeStatesType MultipleChargeStates
		{
			get
			{
				return m_parent.MultipleChargeStates;
			}
			set
			{
				m_parent.MultipleChargeStates = value;
			}
		}


		[Category("dd Settings")]
		[DisplayName("Peptide match")]
		[Generic.DescriptionName("Peptide match")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		public PeptideMatchType RequirePeptideIsodistance
		{
			get
			{
				return m_parent.RequirePeptideIsodistance;
			}
			set
			{
				m_parent.RequirePeptideIsodistance = value;
			}
		}



		[Browsable(false)]
		public decimal DynamicExclusionMaximum
		{
			get
			{
				return m_instrumentValues.DynamicExclusionMaximum;
			}
		}
		
		[Browsable(false)]
		public decimal DynamicExclusionMinimum
		{
			get
			{
				// This lower limit comes from the parent node, not from the instrument values.
				return m_parent.DynamicExclusionMinimum;
			}
		}
		
		[Browsable(false)]
		public decimal DynamicExclusionMinimumIncrement
		{
			get 
			{ 
				return m_instrumentValues.DynamicExclusionEpsilon;
			}
		}

		/// <summary>
		/// Limited to the parent's minimum and the instrument maximum, in seconds, with the
		/// instrument epsilon as increment. A dash or blank entry means 0, and "auto" is given as
		/// the minimum substitute.
		/// </summary>
		[Category("dd Settings")]
		[DisplayName("Dynamic exclusion")]
		[Generic.DescriptionName("Dynamic exclusion")]
		[Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
		[NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
		public decimal DynamicExclusion{
			get
			{
				return m_parent.DynamicExclusionGui;
			}
			set
			{
				m_parent.DynamicExclusionGui = value;
			}
		}


		/// <summary>
		/// Every call throws NotImplementedException.
		/// </summary>
		public override void Inform(Reporter reporter)
		{
			throw new NotImplementedException("This class should not have the need to implement this functionality.");
		}

		
		/// <summary>
		/// Hidden from the grid; returns the edited NlTriggerMsMs node.
		/// </summary>
		[Browsable(false)]
		public override PrometheusAction Node
		{
			get
			{
				return this.m_parent;
			}
		}

		#endregion
	}
}
