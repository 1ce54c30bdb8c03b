/*
 * A WinForms control that hosts an Infragistics explorer bar with a fixed tools group, a default
 * templates group and one template group per folder name, created on demand and kept in
 * case-insensitive alphabetical order between them. Templates are routed to groups by their
 * resolved template types, with "system" and "user" mapped to the default list, and MovedNode
 * moves them between groups, removing groups that become empty. Layout requests from the lists,
 * from group expand and collapse and from moves all pass through RequestLayoutNeeded. A counter
 * and a pending flag there merge requests made during a move or during a layout dispatch into one.
 * The control is also its own draw filter, so it can paint a flat background in place of the bar's
 * default drawing.
 */
namespace Brimerel.MethodEditor.Framework.Editor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using Infragistics.Win;
    using Infragistics.Win.UltraWinExplorerBar;
    using Infragistics.Win.ThemedExplorer;
    using Brimerel.MethodEditor.Framework.Implementation;
    using Brimerel.MethodEditor.Link;

    /// <summary>
    /// This class shows the tools and templates in seperate UltraEtplorerBarGroups.
    /// It's composed of a fixed group at top for the tools and a set of dynamically created
    /// groups below it for templates. Each template group represents a folder-name. 
    /// </summary>
    public class ToolsAndTemplates : UserControl, IUIElementDrawFilter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsAndTemplates"/> class.
        /// </summary>
        public ToolsAndTemplates()
        {
            // The designer code builds the two untagged groups, Tools above Templates; wiring the
            // lists to this control is left to Initialize.
            InitializeComponent();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposeAlsoManagedStuff">Determins whether to dispose managed resources also</param>
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            // Checking the bar first makes a repeated call do nothing, because all five fields are
            // cleared together below.
            if ( UltraExplorerBarMain != null )
            {
                UltraExplorerBarMain.Dispose();
                ultraExplorerBarContainerControl1.Dispose();
                ultraExplorerBarContainerControl2.Dispose();

                Tools.Dispose();
                Templates.Dispose();

                UltraExplorerBarMain = null;
                ultraExplorerBarContainerControl1 = null;
                ultraExplorerBarContainerControl2 = null;
                Tools = null;
                Templates = null;
            }
        }

        #endregion Protected methods

        #region Protected properties

        /// <summary>
        /// Gets or sets the toolbox link.
        /// </summary>
        /// <value>The toolbox link.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Toolbox Toolbox
        {
            get
            {
                // The getter reads from the default template list, so the property keeps no state
                // of its own and returns whatever that list holds.
                return Templates.Toolbox;
            }
            set
            {
                Templates.Toolbox = value;
                ((ToolsBox)Tools).Toolbox = value;

                // The setter updates only the two designer lists; folder groups created earlier
                // keep the toolbox they copied in AddGroup.
                if ( null != Toolbox )
                {
                    EditorElements visible = Toolbox.InstrumentValues.Visible;

                    foreach (UltraExplorerBarGroup g in UltraExplorerBarMain.Groups)
                    {
                        // The fixed groups are recognised by which list their container holds, not
                        // by key or text, because they carry no Tag.
                        if ( g.Container.Controls.Contains(Tools) )
                        {
                            g.Visible = (visible & EditorElements.Palette) != 0;
                            // Appending "s" makes the string non-empty, so s[0] is valid even for
                            // an empty name; for example "tool" becomes "tools" and then "Tools".
                            String s = Templates.ToolName(Toolbox) + "s";
                            g.Text = Char.ToUpperInvariant(s[0]) + s.Substring(1);
                        }
                        if ( g.Container.Controls.Contains(Templates) )
                        {
                            g.Visible = (visible & EditorElements.Templates) != 0;
                            String s = Templates.TemplateName(Toolbox) + "s";
                            g.Text = Char.ToUpperInvariant(s[0]) + s.Substring(1);
                        }
                    }
                }
            }
        }

        #endregion Protected properties

        #region AutoSetToolsVisibility

        /// <summary>
        /// Hides the tools folder if no tools are in
        /// </summary>
        internal void AutoSetToolsVisibility()
        {
            // This method only ever hides the group and never shows it again. It returns early
            // when the palette flag already hides the group or when at least one tool exists. It
            // reads Toolbox, which must have been set.
            if ( 0 == (Toolbox.InstrumentValues.Visible & EditorElements.Palette) || Tools.Nodes.Count > 0  )
            {
                return;
            }
            foreach (UltraExplorerBarGroup g in UltraExplorerBarMain.Groups)
            {
                if ( g.Container.Controls.Contains(Tools) )
                {
                    g.Visible = false;
                    return;
                }
            }
        }

        #endregion AutoSetToolsVisibility

        #region AddTool

        /// <summary>
        /// Adds a tool to the tools.
        /// </summary>
        /// <param name="tool">The tool.</param>
        internal void AddTool(NodeInfo tool)
        {
            Tools.Nodes.Add(tool);
        }

        #endregion AddTool

        #region AddTemplate

        /// <summary>
        /// Adds a template.
        /// </summary>
        /// <param name="template">The template.</param>
        internal void AddTemplate(NodeInfo template)
        {
            // A template whose resolved type list is null is treated as having none.
            string[] groupNames = template.ResolvedTemplateType ?? new String[0];
            if ( groupNames.Length == 0 )
            {
                // A template with no types is filed under the empty name. FindFolder treats that
                // as an ordinary folder and creates a group tagged "" the first time. RemoveGroup
                // refuses "", so that group stays once created.
                this.AddTemplate(template, "");
            }
            // A template with several types is added to each of their folders, so one NodeInfo can
            // appear in several groups.
            foreach (String groupName in groupNames)
            {
                this.AddTemplate(template, groupName);
            }
        }

        /// <summary>
        /// Adds a template with an explicit group.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="groupName">Name of the group.</param>
        private void AddTemplate(NodeInfo template, string groupName)
        {
            // With create set, an unknown folder gets a new group; "system" and "user" resolve to
            // the default list.
            Templates toFolder = FindFolder(groupName, true);
            if ( null != toFolder && !toFolder.Nodes.Contains(template) )
            {
                toFolder.Nodes.Add(template);
                // After adding, the first other node in the folder with the same name, compared
                // case-insensitively, is removed, so a newer template replaces an older one of
                // that name. Breaking right after Remove stops the enumeration of the changed
                // collection.
                foreach (NodeInfo node in toFolder.Nodes)
                {
                    if ( !ReferenceEquals(node, template) && node.ResolvedName.Equals(template.ResolvedName, StringComparison.InvariantCultureIgnoreCase) )
                    {
                        toFolder.Nodes.Remove(node);
                        break;
                    }
                }
            }
        }

        #endregion AddTemplate

        #region Link2gui

        /// <summary>
        /// Counts the running operations during which layout requests are delayed.
        /// </summary>
        private int m_delayedLayoutNeededCount;

        /// <summary>
        /// Gets all used templates
        /// </summary>
        /// <returns></returns>
        internal List<NodeInfo> GetUsedTemplates()
        {
            // Each group is checked; the tools group's list is not a Templates and is skipped.
            // Only nodes wrapping an ITemplate are returned. The Contains check drops repeats,
            // since one template can sit in several folders.
            List<NodeInfo> result = new List<NodeInfo>();
            for ( int i = 0; i < UltraExplorerBarMain.Groups.Count; i++ )
            {
                // Index 0 expects every group container to hold one control, as both the designer
                // groups and those built by AddGroup do.
                Templates t = UltraExplorerBarMain.Groups[i].Container.Controls[0] as Templates;
                if ( t != null )
                {
                    foreach (NodeInfo wrap in t.Nodes)
                    {
                        if ( wrap.Node is ITemplate && !result.Contains(wrap) )
                        {
                            result.Add(wrap);
                        }
                    }
                }
            }
            return result;
        }

        #endregion Link2gui

        #region Initialize

        /// <summary>
        /// Initializes this.
        /// </summary>
        internal void Initialize()
        {
            ((ToolsBox)Tools).Initialize(this);
            // Both lists get this control as their owner before the styling is applied.
            Templates.Initialize(this);

            this.SetUiStyle();
        }

        /// <summary>
        /// Set up the appearence
        /// </summary>
        public void SetUiStyle()
        {
            // Copying BackColor into BackColor2 turns the hot-track header gradient into a single
            // colour. Registering this control as DrawFilter makes the bar consult
            // GetPhasesToFilter and DrawElement for each element.
            this.UltraExplorerBarMain.UseOsThemes = DefaultableBoolean.True;

            this.UltraExplorerBarMain.GroupSettings.AppearancesLarge.HeaderHotTrackAppearance.BackColor2 = this.UltraExplorerBarMain.GroupSettings.AppearancesLarge.HeaderHotTrackAppearance.BackColor;
            this.UltraExplorerBarMain.DrawFilter = this;
        }

        /// <summary>
        /// HAs to ask for every element that has to be drawn.
        /// </summary>
        /// <param name="drawPhase"></param>
        /// <param name="drawParams"></param>
        /// <returns></returns>
        public bool DrawElement(DrawPhase drawPhase, ref UIElementDrawParams drawParams)
        {
            // Returning true from a "before" phase tells the bar to skip its own drawing for that
            // phase; false lets it draw as usual.
            ExpansionButtonUIElement expansionButtonElement = drawParams.Element as ExpansionButtonUIElement;

            // In the back-colour phase only the bar itself is painted, by clearing it to this
            // control's BackColor; every other element keeps its default back colour.
            if ( drawPhase == Infragistics.Win.DrawPhase.BeforeDrawBackColor )
            {
                if ( drawParams.Element is UltraExplorerBarUIElement )
                {
                    drawParams.Graphics.Clear(BackColor);

                    return true;
                }
                return false;
            }
            // Elements other than expansion buttons that reach any other requested phase
            // (background image, focus) get true, which suppresses the default drawing.
            if (expansionButtonElement == null) return true;

            UltraExplorerBarGroup grp = expansionButtonElement.SelectableItem as UltraExplorerBarGroup;
            // A button not owned by a group is left undrawn, because true is returned.
            if (grp == null) return true;

            switch ( drawPhase )
            {
                case Infragistics.Win.DrawPhase.BeforeDrawElement:
                    // For a group keyed "procedure" nothing is drawn, yet true is still returned,
                    // so that group shows no button.
                    if ( grp.Key != "procedure" )
                    {
                        // Draw the expansion button using themes.
                        Rectangle rect = expansionButtonElement.RectInsideBorders;
                        Rectangle clipRect = expansionButtonElement.ClipRect;

                        // An expanded group shows the Close glyph and a collapsed one the Open
                        // glyph.
                        ExplorerButtonType buttonType = grp.Expanded ? ExplorerButtonType.Close : ExplorerButtonType.Open;
                        ExplorerButtonState buttonState = ExplorerButtonState.Normal;

                        // Adjust the button's state if the cursor is over it.
                        if ( grp.Enabled && UltraExplorerBarMain.RectangleToScreen(expansionButtonElement.Rect).Contains(Cursor.Position) )
                        {
                            // Hot needs an enabled group and the cursor inside the button's screen
                            // rectangle. Pressed is added only while the left mouse button is
                            // held, read from the static Control.MouseButtons.
                            buttonState |= ExplorerButtonState.Hot;

                            // Check the pressed state.
                            if ( (MouseButtons & MouseButtons.Left) != 0 )
                                buttonState |= ExplorerButtonState.Pressed;
                        }
                        XPThemes.Explorer.DrawButton(buttonType, buttonState, ref drawParams, rect, clipRect);
                    }
                    return true;
                case Infragistics.Win.DrawPhase.BeforeDrawImageBackground:
                    if ( drawParams.Element is UltraExplorerBarUIElement )
                    {
                        drawParams.Graphics.Clear(BackColor);

                        return true;
                    }
                    return false;
                // Suppressing the image phase removes the bar's own glyph from the button.
                // Returning false for the child-elements phase lets children draw normally.
                case Infragistics.Win.DrawPhase.BeforeDrawImage:
                    return true;
                case Infragistics.Win.DrawPhase.BeforeDrawChildElements:
                    return false;
                case Infragistics.Win.DrawPhase.AfterDrawFocus:
                    return true;
                default:
                    return false;
            }

        }

        /// <summary>
        /// Tells the UI that we are filtering drawing
        /// </summary>
        /// <param name="drawParams"></param>
        /// <returns></returns>
        public DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams)
        {
            // Expansion buttons are filtered in the image and child phases. All other elements are
            // filtered in the back-colour, background-image and after-focus phases, and
            // DrawElement answers for exactly these combinations.
            if ( drawParams.Element is ExpansionButtonUIElement )
            {
                return DrawPhase.BeforeDrawImageBackground | DrawPhase.BeforeDrawImage | DrawPhase.BeforeDrawChildElements;
            }
            return DrawPhase.BeforeDrawBackColor | DrawPhase.BeforeDrawImageBackground | DrawPhase.AfterDrawFocus;
        }

        /// <summary>
        /// Loads the nodes.
        /// </summary>
        internal void LoadNodes()
        {
            // Loading is delegated to the default template list, with this control passed as its
            // owner.
            Templates.LoadNodes(this);
        }

        /// <summary>
        /// Toggle visibiliyt. For repair
        /// </summary>
        internal void MakeVisible()
        {
            // Both assignments are needed: setting true alone on an already visible bar would
            // change nothing.
            UltraExplorerBarMain.Visible = false;
            UltraExplorerBarMain.Visible = true;
        }

        #region Group handling

        /// <summary>
        /// Adds a new group
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="insertAt"></param>
        /// <returns></returns>
        private Templates AddGroup(string groupName, int insertAt)
        {
            // The folder name is stored as Tag on the container, the list and the group.
            // FindFolder and RemoveGroup match on the group's Tag, and MovedNode reads the list's
            // Tag.
            UltraExplorerBarContainerControl g = new UltraExplorerBarContainerControl();
            g.Name = groupName;
            g.Tag = groupName;
            Templates tb = new Templates();
            tb.Tag = groupName;
            // Folder lists reject drops and hide their own grouping, unlike the default list set
            // up by the designer.
            tb.AllowDrop = false;
            tb.AllowTemplateDrop = false;
            tb.AutoSize = true;
            tb.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tb.Dock = DockStyle.Fill;
            tb.Location = new Point(0, 0);
            tb.Margin = new Padding(0);
            tb.MinimumSize = new Size(16, 16);
            tb.Name = groupName;
            tb.ShowGroups = false;
            tb.Size = new Size(173, 126);
            // The list's layout requests are routed into RequestLayoutNeeded; RemoveGroup detaches
            // this handler again.
            tb.LayoutNeeded += new HandledEventHandler(Templates_LayoutNeeded);
            // The new list copies the toolbox currently held by the default list.
            tb.Toolbox = Toolbox;
            g.Controls.Add(tb);
            g.Location = new Point(0, 0);
            g.Margin = new Padding(0);
            g.Name = "ultraExplorerBarContainerControl_" + groupName;
            g.Size = new Size(173, 126);
            UltraExplorerBarMain.Controls.Add(g);

            UltraExplorerBarGroup group = new UltraExplorerBarGroup();
            // The initial container height comes from the still empty list. AssignContainerSize
            // resizes it later during layout.
            group.Settings.ContainerHeight = tb.PreferredSize.Height;
            group.Text = groupName;
            group.Container = g;
            group.Tag = groupName;
            // FindFolder caps insertAt at Count - 1, so the last group stays last.
            UltraExplorerBarMain.Groups.Insert(insertAt, group);

            // The list is initialized only after it sits inside the bar and its group exists.
            tb.Initialize(this);

            return tb;
        }

        /// <summary>
        /// Finds the folder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <returns></returns>
        private Templates FindFolder(String name, bool create)
        {
            // These two names resolve to the default list whatever the create flag is.
            if ( name.Equals("system", StringComparison.InvariantCultureIgnoreCase) || name.Equals("user", StringComparison.InvariantCultureIgnoreCase) )
            {
                return Templates;
            }
            int insertAt = -1;
            for ( int i = 0; i < UltraExplorerBarMain.Groups.Count; i++ )
            {
                UltraExplorerBarGroup grp = UltraExplorerBarMain.Groups[i];
                String keyName = grp.Tag == null ? "" : grp.Tag.ToString();
                // Groups without a Tag, which are the two designer groups, are neither matched nor
                // used for ordering.
                if ( null == grp.Tag )
                {
                    continue;
                }
                if ( keyName.Equals(name, StringComparison.InvariantCultureIgnoreCase) )
                {
                    return grp.Container.Controls[0] as Templates;
                }
                // insertAt ends one past the last tagged group whose name sorts before the new
                // name. For example, with [Tools, alpha, gamma, Templates] and name "beta",
                // "alpha" gives 2 and "gamma" does not, so "beta" goes between them.
                if ( String.Compare(name, keyName, StringComparison.InvariantCultureIgnoreCase) > 0 )
                {
                    insertAt = i + 1;
                }
            }
            if ( !create )
            {
                return null;
            }
            // If no tagged group sorts before the name, the new group is placed just before the
            // last group. The first folder added to [Tools, Templates] therefore goes to index 1.
            if ( insertAt < 0 )
            {
                insertAt = UltraExplorerBarMain.Groups.Count - 1;
            }
            return AddGroup(name, Math.Min(insertAt, UltraExplorerBarMain.Groups.Count - 1));
        }

        /// <summary>
        /// Removes the named group, only if empty
        /// </summary>
        /// <param name="name">The group folder name</param>
        private void RemoveGroup(string name)
        {
            // The default list has no Tag, so MovedNode passes "" for it and it is never removed
            // here.
            if ( name == null || name == "" || name == "user" || name == "system" )
            {
                return;
            }
            for ( int i = 0; i < UltraExplorerBarMain.Groups.Count; i++ )
            {
                UltraExplorerBarGroup grp = UltraExplorerBarMain.Groups[i];
                String keyName = grp.Tag == null ? "" : grp.Tag.ToString();
                if ( String.Empty != keyName && keyName.Equals(name, StringComparison.InvariantCultureIgnoreCase) )
                {
                    // Only the first group with this tag is removed. The bar is refreshed before
                    // the handler is detached and the group is disposed.
                    UltraExplorerBarMain.Groups.Remove(grp);
                    UltraExplorerBarMain.Refresh();
                    //Reset event handler
                    try
                    {
                        // Errors while detaching the handler are ignored, so the group is still
                        // disposed afterwards.
                        UltraExplorerBarContainerControl g = grp.Container;
                        if ( null != g && g.Controls.Count > 0 )
                        {
                            Templates tb = g.Controls[0] as Templates;
                            if ( tb != null )
                            {
                                tb.LayoutNeeded -= new HandledEventHandler(Templates_LayoutNeeded);
                            }
                        }
                    }
                    catch
                    {

                    }
                    try
                    {
                        grp.Dispose();
                    }
                    catch ( Exception )
                    {

                    }
                    // Removing a group changes the bar's preferred height. Inside MovedNode this
                    // call only marks a layout as pending.
                    RequestLayoutNeeded();
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Call by Templates when moved one or hot-moved
        /// </summary>
        /// <param name="template"></param>
        /// <param name="removedGroups"></param>
        /// <param name="addedGroups"></param>
        internal void MovedNode(NodeInfo template, string[] removedGroups, string[] addedGroups)
        {
            try
            {
                // Raising the counter makes every RequestLayoutNeeded during the move only set the
                // pending flag; the finally block then sends at most one request.
                ++m_delayedLayoutNeededCount;
                if ( removedGroups != null )
                {
                    foreach (String removedGroup in removedGroups)
                    {
                        // Removals never create groups, so a folder that is not found is skipped.
                        // A folder is removed as soon as its last node leaves.
                        Templates g = this.FindFolder(removedGroup, false);
                        if ( g != null )
                        {
                            g.Nodes.Remove(template);
                            if ( g.Nodes.Count == 0 )
                            {
                                RemoveGroup((g.Tag ?? "").ToString());
                            }
                        }
                    }
                }
                if ( addedGroups != null )
                {
                    foreach (String addedGroup in addedGroups)
                    {
                        // Added folders are created when missing, in sorted position, through
                        // AddGroup.
                        Templates g = this.FindFolder(addedGroup, true);
                        if ( g != null )
                        {
                            g.Nodes.Add(template);
                        }
                    }
                }
                // Every folder the template resolves to after the move, including the default list
                // for "system" and "user", gets Update for that template.
                foreach (String groupName in template.ResolvedTemplateType ?? new String[0])
                {
                    Templates t = this.FindFolder(groupName, false);
                    if ( t != null )
                    {
                        t.Update(template);
                    }
                }
            }
            finally
            {
                --m_delayedLayoutNeededCount;
                // If an outer dispatch still holds the counter, RequestLayoutNeeded only sets the
                // flag again and the outer loop runs the layout.
                if ( this.m_delayedLayoutNeeded )
                {
                    RequestLayoutNeeded();
                }
            }
        }

        /// <summary>
        /// Collapsing a group changes the bar's preferred height; this handler is wired in
        /// InitializeComponent.
        /// </summary>
        private void UltraExplorerBarMain_GroupCollapsed(object sender, GroupEventArgs e)
        {
            RequestLayoutNeeded();
        }

        /// <summary>
        /// Expanding a group changes the bar's preferred height, so a layout is requested just as
        /// for collapsing.
        /// </summary>
        private void UltraExplorerBarMain_GroupExpanded(object sender, GroupEventArgs e)
        {
            RequestLayoutNeeded();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True, if the method call is originated by the framework</param>
        protected override void Dispose(bool disposing)
        {
            // Cleanup releases the bar and its lists before the designer container and the base
            // control are disposed.
            Cleanup(disposing);
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Sizing

        /// <summary>
        /// Gets the preferred size
        /// </summary>
        /// <param name="proposedSize"></param>
        /// <returns></returns>
        public override Size GetPreferredSize(Size proposedSize)
        {
            base.GetPreferredSize(proposedSize);

            // Width and height start at the bar's margins, which are 3 on each side in the
            // designer, giving 6 and 6.
            int w = UltraExplorerBarMain.Margins.Width;
            int h = UltraExplorerBarMain.Margins.Height;

            int groupCount = 0;
            int headerHeight = 0;

            if ( UltraExplorerBarMain.Groups.Count > 0 )
            {
                UltraExplorerBarGroup g = UltraExplorerBarMain.Groups[0];
                Type gType = typeof(UltraExplorerBarGroup);
                try
                {
                    BindingFlags bf = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.GetField;
                    // HeaderHeight is read by reflection from a non-public member of the first
                    // group. If that fails, headers add 0, and the first group's value is used for
                    // every group.
                    headerHeight = (int)gType.InvokeMember("HeaderHeight", bf, null, g, null);
                }
                catch
                {

                }
            }
            foreach (UltraExplorerBarGroup g in UltraExplorerBarMain.Groups)
            {
                if ( g.Visible )
                {
                    ++groupCount;
                    ToolsBox tb = null;
                    // Only a first child that is a ToolsBox adds content height. Any other child
                    // leaves tb null, so its group adds only its header.
                    if ( null != g.Container && g.Container.Controls.Count > 0 )
                    {
                        tb = g.Container.Controls[0] as ToolsBox;
                    }
                    h += headerHeight;
                    try
                    {
                        // reduce is the width the list cannot use: the bar margins, this control's
                        // padding and the group item-area margins, which are zero in the designer.
                        // With a proposed width of 200 and margins of 6, the list is measured at
                        // 194.
                        int reduce = UltraExplorerBarMain.Margins.Width + Padding.Horizontal;
                        reduce += g.SettingsResolved.ItemAreaInnerMargins.Width;
                        reduce += g.SettingsResolved.ItemAreaOuterMargins.Width;
                        Size tmp = new Size(Math.Max(0, proposedSize.Width - reduce), 0);
                        // Collapsed groups add only their header. The width grows to the widest
                        // list plus reduce.
                        if ( g.Expanded && tb != null )
                        {
                            Size prefSize = tb.GetPreferredSize(tmp);
                            h += prefSize.Height;
                            w = Math.Max(w, prefSize.Width + reduce);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            if ( groupCount > 0 )
            {
                // Groups are separated by n - 1 gaps. For example, margins 6, two visible groups
                // with header 24, one expanded list of 69 and spacing 5 give 6+24+24+69+5 = 128.
                h += (groupCount - 1) * UltraExplorerBarMain.GroupSpacing;
                h += Padding.Vertical; //too small if margin is passed into this instance
            }

            // The height never drops below the proposed height, so the control fills the height it
            // is offered.
            return new Size(w, Math.Max(h, proposedSize.Height));
        }

        /// <summary>
        /// Oversizes the container for a group
        /// </summary>
        /// <param name="g"></param>
        private void AssignContainerSize(UltraExplorerBarGroup g)
        {
            // Each container is set to its list's unconstrained preferred height and to this
            // control's current width minus the same reduce as in GetPreferredSize, floored at 0.
            ToolsBox tb = null;
            if ( null != g.Container && g.Container.Controls.Count > 0 )
            {
                tb = g.Container.Controls[0] as ToolsBox;
            }
            if ( null != tb )
            {
                try
                {
                    int reduce = UltraExplorerBarMain.Margins.Width + Padding.Horizontal;
                    reduce += g.SettingsResolved.ItemAreaInnerMargins.Width;
                    reduce += g.SettingsResolved.ItemAreaOuterMargins.Width;
                    Size s = tb.GetPreferredSize(Size.Empty);
                    s.Width = Math.Max(0, Width - reduce);
                    g.Container.Size = s;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Oversizes the containers for each group
        /// </summary>
        private void AssignContainerSizes()
        {
            foreach (UltraExplorerBarGroup g in UltraExplorerBarMain.Groups)
            {
                this.AssignContainerSize(g);
            }
        }

        /// <summary>
        /// Ensures proper sizing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLayout(LayoutEventArgs e)
        {
            // Containers are sized first, so the bar's layout in base.OnLayout arranges groups at
            // their new heights.
            this.AssignContainerSizes();
            base.OnLayout(e);
        }

        #endregion

        #region LayoutNeeded

        /// <summary>
        /// Fired when a layout event is needed
        /// </summary>
        public event HandledEventHandler LayoutNeeded;

        /// <summary>
        /// Layout requests from any template list are funnelled into the shared coalescing logic.
        /// </summary>
        void Templates_LayoutNeeded(object sender, EventArgs e)
        {
            RequestLayoutNeeded();
        }

        /// <summary>
        /// Set when trying to get layout. Tells the LayoutNeeded method to do it again in some point.
        /// </summary>
        private bool m_delayedLayoutNeeded;

        /// <summary>
        /// Requests a layout
        /// </summary>
        private void RequestLayoutNeeded()
        {
            // The flag is set first so that a request made while the counter is non-zero is
            // remembered. The loop runs only when no move or dispatch is active and repeats while
            // handlers or layouts raise new requests. Each of those only sets the flag again,
            // because the counter is held during dispatch.
            m_delayedLayoutNeeded = true;
            while ( m_delayedLayoutNeededCount == 0 && m_delayedLayoutNeeded )
            {
                try
                {
                    ++m_delayedLayoutNeededCount;
                    m_delayedLayoutNeeded = false;
                    // If a LayoutNeeded subscriber sets Handled, it takes over and none of the
                    // layout below is run.
                    HandledEventArgs e = new HandledEventArgs(false);
                    if ( LayoutNeeded != null )
                    {
                        LayoutNeeded(this, e);
                    }
                    if ( !e.Handled )
                    {
                        // Starting from this auto-sized control, the walk climbs while controls
                        // are auto-sized or a SplitterPanel. last ends as the nearest ancestor
                        // that is neither, or as the root if every ancestor qualifies. Laying out
                        // that ancestor lets a size change spread through the auto-sized chain.
                        Control last = null;
                        for ( Control ctl = this ; ctl.Parent != null ; ctl = ctl.Parent )
                        {
                            if ( !ctl.AutoSize && !(ctl is SplitterPanel) )
                            {
                                break;
                            }
                            last = ctl.Parent;
                        }
                        PerformLayout();
                        if ( last != null )
                        {
                            last.PerformLayout();
                        }
                    }
                }
                finally
                {
                    // The counter is lowered even when a handler throws; the exception then leaves
                    // the loop with the flag cleared.
                    --m_delayedLayoutNeededCount;
                }
            }
        }

        #endregion

        #region private auto generated

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The bar owns every group. Because the designer groups carry no Tag, FindFolder and
        /// RemoveGroup can tell them from folder groups.
        /// </summary>
        private UltraExplorerBar UltraExplorerBarMain;
        private UltraExplorerBarContainerControl ultraExplorerBarContainerControl1;
        private UltraExplorerBarContainerControl ultraExplorerBarContainerControl2;
        /// <summary>
        /// The fixed palette list; the Toolbox setter and Initialize cast it to ToolsBox.
        /// </summary>
        private ToolsBox Tools;
        /// <summary>
        /// The default template list, which also receives "system" and "user" templates and is the
        /// backing store of the Toolbox property.
        /// </summary>
        private Templates Templates;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Infragistics.Win.Appearance themelessAppearance = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarGroup ultraExplorerBarGroup1 = new Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarGroup();
            Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarGroup ultraExplorerBarGroup2 = new Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarGroup();
            this.ultraExplorerBarContainerControl1 = new Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarContainerControl();
            this.Tools = new global::Brimerel.MethodEditor.Framework.Editor.ToolsBox();
            this.ultraExplorerBarContainerControl2 = new Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarContainerControl();
            this.Templates = new global::Brimerel.MethodEditor.Framework.Editor.Templates();
            this.UltraExplorerBarMain = new Infragistics.Win.UltraWinExplorerBar.UltraExplorerBar();
            this.ultraExplorerBarContainerControl1.SuspendLayout();
            this.ultraExplorerBarContainerControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UltraExplorerBarMain)).BeginInit();
            this.UltraExplorerBarMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraExplorerBarContainerControl1
            // 
            this.ultraExplorerBarContainerControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ultraExplorerBarContainerControl1.Controls.Add(this.Tools);
            this.ultraExplorerBarContainerControl1.Location = new System.Drawing.Point(3, -57);
            this.ultraExplorerBarContainerControl1.Margin = new System.Windows.Forms.Padding(0);
            this.ultraExplorerBarContainerControl1.Name = "ultraExplorerBarContainerControl1";
            this.ultraExplorerBarContainerControl1.Size = new System.Drawing.Size(44, 69);
            this.ultraExplorerBarContainerControl1.TabIndex = 0;
            // 
            // Tools
            // 
            this.Tools.AutoSize = true;
            this.Tools.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Tools.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tools.Location = new System.Drawing.Point(0, 0);
            this.Tools.Margin = new System.Windows.Forms.Padding(0);
            this.Tools.MinimumSize = new System.Drawing.Size(16, 16);
            this.Tools.Name = "Tools";
            this.Tools.Size = new System.Drawing.Size(44, 69);
            this.Tools.TabIndex = 0;
            // 
            // ultraExplorerBarContainerControl2
            // 
            this.ultraExplorerBarContainerControl2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ultraExplorerBarContainerControl2.Controls.Add(this.Templates);
            this.ultraExplorerBarContainerControl2.Location = new System.Drawing.Point(3, 50);
            this.ultraExplorerBarContainerControl2.Margin = new System.Windows.Forms.Padding(0);
            this.ultraExplorerBarContainerControl2.Name = "ultraExplorerBarContainerControl2";
            this.ultraExplorerBarContainerControl2.Size = new System.Drawing.Size(44, 50);
            this.ultraExplorerBarContainerControl2.TabIndex = 1;
            // 
            // Templates
            // 
            this.Templates.AllowDrop = true;
            this.Templates.AllowTemplateDrop = true;
            this.Templates.AutoSize = true;
            this.Templates.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Templates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Templates.Location = new System.Drawing.Point(0, 0);
            this.Templates.Margin = new System.Windows.Forms.Padding(0);
            this.Templates.MinimumSize = new System.Drawing.Size(16, 16);
            this.Templates.Name = "Templates";
            this.Templates.ShowGroups = true;
            this.Templates.Size = new System.Drawing.Size(44, 50);
            this.Templates.TabIndex = 0;
            // 
            // UltraExplorerBarMain
            // 
            this.UltraExplorerBarMain.AnimationEnabled = false;
            themelessAppearance.BackColor = System.Drawing.Color.White;
            themelessAppearance.BackColor2 = System.Drawing.Color.White;
            this.UltraExplorerBarMain.Appearance = themelessAppearance;
            this.UltraExplorerBarMain.ColumnSpacing = 0;
            this.UltraExplorerBarMain.Controls.Add(this.ultraExplorerBarContainerControl1);
            this.UltraExplorerBarMain.Controls.Add(this.ultraExplorerBarContainerControl2);
            this.UltraExplorerBarMain.Dock = System.Windows.Forms.DockStyle.Fill;
            ultraExplorerBarGroup1.Container = this.ultraExplorerBarContainerControl1;
            ultraExplorerBarGroup1.Settings.ContainerHeight = 69;
            ultraExplorerBarGroup1.Text = "Tools";
            ultraExplorerBarGroup2.Container = this.ultraExplorerBarContainerControl2;
            ultraExplorerBarGroup2.Settings.ContainerHeight = 50;
            ultraExplorerBarGroup2.Text = "Templates";
            this.UltraExplorerBarMain.Groups.AddRange(new Infragistics.Win.UltraWinExplorerBar.UltraExplorerBarGroup[] {
            ultraExplorerBarGroup1,
            ultraExplorerBarGroup2});
            this.UltraExplorerBarMain.GroupSettings.ItemAreaInnerMargins.Bottom = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaInnerMargins.Left = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaInnerMargins.Right = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaInnerMargins.Top = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaOuterMargins.Bottom = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaOuterMargins.Left = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaOuterMargins.Right = 0;
            this.UltraExplorerBarMain.GroupSettings.ItemAreaOuterMargins.Top = 0;
            this.UltraExplorerBarMain.GroupSettings.ShowToolTips = Infragistics.Win.DefaultableBoolean.False;
            this.UltraExplorerBarMain.GroupSettings.Style = Infragistics.Win.UltraWinExplorerBar.GroupStyle.Sidebar;
            this.UltraExplorerBarMain.ItemSettings.Indent = 0;
            this.UltraExplorerBarMain.Location = new System.Drawing.Point(0, 0);
            this.UltraExplorerBarMain.Margin = new System.Windows.Forms.Padding(0);
            this.UltraExplorerBarMain.Margins.Bottom = 3;
            this.UltraExplorerBarMain.Margins.Left = 3;
            this.UltraExplorerBarMain.Margins.Right = 3;
            this.UltraExplorerBarMain.Margins.Top = 3;
            this.UltraExplorerBarMain.MinimumSize = new System.Drawing.Size(50, 0);
            this.UltraExplorerBarMain.Name = "UltraExplorerBarMain";
            this.UltraExplorerBarMain.NavigationCurrentGroupAreaMinHeight = 10;
            this.UltraExplorerBarMain.Scrollbars = Infragistics.Win.UltraWinExplorerBar.ScrollbarStyle.Automatic;
            this.UltraExplorerBarMain.ShowDefaultContextMenu = false;
            this.UltraExplorerBarMain.Size = new System.Drawing.Size(50, 100);
            this.UltraExplorerBarMain.TabIndex = 0;
            this.UltraExplorerBarMain.GroupExpanded += new Infragistics.Win.UltraWinExplorerBar.GroupExpandedEventHandler(this.UltraExplorerBarMain_GroupExpanded);
            this.UltraExplorerBarMain.GroupCollapsed += new Infragistics.Win.UltraWinExplorerBar.GroupCollapsedEventHandler(this.UltraExplorerBarMain_GroupCollapsed);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.UltraExplorerBarMain);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(2, 100);
            this.Name = "ToolsAndTemplates";
            this.Size = new System.Drawing.Size(2, 100);
            this.ultraExplorerBarContainerControl1.ResumeLayout(false);
            this.ultraExplorerBarContainerControl1.PerformLayout();
            this.ultraExplorerBarContainerControl2.ResumeLayout(false);
            this.ultraExplorerBarContainerControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UltraExplorerBarMain)).EndInit();
            this.UltraExplorerBarMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }
}
