/*
 * A dialog that lets the user pick one tune-file entry from a tree whose nodes are moved in from a
 * caller's root node. The caller must call TakeFromRootNode before showing the form. Nodes whose
 * Tag is an ITuneInformationReference are the pickable leaves, and every other node is a branch.
 * Pressing Enter on a leaf, or clicking a leaf's label, stores it in SelectedItem and raises
 * FileOk. The form closes with OK only if no FileOk handler cancels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Tunefiles
{
    /// <summary>
    /// File Chooser for from the system preselected files.
    /// </summary>
    public class PreselectedTuneFileChooser : Form
    {
        private IContainer components;
        private TreeView TreeViewMain;

        /// <summary>
        /// Constructor
        /// </summary>
        public PreselectedTuneFileChooser()
        {
            InitializeComponent();
            // Starts as Cancel so that closing by Escape or by the window button reports Cancel;
            // only an accepted selection switches it to OK.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Walks the subtree recursively, giving leaves fontNode and branches fontBranch;
        /// TakeFromRootNode passes italic for branches and regular for leaves.
        /// </summary>
        private void SetBranchAppearance(TreeNode node, Font fontBranch, Font fontNode)
        {
            if (node.Tag is ITuneInformationReference)
            {
                node.NodeFont = fontNode;
            }
            else
            {
                node.NodeFont = fontBranch;
            }
            foreach (TreeNode childs in node.Nodes)
            {
                this.SetBranchAppearance(childs, fontBranch, fontNode);
            }
        }

        /// <summary>
        /// Take the sub nodes from the root node add as node of
        /// TreeViewMain.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="selectedNode"></param>
        internal void TakeFromRootNode(TreeNode node, TreeNode selectedNode)
        {
            this.SelectedItem = null;
            // The children are copied out and cleared from the source node before AddRange,
            // because WinForms rejects a node that still belongs to another collection; afterwards
            // the source node is left empty.
            List<TreeNode> listChildNodes = new List<TreeNode>(node.Nodes.Cast<TreeNode>());
            node.Nodes.Clear();

            this.TreeViewMain.Nodes.AddRange(listChildNodes.ToArray());
            // If the selected node is a branch, the as-cast leaves SelectedItem null.
            if (selectedNode != null)
            {
                TreeViewMain.SelectedNode = selectedNode;
                this.SelectedItem = selectedNode.Tag as ITuneInformationReference;

            }
            // GetNodeCount(false) counts only top-level nodes, so this is true exactly when the
            // source node had no children. The placeholder node added here has no Tag, so neither
            // Enter nor a click can select it.
            if (this.TreeViewMain.GetNodeCount(false) == 0)
            {
                this.TreeViewMain.ShowLines = false;
                this.TreeViewMain.ShowNodeToolTips = false;
                this.TreeViewMain.ShowPlusMinus = false;
                this.TreeViewMain.ShowRootLines = false;
                this.TreeViewMain.Nodes.Add("No selectable tunesfiles are present.");

            }
            else
            {
                Font fontRegular = new Font(this.Font, FontStyle.Regular);
                Font fontItalic = new Font(this.Font, FontStyle.Italic);

                // Fonts are applied only to the moved nodes and their descendants, never to the
                // placeholder.
                foreach (TreeNode childs in listChildNodes)
                {
                    this.SetBranchAppearance(childs, fontItalic, fontRegular);
                }
            }
        }

        /// <summary>
        /// returns the selected item, null if nothing or a branch is selected
        /// </summary>
        internal ITuneInformationReference SelectedItem { get; private set; }

        /// <summary>
        /// fired, once a valid selection is from the user
        /// </summary>
        internal event CancelEventHandler FileOk;

        /// <summary>
        /// Handlers share one CancelEventArgs that starts uncancelled, so any handler can veto by
        /// setting Cancel; with no subscribers the selection is accepted.
        /// </summary>
        private bool IsFileOk()
        {
            CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
            if (this.FileOk != null)
            {
                this.FileOk(this, cancelEventArgs);
            }


            return !cancelEventArgs.Cancel;
        }

        /// <summary>
        /// process key
        /// </summary>
        /// <param name="keyData">key</param>
        /// <returns>as bass class</returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // SelectedItem is set before FileOk is raised so handlers can inspect it. A vetoed
            // selection keeps the form open, but SelectedItem still holds the rejected item and
            // the key is consumed. On a branch or with no selection, the key falls through to the
            // base class.
            if (((Keys.Return == keyData) || (Keys.Return == keyData)))
            {
                TreeNode node = this.TreeViewMain.SelectedNode;

                if (node != null)
                {
                    ITuneInformationReference validNode = node.Tag as ITuneInformationReference;

                    if (validNode != null)
                    {
                        this.SelectedItem = validNode;

                        if (IsFileOk())
                        {

                            this.DialogResult = DialogResult.OK;
                            this.Close();
                        }
                        return true;
                    }
                }
            }
            // Closes with the Cancel result set in the constructor.
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }


        /// <summary>
        /// it there was a valid click, then try to set the valid selection
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event argument</param>
        private void TreeViewMain_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Accepting only hits on the label means clicks on the expand glyph, the indent or
            // empty row space do not pick a node; the veto flow then matches the Enter key.
            TreeViewHitTestInfo info = this.TreeViewMain.HitTest(e.Location);

            if (info.Node != null &&
                (info.Location & TreeViewHitTestLocations.Label) != 0)
            {
                ITuneInformationReference validNode = info.Node.Tag as ITuneInformationReference;

                if (validNode != null)
                {
                    this.SelectedItem = validNode;

                    if (IsFileOk())
                    {
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.TreeViewMain = new TreeView();
            this.SuspendLayout();
            // 
            // TreeViewMain
            // 
            this.TreeViewMain.BorderStyle = BorderStyle.None;
            this.TreeViewMain.Dock = DockStyle.Fill;
            this.TreeViewMain.Location = new Point(0, 0);
            this.TreeViewMain.Name = "TreeViewMain";
            this.TreeViewMain.ShowNodeToolTips = true;
            this.TreeViewMain.Size = new Size(402, 449);
            this.TreeViewMain.TabIndex = 0;
            this.TreeViewMain.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.TreeViewMain_NodeMouseClick);
            // 
            // PreselectedTuneFileChooser
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(402, 449);
            this.Controls.Add(this.TreeViewMain);
            this.Name = "PreselectedTuneFileChooser";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PreselectedTuneFileChooser";
            this.ResumeLayout(false);
        }
    }
}
