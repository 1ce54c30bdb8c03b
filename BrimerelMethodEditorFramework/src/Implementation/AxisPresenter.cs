/*
 * Turns mouse and key events from a horizontal axis view into zoom and pan changes on the model's
 * visible data range. View_MouseAction and View_KeyAction filter events and pass them to handlers
 * that drive a small state machine held in m_state. A left press with the zooming or panning
 * modifiers enters Zoom or Pan. Moves then repaint the zoom bar or shift the window, and release
 * applies the zoom or ends the pan; the wheel zooms around the cursor in one step. Every change
 * the presenter makes to the visible range is followed by ScrollToView, which records the expected
 * model ranges and pushes the window to the view, so Model_Changed reacts only to changes made
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	internal class AxisPresenter : Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisPresenter
	{
		/// <summary>
		/// Current gesture; this class only ever assigns Inactive, Zoom or Pan.
		/// </summary>
		private Brimerel.MethodEditor.Link.Toolbox.Axis.AxisZoomState m_state;
		private Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisModel m_model;

		/// <summary>
		/// GUI x where the current drag started, and the visible data start at that moment; both
		/// are -1 while no gesture runs and are reset by Cancel.
		/// </summary>
		private decimal m_zoomStartGui = -1;
		private decimal m_zoomStartDataLeftEnd = -1;

		private Link.Toolbox.Axis.IAxisView m_view;
		/// <summary>
		/// Model ranges as last recorded or set by this presenter; Model_Changed compares the model
		/// against them to ignore updates this presenter made itself.
		/// </summary>
		private Range m_expectedModelWindow = new Range(0m, 0m);
		private Range m_expectedModelRange = new Range(0m, 0m);

		/// <summary>
		/// Smallest data width per GUI unit that zooming in may reach; HandleZooming and
		/// HandleMouseWheel both scale their limits by it.
		/// </summary>
		private decimal m_tick = 0.00001M;

		public AxisPresenter(Brimerel.MethodEditor.Link.Toolbox.Axis.AxisOrientation orientation)
		{
			this.Orientation = orientation;
			// The chained constructor calls this first, so a vertical presenter throws before any
			// view or model is attached.
			if (this.Orientation == Brimerel.MethodEditor.Link.Toolbox.Axis.AxisOrientation.Vertical)
			{
				throw new System.NotImplementedException("Vertical axes are not supported yet");
			}
		}

		public AxisPresenter(Brimerel.MethodEditor.Link.Toolbox.Axis.AxisOrientation orientation, Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisView view, Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisModel model)
			: this(orientation)
		{
			// View is set before Model, so the View setter's ScrollToView does nothing yet; the
			// Model setter then performs the first scroll.
			this.View = view;
			this.Model = model;
		}

		#region Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisPresenter Members

		public Brimerel.MethodEditor.Link.Toolbox.Axis.AxisOrientation Orientation
		{
			get;
			private set;
		}

		/// <summary>
		/// The View* members below forward to the view only when one is attached, so handlers can
		/// run with no view.
		/// </summary>
		private Brimerel.MethodEditor.Link.Toolbox.Axis.AxisZoomState ViewZoomState
		{
			set
			{
				if (this.View != null)
				{
					this.View.ZoomState = value;
				}
			}
		}

		private void ViewPaintZoomBar(Brimerel.MethodEditor.Link.Toolbox.IRange horizontal, Brimerel.MethodEditor.Link.Toolbox.IRange vertical)
		{
			if (this.View != null)
			{
				this.View.PaintZoomBar(horizontal, vertical);
			}
		}

		private void ViewSetVisibleArea(Brimerel.MethodEditor.Link.Toolbox.IRange horizontal, Brimerel.MethodEditor.Link.Toolbox.IRange vertical)
		{
			if (this.View != null)
			{
				this.View.SetVisibleArea(horizontal, vertical);
			}
		}

		private void ViewGetUsedGuiArea(Brimerel.MethodEditor.Link.Toolbox.IRange horizontalSketch, Brimerel.MethodEditor.Link.Toolbox.IRange verticalSketch, Brimerel.MethodEditor.Link.Toolbox.IRange horizontalZoomArea, Brimerel.MethodEditor.Link.Toolbox.IRange verticalZoomArea)
		{
			if (this.View != null)
			{
				// Each sketch range is passed in its own slot, so verticalSketch is handed to the
				// view as the vertical sketch.
				this.View.GetUsedGuiArea(horizontalSketch, verticalSketch, horizontalZoomArea, verticalZoomArea);
			}
		}

		/// <summary>
		/// Ends any gesture. In Zoom it hands the view a zero-width bar at the drag start, then
		/// resets the state and start markers and reports Inactive to the view. It returns early
		/// when already inactive, so handlers can call it before every new action.
		/// </summary>
		private void Cancel()
		{
			if (m_state == Link.Toolbox.Axis.AxisZoomState.Inactive)
			{
				return;
			}

			switch (m_state)
			{
				case Link.Toolbox.Axis.AxisZoomState.Zoom:
					this.ViewPaintZoomBar(new Range(m_zoomStartGui, m_zoomStartGui), null);
					break;
			}
			m_state = Link.Toolbox.Axis.AxisZoomState.Inactive;
			m_zoomStartGui = -1;
			m_zoomStartDataLeftEnd = -1;

			this.ViewZoomState = m_state;
		}

		/// <summary>
		/// Records the model's total and visible ranges as the expected values, then shows the
		/// visible range in the view if it exists.
		/// </summary>
		private void ScrollToView()
		{
			if (this.Model != null)
			{
				m_expectedModelRange.Set(this.Model.DataTotal);
				m_expectedModelWindow.Set(this.Model.DataVisible);
				if (this.Model.DataVisible.Exists)
				{
					this.ViewSetVisibleArea(this.Model.DataVisible, null);
				}
			}
		}

		private void Model_Changed(object sender, EventArgs e)
		{
			if (this.View == null)
			{
				return;
			}

			// A mismatch means the model changed from outside, so any gesture in progress is
			// dropped and the view follows the new window.
			if (!this.Model.DataVisible.Equals(m_expectedModelWindow) || !this.Model.DataTotal.Equals(m_expectedModelRange))
			{
				this.Cancel();
				this.ScrollToView();
			}
		}

		/// <summary>
		/// Maps a GUI x to data linearly. Example: GuiVisible 100..600 and DataVisible 0..10 give x
		/// 350 -&gt; percent 0.5 -&gt; data 5.
		/// </summary>
		private decimal ToData(decimal guiPosition)
		{
			decimal percent = (guiPosition - this.Model.GuiVisible.Start) / this.Model.GuiVisible.Width;
			return this.Model.DataVisible.Start + percent * this.Model.DataVisible.Width;
		}

		/// <summary>
		/// Applies a finished zoom drag as the new visible window.
		/// </summary>
		private void HandleZooming(decimal end)
		{
			// The end is clamped into the GUI range, and both edges are read before Cancel,
			// because Cancel resets m_zoomStartGui to -1.
			end = Math.Min(Math.Max(end, this.Model.GuiVisible.Start), this.Model.GuiVisible.End);
			decimal newGuiLeft = Math.Min(m_zoomStartGui, end);
			decimal newGuiRight = Math.Max(m_zoomStartGui, end);
			this.Cancel();

			decimal newDataLeft = ToData(newGuiLeft);
			decimal newDataRight = ToData(newGuiRight);

			// Minimum data span is GuiWidth * Tick. With width 500 and Tick 0.00001 that is 0.005,
			// so a selection from 2.000 to 2.002 becomes 1.9985..2.0035, centred on the same
			// midpoint.
			decimal min = this.Model.GuiVisible.Width * this.Tick;
			if (newDataRight - newDataLeft < min)
			{
				newDataLeft = (newDataRight + newDataLeft - min) / 2;
				newDataRight = newDataLeft + min;
			}

			// Only zoom if the zoom area is large enough
			if (newGuiRight - newGuiLeft >= (decimal)System.Windows.SystemParameters.MinimumHorizontalDragDistance && newDataRight - newDataLeft >= 1E-10M)
			{
				// ScrollToView runs after Set so the expected ranges match the new window before
				// Model_Changed compares them.
				this.Model.DataVisible.Set(newDataLeft, newDataRight);
				this.ScrollToView();
			}
		}

		/// <summary>
		/// Keeps the data point under the drag start under the mouse while the window width stays
		/// fixed. Example: GUI width 500 and window 0..10 at the start; a drag of 50 units to the
		/// right gives delta -0.1 and a new left of -1, which DataTotal 0..100 clamps to 0.
		/// </summary>
		private void PanTo(decimal end)
		{
			decimal delta = -(end - m_zoomStartGui) / this.Model.GuiVisible.Width;
			decimal left = m_zoomStartDataLeftEnd + delta * this.Model.DataVisible.Width;
			// The upper clamp keeps the right edge inside DataTotal; the lower clamp runs second,
			// so when the window is wider than the total range the start edge wins.
			left = Math.Min(left, this.Model.DataTotal.End - this.Model.DataVisible.Width);
			left = Math.Max(left, this.Model.DataTotal.Start);
			// The expected window is updated before Set, so a Changed event raised during Set
			// matches it and does not cancel the pan.
			m_expectedModelWindow = new Range(left, left + this.Model.DataVisible.Width);
			this.Model.DataVisible.Set(left, left + this.Model.DataVisible.Width);
			this.ScrollToView();
		}

		/// <summary>
		/// Release ends a pan. For a zoom it applies the span only if the same modifiers and the
		/// left button are still reported, and otherwise it cancels.
		/// </summary>
		private void HandleMouseUp(Link.Toolbox.MouseActionFormsEventArgs e)
		{
			switch (m_state)
			{
				case Link.Toolbox.Axis.AxisZoomState.Inactive:
					return;
				case Link.Toolbox.Axis.AxisZoomState.Pan:
					this.Cancel();
					return;
				case Link.Toolbox.Axis.AxisZoomState.Zoom:
					if (e.KeysPressed != this.ZoomingKeys || e.Button != MouseButtons.Left)
					{
						this.Cancel();
						return;
					}

					this.HandleZooming(e.X);
					return;
				// States this class never assigns are rejected with an exception.
				case Link.Toolbox.Axis.AxisZoomState.PossiblePan:
				case Link.Toolbox.Axis.AxisZoomState.PossibleZoom:
				case Link.Toolbox.Axis.AxisZoomState.PreZoom:
				case Link.Toolbox.Axis.AxisZoomState.Unzoom:
					throw new System.InvalidOperationException("Somebody forgot something useful!");
			}
		}

		/// <summary>
		/// Only a left press inside GuiVisible (x) and GuiAccess (y) starts a gesture, after
		/// cancelling any earlier one. Modifiers must equal the configured keys exactly. Zoom is
		/// tested first, so if both key sets are equal and zooming is allowed, zoom wins.
		/// </summary>
		private void HandleMouseDown(Link.Toolbox.MouseActionFormsEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			this.Cancel();

			if (this.Model.GuiVisible.Contains(e.X) && this.Model.GuiAccess.Contains(e.Y))
			{
				if (e.KeysPressed == this.ZoomingKeys && this.AllowZooming)
				{
					m_zoomStartGui = e.X;
					m_zoomStartDataLeftEnd = this.Model.DataVisible.Start;
					m_state = Brimerel.MethodEditor.Link.Toolbox.Axis.AxisZoomState.Zoom;
					this.ViewZoomState = m_state;
				}
				else if (e.KeysPressed == this.PanningKeys && this.AllowPanning)
				{
					m_zoomStartGui = e.X;
					m_zoomStartDataLeftEnd = this.Model.DataVisible.Start;
					m_state = Brimerel.MethodEditor.Link.Toolbox.Axis.AxisZoomState.Pan;
					this.ViewZoomState = m_state;
				}
			}
		}

		/// <summary>
		/// During Pan each move pans at once. During Zoom a move only repaints the bar between the
		/// start and the clamped cursor. A change of modifiers or button cancels either gesture.
		/// </summary>
		private void HandleMouseMove(Link.Toolbox.MouseActionFormsEventArgs e)
		{
			switch (m_state)
			{
				case Link.Toolbox.Axis.AxisZoomState.Inactive:
					return;
				case Link.Toolbox.Axis.AxisZoomState.Pan:
					if (e.KeysPressed != this.PanningKeys || e.Button != MouseButtons.Left)
					{
						this.Cancel();
						return;
					}

					this.PanTo(e.X);
					return;
				case Link.Toolbox.Axis.AxisZoomState.Zoom:
					if (e.KeysPressed != this.ZoomingKeys || e.Button != MouseButtons.Left)
					{
						this.Cancel();
						return;
					}
					decimal zoomEnd = Math.Min(Math.Max(e.X, this.Model.GuiVisible.Start), this.Model.GuiVisible.End);
					this.ViewPaintZoomBar(new Range(Math.Min(m_zoomStartGui, zoomEnd), Math.Max(m_zoomStartGui, zoomEnd)), null);
					return;
				// The same rejection of unassigned states as in HandleMouseUp.
				case Link.Toolbox.Axis.AxisZoomState.PossiblePan:
				case Link.Toolbox.Axis.AxisZoomState.PossibleZoom:
				case Link.Toolbox.Axis.AxisZoomState.PreZoom:
				case Link.Toolbox.Axis.AxisZoomState.Unzoom:
					throw new System.InvalidOperationException("Somebody forgot something useful!");
			}
		}

		/// <summary>
		/// Zooms one step around the cursor, cancelling any drag gesture first.
		/// </summary>
		private void HandleMouseWheel(Link.Toolbox.MouseActionFormsEventArgs e)
		{
			this.Cancel();

			int delta = e.Delta;
			// Holding Shift makes each wheel step ten times larger.
			if ((e.KeysPressed & System.Windows.Input.ModifierKeys.Shift) != 0)
			{
				delta *= 10;
			}

			// Example: delta 120 gives rate 1.05. A positive delta inverts it to about 0.952,
			// which shrinks the window (zoom in); a negative delta keeps 1.05, which widens it.
			decimal zoomRate = 1.0M + Math.Abs(delta) / 2400.0M;

			if (delta > 0)
			{
				// The zoom-in factor is capped so data per GUI unit stays at least Tick. If one
				// unit covers 0.00002 and Tick is 0.00001, the factor is at most 2 before
				// inversion.
				zoomRate = Math.Min((ToData(1) - ToData(0)) / this.Tick, zoomRate);
				zoomRate = 1.0M / zoomRate;
			}

			if (zoomRate == 0.0M)
			{
				return;
			}

			// guiMouse is the cursor's fraction across the GUI. The new left edge leaves that same
			// fraction of the scaled window to the left of the cursor, so the data under the
			// cursor stays put.
			decimal guiMouse = (e.X - this.Model.GuiVisible.Start) / this.Model.GuiVisible.Width;

			decimal dataLeft = ToData(e.X) - guiMouse * zoomRate * this.Model.DataVisible.Width;
			decimal dataRight = dataLeft + this.Model.DataVisible.Width * zoomRate;

			// The edges are clamped separately, so near the ends of DataTotal the window can come
			// out narrower than the scaled width.
			dataLeft = Math.Max(dataLeft, this.Model.DataTotal.Start);
			dataRight = Math.Min(dataRight, this.Model.DataTotal.End);

			// As in PanTo, the expected window is recorded before the model is changed.
			m_expectedModelWindow = new Range(dataLeft, dataRight);

			this.Model.DataVisible.Set(dataLeft, dataRight);
			this.ScrollToView();
		}

		/// <summary>
		/// Ignores input until a model exists and its total, visible data and visible GUI ranges
		/// all exist, then dispatches by action.
		/// </summary>
		private void View_MouseAction(object sender, Brimerel.MethodEditor.Link.Toolbox.MouseActionFormsEventArgs e)
		{
			if (this.Model == null)
			{
				return;
			}

			if (!this.Model.DataTotal.Exists || !this.Model.DataVisible.Exists || !this.Model.GuiVisible.Exists)
			{
				return;
			}

			switch (e.Action)
			{
				case Brimerel.MethodEditor.Link.Toolbox.MouseActionFormsEventArgs.ButtonAction.Up:
					this.HandleMouseUp(e);
					break;
				case Brimerel.MethodEditor.Link.Toolbox.MouseActionFormsEventArgs.ButtonAction.Down:
					this.HandleMouseDown(e);
					break;
				case Brimerel.MethodEditor.Link.Toolbox.MouseActionFormsEventArgs.ButtonAction.Move:
					this.HandleMouseMove(e);
					break;
				case Brimerel.MethodEditor.Link.Toolbox.MouseActionFormsEventArgs.ButtonAction.Wheel:
					this.HandleMouseWheel(e);
					break;
			}
		}

		/// <summary>
		/// Releasing any key cancels, including a released modifier.
		/// </summary>
		private void HandleKeyUp(Link.Toolbox.KeyActionFormsEventArgs e)
		{
			this.Cancel();
		}

		/// <summary>
		/// Pressing a modifier key on its own keeps a gesture running; any other key cancels it.
		/// </summary>
		private void HandleKeyDown(Link.Toolbox.KeyActionFormsEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.ShiftKey:
				case Keys.ControlKey:
				case Keys.Menu:
				case Keys.Alt:
				case Keys.LWin:
				case Keys.RWin:
				case Keys.LShiftKey:
				case Keys.RShiftKey:
				case Keys.LControlKey:
				case Keys.RControlKey:
					break;
				default:
					this.Cancel();
					break;
			}
		}

		private void HandleLeave(Link.Toolbox.KeyActionFormsEventArgs e)
		{
			this.Cancel();
		}

		private void View_KeyAction(object sender, Brimerel.MethodEditor.Link.Toolbox.KeyActionFormsEventArgs e)
		{
			if (this.Model == null)
			{
				return;
			}

			if (!this.Model.DataTotal.Exists || !this.Model.DataVisible.Exists || !this.Model.GuiVisible.Exists)
			{
				return;
			}

			switch (e.Action)
			{
				case Brimerel.MethodEditor.Link.Toolbox.KeyActionFormsEventArgs.KeyAction.Up:
					this.HandleKeyUp(e);
					break;
				case Brimerel.MethodEditor.Link.Toolbox.KeyActionFormsEventArgs.KeyAction.Down:
					this.HandleKeyDown(e);
					break;
				case Brimerel.MethodEditor.Link.Toolbox.KeyActionFormsEventArgs.KeyAction.Leave:
					this.HandleLeave(e);
					break;
			}
		}

		/// <summary>
		/// Moves all six handlers from the old view to the new one by unsubscribing before
		/// subscribing, then scrolls the new view to the model window.
		/// </summary>
		public Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisView View
		{
			get
			{
				return m_view;
			}
			set
			{
				if (this.View != null)
				{
					this.View.AxisZoomCanceled -= this.View_AxisZoomCanceled;
					this.View.AxisZoomSizeChanged -= this.View_AxisZoomSizeChanged;
					this.View.MouseAction -= this.View_MouseAction;
					this.View.KeyAction -= this.View_KeyAction;
					this.View.AxisPresenterSeeking -= this.View_AxisPresenterSeeking;
					this.View.PrepareContextMenu -= this.View_PrepareContextMenu;
				}

				m_view = value;

				if (this.View != null)
				{
					this.View.AxisZoomCanceled += this.View_AxisZoomCanceled;
					this.View.AxisZoomSizeChanged += this.View_AxisZoomSizeChanged;
					this.View.MouseAction += this.View_MouseAction;
					this.View.KeyAction += this.View_KeyAction;
					this.View.AxisPresenterSeeking += this.View_AxisPresenterSeeking;
					this.View.PrepareContextMenu += this.View_PrepareContextMenu;
					this.ScrollToView();
				}
			}
		}

		/// <summary>
		/// Adds Unzoom only while the visible window differs from the total range. When the menu
		/// already has entries, an item with no text goes before it. The action sets the visible
		/// window to the total range and rescrolls.
		/// </summary>
		private void View_PrepareContextMenu(object sender, Brimerel.MethodEditor.Link.Toolbox.IPosition position, System.Collections.Generic.IList<Brimerel.MethodEditor.Link.IMenuItem> menu, ref bool cancel)
		{
			if (this.Model != null)
			{
				this.Cancel();

				if (!this.Model.DataTotal.Equals(this.Model.DataVisible))
				{
					if (menu.Count > 0)
					{
						menu.Add(new MenuItemImplementation(null, null, null, false, false, null, null));
					}
					menu.Add(new MenuItemImplementation(null, "Unzoom", null, false, false, null, (System.Object c, System.EventArgs e) =>
					{
						if (this.Model != null)
						{
							this.Model.DataVisible.Set(this.Model.DataTotal);
							this.ScrollToView();
						}
					}));
				}
			}
		}

		/// <summary>
		/// Answers a presenter search only when it comes from this view and asks for this
		/// orientation.
		/// </summary>
		private void View_AxisPresenterSeeking(object sender, Link.Toolbox.Axis.AxisPresenterFindEventArgs e)
		{
			if (sender == this.View && e.Orientation == this.Orientation)
			{
				e.Presenter = this;
			}
		}

		/// <summary>
		/// The view refills the model's GuiVisible and GuiAccess ranges with its used area, with
		/// the vertical slots passed as null; the window is then shown again.
		/// </summary>
		private void View_AxisZoomSizeChanged(object sender, EventArgs e)
		{
			if (this.Model == null)
			{
				return;
			}

			this.Cancel();
			this.ViewGetUsedGuiArea(this.Model.GuiVisible, null, this.Model.GuiAccess, null);
			this.ScrollToView();
		}

		private void View_AxisZoomCanceled(object sender, EventArgs e)
		{
			if (this.Model == null)
			{
				return;
			}

			this.Cancel();
		}

		/// <summary>
		/// Moves the Changed subscription to the new model and, if there is one, scrolls the view
		/// to its window.
		/// </summary>
		public Brimerel.MethodEditor.Link.Toolbox.Axis.IAxisModel Model
		{
			get
			{
				return m_model;
			}
			set
			{
				if (m_model != null)
				{
					m_model.Changed -= this.Model_Changed;
				}

				m_model = value;

				if (m_model != null)
				{
					m_model.Changed += this.Model_Changed;

					this.ScrollToView();
				}
			}
		}

		public bool AllowPanning
		{
			get;
			set;
		}

		public bool AllowZooming
		{
			get;
			set;
		}

		public System.Windows.Input.ModifierKeys PanningKeys
		{
			get;
			set;
		}

		public System.Windows.Input.ModifierKeys ZoomingKeys
		{
			get;
			set;
		}
		public decimal Tick
		{
			get
			{
				return m_tick;
			}
			set
			{
				m_tick = value;
			}
		}

		#endregion
	}
}
