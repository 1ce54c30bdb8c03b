using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.ComponentModel;

namespace Brimerel.MethodEditor.Framework.RetractableControls
{
    /// <summary>
    /// Presents one switch point of a TimedSwitchView, chosen by m_index, as a leaf node for the
    /// property grid. Each property reads the view's SwitchPoints list on every access. An index
    /// past the end of the list yields zero or empty values, and writes to it are ignored.
    /// </summary>
    internal class TimedSwitchProperty : IParentNode, IPropertyLinkHelper
    {
        private IPropertyLinkHelper m_parent;

        private TimedSwitchView m_view;
        private int m_index;
        internal TimedSwitchProperty(TimedSwitchView view, int index)
        {
            m_view = view;
            m_index = index;
        }

        [Browsable(false)]
        internal string AtHelp
        {
            get
            {
                // The range comes from Minimum and Maximum, which depend on the neighbouring
                // points, so the text changes whenever those points move.
                return string.Format("Select the switching point in minutes. \nRange {0}-{1}", Minimum, Maximum);
            }
        }

        [Browsable(true)]
        [Category("General")]
        [DisplayName("At")]
        [IndirectDescription("AtHelp")]
        [NumericCheck("Minimum", "Maximum", 2)]
        [Lend(typeof(ITimedSwitchPropertyContainer))]
        public decimal At
        {
            get
            {
                if (m_index < m_view.SwitchPoints.Count)
                    return m_view.SwitchPoints[m_index];
                else
                    return decimal.Zero;
            }
            set
            {
                // Only an existing point is written. The view is then redrawn and its
                // content-change notification raised.
                if (m_index < m_view.SwitchPoints.Count)
                {
                    // There is no range check here; the limits are only named in the NumericCheck
                    // attribute above.
                    m_view.SwitchPoints[m_index] = value;
                    m_view.Invalidate();
                    m_view.FireContentChanged();
                }
            }
        }

        [Browsable(true)]
        [Category("General")]
        [DisplayName("Switches to")]
        [Description("The new state assumed at the given point in time.")]
        [ReadOnly(true)]
        [Lend(typeof(ITimedSwitchPropertyContainer), ParentWritable=false)]
        public string SwitchTo
        {
            get
            {
                if (m_index < m_view.SwitchPoints.Count)
                {
                    // The state alternates at each point. With StartInLow true, index 0 gives
                    // Labels[1], index 1 gives Labels[0], and index 2 gives Labels[1] again.
                    bool value = m_view.StartInLow;
                    if (m_index % 2 ==  1)
                        value = !value;
                    return m_view.Labels[value?1:0];
                }
                else
                    return "";
            }
            // Assignments are discarded; the label is always derived from StartInLow and the
            // index.
            set
            {
            }
        }

        [Browsable(false)]
        private decimal Minimum
        {
            get
            {
                    if (m_index < m_view.SwitchPoints.Count)
                    {
                        // Points must rise by at least 0.01. With points [5, 10], index 0 has
                        // floor 0.01 and index 1 has floor 5.01.
                        if (m_index == 0)
                            return 0.01M;
                        return m_view.SwitchPoints[m_index - 1] + 0.01M;
                    }
                    else
                        return decimal.Zero;
            }
        }

        [Browsable(false)]
        private decimal Maximum
        {
            get
            {
                if (m_index < m_view.SwitchPoints.Count)
                {
                    // The last point stops 0.01 before Range.End, and the others stop 0.01 below
                    // the next point. With [5, 10], index 0 has ceiling 9.99.
                    if (m_index == m_view.SwitchPoints.Count - 1)
                        return m_view.Range.End - 0.01M;
                    return m_view.SwitchPoints[m_index + 1] - 0.01M;
                }
                else
                    return decimal.Zero;
            }
        }

        [Browsable(false)]
        public object Node
        {
            get { return this; }
        }

        [Browsable(false)]
        public IList<IPropertyLinkHelper> Children
        {
            // A fresh empty list is built on each call, so anything added to it is lost.
            get { return new List<IPropertyLinkHelper>(); }
        }

        [Browsable(false)]
        public IPropertyLinkHelper Parent
        {
            get
            {
                return m_parent;
            }
            set
            {
                m_parent = value;
            }
        }

        [Browsable(false)]
        public IParentNode PropertyContent
        {
            get { return this; }
        }
    }
}
