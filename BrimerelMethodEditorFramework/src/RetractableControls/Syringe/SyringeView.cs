using System;
using System.ComponentModel;
using System.Drawing;

using Brimerel.MethodEditor.Framework.Properties;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Syringe
{
    /// <summary>
    /// Syringe view including the syringe type and flow rate.
    /// </summary>
    public partial class SyringeView : TimedSwitchView, ISyringeView
    {
        #region fields

        /// <summary>
        /// Defaults to the enum's zero value until set; that value decides which diameter or volume
        /// row is shown.
        /// </summary>
        private Link.SyringeType m_syringeType;

        private SyringePropertyContainer m_properties;

        private IContainer components;

        /// <summary>
        /// A new pump stops at end of run unless the user clears this.
        /// </summary>
        private bool m_stopAtEndOfRun = true;
        /// <summary>
        /// Default flow rate in µL/min; it lies within the limits for the default 20 mm diameter
        /// (0.910 to 9999).
        /// </summary>
        private decimal m_flowRate = 15;
        /// <summary>
        /// Default inner diameter in mm; the Hamilton and Unimetrics volume lists also store their
        /// choice here.
        /// </summary>
        private decimal m_innerDiameter = 20;

        #endregion

        #region ctor & dtor

        /// <summary>
        /// defines the Standard-Syringe-View with persistent elements
        /// </summary>
        public SyringeView()
        {
            InitializeComponent();
            // Created after InitializeComponent; the container keeps a back reference to this
            // view, and the view's property setters forward to it.
            m_properties = new SyringePropertyContainer(this);
        }

        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            // Runs only on an explicit Dispose, and a second call finds the field null and skips
            // it.
            if (disposeAlsoManagedStuff && (m_properties != null))
            {
                m_properties.Dispose();
                m_properties = null;
            }
        }

        /// <summary>
        /// releases the property set and the components
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The property set is released first, then the components, and the base class last.
            Cleanup(disposing);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion

        #region properties

        /// <summary>
        /// defines the editor element, here a syringe view
        /// </summary>
        override public EditorElements Element
        {
            get { return EditorElements.SyringeView; }
        }

        /// <summary>
        /// defines the standard timed switch propertyset, here a standard syringe propertyset
        /// </summary>
        override internal TimedSwitchPropertyContainer PropertySet
        {
            get
            {
                return m_properties;
            }
        }

        /// <summary>
        /// defines the received image of the pump view
        /// </summary>
        override protected Image WindowImage
        {
            get
            {
                return Resources.Pump;
            }
        }

        /// <summary>
        /// defines the colour of the small window badge on chromatogram or function
        /// </summary>
        override protected Color BadgeColor
        {
            get
            {
                return Color.Firebrick;
            }
        }

        /// <summary>
        /// defines the id of the syringe pump
        /// </summary>
        public override int Id
        {
            get { return 0; }
        }

        /// <summary>
        /// defines the name of the syringe
        /// </summary>
        public override string ClassName
        {
            get { return "Syringe"; }
        }

        #endregion

        #region methods

        /// <summary>
        /// defines the behaviour of the property grid, call property grid with standard syringe propertyset
        /// </summary>
        protected override void Activate()
        {
            if (Toolbox != null)
            {
                // The property set is added only when the list is empty, so activating the view
                // again does not add it a second time.
                if (SelectionList.Count == 0)
                {
                    SelectionList.Add(m_properties);
                }
                // The third argument is passed as an empty string.
                Toolbox.SetSelectionList(SelectionList, ClassName, "");
            }
        }

        /// <summary>
        /// defines, if the pump shall be stopped at the end of the run
        /// </summary>
        public bool StopAtEndOfRun
        {
            get { return m_stopAtEndOfRun; }
            set
            {
                // Compared before storing so that listeners and a repaint fire only on a real
                // change; setting the same value does nothing visible.
                bool contentChanged = value != this.StopAtEndOfRun;
                m_stopAtEndOfRun = value;
                if (contentChanged)
                {
                    FireContentChanged();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// defines the flow rate of the syringe pump within its limits
        /// </summary>
        public decimal FlowRate
        {
            get { return m_flowRate; }
            set
            {
                // As with the other setters, no range check is done here; the limits are enforced
                // by the NumericCheck attribute on the property set and by the clamp in the
                // InnerDiameter setter there.
                bool contentChanged = value != this.FlowRate;
                m_flowRate = value;
                if (contentChanged)
                {
                    FireContentChanged();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// defines the inner diameter of the syringe concering the tubing
        /// </summary>
        public decimal InnerDiameter
        {
            get { return m_innerDiameter; }
            set
            {
                bool contentChanged = value != this.InnerDiameter;
                m_innerDiameter = value;
                if (contentChanged)
                {
                    FireContentChanged();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// defines, which type of pupm is choosen, affects inner diameter and volume
        /// </summary>
        public Link.SyringeType SyringeType
        {
            get { return m_syringeType; }
            set
            {
                // A type change only notifies; which diameter or volume row is shown follows from
                // RefreshProperties.All on the grid property.
                bool contentChanged = value != this.SyringeType;
                m_syringeType = value;
                if (contentChanged)
                {
                    FireContentChanged();
                    Invalidate();
                }
            }
        }

        #endregion
    }

    #region SyringePropertyContainer

    partial class SyringeView
    {
        /// <summary>
        /// Exposes the view's settings to the property grid; every property reads and writes
        /// through the owning view, so the view holds the state.
        /// </summary>
        private class SyringePropertyContainer : TimedSwitchPropertyContainer
        {
            SyringeView m_view;

            #region ctor

            /// <summary>
            /// constructs the syringe propertyset with flow rate, syringe diameter and syringe type
            /// </summary>
            /// <param name="view"></param>
            internal SyringePropertyContainer(SyringeView view)
                : base(view)
            {
                m_view = view;
            }

            #endregion

            #region basic switch

            /// <summary>
            /// can be switched on or off
            /// </summary>
            [Category(@"General"),
             DisplayName(@"Used"),
             Description(@"Decide if the syringe pump will be used by instrument.")]
            override public bool Controlled
            {
                get
                {
                    return base.Controlled;
                }
                set
                {
                    base.Controlled = value;
                }
            }

            /// <summary>
            /// decides if the syringe is switched on or off
            /// </summary>
            [Category(@"General"),
             DisplayName(@"Start in Off"),
             Description(@"Decide if the initial state will be ""off"".")]
            override public bool StartInLow
            {
                get
                {
                    return base.StartInLow;
                }
                set
                {
                    base.StartInLow = value;
                }
            }

            /// <summary>
            /// decides, if pupm shall be stopped at end of run
            /// </summary>
            [Category(@"General"),
             DisplayName(@"Stop at end of run"),
             Description("Decide if pumping will stop at end of acquisition.")]
            public bool StopAtEndOfRun
            {
                get
                {
                    return m_view.StopAtEndOfRun;
                }
                set
                {
                    m_view.StopAtEndOfRun = value;
                }
            }

            #endregion

            #region special syringe

            /// <summary>
            /// decides if inner diameter or volume shall be changeable
            /// </summary>
            [Category("Pump setup"),
             DisplayName("Syringe type"),
             RefreshProperties(RefreshProperties.All),
             Description("Type of the syringe allowing easy access for known types.")]
            public Link.SyringeType SyringeType
            {
                get
                {
                    return m_view.SyringeType;
                }
                set
                {
                    m_view.SyringeType = value;
                }
            }

            /// <summary>
            /// defines the minimum flow rate of the syringe pump
            /// </summary>
            [Browsable(false)]
            private decimal FlowRateMinimum
            {
                get
                {
                    // Subtracting 0.005 and then rounding to two places (banker's rounding)
                    // roughly truncates the diameter; 1.457 gives 1.45, 20 stays 20.00, and 0.1
                    // gives 0.10.
                    decimal d = Math.Round(m_view.InnerDiameter - (decimal) 0.005, 2);
                    // The cross-section area (pi·d²/4) times 0.002895, plus 0.001, is rounded to 3
                    // places and never falls below 0.001. For d = 20 this is 314.159 · 0.002895 +
                    // 0.001, or about 0.910.
                    return Math.Round(Math.Max(3.14159265358979m * d * d / 4 * 0.002895m + (decimal) 1e-3, 1 * (decimal) 1e-3), 3);
                }
            }

            /// <summary>
            /// defines the maximum flow rate of the syringe pump
            /// </summary>
            [Browsable(false)]
            private decimal FlowRateMaximum
            {
                get
                {
                    decimal d = Math.Round(m_view.InnerDiameter - (decimal) 0.005, 2);
                    // The maximum is the cross-section area times 47.4; for d = 20 that is about
                    // 14891, and for d = 0.10 about 0.372.
                    decimal f = 3.14159265358979m * d * d / 4 * 47.4m;
                    // Capped at 9999 and rounded to 3 places, so 14891 becomes 9999.
                    f = Math.Round(Math.Min(f, 9999.0m), 3);
                    // From 10 upward the limit is rounded to a whole number; smaller limits keep
                    // three decimals, as with 0.372.
                    if (f >= 10.0m)
                    {
                        f = Math.Round(f);
                    }
                    return f;
                }
            }

            /// <summary>
            /// informs the user on the GUI about the flow rate limits
            /// </summary>
            [Browsable(false)]
            internal string FlowRateHelp
            {
                get
                {
                    // The text names "inner diameter" only for type Other, where the diameter is
                    // edited directly; the known types pick a volume instead.
                    return string.Format("Select the flow rate in µL/min depending on the {0}. \nRange {1}-{2}",
                        (this.SyringeType == Link.SyringeType.Other) ? "inner diameter" : "volume",
                        this.FlowRateMinimum, this.FlowRateMaximum);
                }
            }

            /// <summary>
            /// defines the flow rate of the syringe pump
            /// </summary>
            [Category("Pump setup"),
             DisplayName("Flow rate"),
             IndirectDescription("FlowRateHelp"),
             NumericCheck("FlowRateMinimum", "FlowRateMaximum", 3, Units = "µL/min")]
            public decimal FlowRate
            {
                get
                {
                    return m_view.FlowRate;
                }
                set
                {
                    m_view.FlowRate = value;
                }
            }

            /// <summary>
            /// defines another syringe type
            /// </summary>
            [Browsable(false)]
            private int Other
            {
                get
                {
                    return (int)Link.SyringeType.Other;
                }
            }

            /// <summary>
            /// defines the Hamilton syringe type
            /// </summary>
            [Browsable(false)]
            private int Hamilton
            {
                get
                {
                    return (int)Link.SyringeType.Hamilton;
                }
            }

            /// <summary>
            /// defines the Unimetrics syringe type
            /// </summary>
            [Browsable(false)]
            private int Unimetrics
            {
                get
                {
                    return (int)Link.SyringeType.Unimetrics;
                }
            }

            /// <summary>
            /// asks the SyringeType as an integer value
            /// </summary>
            [Browsable(false)]
            private int SyringeTypeAsInt
            {
                get
                {
                    return (int)SyringeType;
                }
            }

            /// <summary>
            /// defines the inner diameter of the syringe and keeps the flow rate within its limits
            /// </summary>
            [Category("Pump setup"),
             DisplayName("Inner diameter"),
             Description("Select the inner diameter of the syringe in mm. \nRange 0.1-35"),
             NumericCheck("0.1", "35", 3, Units = "mm"),
             ShowIf("SyringeTypeAsInt", ShowIfComparison.Equals, "Other"),
             RefreshProperties(RefreshProperties.Repaint)]
            public decimal InnerDiameter
            {
                get
                {
                    return m_view.InnerDiameter;
                }
                set
                {
                    // The diameter must be stored first, because the limits below are computed
                    // from the new diameter.
                    m_view.InnerDiameter = value;
                    // The current flow rate is clamped into the new range; for example, shrinking
                    // to 0.1 mm pulls 15 down to 0.372. The view raises a change only if the value
                    // actually moved.
                    FlowRate = Math.Min(Math.Max(FlowRate, FlowRateMinimum), FlowRateMaximum);
                }
            }

            /// <summary>
            /// defines the readable inner diameter
            /// </summary>
            [Category("Pump setup"),
             ReadOnly(true),
             DisplayName("Inner diameter"),
             Description("Inner diameter of the syringe in mm"),
             NumericCheck("0.1", "35", 3, Units = "mm"),
             ShowIf("SyringeTypeAsInt", ShowIfComparison.NotEquals, "Other")]
            public decimal InnerDiameterReadonly
            {
                get
                {
                    return m_view.InnerDiameter;
                }
                // Ignores writes; the row is read-only and shown only for the known syringe types.
                set
                {
                }
            }

            /// <summary>
            /// defines standard Hamilton volumes
            /// </summary>
            [Category("Pump setup"),
             DisplayName("Volume"),
             Description("Select one of the standard volumes of the syringe"),
             NumericSelection("0.103", "0.5 {1}", Unit = "µL"),
             NumericSelection("0.146", "1 {1}", Unit = "µL"),
             NumericSelection("0.206", "2 {1}", Unit = "µL"),
             NumericSelection("0.326", "5 {1}", Unit = "µL"),
             NumericSelection("0.461", "10 {1}", Unit = "µL"),
             NumericSelection("0.728", "25 {1}", Unit = "µL"),
             NumericSelection("1.030", "50 {1}", Unit = "µL"),
             NumericSelection("1.457", "100 {1}", Unit = "µL"),
             NumericSelection("2.303", "250 {1}", Unit = "µL"),
             NumericSelection("3.257", "500 {1}", Unit = "µL"),
             ShowIf("SyringeTypeAsInt", ShowIfComparison.Equals, "Hamilton"),
             RefreshProperties(RefreshProperties.Repaint)]
            public decimal VolumeHamilton
            {
                get
                {
                    return m_view.InnerDiameter;
                }
                set
                {
                    // Goes through InnerDiameter so that the flow rate is clamped to the new
                    // limits as well.
                    InnerDiameter = value;
                }
            }

            /// <summary>
            /// defines standard Unimetrics volumes
            /// </summary>
            [Category("Pump setup"),
             DisplayName("Volume"),
             Description("Select one of the standard volumes of the syringe"),
             NumericSelection("0.461", "10 {1}", Unit = "µL"),
             NumericSelection("0.728", "25 {1}", Unit = "µL"),
             NumericSelection("1.030", "50 {1}", Unit = "µL"),
             NumericSelection("1.457", "100 {1}", Unit = "µL"),
             NumericSelection("2.303", "250 {1}", Unit = "µL"),
             NumericSelection("3.257", "500 {1}", Unit = "µL"),
             NumericSelection("4.607", "1000 {1}", Unit = "µL"),
             NumericSelection("7.284", "2500 {1}", Unit = "µL"),
             NumericSelection("10.301", "5000 {1}", Unit = "µL"),
             NumericSelection("14.567", "10000 {1}", Unit = "µL"),
             NumericSelection("23.033", "25000 {1}", Unit = "µL"),
             NumericSelection("32.574", "50000 {1}", Unit = "µL"),
             ShowIf("SyringeTypeAsInt", ShowIfComparison.Equals, "Unimetrics"),
             RefreshProperties(RefreshProperties.Repaint)]
            public decimal VolumeUnimetrics
            {
                get
                {
                    return m_view.InnerDiameter;
                }
                set
                {
                    // As for Hamilton, the chosen diameter also clamps the flow rate.
                    InnerDiameter = value;
                }
            }

            #endregion

        }
    }

    #endregion
}
