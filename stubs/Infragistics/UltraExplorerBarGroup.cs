// Stand-in for Infragistics explorer bar groups (Infragistics.Win.UltraWinExplorerBar): groups, their collection, settings, margins and events.
namespace Infragistics.Win.UltraWinExplorerBar
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Appearance = Infragistics.Win.Appearance;

    /// <summary>
    /// The look of the groups of a bar.
    /// </summary>
    public enum GroupStyle
    {
        Sidebar,
    }

    /// <summary>
    /// When the bar shows scrollbars.
    /// </summary>
    public enum ScrollbarStyle
    {
        Automatic,
    }

    /// <summary>
    /// Data of the GroupExpanded and GroupCollapsed events.
    /// </summary>
    public class GroupEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Handles the bar's GroupExpanded event.
    /// </summary>
    public delegate void GroupExpandedEventHandler(object sender, GroupEventArgs e);

    /// <summary>
    /// Handles the bar's GroupCollapsed event.
    /// </summary>
    public delegate void GroupCollapsedEventHandler(object sender, GroupEventArgs e);

    /// <summary>
    /// Spaces on the four sides of an area; a change lays out the owner again.
    /// </summary>
    public class Margins
    {
        private readonly Action m_changed;
        private int m_left;
        private int m_top;
        private int m_right;
        private int m_bottom;

        /// <summary>
        /// Initializes a new instance of the <see cref="Margins"/> class, calling changed (if not null) on each change.
        /// </summary>
        internal Margins(Action changed)
        {
            m_changed = changed;
        }

        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        public int Left
        {
            get
            {
                return m_left;
            }
            set
            {
                m_left = value;
                Changed();
            }
        }

        /// <summary>
        /// Gets or sets the top margin.
        /// </summary>
        public int Top
        {
            get
            {
                return m_top;
            }
            set
            {
                m_top = value;
                Changed();
            }
        }

        /// <summary>
        /// Gets or sets the right margin.
        /// </summary>
        public int Right
        {
            get
            {
                return m_right;
            }
            set
            {
                m_right = value;
                Changed();
            }
        }

        /// <summary>
        /// Gets or sets the bottom margin.
        /// </summary>
        public int Bottom
        {
            get
            {
                return m_bottom;
            }
            set
            {
                m_bottom = value;
                Changed();
            }
        }

        /// <summary>
        /// Gets the left and right margins together.
        /// </summary>
        public int Width
        {
            get
            {
                return m_left + m_right;
            }
        }

        /// <summary>
        /// Gets the top and bottom margins together.
        /// </summary>
        public int Height
        {
            get
            {
                return m_top + m_bottom;
            }
        }

        /// <summary>
        /// Tells the owner, if any, of a change.
        /// </summary>
        private void Changed()
        {
            if ( m_changed != null )
            {
                m_changed();
            }
        }
    }

    /// <summary>
    /// The appearances of group headers.
    /// </summary>
    public class GroupAppearances
    {
        private readonly Appearance m_headerHotTrackAppearance = new Appearance();

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupAppearances"/> class.
        /// </summary>
        internal GroupAppearances()
        {
            m_headerHotTrackAppearance.BackColor = SystemColors.GradientInactiveCaption;
            m_headerHotTrackAppearance.BackColor2 = SystemColors.Window;
        }

        /// <summary>
        /// Gets the background of a header under the mouse.
        /// </summary>
        public Appearance HeaderHotTrackAppearance
        {
            get
            {
                return m_headerHotTrackAppearance;
            }
        }
    }

    /// <summary>
    /// The settings that a bar gives all its groups.
    /// </summary>
    public class GroupSettings
    {
        private readonly GroupAppearances m_appearancesLarge = new GroupAppearances();
        private readonly Margins m_itemAreaInnerMargins;
        private readonly Margins m_itemAreaOuterMargins;
        private DefaultableBoolean m_showToolTips = DefaultableBoolean.True;
        private GroupStyle m_style = GroupStyle.Sidebar;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupSettings"/> class, calling changed when a margin changes.
        /// </summary>
        internal GroupSettings(Action changed)
        {
            m_itemAreaInnerMargins = new Margins(changed);
            m_itemAreaOuterMargins = new Margins(changed);
        }

        /// <summary>
        /// Gets the appearances of the headers.
        /// </summary>
        public GroupAppearances AppearancesLarge
        {
            get
            {
                return m_appearancesLarge;
            }
        }

        /// <summary>
        /// Gets the space between the border of a group's item area and its container.
        /// </summary>
        public Margins ItemAreaInnerMargins
        {
            get
            {
                return m_itemAreaInnerMargins;
            }
        }

        /// <summary>
        /// Gets the space around a group's item area.
        /// </summary>
        public Margins ItemAreaOuterMargins
        {
            get
            {
                return m_itemAreaOuterMargins;
            }
        }

        /// <summary>
        /// Gets or sets whether a header shows its text as a tooltip under the mouse.
        /// </summary>
        public DefaultableBoolean ShowToolTips
        {
            get
            {
                return m_showToolTips;
            }
            set
            {
                m_showToolTips = value;
            }
        }

        /// <summary>
        /// Gets or sets the look of the groups; Sidebar is the only one here.
        /// </summary>
        public GroupStyle Style
        {
            get
            {
                return m_style;
            }
            set
            {
                m_style = value;
            }
        }
    }

    /// <summary>
    /// The settings of one group.
    /// </summary>
    public class UltraExplorerBarGroupSettings
    {
        private readonly UltraExplorerBarGroup m_group;
        private int m_containerHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="UltraExplorerBarGroupSettings"/> class.
        /// </summary>
        internal UltraExplorerBarGroupSettings(UltraExplorerBarGroup group)
        {
            m_group = group;
        }

        /// <summary>
        /// Gets or sets the height of the group's container; 0 leaves the container's own height.
        /// </summary>
        public int ContainerHeight
        {
            get
            {
                return m_containerHeight;
            }
            set
            {
                m_containerHeight = value;
                m_group.ApplyContainerHeight();
            }
        }
    }

    /// <summary>
    /// The settings that the items of a bar's groups take.
    /// </summary>
    public class ItemSettings
    {
        private int m_indent;

        /// <summary>
        /// Gets or sets the indent of items; the groups here hold containers, not items.
        /// </summary>
        public int Indent
        {
            get
            {
                return m_indent;
            }
            set
            {
                m_indent = value;
            }
        }
    }

    /// <summary>
    /// A group of the bar: a header that expands and collapses the container below it.
    /// </summary>
    public class UltraExplorerBarGroup : IDisposable
    {
        private readonly UltraExplorerBarGroupSettings m_settings;
        private UltraExplorerBar m_bar;
        private UltraExplorerBarContainerControl m_container;
        private string m_key;
        private string m_text;
        private object m_tag;
        private bool m_enabled = true;
        private bool m_expanded = true;
        private bool m_visible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="UltraExplorerBarGroup"/> class, expanded.
        /// </summary>
        public UltraExplorerBarGroup()
        {
            m_settings = new UltraExplorerBarGroupSettings(this);
        }

        /// <summary>
        /// Gets or sets the control shown below the header while the group is expanded.
        /// </summary>
        public UltraExplorerBarContainerControl Container
        {
            get
            {
                return m_container;
            }
            set
            {
                m_container = value;
                ApplyContainerHeight();
                Changed(true);
            }
        }

        /// <summary>
        /// Gets or sets whether the header responds to the mouse.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
                Changed(false);
            }
        }

        /// <summary>
        /// Gets or sets whether the container shows; a change raises the bar's GroupExpanded or GroupCollapsed.
        /// </summary>
        public bool Expanded
        {
            get
            {
                return m_expanded;
            }
            set
            {
                if ( m_expanded == value )
                {
                    return;
                }
                m_expanded = value;
                if ( m_bar != null )
                {
                    m_bar.OnGroupExpandedChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the key that identifies the group.
        /// </summary>
        public string Key
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        /// <summary>
        /// Gets the group's own settings.
        /// </summary>
        public UltraExplorerBarGroupSettings Settings
        {
            get
            {
                return m_settings;
            }
        }

        /// <summary>
        /// Gets the settings in force for the group: a group has no margins of its own, so these are its bar's.
        /// </summary>
        public GroupSettings SettingsResolved
        {
            get
            {
                return m_bar != null ? m_bar.GroupSettings : new GroupSettings(null);
            }
        }

        /// <summary>
        /// Gets or sets any object that the user keeps with the group.
        /// </summary>
        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
                Changed(false);
            }
        }

        /// <summary>
        /// Gets or sets whether the group shows in the bar.
        /// </summary>
        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                m_visible = value;
                Changed(true);
            }
        }

        /// <summary>
        /// Gets the bar the group is in, or null.
        /// </summary>
        internal UltraExplorerBar Bar
        {
            get
            {
                return m_bar;
            }
            set
            {
                m_bar = value;
            }
        }

        /// <summary>
        /// Gets the height of the header.
        /// </summary>
        internal int HeaderHeight
        {
            get
            {
                return m_bar != null ? m_bar.HeaderHeight : Control.DefaultFont.Height + UltraExplorerBar.HeaderTextSpace;
            }
        }

        /// <summary>
        /// Takes the group out of its bar and disposes its container.
        /// </summary>
        public void Dispose()
        {
            if ( m_bar != null )
            {
                m_bar.Groups.Remove(this);
            }
            if ( m_container != null )
            {
                m_container.Dispose();
                m_container = null;
            }
        }

        /// <summary>
        /// Gives the container the height from the settings, if they set one.
        /// </summary>
        internal void ApplyContainerHeight()
        {
            if ( m_container != null && m_settings.ContainerHeight > 0 )
            {
                m_container.Height = m_settings.ContainerHeight;
            }
        }

        /// <summary>
        /// Tells the bar to lay out again or only to repaint.
        /// </summary>
        private void Changed(bool layout)
        {
            if ( m_bar == null )
            {
                return;
            }
            if ( layout )
            {
                m_bar.PerformLayout();
            }
            m_bar.Invalidate();
        }
    }

    /// <summary>
    /// The groups of a bar, in the order they show from top to bottom.
    /// </summary>
    public class UltraExplorerBarGroupsCollection : IEnumerable<UltraExplorerBarGroup>
    {
        private readonly UltraExplorerBar m_bar;
        private readonly List<UltraExplorerBarGroup> m_groups = new List<UltraExplorerBarGroup>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UltraExplorerBarGroupsCollection"/> class.
        /// </summary>
        internal UltraExplorerBarGroupsCollection(UltraExplorerBar bar)
        {
            m_bar = bar;
        }

        /// <summary>
        /// Gets the number of groups.
        /// </summary>
        public int Count
        {
            get
            {
                return m_groups.Count;
            }
        }

        /// <summary>
        /// Gets the group at an index.
        /// </summary>
        public UltraExplorerBarGroup this[int index]
        {
            get
            {
                return m_groups[index];
            }
        }

        /// <summary>
        /// Adds groups at the end.
        /// </summary>
        public void AddRange(UltraExplorerBarGroup[] groups)
        {
            foreach (UltraExplorerBarGroup group in groups)
            {
                Take(group);
                m_groups.Add(group);
            }
            m_bar.OnGroupsChanged();
        }

        /// <summary>
        /// Inserts a group at an index.
        /// </summary>
        public void Insert(int index, UltraExplorerBarGroup group)
        {
            Take(group);
            m_groups.Insert(index, group);
            m_bar.OnGroupsChanged();
        }

        /// <summary>
        /// Removes a group; its container stays in the bar, hidden.
        /// </summary>
        public void Remove(UltraExplorerBarGroup group)
        {
            if ( m_groups.Remove(group) )
            {
                group.Bar = null;
                m_bar.OnGroupsChanged();
            }
        }

        /// <summary>
        /// Gets an enumerator over the groups.
        /// </summary>
        public IEnumerator<UltraExplorerBarGroup> GetEnumerator()
        {
            return m_groups.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator over the groups.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_groups.GetEnumerator();
        }

        /// <summary>
        /// Makes this bar the group's bar, taking it out of the bar it was in.
        /// </summary>
        private void Take(UltraExplorerBarGroup group)
        {
            if ( group.Bar != null )
            {
                group.Bar.Groups.Remove(group);
            }
            group.Bar = m_bar;
        }
    }
}
