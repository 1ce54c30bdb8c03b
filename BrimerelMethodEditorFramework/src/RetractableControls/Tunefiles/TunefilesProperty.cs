/*
 * Presents the tunefile switch list of a TunefilesView as a property-grid node. The list is shared
 * with the view: entry 0 is the base tunefile and entries 1 and up are the additional switches.
 * Editing Switch Count trims the list or adds evenly spaced switching times between the last
 * switch and the range end. Any change reported by the list rebuilds one child TunefileProperty
 * per additional switch. The node also puts a red marker beside Base Tunefile when the name is
 * missing or the view reports an error for entry 0.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using System.Drawing.Design;
using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Tunefiles
{
    /// <summary>
    /// Containes all properties of a tune files node.
    /// </summary>
    internal class TunefilesProperty : IPropertyLinkHelper, IParentNode, IPropertyValueUIService
    {
        #region members

        /// <summary>
        /// Child nodes for list indices 1..Count; index 0 (the base tunefile) has no child.
        /// </summary>
        private List<IPropertyLinkHelper> m_children;
        /// <summary>
        /// Static cache of the marker icon, shared by every instance and built on first use.
        /// </summary>
        private static Image m_redButton;
        private Guid m_guid = Guid.NewGuid();
        private TunefilesView m_view;
        /// <summary>
        /// The view's own list, not a copy, so adding or removing entries here changes the view's
        /// data.
        /// </summary>
        private ISignallingList<ITunefileData> m_switches;

        #endregion

        #region creation and destruction

        /// <summary>Creates a <see cref="TunefilesProperty"/>.</summary>
        internal TunefilesProperty(TunefilesView view)
        {
            m_view = view;
            m_switches = m_view.Switches;
            // The handler is attached before the first build so that later list changes keep
            // Children in step.
            m_switches.Changed += Switches_Changed;
            Switches_Changed();
        }

        /// <summary>Destroys this instance.</summary>
        ~TunefilesProperty()
        {
            // With false, Dispose does nothing, so the finalizer neither touches the list nor
            // detaches the handler.
            Dispose(false);
        }

        /// <summary>
        /// Managed cleanup detaches from the list and then empties it, which also empties the
        /// view's shared list; errors from the list are ignored.
        /// </summary>
        protected virtual void Dispose(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                m_view = null;
                if (m_switches != null)
                {
                    try
                    {
                        m_switches.Changed -= Switches_Changed;
                        m_switches.Clear();
                    }
                    catch
                    {
                    }
                    m_switches = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Replaces the whole child list on each call. Example: a list of 4 entries gives children
        /// for indices 1, 2 and 3.
        /// </summary>
        internal void Switches_Changed()
        {
            m_children = new List<IPropertyLinkHelper>();
            for (int k = 1; k < m_switches.Count; k++)
            {
                m_children.Add(new TunefileProperty(m_view, k));
            }
        }

        private void Switches_Changed(object sender, ISignallingListEventArgs<ITunefileData> e)
        {
            Switches_Changed();
        }

        #endregion

        #region Additional switches

        [Browsable(false)]
        public IList<IPropertyLinkHelper> Children
        {
            get { return m_children; }
        }

        [Browsable(false)]
        public IPropertyLinkHelper Parent
        {
            // A null parent marks this node as the root of its tree.
            get { return null; }
        }

        [Browsable(false)]
        public IParentNode PropertyContent
        {
            get { return this; }
        }

        [Browsable(false)]
        public object Node
        {
            get { return this; }
        }

        /// <summary>
        /// Appends count switches after the last one, taking that entry's reference; an empty list
        /// (Count = -1) starts from Range.Start with a null reference.
        /// </summary>
        private void Add(int count)
        {
            if (count <= 0)
                return;
            decimal start = m_view.Range.End;
            decimal end = Count < 0 ? m_view.Range.Start : m_switches[Count].SwitchingTime;
            ITuneInformationReference reference = Count < 0 ? null : m_switches[Count].Reference;
            // Example: End 10, last switch at 4, count 2 gives distance (10-4)/3 = 2, so the new
            // times are 6 and 8.
            decimal distance = (start - end) / (count + 1);
            if (distance >= 0.01M)            // This order guarantees at least a minimal distance
            {
                for (int k = 0; k < count; k++)
                {
                    // Times are rounded to two decimals, matching the 0.01 grid used when spacing
                    // is too tight.
                    var value = new TunefileData(Math.Round(end + (k + 1)*distance,2), reference);
                    m_switches.Add(value);
                }
            }
            else
            {
                // squeeze all remaining tune entries together
                count = Math.Min(count, (int) Maximum - (Count + 1));
                // Here count is first capped by Maximum, and existing times are pulled back so
                // every entry sits 0.01 apart before the end. Example: End 1.00, Count 1, count 2
                // gives entry 0 at most 0.96 and entry 1 at most 0.97, then the new entries go at
                // 0.98 and 0.99.
                for (int k = 0; k < Count + 1; k++)
                {
                    decimal time = start - (count + Count + 1 - k)*0.01M;
                    if (m_switches[k].SwitchingTime > time)
                        m_switches[k].SwitchingTime = time;
                }
                for (int k = 0; k < count; k++)
                {
                    m_switches.Add(new TunefileData(start - (count - k)*0.01M, reference));
                }
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Looked up by name through the IndirectDescription attribute on Count, so renaming it
        /// breaks that lookup.
        /// </summary>
        [Browsable(false)]
        internal string CountHelp
        {
            get
            {
                return String.Format("Select the number of tunefile switches. \nRange {0}-{1}",Minimum,Maximum);
            }
        }

        /// <summary>Gets and sets the number of additional switches.</summary>
        [Browsable(true)]
        [Category("General")]
        [DisplayName("Switch Count")]
        [IndirectDescription ("CountHelp")] 
        [NumericCheck("Minimum", "Maximum", 0)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int Count
        {
            // Entry 0 is the base tunefile, so an empty list gives -1.
            get { return m_switches.Count -1; }
            set
            {
                if (value != m_switches.Count - 1)
                {
                    // Removes from the end down to index value+1. Example: 5 entries and value 2
                    // removes indices 4 and 3, and the Add call below then gets 0 and does
                    // nothing.
                    for (int k = m_switches.Count - 1; k >= value + 1; k--)
                        m_switches.RemoveAt(k);
                    Add(value - Count);
                }
                // Runs even when the value is unchanged.
                m_view.SwitchesChanged(true);
            }
        }

        internal ITuneInformationReference GetReference(string filename)
        {
            return m_view.GetReference(filename);
        }

        /// <summary>Gets and sets the name of the tunefile to use for the intial file.</summary>
        [Browsable(true)]
        [Category("General")]
        [DisplayName("Base Tunefile")]
        [Description("Set of tune values to assume at acquisition start time. \nRequired field")]
        [Editor(typeof(TunefileNameEditor), typeof(UITypeEditor))]
        public string BaseFilename
        {
            // A base entry without a reference reads as null, which the warning marker treats as
            // missing.
            get { return m_switches[0].Reference == null ? null : m_switches[0].Reference.Filename; }
            set
            {
                // Null or whitespace-only input is turned into a null filename before the view
                // resolves it.
                var filename = value == null ? "" : value.Trim();
                if (filename == "")
                    filename = null;
                ITuneInformationReference newReference = GetReference(filename);
                // Assigns only when SameReferences reports a difference, so setting the same file
                // again leaves the entry alone.
                if (!TunefileData.SameReferences(newReference, m_switches[0].Reference))
                    m_switches[0].Reference = newReference;
            }
        }

        /// <summary>Gets and sets minimum number of additional switches.</summary>
        [Browsable(false)]
        public decimal Minimum
        {
            get { return 0; }
        }

        /// <summary>Gets and sets maximum number of additional switches.</summary>
        [Browsable(false)]
        public decimal Maximum
        {
            // Each switch needs its own 0.01 slot before Range.End, with a cap of 50. Example: End
            // 0.2 gives 0.2/0.01 - 1 = 19. A negative result becomes 0, and a fractional one is
            // truncated when Add casts it to int.
            get { return Math.Min(50, Math.Max(0, m_view.Range.End / 0.01M - 1)); }
        }

        /// <summary>Returns the red warning icon.</summary>
        [Browsable(false)]
        internal static Image RedButton
        {
            get
            {
                // Draws an 8x8 filled red circle on a transparent bitmap the first time it is
                // needed.
                if (m_redButton == null)
                {
                    var bmp = new Bitmap(8, 8);
                    using (Graphics graph = Graphics.FromImage(bmp))
                    {
                        graph.Clear(Color.Transparent);
                        graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                        graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graph.FillEllipse(Brushes.Red, 0, 0, 8, 8);
                    }
                    m_redButton = bmp;
                }
                return m_redButton;
            }
        }

        #endregion

        #region display and warning marker

        public void AddPropertyValueUIHandler(PropertyValueUIHandler newHandler)
        {
        }

        /// <summary>
        /// Only the BaseFilename property, described by a StandardPropertyDescriptor, can get a
        /// marker; all other properties get an empty array.
        /// </summary>
        public PropertyValueUIItem[] GetPropertyUIValueItems(ITypeDescriptorContext context, PropertyDescriptor propDesc)
        {
            var descriptor = propDesc as StandardPropertyDescriptor;
            if (descriptor != null && descriptor.Info != null)
                if (descriptor.Info.Name == "BaseFilename")
                {
                    // A missing name takes priority over any error the view reports for entry 0.
                    if (BaseFilename == null)
                    {
                        var item = new PropertyValueUIItem(RedButton, RedButtonHandler, "missing tunefile name");
                        return new PropertyValueUIItem[] {item};
                    }
                    Cfr21Entry.Type errorType;
                    // Index 0 asks the view for the base tunefile's error; the error type is
                    // fetched but not used here.
                    var errorText = m_view.GetErrorDescription(0, out errorType);
                    if (errorText != "")
                    {
                        var item = new PropertyValueUIItem(RedButton, RedButtonHandler, errorText);
                        return new PropertyValueUIItem[] {item};
                    }
                }
            return new PropertyValueUIItem[0];
        }

        private void RedButtonHandler(ITypeDescriptorContext context, PropertyDescriptor descriptor, PropertyValueUIItem invokedItem)
        {
        }

        public void NotifyPropertyValueUIItemsChanged()
        {
        }

        public event EventHandler PropertyUIValueItemsChanged
        {
            // Subscribing throws NotSupportedException, and unsubscribing is silently ignored.
            add { throw new NotSupportedException(); }
            remove { }
        }

        public void RemovePropertyValueUIHandler(PropertyValueUIHandler newHandler)
        {
        }

        #endregion
    }
}
