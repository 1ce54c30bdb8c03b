/*
 * Draws a chromatogram trace from a raw file as a line against the shared time axis, with a
 * relative-abundance scale on its left. The view owns a ChromatogramSettingsModel and shows it to
 * the toolbox through a ChromatogramProperty selection. Model events lead to SettingsUpdated,
 * which starts a background ReadRawfile thread that computes ChromatogramData from the model's
 * settings. m_threadState, guarded by m_lock, makes a change during a read set MustRestart, so the
 * running thread loops once more rather than a second thread being started. Each read posts
 * RawfileReadingFinished to the UI thread, which sets the model's LoadingState, and the paint code
 * shows either a message or the trace based on that state.
 */
namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
	using System;
	using System.IO;
	using System.Threading;
	using System.Drawing;
	using Brimerel.MethodEditor.Framework.Implementation;
	using Brimerel.MethodEditor.Framework.Platform;
	using Infragistics.Win;
	using Infragistics.Win.UltraWinExplorerBar;

	public class ChromatogramView : XScale
	{
		private enum ThreadState
		{
			Stopped = 0,
			Working = 1,
			MustRestart = 2
		};

		/// <summary>
		/// Created together with the view, watched through its two events, and disposed in Cleanup.
		/// </summary>
		private ChromatogramSettingsModel	m_model = new ChromatogramSettingsModel();
		/// <summary>
		/// After Model_RawfileChanged this is the model's current loader; Cleanup disposes it as
		/// well as the model.
		/// </summary>
		private RawfileLoader				m_rawfile;
		private object						m_lock = new object();
		private Thread						m_rawfileReader;
		/// <summary>
		/// Assigned by the reader thread and read by the paint and completion code on the UI
		/// thread.
		/// </summary>
		private ChromatogramData			m_chromatogramData;
		private ThreadState					m_threadState;
		private SignallingList<Object>		m_selection = new SignallingList<object>();
		/// <summary>
		/// A cached label bitmap that is dropped on size or font changes and rebuilt on the next
		/// scale paint.
		/// </summary>
		private Bitmap						m_yAxisText;
		private ChromatogramProperty		m_properties;
		private System.ComponentModel.IContainer components;

		# region Construct / Destruct
		/// <summary>
		/// The property object wraps the same model, and the selection list that holds it is what
		/// Activate hands to the toolbox.
		/// </summary>
		public ChromatogramView()
		{
			InitializeComponent();
			PreferredHeight = 160;
			Dimension = "time (min)";
			m_model.RawfileChanged += new EventHandler(Model_RawfileChanged);
			m_model.Changed += new EventHandler(Model_Changed);
			m_properties = new ChromatogramProperty(m_model);
			m_selection.Add(m_properties);
		}

		/// <summary>
		/// Marks the thread as stopped, unhooks and disposes the loader, the label bitmap and the
		/// model, then aborts the reader thread.
		/// </summary>
		private void Cleanup(bool disposeAlsoManagedStuff)
		{
			m_threadState = ThreadState.Stopped;

			if (m_rawfile != null)
			{
				try
				{
					m_rawfile.Finished -= new EventHandler(Rawfile_Finished);
				}
				catch {}

				try
				{
					m_rawfile.Dispose();
				}
				catch {}

				m_rawfile = null;
			}

			if (m_yAxisText != null)
			{
				try
				{
					m_yAxisText.Dispose();
				}
				catch {}

				m_yAxisText = null;
			}

			if (m_model != null)
			{
				m_model.RawfileChanged -= new EventHandler(Model_RawfileChanged);
				m_model.Changed -= new EventHandler(Model_Changed);
				m_model.Dispose();
				m_model = null;
			}

			if (m_rawfileReader != null)
			{
				m_rawfileReader.Abort();
				m_rawfileReader = null;
			}

			if (m_selection != null)
			{
				m_selection.Clear();
				m_selection = null;
			}

			m_chromatogramData = null;
			m_lock = null;
			m_properties = null;
		}
		# endregion

		# region Private functions

		/// <summary>
		/// Uses only the first trace. Scaling uses the maximum over the whole trace, so the height
		/// stays fixed while the visible range changes; with max 2,000,000 and toMax 100, an
		/// intensity of 1,000,000 is drawn 50 px above yBase. The start is stepped back one sample
		/// and the end is the first sample past the range, so the line reaches both edges.
		/// </summary>
		protected void PaintChromatogram(Graphics g, double toMax, float yBase)
		{
			if (m_chromatogramData == null)
			{
				return;
			}

			double[] intensities = m_chromatogramData.IntensitiesArray[0];
			double[] times = m_chromatogramData.PositionsArray[0];
			int length = Math.Min(intensities.Length, times.Length);
			if (length <= 2)
			{
				return;
			}

			double max = 0;
			int start = int.MinValue;
			int end = int.MinValue;

			for (int i = 0; i < length; ++i)
			{
				if (start == int.MinValue)
				{
					if (times[i] >= Range.StartD)
					{
						start = Math.Max(0, i - 1);
					}
				}
				else if (end == int.MinValue)
				{
					if (times[i] > Range.EndD)
					{
						end = i;
					}
				}
				max = Math.Max(max, intensities[i]);
			}

			// A zero maximum is skipped here before it is used as a divisor.
			if (start == int.MinValue || max == 0)
			{
				return;
			}

			if (end == int.MinValue)
			{
				end = length - 1;
			}

			if (end - start + 1 < 2)
			{
				return;
			}

			double factor = toMax / max;
			PointF[] points = new PointF[end - start + 1];
			for (int i = start; i <= end; ++i)
			{
				points[i - start] = new PointF(ToGui((float)times[i]), yBase - (float)(factor * intensities[i]));
			}
			using (Pen pen = new Pen(Color.Black, 0.7F))
			{
				g.DrawLines(pen, points);
			}
		}

		/// <summary>
		/// Without data, the state message is centred over the plot. In Reloading the previous
		/// trace is still drawn under the message; in every other state without data, painting
		/// stops after the base content.
		/// </summary>
		protected override void PaintContent(Graphics g, int yBase)
		{
			// Draw the content: e.g. chromatogram data from the raw files
			String text = "";
			bool hasData = false;

			switch (m_model.LoadingState)
			{
				case ChromatogramSettingsModel.LoadingType.Loaded:
				{
					if (m_chromatogramData == null || m_chromatogramData.Length == 0)
					{
						text = "The rawfile " + Path.GetFileNameWithoutExtension(m_model.Rawfile) + " is empty or damaged";
					}
					else
					{
						hasData = true;
					}
				} break;
				case ChromatogramSettingsModel.LoadingType.Loading:
				case ChromatogramSettingsModel.LoadingType.Reloading:
				{
					text = "Loading " + Path.GetFileNameWithoutExtension(m_model.Rawfile);
				} break;

				case ChromatogramSettingsModel.LoadingType.Unselected:
					text = "Select raw file by using the 'Properties of the Chromatogram'.";
					break;
			}

			if (!hasData)
			{
				RectangleF rect = new RectangleF(new PointF(PaintRange.StartF, 0), new SizeF(PaintRange.WidthF, yBase));
				using (StringFormat sf = (StringFormat)StringFormat.GenericTypographic.Clone())
				{
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					using (Font font = new Font(LabelFont, FontStyle.Italic))
					{
						g.DrawString(text, font, Brushes.Black, rect, sf);
					}
				}

				if (m_model.LoadingState != ChromatogramSettingsModel.LoadingType.Reloading)
				{
					base.PaintContent(g, yBase);
					return;
				}
			}

			try
			{
				// Passing yBase less half a label height as toMax leaves that much room at the
				// top; drawing errors are swallowed.
				PaintChromatogram(g, yBase - LabelFont.Height/2, yBase);
			}
			catch{}
			base.PaintContent(g, yBase);
		}

		/// <summary>
		/// The scale is drawn only in Loaded or Reloading with data present.
		/// </summary>
		protected override void PaintUserScale(Graphics g, int yBase)
		{
			switch (m_model.LoadingState)
			{
				case ChromatogramSettingsModel.LoadingType.Reloading:
				case ChromatogramSettingsModel.LoadingType.Loaded:
				{
					if (m_chromatogramData == null || m_chromatogramData.Length == 0)
					{
						return;
					}
				} break;

				default:
				{
					return;
				}
			}
			// The TIC-Scale
			int h = LabelFont.Height;
			int half = h/2;
			float quarter = h/2.0F;

			// Picks the number of labelled divisions from the height. With a label height of 12
			// and yBase 200, 194/36 + 1 = 6, which becomes 5, so labels fall every 20%.
			int lines = (yBase - half)/(h*3) + 1;
			switch (lines)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				{
					lines = 2;
				} break;

				case 4:
				{
					lines = 4;
				} break;

				default:
				{
					lines = 5;
				}	break;
			}

			double scale = yBase - half;
			using (StringFormat sf = (StringFormat)StringFormat.GenericTypographic.Clone())
			{
				sf.Alignment = StringAlignment.Far;
				sf.LineAlignment = StringAlignment.Center;

				g.DrawLine(Pens.Black, new PointF(PaintRange.StartF, half), new PointF(PaintRange.StartF, yBase));

				float leftmost = PaintRange.StartF - quarter;

				// Ticks every 5%. Full-length ticks go where i is a multiple of 100/lines,
				// half-length ticks elsewhere, and only the full ones get a number.
				for (double i = 0; i <= 100.01; i += 5)
				{
					float thisOne = quarter;
					double remain = Math.Abs(Math.IEEERemainder(i, 100.0F/lines));
					if (remain > 0.1)
					{
						thisOne /= 2;
					}

					float j = yBase - (float)(scale * i/100);
					PointF start = new PointF(PaintRange.StartF - thisOne, j);
					g.DrawLine(Pens.Black, start, new PointF(PaintRange.StartF, j));

					if (remain <= 1)
					{
						start.X -= 1.5F;
						start.Y -= 1F;
						String str = i.ToString();
						g.DrawString(str, LabelFont, Brushes.Black, start, sf);
						leftmost = Math.Min(leftmost, start.X - g.MeasureString(str, LabelFont, int.MaxValue, sf).Width);
					}
				}

				// The label strip is capped at 1.4 label heights and placed just left of the
				// widest number. With leftmost 50 and height 12, the cap is 16 and the strip spans
				// 34–50.
				int val = (int)leftmost;
				int pos = 0;
				if (val > (int)(LabelFont.Height*1.4))
				{
					pos = val - (int)(LabelFont.Height*1.4);
					val = (int)(LabelFont.Height*1.4);
				}

				if (m_yAxisText == null)
				{
					m_yAxisText = CreateYLabel("Relative Abundance", BackColor);
				}

				Rectangle rect = new Rectangle(pos, 0, val, yBase);
				DrawYLabel(g, m_yAxisText, rect);
			}
			
			base.PaintUserScale(g, yBase);
		}

		/// <summary>
		/// The cached label depends on size, so it is dropped and rebuilt on the next paint.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			if (m_yAxisText != null)
			{
				m_yAxisText.Dispose();
				m_yAxisText = null;
			}
		}

		protected override void OnLabelFontChanged(EventArgs e)
		{
			base.OnLabelFontChanged(e);

			if (m_yAxisText != null)
			{
				m_yAxisText.Dispose();
				m_yAxisText = null;
			}

			Refresh();
		}
		# endregion


		#region Events
		/// <summary>
		/// Runs on enter and on focus, so the toolbox shows this chromatogram's properties.
		/// </summary>
		private void Activate()
		{
			if (Toolbox != null)
			{
				Toolbox.SetSelectionList(m_selection, "Chromatogram", "");
				m_properties.Toolbox = Toolbox;
			}
		}

		protected override void OnEnter(EventArgs e)
		{
			Activate();
			base.OnEnter(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			Activate();
			base.OnGotFocus(e);
		}

		/// <summary>
		/// Does nothing until a loader exists. If a read is running, it only sets MustRestart so
		/// the thread rereads with the current settings. A blank raw file clears the data and sets
		/// Unselected. Otherwise it sets Loading when there is no data yet, or Reloading so the old
		/// trace stays visible, then starts the reader. Exceptions are swallowed.
		/// </summary>
		private object SettingsUpdated(Object arg)
		{
			if (m_rawfile == null)
			{
				return null;
			}

			try
			{
				lock (m_lock)
				{
					if (m_threadState != ThreadState.Stopped)
					{
						m_threadState = ThreadState.MustRestart;
						return null;
					}
				}

				if (m_model.Rawfile.Trim() == "")
				{
					m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Unselected;
					m_chromatogramData = null;
					Invalidate();

					return null;
				}
				else if (m_chromatogramData == null)
				{
					m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Loading;
				}
				else
				{
					m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Reloading;
				}

				m_rawfileReader = new Thread(new ThreadStart(ReadRawfile));
				m_rawfileReader.Name = "RawFileReader";
				m_threadState = ThreadState.Working;
				m_rawfileReader.Start();
				Invalidate();
			}
			catch {}

			return null;
		}

		private void RefreshProperties()
		{
			Toolbox.SelectionUpdated(false);
		}

		/// <summary>
		/// The toolbox is refreshed only when LoadingState actually changed.
		/// </summary>
		private object SettingsUpdatedAndRefresh(Object arg)
		{
			ChromatogramSettingsModel.LoadingType prev = m_model.LoadingState;
			Object ret = SettingsUpdated(arg);
			if (prev != m_model.LoadingState)
			{
				RefreshProperties();
			}
			return ret;
		}

		private void Model_Changed(object sender, EventArgs e)
		{
			SettingsUpdatedAndRefresh(null);
		}

		/// <summary>
		/// Filter and range text are cleared first, and each clear can raise Changed before
		/// m_rawfile points at the new loader. The chart then either waits for Finished or updates
		/// at once.
		/// </summary>
		private void Model_RawfileChanged(object sender, EventArgs e)
		{
			m_model.MassRangesString = "";
			m_model.FilterString = "";

			m_rawfile = m_model.Loader;
			m_rawfile.Finished += new EventHandler(Rawfile_Finished);
			// Finished is awaited only while the loader is still Loading. Otherwise the chart
			// is updated at once.
			if (m_rawfile.State != RawfileLoader.LoaderState.Loading)
			{
				m_rawfile.Finished -= new EventHandler(Rawfile_Finished);
				SettingsUpdatedAndRefresh(null);
			}
		}

		/// <summary>
		/// Unhooks itself so it runs once per loader, then marshals the update onto the control's
		/// thread.
		/// </summary>
		private void Rawfile_Finished(object sender, EventArgs e)
		{
			m_rawfile.Finished -= new EventHandler(Rawfile_Finished);
			BeginInvoke(new SimpleDelegate(SettingsUpdatedAndRefresh), new object[1]);
		}

		/// <summary>
		/// Runs on the UI thread after each read pass. A stopped thread gives Loaded with data or
		/// Unselected without; a running one gives Reloading or Loading. The reader posts this
		/// before it decides whether to loop, so the state is read whenever the message runs.
		/// </summary>
		private object RawfileReadingFinished(Object arg)
		{
			bool refresh = false;

			lock (m_lock)
			{
				ChromatogramSettingsModel.LoadingType prev = m_model.LoadingState;
				switch (m_threadState)
				{
					case ThreadState.Stopped:
					{
						if (m_chromatogramData == null)
						{
							m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Unselected;
						}
						else
						{
							m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Loaded;
						}
					} break;

					case ThreadState.Working:
					case ThreadState.MustRestart:
					{
						if (m_chromatogramData == null)
						{
							m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Loading;
						}
						else
						{
							m_model.LoadingState = ChromatogramSettingsModel.LoadingType.Reloading;
						}
					} break;
				}
				refresh = (m_model.LoadingState != prev);
			}
			Invalidate();
			if (refresh)
			{
				RefreshProperties();
			}

			return null;
		}

		/// <summary>
		/// Computes data only when the loader reports Loaded; otherwise, or on an exception, the
		/// data becomes null.
		/// </summary>
		private void ReadRawfile()
		{
			for (;;)
			{
				// Resetting to Working clears a pending MustRestart, so only a change made during
				// this pass causes another one.
				m_threadState = ThreadState.Working;

				RawfileLoader loader = m_rawfile;
				ChromatogramData data = null;
				try
				{
					if (loader.State == RawfileLoader.LoaderState.Loaded)
					{
						ChromatogramSettings[] settings = new ChromatogramSettings[1] { m_model.Settings };
						data = loader.Rawfile.GetChromatogramData(settings);
					}
				}
				catch {}
				m_chromatogramData = data;

				// poor man's error handling
				try
				{
					// BeginInvoke can throw if the control has no handle any more; that is
					// ignored.
					BeginInvoke(new SimpleDelegate(RawfileReadingFinished), new object[1]);
				}
				catch {}

				// The restart check and the switch to Stopped happen under the lock that
				// SettingsUpdated uses, so a change either gets another pass or finds the thread
				// stopped and starts a new one.
				lock (m_lock)
				{
					if (m_threadState == ThreadState.MustRestart)
					{
						continue;
					}

					m_threadState = ThreadState.Stopped;
				}
				break;
			}
		}		
		# endregion

		# region Dispose / InitializeComponent
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Cleanup runs on both the disposing and finalizer paths.
			Cleanup(disposing);
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// ChromatogramView
			//
			this.ResumeLayout(false);
		}
		#endregion
	}
}
