/*
 * Presents a ChromatogramSettingsModel in a property grid, with every public property reading and
 * writing straight through to the model. The ShowIf attributes name private boolean properties
 * that derive row visibility from the model's loading state and trace type. Mass-range limits come
 * from the loaded raw file first, then the toolbox's instrument values, then fixed defaults, and
 * they feed both the help text and the NumericCheck on MassRange, which is edited through
 * ChromatogramMassRangeConverter. As IPropertyValueUIService, it marks a missing or unloadable raw
 * file and unparseable mass ranges with a small red dot. Its handler-registration members do
 * nothing, and Toolbox is assigned from outside and may be null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.Drawing.Drawing2D;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using System.Globalization;
using Brimerel.MethodEditor.Framework.Implementation;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
    //////////////////////////////////////////////////
    /// <summary>
    /// Helper class to write the properties of a chromatogram
    /// </summary>
    //////////////////////////////////////////////////
    [global::Brimerel.MethodEditor.Link.PropertyGrids.CategorySort("General;Filter;Selection")]
    class ChromatogramProperty : IPropertyLinkHelper, IParentNode, IPropertyValueUIService
    {
        /// <summary>
        /// Holds all property values; it is not null-checked in the constructor, yet every property
        /// getter dereferences it.
        /// </summary>
        private ChromatogramSettingsModel m_model;
        /// <summary>
        /// Starts empty and is exposed through Children; nothing in this class adds to it.
        /// </summary>
        private List<IPropertyLinkHelper> m_children = new List<IPropertyLinkHelper>();
        private Toolbox m_toolbox;

        #region Construction
        internal ChromatogramProperty(ChromatogramSettingsModel model)
        {
            m_model = model;
        }
        #endregion

        #region internal accessors
        /// <summary>
        /// Gives access to the toolbox
        /// </summary>
        [Browsable(false)]
        internal Toolbox Toolbox
        {
            get { return m_toolbox; }
            set { m_toolbox = value; }
        }

        /// <summary>
        /// Exposes the encapsuled ChromatogramSettingsModel for further processing
        /// </summary>
        [Browsable(false)]
        internal ChromatogramSettingsModel Model
        {
            get { return m_model; }
        }
        #endregion

        #region IPropertyLinkHelper members
        [Browsable(false)]
        public IList<IPropertyLinkHelper> Children
        {
            get { return m_children; }
        }

        [Browsable(false)]
        public IPropertyLinkHelper Parent
        {
            // A null parent makes this object a root node.
            get { return null; }
        }

        [Browsable(false)]
        public IParentNode PropertyContent
        {
            // Both PropertyContent and Node return this object, so the grid reads the browsable
            // properties declared here.
            get { return this; }
        }
        #endregion

        #region IParentNode members
        [Browsable(false)]
        public object Node
        {
            get { return this; }
        }
        #endregion

        #region properties
        #region private accessors
        [Browsable(true)]
        [Category("General")]
        [DisplayName("Rawfile")]
        [Description("Rawfile to use for extraction of a chromatogram trace")]
        [RefreshProperties(RefreshProperties.All)]
        [Editor(typeof(RawfileNameEditor), typeof(UITypeEditor))]
        public string Rawfile
        {
            get { return Model.Rawfile; }
            set
            {
                Model.Rawfile = value;
            }
        }

        /// <summary>
        /// True once the file has been read at least once (Loaded or Reloading); it gates the
        /// filter and the trace-specific rows.
        /// </summary>
        [Browsable(false)]
        private bool RawfilePresent
        {
            get
            {
                switch (Model.LoadingState)
                {
                    case ChromatogramSettingsModel.LoadingType.Reloading:
                    case ChromatogramSettingsModel.LoadingType.Loaded:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Unlike RawfilePresent, this also counts Loading, so the trace type can be chosen while
        /// the file is still being read.
        /// </summary>
        [Browsable(false)]
        private bool RawfileNamed
        {
            get
            {
                switch (Model.LoadingState)
                {
                    case ChromatogramSettingsModel.LoadingType.Loading:
                    case ChromatogramSettingsModel.LoadingType.Reloading:
                    case ChromatogramSettingsModel.LoadingType.Loaded:
                        return true;
                    default:
                        return false;
                }
            }
        }

        [Browsable(false)]
        private bool IsNeutralFragment
        {
            get
            {
                // Each trace check is false while no file is present, whatever trace the model
                // holds.
                if (RawfilePresent == false)
                {
                    return false;
                }
                return (Model.Trace == ChromatogramSettingsModel.TraceType.NeutralFragment);
            }
        }

        [Browsable(false)]
        private bool IsMassRange
        {
            get
            {
                if (RawfilePresent == false)
                {
                    return false;
                }
                return (Model.Trace == ChromatogramSettingsModel.TraceType.MassRange);
            }
        }

        [Browsable(false)]
        private bool IsBasePeak
        {
            get
            {
                if (RawfilePresent == false)
                {
                    return false;
                }
                return (Model.Trace == ChromatogramSettingsModel.TraceType.BasePeak);
            }
        }

        [Browsable(false)]
        private bool IsNotTic
        {
            // True only for mass-range, neutral-fragment and base-peak traces; any other trace
            // value hides the mass range and tolerance rows.
            get { return (IsMassRange || IsNeutralFragment || IsBasePeak); }
        }

        [Browsable(true)]
        [Category("Filter")]
        [ShowIf("RawfilePresent")]
        [DisplayName("Scan filter")]
        [Description("Filter to apply for a chromatogram trace")]
        [Editor(typeof(FilterStringEditor), typeof(UITypeEditor))]
        public string FilterString
        {
            get { return Model.FilterString; }
            set { Model.FilterString = value; }
        }
        #endregion

        #region public accessors
        [Browsable(true)]
        [Category("Selection")]
        [ShowIf("RawfileNamed")]
        [DisplayName("Trace type")]
        [Description("Type of the chromatogram trace")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public ChromatogramSettingsModel.TraceType TraceType
        {
            get { return Model.Trace; }
            set { Model.Trace = value; }
        }

        [Browsable(true)]
        [Category("Selection")]
        [ShowIf("IsNeutralFragment")]
        [DisplayName("Neutral Fragment")]
        [Description("Value of the neutral loss in m/z \nRange 0 - 2000")]
        [NumericCheck("0", "2000", 1, Units = "m/z")]
        public decimal NeutralFragment
        {
            get { return Model.NeutralFragmentMass; }
            set { Model.NeutralFragmentMass = value; }
        }

        [Browsable(false)]
        decimal MassRangeMinimum
        {
            get
            {
                // With a loaded or reloading file and a loader, the file's low mass is used; any
                // exception from reading it or converting it to decimal is swallowed, and the code
                // falls through to the instrument minimum, or 10 with no toolbox.
                switch (Model.LoadingState)
                {
                    case ChromatogramSettingsModel.LoadingType.Loaded:
                    case ChromatogramSettingsModel.LoadingType.Reloading:
                        if (Model.Loader != null)
                        {
                            try
                            {
                                return (decimal)Model.Loader.LowMass;
                            }
                            catch
                            {
                                // ignore this error and return the minimum of the instrument next line 
                            }
                        }
                        break;
                }
                if (Toolbox != null)
                {
                    return (Toolbox.InstrumentValues.MassRangeMinimum);
                }
                return (10);
            }
        }

        [Browsable(false)]
        decimal MassRangeMaximum
        {
            get
            {
                // Mirrors MassRangeMinimum: file high mass first, then the instrument maximum,
                // then 1000000.
                switch (Model.LoadingState)
                {
                    case ChromatogramSettingsModel.LoadingType.Loaded:
                    case ChromatogramSettingsModel.LoadingType.Reloading:
                        if (Model.Loader != null)
                        {
                            try
                            {
                                return (decimal)Model.Loader.HighMass;
                            }
                            catch
                            {
                                // ignore this error and return the maximum of the instrument next line 
                            }
                        }
                        break;
                }
                if (Toolbox != null)
                {
                    return (Toolbox.InstrumentValues.MassRangeMaximum);
                }
                return (1000000);
            }
        }

        [Browsable(false)]
        string MassRangeHelp
        {
            // With a comma separator and limits 50 and 2000 this yields "","-separated list of
            // mass ranges", a space and a newline, then "Range 50-2000".
            get { return (string.Format("\"{0}\"-separated list of mass ranges{1}Range {2}-{3}", CultureInfo.CurrentCulture.TextInfo.ListSeparator, " " + Environment.NewLine, MassRangeMinimum, MassRangeMaximum)); }
        }

        /// <summary>
        /// NumericCheck names MassRangeMinimum and MassRangeMaximum as bounds with 5 fractional
        /// digits, so the limits follow the loaded file; the converter set through the Editor
        /// attribute checks ranges against the limits of the broker it gets from the descriptor.
        /// </summary>
        [Browsable(true)]
        [Category("Selection")]
        [ShowIf("IsNotTic")]
        [DisplayName("Mass Ranges")]
        [IndirectDescription("MassRangeHelp")]
        [NumericCheck("MassRangeMinimum", "MassRangeMaximum", 5)]
        [Editor(typeof(ChromatogramMassRangeConverter), typeof(TypeConverter))]
        public string MassRange
        {
            get { return Model.MassRangesString; }
            set { Model.MassRangesString = value; }
        }

        [Browsable(true)]
        [Category("Mass Tolerance")]
        [ShowIf("IsNotTic")]
        [DisplayName("Tolerance")]
        [Description("Tolerance of range or value acceptance. \nValue depends on Unit and counts in m/z.")]
        [NumericCheck("0", "2000", 1)]
        public decimal ValueTolerance
        {
            get { return Model.MassTolerance; }
            set { Model.MassTolerance = value; }
        }

        [Browsable(true)]
        [Category("Mass Tolerance")]
        [ShowIf("IsNotTic")]
        [DisplayName("Unit")]
        [Description("Unit of the tolerance")]
        public ChromatogramSettingsModel.ToleranceType ValueToleranceType
        {
            get { return Model.MassToleranceType; }
            set { Model.MassToleranceType = value; }
        }
        #endregion
        #endregion

        #region helpers

        /// <summary>
        /// Shared by all instances and created on first access to RedButton, then reused.
        /// </summary>
        private static Image m_redButton;

        [Browsable(false)]
        static internal Image RedButton
        {
            get
            {
                if (m_redButton == null)
                {
                    // An 8 by 8 bitmap cleared to transparent with a filled red circle; only the
                    // Graphics is disposed, and the bitmap is kept in the cache.
                    Bitmap result = new Bitmap(8, 8);
                    using (Graphics g = Graphics.FromImage(result))
                    {
						g.Clear(Color.Transparent);

                        g.CompositingMode = CompositingMode.SourceOver;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.SmoothingMode = SmoothingMode.HighQuality;

                        g.FillEllipse(Brushes.Red, 0, 0, 8, 8);
                    }
                    m_redButton = result;
                }
                return m_redButton;
            }
        }

        #region IPropertyValueUIService Members

        /// <summary>
        /// Handler registration is ignored; markers come only from GetPropertyUIValueItems.
        /// </summary>
        public void AddPropertyValueUIHandler(PropertyValueUIHandler newHandler)
        {
        }

        /// <summary>
        /// Returns at most one marker, and only for a StandardPropertyDescriptor that has Info; an
        /// empty array means the row shows no marker.
        /// </summary>
        public PropertyValueUIItem[] GetPropertyUIValueItems(ITypeDescriptorContext context, PropertyDescriptor propDesc)
        {
            StandardPropertyDescriptor propDescr = propDesc as StandardPropertyDescriptor;
            if (propDescr != null)
            {
                if (propDescr.Info != null)
                {
                    if (propDescr.Info.Name == "Rawfile")
                    {
                        // Null counts as empty but the name is not trimmed, so a whitespace-only
                        // name goes on to the loadability check.
                        if ((Rawfile ?? "") == "")
                        {
                            PropertyValueUIItem item = new PropertyValueUIItem(RedButton, new PropertyValueUIItemInvokeHandler(RedButtonHandler), "missing tunefile name");
                            return (new PropertyValueUIItem[1] { item });
                        }
                        else if (RawfileLoader.IsLoadable(Rawfile, (Toolbox == null) ? (new InstanceData()) : (Toolbox.InstanceData)) == false)
                        {
                            PropertyValueUIItem item = new PropertyValueUIItem(RedButton, new PropertyValueUIItemInvokeHandler(RedButtonHandler), "The rawfile " + Rawfile + " is empty or damaged");
                            return (new PropertyValueUIItem[1] { item });
                        }
                    }
                    if (propDescr.Info.Name == "MassRange")
                    {
                        // Blank or whitespace-only ranges get no marker, and only parse failure is
                        // flagged here; limits and overlap are checked by the converter.
                        if ((MassRange ?? "").Trim() != "")
                        {
                            if (ChromatogramSettingsModel.MassRanges(MassRange) == null)
                            {
                                PropertyValueUIItem item = new PropertyValueUIItem(RedButton, new PropertyValueUIItemInvokeHandler(RedButtonHandler), "Mass range(s) invalid.\nSeparate individual ranges by '" + CultureInfo.CurrentCulture.TextInfo.ListSeparator + "'.\nA range is a single number or a number followed by a '-' followed by a higher number.");
                                return (new PropertyValueUIItem[1] { item });
                            }
                        }
                    }
                }
            }
            return (new PropertyValueUIItem[0]);
        }

        /// <summary>
        /// Clicking the red dot has no effect.
        /// </summary>
        private void RedButtonHandler(ITypeDescriptorContext context, PropertyDescriptor descriptor, PropertyValueUIItem invokedItem)
        {
            // no assocacted action
        }

        public void NotifyPropertyValueUIItemsChanged()
        {
        }

        /// <summary>
        /// Subscribing throws NotSupportedException, while unsubscribing is silently accepted.
        /// </summary>
        public event EventHandler PropertyUIValueItemsChanged
        {
            add { throw (new NotSupportedException()); }
            remove
            {
                // methods only here to satisfy the interface, movealy required for TypeEditors
            }
        }

        /// <summary>
        /// Removal is ignored, in line with AddPropertyValueUIHandler.
        /// </summary>
        public void RemovePropertyValueUIHandler(PropertyValueUIHandler newHandler)
        {

        }
        #endregion
        #endregion


    }
}
