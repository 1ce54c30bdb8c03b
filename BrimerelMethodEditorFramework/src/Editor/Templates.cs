using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Editor
{
	/// <summary>
	/// Default control to use a specific set of templates (ToolStrip or tools)
	/// </summary>
	public class Templates : ToolsBox
	{
		private ListView m_listView;
		private string m_template;
		private string m_userPath;
		private string m_systemPath;
		private IContainer components;
		private ContextMenuStrip ContextMenuStripListView;
		private ToolStripMenuItem ToolStripMenuItemDelete;
		private ToolStripMenuItem ToolStripMenuItemChange;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Templates()
		{
			InitializeComponent();

			// We are a container that is allowing template drop
			m_listView = GetListView();
			m_listView.DragDrop += ListViewMain_DragDrop;
			m_listView.DragOver += ListViewMain_DragOver;

			// Handle rename, delete
			m_listView.KeyDown += ListViewMain_KeyDown;

			// Setup the context menu
			m_listView.SelectedIndexChanged += ListViewMain_SelectedIndexChanged;
			m_listView.ContextMenuStrip = ContextMenuStripListView;
		}

		/// <summary>
		/// Get or set the toolbox
		/// </summary>
		internal override Implementation.Toolbox Toolbox
		{
			get
			{
				return base.Toolbox;
			}
			set 
			{
				base.Toolbox = value;
				if (value != null)
				{
					// Name and paths are cached once per toolbox; the menu texts use the template
					// name, e.g. "Delete this template" by default.
					m_template = TemplateName(Toolbox);
					m_userPath = UserPath(value);
					m_systemPath = SystemPath(value);
					ToolStripMenuItemDelete.Text = "Delete this " + m_template;
					ToolStripMenuItemChange.Text = "Change this " + m_template;
				}
			}
		}

		private void ChangeTemplate(NodeInfo template)
		{
			if (template == null)
				return;

			ToolAddForm formAdd = new ToolAddForm();
			formAdd.Toolbox = Toolbox;
			formAdd.TemplateDescription = m_template;
			formAdd.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			formAdd.Text = "Change " + m_template + " " + template.ResolvedName;
			formAdd.Node = (ITemplate)template.Node;

			// How is this different from what it is
			string old = TemplateConverter.ToString(template.ResolvedTemplateType);

			// See if OK
			if (formAdd.ShowDialog(this) == DialogResult.OK)
			{
				string[] oldDest, newDest;
				// The old type is captured as a string before the dialog runs, because the dialog
				// can change the node's ResolvedTemplateType in place; Changed then reports which
				// destinations were left and which were entered.
				TemplateConverter.Changed(old, template.ResolvedTemplateType, out oldDest, out newDest);
				ToolsAndTemplatesMaster.MovedNode(template, oldDest, newDest);
				WriteNodes();
			}
		}

		private void ListViewMain_DragOver(object sender, DragEventArgs e)
		{
			if (Nodes == null)
				return;

			bool hit = false;

			// If not a tool and the source data is a node, let's see if we can accept it
			if ((Toolbox.InstrumentValues.Properties & ToolbarProperties.ToolStripMask) != 0)
			{
				try
				{
					// Get the incoming node
					ITemplate node = e.Data.GetData(typeof(ITemplate)) as ITemplate;
					if (node == null)
					{
						// Falls back to text data so that a serialized template dragged from
						// elsewhere can also be dropped; null or unparsable text simply throws and
						// is ignored by the catch.
						string data = e.Data.GetData(DataFormats.UnicodeText) as string;
						node = Toolbox.SerializeToolbox.Deserialize(System.Text.Encoding.UTF8.GetBytes(data)) as ITemplate;
					}

					// If this is a template and it is also a group
					if (node != null)
						hit = (node.TemplateType == null && node.Children.Count > 0);
				}
				catch
				{
				}
			}
			if (hit)
				e.Effect = DragDropEffects.Copy & e.AllowedEffect;
			else
				e.Effect = DragDropEffects.None;
		}	

		private void ListViewMain_DragDrop(object sender, DragEventArgs e)
		{
			if (Nodes == null)
				return;

			// Ignore the data if it can't be a RootNodeList
			ITemplate node = null;
			try
			{
				// Get the info
				node = e.Data.GetData(typeof(ITemplate)) as ITemplate;
				if (node == null)
				{
					string data = e.Data.GetData(DataFormats.UnicodeText) as string;
					node = Toolbox.SerializeToolbox.Deserialize(System.Text.Encoding.UTF8.GetBytes(data)) as ITemplate;
				}

				if (node != null)
				{
					// Make sure it is a group
					if (node.TemplateType != null || node.Children.Count == 0)
						node = null;
				}
			}
			catch
			{
			}
			if (node != null)
			{
				ToolAddForm formAdd = new ToolAddForm();
				formAdd.Toolbox = Toolbox;
				formAdd.TemplateDescription = m_template;
				formAdd.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				formAdd.Text = "Add a " + node.PublicName + " as a " + m_template;
				// The dialog edits a clone so the dragged source node is never changed; the clone
				// is disposed if the user cancels.
				formAdd.Node = (ITemplate)((ICloneable)node).Clone();

				// See if OK
				if (formAdd.ShowDialog(this) == DialogResult.OK)
				{
					// An empty old destination list registers the clone as new under the type
					// chosen in the dialog.
					ToolsAndTemplatesMaster.MovedNode(new NodeInfo(formAdd.Node), new string[] {}, formAdd.Node.TemplateType);
					WriteNodes();
				}
				else
					formAdd.Node.Dispose();
			}
		}

		private void ContextMenuStripListView_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == ToolStripMenuItemChange)
			{
				ListViewItem item = ToolStripMenuItemChange.Tag as ListViewItem;
				if (item != null)
					ChangeTemplate(item.Tag as NodeInfo);
			}
			if (e.ClickedItem == ToolStripMenuItemDelete)
			{
				ListViewItem item = ToolStripMenuItemDelete.Tag as ListViewItem;
				if (item != null)
				{
					NodeInfo nodeInfo = item.Tag as NodeInfo;
					if (nodeInfo != null)
					{
						// Deleting is a move from the current destinations to none; WriteNodes
						// then removes its file because it no longer appears among the used
						// templates.
						ToolsAndTemplatesMaster.MovedNode(nodeInfo, nodeInfo.ResolvedTemplateType, new string[] {});
						WriteNodes();
					}
				}
			}
		}

		private void ListViewMain_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == (Keys.F10 | Keys.Shift))
			{
				ListViewItem lvItem = null;
				// Shift+F10 opens the context menu under whichever item a visible command is
				// tagged with; with nothing tagged the key is still swallowed but no menu appears.
				foreach (ToolStripItem tsItem in ContextMenuStripListView.Items)
				{
					if (tsItem.Tag != null)
					{
						lvItem = tsItem.Tag as ListViewItem;
						if (lvItem != null)
							break;
					}
				}
				if (lvItem != null)
					ContextMenuStripListView.Show(m_listView, lvItem.Bounds.Left, lvItem.Bounds.Bottom);
				e.Handled = true;
			}
		}

		private void ListViewMain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Hide the context menu items
			ToolStripMenuItemDelete.Visible = false;
			ToolStripMenuItemChange.Visible = false;
			// The menu items carry the selected ListViewItem in Tag; clearing it here keeps a
			// stale item from being acted on after the selection moves.
			ToolStripMenuItemDelete.Tag = null;
			ToolStripMenuItemChange.Tag = null;

			// Select the item
			if (m_listView.SelectedIndices.Count > 0)
			{
				int index = m_listView.SelectedIndices[0];
				ListViewItem item = null;
				for (int i = 0; i < m_listView.Items.Count; i++)
				{
					// Looks up the item whose Index matches the selected index rather than
					// indexing Items directly, so the match relies on ListViewItem.Index.
					if (m_listView.Items[i].Index == index)
					{
						item = m_listView.Items[i];
						break;
					}
				}
				if (item != null)
				{
					NodeInfo nodeInfo = item.Tag as NodeInfo;

					// Do not manipulate system nodes of no destination
					string[] templateType = nodeInfo.ResolvedTemplateType;
					// Nodes without a resolved destination or not marked Changeable get neither
					// menu entry; both were hidden and untagged above.
					if (templateType != null && nodeInfo.Changeable)
					{
						// A node that is not an ITemplate is treated like one with no file, i.e.
						// as a user node.
						string filename = nodeInfo.Node is ITemplate ? ((ITemplate)nodeInfo.Node).Filename : "";
						if (filename == null)
							filename = "";

						// Sigh, if no filename it is a user node, otherwise
						// (User can not change his own, system nodes are read-only (can't happen here))
						ToolStripMenuItemChange.Visible = filename == "" || 
							filename.StartsWith(m_userPath, StringComparison.InvariantCultureIgnoreCase);
						ToolStripMenuItemChange.Tag = item;

						// A user node can always be deleted
						if (filename == "" || filename.StartsWith(m_userPath, StringComparison.InvariantCultureIgnoreCase))
							if (templateType.Length == 0 || (templateType.Length == 1 && templateType[0] == "user"))
							{
								ToolStripMenuItemDelete.Visible = true;
								ToolStripMenuItemDelete.Tag = item;
							}
					}
				}
			}
		}

		/// <summary>
		/// Update the complete tools display
		/// </summary>
		/// <param name="template">Null or the template that has changed</param>
		internal void Update(NodeInfo template)
		{
			// We are going to update the image list and then the tools
			foreach (ListViewItem item in m_listView.Items)
			{
				if (item.Tag == template)
					Update(item);
			}
		}

		/// <summary>
		/// Update one item
		/// </summary>
		/// <param name="item">The item to update</param>
		protected override void Update(ListViewItem item)
		{
			// Make sure it's what we think it is
			NodeInfo nodeInfo = item.Tag as NodeInfo;
			if (nodeInfo == null)
			{
				base.Update(item);
				return;
			}

			// Remove current image
			RemoveItemImage(item);

			// Tool Strip
			item.Text = nodeInfo.ResolvedName;
			item.ToolTipText = nodeInfo.ResolvedDescription;

			// Set group
			bool isSystem = false;
			// A node goes into the System group if any of its resolved types is "system",
			// otherwise into User; groups are matched by their Tag text.
			string[] templateType = nodeInfo.ResolvedTemplateType;
			if (templateType != null)
			{
				foreach (string sType in templateType)
				{
					if (sType == "system")
					{
						isSystem = true;
						break;
					}
				}
			}
			string destination = isSystem ? "System" : "User";
			foreach (ListViewGroup group in m_listView.Groups)
			{
				// Every group is expected to carry a non-null Tag.
				if (group.Tag.ToString() == destination)
				{
					item.Group = group;
					break;
				}
			}

			// Insert cached image
			AddItemImage(item, nodeInfo.ResolvedIcon);
		}

		/// <summary>
		/// Paint the node into a bitmap for drag/drop
		/// </summary>
		/// <param name="node">node to draw</param>
		/// <returns>The bitmap of the node</returns>
		protected override Bitmap PaintForDragging(IActivityNode node)
		{
			// Allow us to be as big as we need to be
			node.Layout(new Position());

			// Create the bitmap
			Bitmap bmap = new Bitmap((int)(node.Bounds.Right + 0.5m), (int)(node.Bounds.Bottom + 0.5m));
			using (var gfx = Graphics.FromImage(bmap))
			{
				// Clear it
				gfx.Clear(Color.Transparent);
				gfx.CompositingMode = CompositingMode.SourceOver;
				gfx.TextRenderingHint = PaintToolbox.ResolveHint(gfx.TextRenderingHint);
				gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
				gfx.PixelOffsetMode = PixelOffsetMode.HighQuality;
				gfx.SmoothingMode = SmoothingMode.HighQuality;
				gfx.CompositingQuality = CompositingQuality.HighQuality;

				// Create region with graphics
				using (Brush brush = new SolidBrush(Color.Transparent))
				{
					Rectangle rectangle = new Rectangle(Point.Empty, bmap.Size);
					using (Region region = new Region(rectangle))
					{
						NodeSketch.PerformPaint(rectangle, gfx, node, region, brush, 1.0m, false);
					}
				}
			}
			return bmap;
		}

		/// <summary>
		/// Get or set whether we should display the system/user tools differently
		/// </summary>
		public bool ShowGroups
		{
			get
			{
				return m_listView.ShowGroups;
			}
			set
			{
				m_listView.ShowGroups = value;
			}
		}

		/// <summary>
		/// Get or set whether we should be able to accept template drops
		/// </summary>
		public bool AllowTemplateDrop
		{
			get
			{
				return m_listView.AllowDrop;
			}
			set
			{
				m_listView.AllowDrop = value;
			}
		}

		/// <summary>
		/// Load and add the specified node
		/// </summary>
		/// <param name="name">The node name</param>
		/// <param name="master">The tools master</param>
		private static void LoadNode(string name, ToolsAndTemplates master)
		{
			try
			{
				// Load the entire thing
				byte[] data = File.ReadAllBytes(name);

				// See if this is what we are interested in
				ITemplate node = master.Toolbox.SerializeToolbox.Deserialize(data) as ITemplate;
				if (node != null)
				{
					// The full path is recorded so later code can tell user files from system
					// files by prefix.
					node.Filename = name;
					master.AddTemplate(new NodeInfo(node));
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Load all the nodes into the passed in ToolsMaster using the specified template type
		/// </summary>
		/// <param name="master">The master</param>
		public static void LoadNodes(ToolsAndTemplates master)
		{
			// Get the template name
			string templateType = TemplateName(master.Toolbox);

			// Get the two lists
			string[] lists = new string[] { SystemPath(master.Toolbox), UserPath(master.Toolbox) };

			// Load the usual ones first
			foreach (string list in lists)
			{
				try
				{
					// Does the directory exist
					if (Directory.Exists(list))
					{
						// Set the user directory
						DirectoryInfo folder = new DirectoryInfo(list);

						// Load all toolstrips
						foreach (FileInfo fileInfo in folder.GetFiles("*." + templateType))
						{
							// Each file is loaded on its own, so one unreadable or foreign file
							// does not stop the rest.
							LoadNode(fileInfo.FullName, master);		
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Write the passed in node to disk
		/// </summary>
		/// <param name="node">The node to write</param>
		/// <param name="name">The full pathname to write to</param>
		private void WriteNode(IActivityNode node, string name, IToolbox toolbox)
		{
			// We can only write templates
			ITemplate template = node as ITemplate;
			if (template != null)
			{
				// Officially a safe call
				try
				{
					byte[] saveData = toolbox.SerializeToolbox.Serialize(template);
					File.WriteAllBytes(name, saveData);
					// Filename is set only after the write succeeds, so a failed save leaves the
					// template looking unsaved and it is picked up again on the next WriteNodes.
					template.Filename = name;
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, "Could not save the " + m_template + " to " + name + ":\n" + ex.Message,
						"Error saving " + m_template, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Rewrites the whole user folder: every "*.&lt;template&gt;" file is deleted first, then
		/// each changeable user template is saved again as ME1, ME2, ... in the order
		/// GetUsedTemplates returns them. A template deleted from the master therefore loses its
		/// file, and file names are not stable between saves.
		/// </summary>
		internal void WriteNodes(ToolsAndTemplates master)
		{
			// Make sure that we don't have files for templates
			// that now do not show up
			try
			{
				// Set the user directory
				DirectoryInfo folder = new DirectoryInfo(m_userPath);

				// Load all toolstrips
				foreach (FileInfo fileInfo in folder.GetFiles("*." + m_template))
					fileInfo.Delete();
			}
			catch
			{
			}

			// Write the user toolstrips (only ToolStrips we have loaded or modified)
			int nextNumber = 1;
			foreach (NodeInfo nodeInfo in master.GetUsedTemplates())
			{
				// We can only act on this if it was from the
				// user directory or it is a user template
				if (nodeInfo.Changeable)
				{
					ITemplate template = nodeInfo.Node as ITemplate;
					// A null Filename marks a template created in this session; it is written
					// along with those loaded from the user folder, so system files are never
					// rewritten.
					if (template.Filename == null || template.Filename.StartsWith(m_userPath, StringComparison.InvariantCultureIgnoreCase))
					{
						// Numbering only counts templates actually written, so the names stay
						// gapless, e.g. three user templates become ME1, ME2 and ME3.
						WriteNode(template, Path.Combine(m_userPath, "ME") + nextNumber + "." + m_template, master.Toolbox);
						nextNumber++;
					}
				}
			}
		}

		/// <summary>
		/// Write the user templates to disk
		/// </summary>
		private void WriteNodes()
		{
			WriteNodes(ToolsAndTemplatesMaster);
		}

		/// <summary>
		/// Get the template type to use
		/// </summary>
		/// <param name="toolbox">The toolbox</param>
		/// <returns>The template type</returns>
		internal static string TemplateName(IToolbox toolbox)
		{
			try
			{
				string templateName = "";
				// If we are the ToolStrip editor...
				if (toolbox != null)
					templateName = (toolbox.InstrumentValues.TemplateName ?? "").Trim();

				// Use default
				if (templateName == "")
					templateName = "template";
				return templateName;
			}
			catch
			{
				// Any failure gives null, which callers use unchecked as an extension and path
				// part.
				return null;
			}
		}

		/// <summary>
		/// Get the tool name to use
		/// </summary>
		/// <param name="toolbox">The toolbox</param>
		/// <returns>The tool name</returns>
		internal static string ToolName(IToolbox toolbox)
		{
			try
			{
				string templateName = "";
				// If we are the ToolStrip editor...
				if (toolbox != null)
					templateName = (toolbox.InstrumentValues.ToolsName ?? "").Trim();

				// Use default
				if (templateName == "")
					templateName = "tool";
				return templateName;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the system path
		/// </summary>
		/// <param name="toolbox">The toolbox</param>
		/// <returns>The system path</returns>
		internal static string SystemPath(IToolbox toolbox)
		{
			try
			{
				string systemPath = "";

				// Set the system directory
				if (toolbox != null)
					systemPath = (toolbox.InstrumentValues.SystemTemplatePath ?? "").Trim();

				// If not there, try from the install directory
				if (systemPath == "")
				{
					Type type = toolbox.InstrumentValues.GetType();
					systemPath = Path.GetDirectoryName(type.Assembly.Location);
				}
				// Returns null when the folder does not exist; it is never created.
				if (!Directory.Exists(systemPath))
					return null;

				// Return it
				return systemPath;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the user path
		/// </summary>
		/// <param name="toolbox">The toolbox</param>
		/// <returns>The user path</returns>
		internal static string UserPath(IToolbox toolbox)
		{
			try
			{
				string userPath = "";

				// Set the user directory
				if (toolbox != null)
					userPath = (toolbox.InstrumentValues.UserTemplatePath ?? "").Trim();

				// If not there, try the shared documents
				if (userPath == "")
				{
					// Use the shared documents and ensure directory is there
					userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
					userPath = Path.Combine(userPath, "Brimerel");
					userPath = Path.Combine(userPath, toolbox.InstrumentValues.InstrumentNameUi);
					userPath = Path.Combine(userPath, TemplateName(toolbox) + "s");
				}
				if (!Directory.Exists(userPath))
				{
					// The user folder is created on demand with IoSecurity.FolderSecurity; any
					// failure yields null.
					if (Directory.CreateDirectory(userPath, IoSecurity.FolderSecurity) == null)
						return null;
				}

				// Return it
				return userPath;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Cleans up as required
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Initializes the component
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ContextMenuStripListView = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ToolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItemChange = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextMenuStripListView.SuspendLayout();
			this.SuspendLayout();
			// 
			// ContextMenuStripListView
			// 
			this.ContextMenuStripListView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemDelete,
            this.ToolStripMenuItemChange});
			this.ContextMenuStripListView.Name = "ContextMenuStripListView";
			this.ContextMenuStripListView.ShowImageMargin = false;
			this.ContextMenuStripListView.Size = new System.Drawing.Size(163, 48);
			this.ContextMenuStripListView.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ContextMenuStripListView_ItemClicked);
			// 
			// ToolStripMenuItemDelete
			// 
			this.ToolStripMenuItemDelete.Name = "ToolStripMenuItemDelete";
			this.ToolStripMenuItemDelete.Size = new System.Drawing.Size(162, 22);
			this.ToolStripMenuItemDelete.Text = "Delete this template";
			// 
			// ToolStripMenuItemChange
			// 
			this.ToolStripMenuItemChange.Name = "ToolStripMenuItemChange";
			this.ToolStripMenuItemChange.Size = new System.Drawing.Size(162, 22);
			this.ToolStripMenuItemChange.Text = "Change this template";
			// 
			// Templates
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Name = "Templates";
			this.Size = new System.Drawing.Size(65535, 65535);
			this.ContextMenuStripListView.ResumeLayout(false);
			this.ResumeLayout(false);

		}

	}
}
