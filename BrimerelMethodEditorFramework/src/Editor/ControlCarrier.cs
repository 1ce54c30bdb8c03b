using System.Windows.Forms;
using System.Drawing;
using System;

using Brimerel.MethodEditor.Link.Toolbox;
using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.Editor
{
	public class ControlCarrier : Form, IClosingHost
	{ 
		#region variables
		private const int WM_KEYDOWN = 0x100;
		private const int WM_HELP = 0x53;
		private const int WM_SYSCOMMAND = 0x112;
		private const uint SC_MINIMIZE = 0xF020;
		#endregion

		/// <summary>
		/// Default constructor, initialises the wiews
		/// </summary>
		public ControlCarrier()
		{   
			InitializeComponent();
			MinimumSize = new Size(200, 80);  
		}

		/// <summary>
		/// Called when the instance of the ControlCarrier needs to be cleaned up
		/// </summary>
		/// <param name="disposeAlsoManagedStuff">Tells if managed objects also have to be disposed</param>
		private void Cleanup(bool disposeAlsoManagedStuff)
		{
			if(disposeAlsoManagedStuff)
			{
				try
				{
					// Clearing the content first gives a modified panel its save request before
					// the views are disposed.
					if(!IsDisposed && m_hostedElements != null)
						SetPrimaryWindowContent(null, null);
				}  
				catch { }

				try
				{
					if(m_hostedElements != null)
					{
						// Keys are copied and the dictionary nulled before disposing, because each
						// Dispose raises Disposed, whose handler would otherwise change the
						// dictionary during this loop.
						List<ICloseRequestControl> l_ = new List<ICloseRequestControl>(m_hostedElements.Keys);
						m_hostedElements.Clear();
						m_hostedElements = null;
                        
						foreach(ICloseRequestControl c_ in l_)
						{
							try
							{
								c_.ContentChanged -= new EventHandler(Window_ContentChanged);
								// Unsubscribed before Dispose so Control_Disposed does not run
								// against the already nulled dictionary.
								c_.View.Disposed -= new EventHandler(Control_Disposed);
								c_.View.Dispose();
							}
							catch { }
						}
					}
				}
				catch { }
			}   
		}
        
		/// <summary>
		/// Small internal class that holds information about content, size and location of a host
		/// </summary>
		private class ControlProperties
		{
			public ICloseRequestControl Presenter;
			public Point Location;
			public Size Size;
		}

		#region message handling
		/// <summary>
		/// Intercepts windows messages
		/// </summary> 
		protected override void WndProc(ref Message m)
		{ 
			switch(m.Msg)
			{    
					//handles html app calls (for help)
				case WM_HELP:
					
					IntPtr l_pointer = m.LParam;
					try
					{
						// LParam points to a HELPINFO structure for WM_HELP; any failure to read
						// or pass it on is swallowed, and the message never reaches the base
						// handler.
						HelpInfo l_info = (HelpInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(l_pointer, typeof(HelpInfo));

						// A table panel supplies its own help context; any other panel falls back
						// to the parameters help.
						TablePresenter l_tp = m_visiblePresenter as Framework.RetractableControls.GlobalLists.TablePresenter;
						if(l_tp == null)
							Hlp.Fire(Toolbox, l_info, Handle, EditorElements.Parameters, null);
						else
							Hlp.Fire(Toolbox, l_info, Handle, l_tp.SerializableFlag, l_tp);
					}
					catch(Exception)
					{
					}
					return; 

					//Special Care for Minimize-button at toolbox
				case WM_SYSCOMMAND:
					// Minimize hides the window instead of minimizing it.
					if(m.WParam == (IntPtr)SC_MINIMIZE)
					{
						Hide();
						return;
					}
					break;
			}
            
			base.WndProc(ref m);
		}
        
		/// <summary>
		/// Intercept each new Keyboard Key from other classes (e.g. TextBox beneath our Form)
		/// Sends intercepted Key to Toolbox Form
		/// </summary>
		/// <param name="m">Windows Message that describes the key</param>
		/// <returns>True if key handled, else False</returns>
		protected override bool ProcessKeyPreview(ref Message m)
		{
			// Keys not handled by the preview are routed through ProcessCmdKey so command
			// shortcuts work while a child control has focus.
			if(base.ProcessKeyPreview(ref m))
				return true;
            
			if(m.Msg == WM_KEYDOWN)
			{
				// Adds the current modifier keys, since the message WParam carries only the key
				// code.
				Keys keyData = ((Keys)(int)m.WParam | ModifierKeys);
				return ProcessCmdKey(ref m, keyData);  
			}
			return false;
		}
		#endregion

		#region windowhandling
        
		internal Framework.Implementation.Toolbox Toolbox
		{
			get {return m_toolbox;}
			set {m_toolbox = value;}
		}
        
		private Dictionary<ICloseRequestControl, ControlProperties> m_hostedElements = new Dictionary<ICloseRequestControl, ControlProperties>();
		private ICloseRequestControl m_visiblePresenter;
		private Framework.Implementation.Toolbox m_toolbox;

		/// <summary>
		/// Occurs when the visible window's content changed
		/// </summary>
		public event EventHandler PrimaryWindowContentChanged
			;
        
		/// <summary>
		/// Occurs when any window's content changed
		/// </summary>
		public event EventHandler WindowContentChanged
			;
		
		/// <summary>
		/// Called when the content of the visible window has changed
		/// </summary>
		/// <param name="sender">ICloseRequestControl instance</param>
		private void Window_ContentChanged(object sender, EventArgs e)
		{
			if(WindowContentChanged != null)
				WindowContentChanged(this, EventArgs.Empty);
            
			// Every change raises WindowContentChanged; PrimaryWindowContentChanged fires only for
			// the visible panel.
			if(m_visiblePresenter == sender && PrimaryWindowContentChanged != null)
				PrimaryWindowContentChanged(this, EventArgs.Empty);
		}
        
		/// <summary>
		/// Removes the visible control and clean up
		/// </summary>
		private void RemoveVisible()
		{
			if(m_visiblePresenter != null && Controls.Contains(m_visiblePresenter.View))
				Controls.Remove(m_visiblePresenter.View); 
            
			m_visiblePresenter = null;
		}

		/// <summary>
		/// Sets the location, size und content as well as modifying the visible control
		/// </summary>
		/// <param name="c"></param>
		private void AddVisible(ICloseRequestControl c)
		{
			// If the visible panel has unsaved changes and saving fails, the switch is abandoned
			// and the current panel stays shown.
			if(m_visiblePresenter != null && m_visiblePresenter.Modified && !m_visiblePresenter.Save())
				return;

			RemoveVisible();

			if(c != null )
			{   
				m_visiblePresenter = c;
                
				if(!Controls.Contains(m_visiblePresenter.View))
					Controls.Add(m_visiblePresenter.View);
                
				ControlProperties prop;
				// A miss leaves prop null, which marks c as hosted for the first time; handlers
				// are attached only then, so re-showing a panel never subscribes twice.
				m_hostedElements.TryGetValue(c, out prop);
                
				if(prop == null)
				{
					prop = new ControlProperties();
					prop.Presenter = c;
					prop.Location = Location;
					prop.Size = c.View.Size; 

					m_hostedElements[c] = prop;

					// A new panel sizes the window to itself; a known panel gets back the size and
					// position stored below.
					ClientSize = c.View.Size;

					c.ContentChanged += new EventHandler(Window_ContentChanged) ;
					c.View.Disposed += new EventHandler(Control_Disposed);
					c.Host = this;
				}
				else
				{
					Location = prop.Location;
					ClientSize = prop.Size;
				}
			}

			// Also runs when c is null, leaving no visible panel after RemoveVisible.
			m_visiblePresenter = c;
		}
        
		/// <summary>
		/// Gets/Sets the Text of the form
		/// </summary>
		public override string Text
		{
			get{return base.Text;}
			set{base.Text = value;}
		}

		/// <summary>
		/// Called when a hosted view has been disposed
		/// </summary>
		/// <param name="sender">Control containing the presenter</param>
		private void Control_Disposed(object sender, EventArgs e)
		{
			Control c = sender as Control;
			if(c != null)
			{
				c.Disposed -= new EventHandler(Control_Disposed);
				// Removing inside the foreach is only allowed because the loop breaks right after.
				foreach(ICloseRequestControl p in m_hostedElements.Keys)
				{
					if(p.View == c)
					{
						p.ContentChanged -= new EventHandler(Window_ContentChanged);                    
						m_hostedElements.Remove(p);
						if(p == m_visiblePresenter)
							RemoveVisible();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Changes the content as well as the title of the control
		/// </summary>
		/// <param name="presenter">New Content Presenter</param>
		/// <param name="title">New Title</param>
		public void SetPrimaryWindowContent(ICloseRequestControl presenter, string title)
		{
			if(presenter != m_visiblePresenter)
				AddVisible(presenter);

			if(presenter != null)
			{
				presenter.View.Visible = true;
				presenter.View.Dock = DockStyle.Fill;
				// Showing before the handle exists is left to the caller.
				if(Created)
					Visible = true;
			}
               
			if(title != null)
				Text = title;
               
			// A null presenter hides the window and removes it from the taskbar.
			ShowInTaskbar = presenter != null;
            
			if(presenter == null)
				Visible = false;   
		}
		#endregion

		#region protected methods

		/// <summary>
		/// Called when this form has deactivated
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnDeactivate(EventArgs e)
		{ 
			// Lets the visible panel react to the window losing focus.
			if(m_visiblePresenter != null)
				m_visiblePresenter.FocusLost();
            
			base.OnDeactivate(e);
		}

		/// <summary>
		/// Called when the form is closing
		/// </summary>
		/// <param name="e">A FormClosingEventArgs that contains the event data.</param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// A failed save of modified content keeps the window open whatever the close reason.
			if(!e.Cancel && m_visiblePresenter != null && m_visiblePresenter.Modified && !m_visiblePresenter.Save())
				e.Cancel = true;

			// A user close only hides the window, so hosted panels and their stored geometry
			// survive; other close reasons go through.
			if(!e.Cancel && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}

			base.OnFormClosing(e);
		}

		/// <summary>
		/// Called when the Location property value has changed
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
            
			ControlProperties prop;
			// Geometry is remembered per panel, so each panel reopens where it was last left.
			if(m_visiblePresenter != null && m_hostedElements.TryGetValue(m_visiblePresenter, out prop))
				prop.Location = Location;
		}

		/// <summary>
		/// Called when the client size has changed
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnClientSizeChanged(EventArgs e)
		{
			base.OnClientSizeChanged(e);
            
			ControlProperties prop;
			// Stores ClientSize, not Size, to match the ClientSize restored in AddVisible.
			if(m_visiblePresenter != null && m_hostedElements.TryGetValue(m_visiblePresenter, out prop))
				prop.Size = ClientSize;
		}
		#endregion 

		#region for implementing IClosingHost
		public void RequestClose()
		{
			Close();
		}
		#endregion

		#region construction / destruction
		protected override void Dispose(bool disposing)
		{
			Cleanup(disposing);
  
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.IContainer components;
        

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Tells the Windows Form Designer to initialize all the components
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(284, 262);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.Name = "ControlCarrier";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "ControlCarrier";
		
			this.ResumeLayout(false);
		}
		#endregion
		#endregion 
	}
}
