/*
 * List box for property grid drop-downs that measures and draws its own items and sizes itself to
 * at most thirteen rows. A click closes the drop-down, and the box records whether Escape
 * dismissed it. The constructor takes the text rendering choice from the hosting PropertyGrid when
 * the editor service is a control parented by one. DefaultSize uses the item count, so
 * SetOptimalSize gives the intended height only after items are added.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Drawing2D;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	public class ListboxWithCancel: ListBox
	{
		#region private constants.
		private const int MaxItems= 13;
		#endregion

		#region private members
		private bool						m_canceled;
		private IWindowsFormsEditorService	m_host;
		/// <summary>
		/// Copied from the PropertyGrid. When set, measuring and drawing use TextRenderer with
		/// m_formatFlags; otherwise they use Graphics with m_format.
		/// </summary>
		private bool						m_useCompatibleTextRendering;
		private StringFormat				m_format;
		private TextFormatFlags				m_formatFlags;
		private bool						m_runningInPropertyGrid;
		private System.ComponentModel.IContainer components;
		#endregion

		#region constructor & destructor
		public ListboxWithCancel(IWindowsFormsEditorService host)
		{
			m_host = host;
			var ctrl = m_host as Control;
			if (ctrl != null)
			{
				var propertyGrid = ctrl.Parent as PropertyGrid;
				if (propertyGrid != null)
				{
					this.m_useCompatibleTextRendering = propertyGrid.UseCompatibleTextRendering;
				}
				m_runningInPropertyGrid = (propertyGrid != null);
			}
			else
			{
				m_runningInPropertyGrid = false;
			}

			m_format = new StringFormat(StringFormat.GenericDefault);
			m_format.Trimming = StringTrimming.EllipsisCharacter;
			m_format.FormatFlags = 0;
			m_formatFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform;
			m_formatFlags |= TextFormatFlags.ExternalLeading;

			this.BorderStyle = BorderStyle.None;
			this.AutoSize = true;
			// OwnerDrawVariable makes the list call OnMeasureItem for each item and OnDrawItem for
			// each row. Turning IntegralHeight off keeps the height from DefaultSize instead of
			// rounding it to whole rows.
			this.DrawMode = DrawMode.OwnerDrawVariable;
			this.IntegralHeight = false;
		}
		private void Cleanup(bool disposeAlsoManagedStuff)
		{
			if (disposeAlsoManagedStuff)
			{
				if (m_format != null)
				{
					m_format.Dispose();
					m_format = null;
				}
			}
		}
		#endregion

		#region public methods
		public bool Canceled
		{
			get
			{
				return m_canceled;
			}
		}
		#endregion

		#region events
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// A click both selects a row and closes the drop-down, which ends the editor's
			// DropDownControl call.
			m_host.CloseDropDown();
		}

		public	void SetOptimalSize()
		{
			this.Size = DefaultSize;
		}

		protected override Size DefaultSize
		{
			get
			{
				Size ret= base.DefaultSize;
				// Width is two scroll bar widths. Height is item height plus a one or two pixel
				// gap, times the row count capped at MaxItems. For example, ItemHeight 15 in a
				// grid with 20 items gives 17 * 13 = 221 client pixels, then converted to the full
				// control size.
				ret.Width = 2 * SystemInformation.VerticalScrollBarWidth;
				var itemHeight = (m_runningInPropertyGrid) ? this.ItemHeight + 2 
                                                           : this.ItemHeight + 1;
                ret.Height = itemHeight * Math.Min(Items.Count, MaxItems);
				return this.SizeFromClientSize(ret);
			}
		}


		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			Size sz;
			string itemString= Items[e.Index].ToString()!;

			// Blank text is measured as a dot so that the row keeps one line's height.
			if (itemString.Trim() == "")
			{
				itemString = ".";
			}

			if (m_useCompatibleTextRendering)
			{
				sz= TextRenderer.MeasureText(e.Graphics, itemString, this.Font, Size.Empty, m_formatFlags);
			}
			else
			{
				sz = Size.Ceiling(e.Graphics.MeasureString(itemString, this.Font, 0, m_format));
			}

			// A zero height leaves the item height as it was. Otherwise ItemHeight becomes the
			// measured height plus one, so it follows the last item measured.
			if (sz.Height != 0)
			{
				e.ItemHeight = sz.Height;
				e.ItemWidth = sz.Width;
				this.ItemHeight = e.ItemHeight + 1;
			}

			base.OnMeasureItem(e);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			// Drawing can be requested with index -1, and then only the background is painted.
			if (e.Index < 0)
			{
				return;
			}

			string item = Items[e.Index].ToString()!;
			if (m_useCompatibleTextRendering)
			{
				TextRenderer.DrawText(e.Graphics, item, e.Font, e.Bounds, e.ForeColor, m_formatFlags);
			}
			else
			{
				using (Brush brush = new SolidBrush(e.ForeColor))
				{
					e.Graphics.DrawString(item, e.Font, brush, e.Bounds, m_format);
				}
			}
		}

		protected override bool ShowFocusCues
		{
			get
			{
				return false;
			}
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			for(int i= 0; i < Items.Count ; i++)
			{
				var t= GetItemRectangle(i);
			}
			var esc = (keyData & Keys.KeyCode) == Keys.Escape;
            bool retVal = base.ProcessDialogKey(keyData);

			// Canceled is set only when Escape was handled by the base; any other dialog key
			// clears it.
			m_canceled = esc && retVal;
			return retVal;
		}
		#endregion

		#region Methods for dispose and dispose pattern.
		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Cleanup(disposing);
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
