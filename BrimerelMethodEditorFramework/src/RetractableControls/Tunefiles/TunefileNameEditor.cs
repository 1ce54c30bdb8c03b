using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Design;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Tunefiles
{
	//*******************************************************************
	/// <summary>
	/// editor for tunefiles
	/// </summary>
	internal class TunefileNameEditor : UITypeEditor, ICancelableUiTypeEditor
	{
		private PropertyDescriptor		m_descriptor;

		//*******************************************************************
		/// <summary>
		/// Consructor
		/// </summary>
		/// <param name="descriptor"></param>
		internal TunefileNameEditor(PropertyDescriptor descriptor)
			: base()
		{
			this.m_descriptor	= descriptor;
		}

		//*******************************************************************
		/// <summary>
		/// Gets the editor style used by the EditValue method.
		/// </summary>
		/// <param name="context"></param>
		/// <returns>UITypeEditorEditStyle</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			//Set the editor style to Modal
			return UITypeEditorEditStyle.Modal;
		}

		//*******************************************************************
		/// <summary>
		/// Paints the icon and supporting symbols for the specified object.
		/// </summary>
		/// <param name="context"></param>
		/// <returns>true if it supports</returns>
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			// No value preview is painted in the grid cell.
			return false;
		}

		//*******************************************************************
		/// <summary>
		/// tell that we can resize
		/// </summary>
		public override bool IsDropDownResizable
		{
			get
			{
				return true;
			}
		}

		//*******************************************************************
		/// <summary>
		/// tells if the last edit was canceled
		/// </summary>
		public bool Canceled
		{
			// This is true from the start of each EditValue call and becomes false only when a
			// file is confirmed.
			get;
			private set;
		}

		//*******************************************************************
		/// <summary>
		/// builds up the tree
		/// </summary>
		/// <param name="root">the root node</param>
		/// <param name="node">the currently added node</param>
		private void CombineWithParent(TreeNode root, TreeNode node)
		{
			// This folds a folder with one child into that child, joining their texts, and then
			// climbs upward. For example, root > "c:\" > "a" > "b" > file becomes root > "c:\a\b"
			// > file. Only Text changes, and Name keeps the single segment.
			TreeNode parent	= node.Parent;
			//********* ws we processed the star node?
			if(parent == null || parent == root)
				return;

			//********* add a parent
			if(parent.Nodes.Count == 1)
			{
				// A folder with two or more children stays, but the climb still continues above
				// it.
				TreeNode grandParent = parent.Parent;
				//********* if the grandparent is null we don't have to check anything
				if(grandParent != null)
				{
					// Combining "c:\" with "a" gives "c:\a", which is why drives carry a trailing
					// backslash.
					node.Text = Path.Combine(parent.Text, node.Text);

					parent.Nodes.Remove(node);
					
					grandParent.Nodes.Remove(parent);
					grandParent.Nodes.Add(node);
					parent = node;
				}
			}

			//********* go to the next level?
			CombineWithParent(root, parent);
		}

		//*******************************************************************
		/// <summary>
		/// build the tree
		/// </summary>
		/// <param name="toolbox">the toolbox</param>
		/// <param name="currentValue">the current value</param>
		/// <param name="currentValueNode">the currently selected node -- or null if the current canot be selected</param>
		/// <returns>the tree</returns>
		private TreeNode BuildTree(IToolbox toolbox, object currentValue, out TreeNode currentValueNode)
		{
			TreeNode rootNode		= new TreeNode();
			currentValueNode		= null;

		    // Folding is done only after every reference is inserted, so the lookups by Name still
		    // see the unfolded, one-segment tree.
		    List<TreeNode> added    = new List<TreeNode>();

			//********* build the filename nodes 
			if(toolbox.InstrumentValues.SelectableTunefileReferences != null)
				foreach(ITuneInformationReference reference in toolbox.InstrumentValues.SelectableTunefileReferences)
				{
					if(reference == null)
						continue;

					//******** build the tree from the filename
					string filename		= (reference.Filename ?? "").Trim();
					if(string.IsNullOrEmpty(filename))
						continue;

					TreeNode currentNode	= rootNode;
					string currentName;
					// Paths are split on backslash only. The last part is the file, and a name
					// with no backslash hangs directly under the root.
					string [] parts			= filename.Split('\\');
					for(int i=0; i<(parts.Length - 1); i++)
					{
						//******** get the current name
						currentName				= parts[i];
						//********* add drives as "c:\" not as "c:"
						if(i == 0 && currentName.Length == 2 && char.IsLetter(currentName, 0) && currentName[1] == ':')
							currentName += "\\";

						//******** find the node
						TreeNode nextNode		= null;
						foreach(TreeNode node in currentNode.Nodes)
							if(string.Equals(node.Name, currentName, reference.FilenameComparisonKind))
							{
								nextNode	= node;
								break;
							}
						//******** check if added...
						if(nextNode == null)
						{
							nextNode		= new TreeNode();
							nextNode.Text	= currentName;
							nextNode.Name	= nextNode.Text;
							currentNode.Nodes.Add(nextNode);
						}
							
						currentNode				= nextNode;
					}

					//**** get the current name
					currentName				= parts[parts.Length - 1];

					//******* extend the tree
					bool existed			= false;
					// A duplicate filename is not added twice. The existing node takes the later
					// reference and tooltip.
					foreach(TreeNode node in currentNode.Nodes)
						if(string.Equals(node.Name, currentName, reference.FilenameComparisonKind))
						{
							existed			= true;
							node.Tag		= reference;
							node.ToolTipText= reference.Tooltip;

							// The whole trimmed path is compared, and a current value that is not
							// a string never matches.
							if(string.Equals(filename, currentValue as string, reference.FilenameComparisonKind))
								currentValueNode	= node;
							break;
						}
					
					if(existed)
						continue;

					TreeNode newNode		= new TreeNode();
					newNode.Tag				= reference;
					newNode.Text			= currentName;
					newNode.Name			= newNode.Text;
					newNode.ToolTipText		= reference.Tooltip;
                    added.Add(newNode);
					currentNode.Nodes.Add(newNode);

					if(string.Equals(filename, currentValue as string, reference.FilenameComparisonKind))
						currentValueNode	= newNode;
				}

            //******** combine all nodes...
		    foreach(TreeNode node in added)
                CombineWithParent(rootNode, node.Parent);

			return rootNode;
		}

		//*******************************************************************
		/// <summary>
		/// Edits the selection of any valid item out of tunefiles...
		/// </summary>
		/// <param name="value">the current value</param>
		/// <param name="parent">the parent object</param>
		/// <param name="toolbox">the toolbox</param>
		/// <param name="standardDescriptor"></param>
		/// <param name="propertyContainer"></param>
		/// <returns>selected tunefile or null</returns>
		private object EditPreselectableTunefiles(object value, IWin32Window parent, IToolbox toolbox, 
			StandardPropertyDescriptor standardDescriptor, PropertyContainer propertyContainer)
		{
			// Slot 0 holds the base file and children follow. The index stays -1 unless the edited
			// instance is found, and then no validation runs.
			TunefilesData tuneFiles		= null;
			int tuneFileIndex			= -1;
			try
			{
				if(standardDescriptor != null)
				{
					object currentInstance	= standardDescriptor.Container;
					if(propertyContainer != null)
					{
						TunefilesProperty containerProperty		= propertyContainer.Container as TunefilesProperty;
						if(containerProperty != null)
						{
							//********* must be disposed!
							tuneFiles							= new TunefilesData();

							//********* add the main file
							tuneFiles.Switches[0].Reference		= containerProperty.GetReference(containerProperty.BaseFilename);

							IList<IPropertyLinkHelper> tuneProperties	= containerProperty.Children;
							for(int i=0; i<tuneProperties.Count; i++)
							{
								TunefileProperty child			= tuneProperties[i] as TunefileProperty;
								if(child == null)
									continue;

								//********** is it the opened one?
								if(currentInstance == child)
									tuneFileIndex				= i+1;

								//********** add the child tunefile
								tuneFiles.Switches.Add(new TunefileData(child.At, containerProperty.GetReference(child.Filename)));
							}

							//********** are we tehe parent itself?
							if(containerProperty == currentInstance)
								tuneFileIndex	= 0;
						}
					}
				}
		
				//********* build the tree
				TreeNode currentValueNode;
				TreeNode rootNode	= BuildTree(toolbox, value, out currentValueNode);

				//*******************
				//********* build...
				PreselectedTuneFileChooser	chooser			= new PreselectedTuneFileChooser();
				chooser.TakeFromRootNode(rootNode, currentValueNode);

				// The hook is attached only when the edited slot is known; otherwise any choice is
				// accepted as is.
				if(toolbox != null && tuneFileIndex >= 0)
					chooser.FileOk += delegate(object sender, CancelEventArgs e)
							{
								// The candidate is written into its slot before Validate, so the
								// whole set is checked with the new choice in place.
								tuneFiles.Switches[tuneFileIndex].Reference	= chooser.SelectedItem;
								Cfr21Entry.Type cfr;
								string message	= (toolbox.InstrumentValues.Validate(tuneFiles, tuneFileIndex, out cfr) ?? "").Trim();

								// Only an Error keeps the dialog open. Other messages are shown,
								// but the choice is accepted.
								e.Cancel		= cfr == Cfr21Entry.Type.Error;
								if(message != "")
									MessageBox.Show(chooser, message, "Validation of " + Path.GetFileNameWithoutExtension(chooser.SelectedItem.ToString()), 
									MessageBoxButtons.OK, MessageBoxIcon.Error);

							};

				// Pressing OK with nothing selected counts as cancelled.
				if(chooser.ShowDialog(parent) == DialogResult.OK && chooser.SelectedItem != null)
				{
					Canceled			= false;
					value				= chooser.SelectedItem.Filename;
				}
				else
				{
					Canceled			= true;
				}

				chooser.Dispose();
			}
			finally
			{	
				// The tune set is disposed even when building or showing the dialog throws.
				if(tuneFiles != null)
					tuneFiles.Dispose();
			}
			return value;
		}		
				
		//*******************************************************************
		/// <summary>
		/// Edits the selection of any valid item out of local tunefiles...
		/// </summary>
		/// <param name="value">the current value</param>
		/// <param name="parent">the parent object</param>
		/// <param name="toolbox">the toolbox</param>
		/// <param name="standardDescriptor"></param>
		/// <param name="propertyContainer"></param>
		/// <returns>selected tunefile or null</returns>
		private object EditLocalTunefiles(object value, IWin32Window parent, IToolbox toolbox, 
			StandardPropertyDescriptor standardDescriptor, PropertyContainer propertyContainer)
		{
			TunefilesData tuneFiles		= null;
			int tuneFileIndex			= -1;
			try
			{
				if(standardDescriptor != null)
				{
					object currentInstance	= standardDescriptor.Container;
					if(propertyContainer != null)
					{
						TunefilesProperty containerProperty		= propertyContainer.Container as TunefilesProperty;
						if(containerProperty != null)
						{
							//********* must be disposed!
							tuneFiles							= new TunefilesData();

							//********* add the main file
							tuneFiles.Switches[0].Reference		= new LocalFileTuneInformation(containerProperty.BaseFilename);

							IList<IPropertyLinkHelper> tuneProperties	= containerProperty.Children;
							for(int i=0; i<tuneProperties.Count; i++)
							{
								TunefileProperty child			= tuneProperties[i] as TunefileProperty;
								if(child == null)
									continue;

								//********** is it the opened one?
								if(currentInstance == child)
									tuneFileIndex				= i+1;

								//********** add the child tunefile
								tuneFiles.Switches.Add(new TunefileData(child.At, new LocalFileTuneInformation(child.Filename)));
							}

							//********** are we tehe parent itself?
							if(containerProperty == currentInstance)
								tuneFileIndex	= 0;
						}
					}
				}

				// This extension is used only when no toolbox is available.
				string	tunefileExtension	= "mstune";
				if(toolbox != null)
					tunefileExtension		= toolbox.InstrumentValues.TunefileSuffix;

				OpenFileDialog ofd			= new OpenFileDialog();
				ofd.DefaultExt				= tunefileExtension;
				string		fileName		= value == null ? "" : value.ToString();
				string		directory		= "";
				// If Path.GetDirectoryName throws on the text, the dialog opens with the whole
				// text as the file name and no initial directory.
				try
				{
					string nameDir			= Path.GetDirectoryName(fileName);
					//*************
					fileName				= Path.GetFileName(fileName);
					directory				= nameDir;
				}
				catch
				{
				}

				ofd.FileName				= fileName;
				ofd.InitialDirectory		= directory;
				// After the dialog closes, the process's current directory is put back.
				ofd.RestoreDirectory		= true;
				ofd.Title					= "select a tune file for this time range";
				ofd.Filter					= "Brimerel Tune files (*." + tunefileExtension + ")|*." + tunefileExtension;
				ofd.CheckFileExists			= true;

				if(toolbox != null && tuneFileIndex >= 0)
					ofd.FileOk				+= delegate(object sender, CancelEventArgs e)
						{	
							tuneFiles.Switches[tuneFileIndex].Reference		= new LocalFileTuneInformation(ofd.FileName);
							Cfr21Entry.Type cfr;
							string message	= (toolbox.InstrumentValues.Validate(tuneFiles, tuneFileIndex, out cfr) ?? "").Trim();

							e.Cancel		= cfr == Cfr21Entry.Type.Error;
							if(message != "")
								MessageBox.Show(parent, message, "Validation of " + Path.GetFileNameWithoutExtension(ofd.FileName), 
								MessageBoxButtons.OK, MessageBoxIcon.Error);
						};

				// On cancel the old value is returned, and Canceled is still true from EditValue.
				if(ofd.ShowDialog(parent) == DialogResult.OK)
				{
					Canceled				= false;
					value					= ofd.FileName;
				}
			}
			finally
			{	
				if(tuneFiles != null)
					tuneFiles.Dispose();
			}

			return value;
		}

		//*******************************************************************
		/// <summary>
		/// Edits the specified object's value using the editor style indicated by the 
		/// GetEditStyle method.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Each edit starts as cancelled. Without a provider the value comes back unchanged.
			Canceled	= true;
			if(provider != null) 
			{
				//**************** get the relevant services
				IWin32Window					parent						= provider.GetService(typeof(IWin32Window)) as IWin32Window;
				// The editor service is the fallback owner window for the dialogs.
				if(parent == null)
					parent													= provider.GetService(typeof(IWindowsFormsEditorService)) as IWin32Window;
				IToolbox						toolbox						= provider.GetService(typeof(IToolbox)) as IToolbox;
				StandardPropertyDescriptor		standardDescriptor			= context.PropertyDescriptor as StandardPropertyDescriptor;
				PropertyContainer				propertyContainer			= context.Instance as PropertyContainer;

				//******* just open the file dialog if there is no external tune file manager
				if(toolbox == null || toolbox.InstrumentValues.SelectableTunefileReferences == null)
					value								= EditLocalTunefiles(value, parent, toolbox, standardDescriptor, propertyContainer);
				//********* browse the tunefiles if we have a manager...
				else
					value								= EditPreselectableTunefiles(value, parent, toolbox, standardDescriptor, propertyContainer);
			}
			return value;
		}
	}
}
