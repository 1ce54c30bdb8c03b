/*
 * Holds the user's chromatogram choices (raw file, trace kind, scan filter, neutral fragment mass,
 * mass ranges and tolerance) and turns them into a new ChromatogramSettings object on request.
 * Each setter compares the new value with the old one. It raises Changed for value edits and
 * RawfileChanged when the raw file is swapped, so listeners react only to real differences.
 * Swapping the raw file creates a new RawfileLoader and disposes the old one. Mass range text is
 * split on the current culture's list separator and parsed into sorted, de-duplicated RangeItem
 * values. Single masses are widened by the tolerance before they reach the settings. Equality
 * compares normalized filter and range text rather than the raw strings.
 */
namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text;
	using System.Collections.Generic;
	using System.Threading;
	using Brimerel.MethodEditor.Framework.Platform;

	internal class ChromatogramSettingsModel : IDisposable
	{
		/// <summary>
		/// The Settings property maps each member to the ChromatogramSettings trace of the same
		/// name; the Description attributes carry display text.
		/// </summary>
		internal enum TraceType
		{
			[Description("TIC")] Tic,
			[Description("Neutral Fragment")] NeutralFragment,
			[Description("Base Peak")] BasePeak,
			[Description("Mass Range")] MassRange
		};

		internal enum ToleranceType
		{
			[Description("ppm")] Ppm,
			[Description("mmu")] Mmu
		}

		/// <summary>
		/// Nothing in this class changes this state; it is set through LoadingState by the code
		/// that runs the loading.
		/// </summary>
		internal enum LoadingType
		{
			Unselected,
			Loading,
			Reloading,
			Loaded
		};

		/// <summary>
		/// Starts as a loader for the empty name, so Loader and Rawfile work before any file is
		/// chosen. It is replaced and disposed in the Rawfile setter and RevertTo, and it is nulled
		/// by Dispose.
		/// </summary>
		private RawfileLoader		m_loader = new RawfileLoader("");
		private string				m_filterString = "";
		/// <summary>
		/// Defaults are a neutral fragment mass of 18 and a tolerance of 5. The tolerance unit
		/// starts as Ppm because that is the first member of ToleranceType.
		/// </summary>
		private decimal				m_neutralFragmentMass = 18;
		private TraceType			m_trace;
		private string				m_massRangesString = "";
		private decimal				m_massTolerance = 5;
		private ToleranceType		m_massToleranceType;
		private LoadingType			m_loadingType;
		/// <summary>
		/// Holds 0 until Dispose runs and is then swapped to 1 atomically, so the public Dispose
		/// body runs at most once.
		/// </summary>
		private int					m_disposed;

		internal ChromatogramSettingsModel()
		{
		}

		/// <summary>
		/// The finalizer releases the loader but does not raise Disposing.
		/// </summary>
		~ChromatogramSettingsModel()
		{
			Dispose(false);
		}

		public event EventHandler Disposing;

		/// <summary>
		/// The field is nulled before the loader is disposed, so a second call finds nothing to do;
		/// exceptions from the loader's Dispose are swallowed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_loader != null)
			{
				RawfileLoader loader = m_loader;
				m_loader = null;

				try
				{
					if (loader != null)
					{
						loader.Dispose();
					}
				}
				catch {}
			}
		}

		public void Dispose()
		{
			// Exchange returns the earlier value, so every call after the first sees 1 and
			// returns.
			int disposed = Interlocked.Exchange(ref m_disposed, 1);
			if (disposed != 0)
			{
				return;
			}
			
			// Disposing is raised while the loader is still in place, so handlers can still read
			// Rawfile.
			if (Disposing != null)
			{
				Disposing(this, EventArgs.Empty);
			}

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal LoadingType LoadingState
		{
			get { return m_loadingType; }
			set { m_loadingType = value; }
		}

		internal event EventHandler Changed;
		internal event EventHandler RawfileChanged;

		/// <summary>
		/// Setters pass their comparison result straight in, and the event fires only when it is
		/// true and has subscribers.
		/// </summary>
		protected void FireChanged(bool hasChanged)
		{
			if (hasChanged && Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		protected void FireRawfileChanged(bool hasChanged)
		{
			if (hasChanged && RawfileChanged != null)
			{
				RawfileChanged(this, EventArgs.Empty);
			}
		}

		#region Equals and GetHashCode
		/// <summary>
		/// Uses the loader's SameAs; Loader is null after Dispose, so this must not be called on a
		/// disposed model.
		/// </summary>
		protected bool EqualRawfile(ChromatogramSettingsModel other)
		{
			if (other == null)
			{
				return false;
			}
			return Loader.SameAs(other.Rawfile);
		}

		/// <summary>
		/// With a comma as list separator, "300,100-200" and "100 - 200, 300" both normalize to
		/// "100 - 200, 300" and count as equal. Two range strings that both fail to parse normalize
		/// to null and also count as equal.
		/// </summary>
		protected virtual bool EqualValues(ChromatogramSettingsModel other)
		{
			if (other == null)
			{
				return false;
			}

			if (m_trace != other.m_trace ||
				m_neutralFragmentMass != other.m_neutralFragmentMass ||
				m_massTolerance != other.m_massTolerance ||
				m_massToleranceType != other.m_massToleranceType ||
				m_neutralFragmentMass != other.m_neutralFragmentMass)
			{
				return false;
			}

			if (NormalizeFilterString(m_filterString) != NormalizeFilterString(other.m_filterString))
			{
				return false;
			}
			if (NormalizeMassRanges(m_massRangesString) != NormalizeMassRanges(other.m_massRangesString))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// An object that is not a model gives a null other, which both helpers reject.
		/// </summary>
		public override bool Equals(object obj)
		{
			ChromatogramSettingsModel other = obj as ChromatogramSettingsModel;

			return EqualRawfile(other) && EqualValues(other);
		}

		public override int GetHashCode()
		{
			return Rawfile.GetHashCode() ^
				m_trace.GetHashCode() ^
				m_neutralFragmentMass.GetHashCode() ^
				m_massTolerance.GetHashCode() ^
				m_massToleranceType.GetHashCode() ^
				m_neutralFragmentMass.GetHashCode() ^
				m_filterString.GetHashCode() ^
				m_massRangesString.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Both change flags are computed before anything is copied, so the events describe the
		/// difference from the old state. The loader is replaced only if the raw file differs, and
		/// LoadingState is not copied. RawfileChanged fires before Changed.
		/// </summary>
		internal void RevertTo(ChromatogramSettingsModel previous)
		{
			bool rfChanging = !EqualRawfile(previous);
			bool changing = !EqualValues(previous);

			if (rfChanging)
			{
				RawfileLoader oldLoader = m_loader;
				m_loader = new RawfileLoader(previous.Rawfile);
				if (oldLoader != null)
				{
					oldLoader.Dispose();
				}
			}
			m_filterString = previous.m_filterString;
			m_trace = previous.m_trace;
			m_neutralFragmentMass = previous.m_neutralFragmentMass;
			m_massRangesString = previous.m_massRangesString;
			m_massTolerance = previous.m_massTolerance;
			m_massToleranceType = previous.m_massToleranceType;

			FireRawfileChanged(rfChanging);
			FireChanged(changing);
		}

		/// <summary>
		/// The setter turns null into "" and builds a new loader only when SameAs says the name
		/// differs; RawfileChanged carries that same result.
		/// </summary>
		internal string Rawfile
		{
			get { return Loader.Name; }
			set 
			{ 
				String v = value ?? "";
				bool changing;
				if (Loader == null)
				{
					changing = true;
				}
				else
				{
					changing = !Loader.SameAs(v);
				}
				if (changing)
				{
					RawfileLoader oldLoader = m_loader;
					m_loader = new RawfileLoader(v);
					if (oldLoader != null)
					{
						oldLoader.Dispose();
					}
				}
				FireRawfileChanged(changing);
			}
		}

		internal RawfileLoader Loader
		{
			get { return m_loader; }
		}

		internal string FilterString
		{
			get { return m_filterString; }
			set 
			{
				// Null is stored as "", so the field never holds null. The comparison is on the
				// exact text, so a whitespace-only edit still raises Changed even though
				// EqualValues treats it as no change.
				string fs = value ?? "";
				bool changing = !(fs == m_filterString);
				m_filterString = fs;
				FireChanged(changing);
			}
		}

		internal bool IsValidFilterString(string filterString)
		{
			return ScanFilter.ValidateFilterString(filterString);
		}

		/// <summary>
		/// The input must not be null. After trimming, a blank filter stays "", and any other
		/// filter is parsed and reprinted by ScanFilter, so filters written differently but giving
		/// the same text compare equal.
		/// </summary>
		internal string NormalizeFilterString(string filterString)
		{
			filterString = filterString.Trim();
			if (filterString == "")
			{
				return "";
			}
			return ScanFilter.FromString(filterString).ToString();
		}

		internal TraceType Trace
		{
			get { return m_trace; }
			set 
			{ 
				bool changing = !(value == m_trace);
				m_trace = value; 
				FireChanged(changing);
			}
		}

		internal decimal NeutralFragmentMass
		{
			get { return m_neutralFragmentMass; }
			set 
			{
				bool changing = !(value == m_neutralFragmentMass);
				m_neutralFragmentMass = value; 
				FireChanged(changing);
			}
		}

		internal string MassRangesString
		{
			get { return m_massRangesString; }
			set 
			{
				string fs = value ?? "";
				bool changing = !(fs == m_massRangesString);
				m_massRangesString = fs; 
				FireChanged(changing);
			}
		}

		/// <summary>
		/// A single mass has End null and is widened by the tolerance in ResolveMassRanges; a range
		/// has both ends.
		/// </summary>
		internal struct RangeItem : IComparable<RangeItem>
		{
			internal decimal Start;
			internal decimal? End;

			internal RangeItem(decimal start, decimal? end)
			{
				Start = start;
				End = end;
			}

			internal RangeItem(RangeItem item)
			{
				Start = item.Start;
				End = item.End;
			}

			#region Equals and GetHashCode
			/// <summary>
			/// The unboxing cast throws for null or other types, and the catch turns that into
			/// false.
			/// </summary>
			public override bool Equals(object obj)
			{
				try
				{
					RangeItem other = (RangeItem)obj;
					return Start.Equals(other.Start) && End.Equals(other.End);
				}
				catch
				{
					return false;
				}
			}

			public override int GetHashCode()
			{
				return Start.GetHashCode() ^ End.GetHashCode();
			}
			#endregion

			#region IComparable<RangeItem> Members

			/// <summary>
			/// Orders by Start, then places a single mass before ranges with the same start, then
			/// orders by End; for example 100 &lt; 100-100.5 &lt; 100-200.
			/// </summary>
			public int CompareTo(RangeItem other)
			{
				int result = Start.CompareTo(other.Start);

				if (result == 0)
				{
					if (End.HasValue)
					{
						if (other.End.HasValue)
						{
							result = End.Value.CompareTo(other.End.Value);
						}
						else
						{
							result = 1;
						}
					}
					else if (other.End.HasValue)
					{
						result = -1;
					}
				}

				return result;
			}

			#endregion

			private static char[] dash = new char[] { '-' };

			/// <summary>
			/// Splits on '-' only, so "100-200" is a range and "150" a single mass. "1-2-3" is
			/// rejected, as is an end below the start. "-5" is rejected too, because it splits into
			/// "" and "5" and the empty part fails to parse. Numbers are parsed with the current
			/// culture.
			/// </summary>
			internal static bool TryParse(string candidate, out RangeItem value)
			{
				String[] values = candidate.Split(dash, StringSplitOptions.None);
				value = new RangeItem();

				if (values.Length < 1 || values.Length > 2)
				{
					return false;
				}

				if (!Decimal.TryParse(values[0], out value.Start))
				{
					return false;
				}

				if (values.Length == 2)
				{
					decimal end;
					if (!Decimal.TryParse(values[1], out end))
					{
						return false;
					}
					if (end < value.Start)
					{
						return false;
					}

					value.End = end;
				}

				return true;
			}

			/// <summary>
			/// "0.#######" keeps up to seven decimals with no trailing zeros, so 100.50 to 200
			/// prints as "100.5 - 200".
			/// </summary>
			public override string ToString()
			{
				StringBuilder text = new StringBuilder();
				text.Append(Start.ToString("0.#######"));
				if (End.HasValue)
				{
					text.Append(" - ");
					text.AppendFormat(End.Value.ToString("0.#######"));
				}
				return text.ToString();
			}
		};

		/// <summary>
		/// Returns an empty array for blank text, null if any entry fails to parse, and otherwise
		/// the sorted items without duplicates. Only the first character of the list separator is
		/// used. Empty entries are dropped, so "100,,200" gives two items when the separator is a
		/// comma.
		/// </summary>
		internal static RangeItem[] MassRanges(string massRangeString)
		{
			massRangeString = massRangeString.Trim();

			if (massRangeString == "")
			{
				return new RangeItem[0];
			}

			String separators = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
			String[] candidates = massRangeString.Split(new char[] { separators[0] }, StringSplitOptions.RemoveEmptyEntries);

			RangeItem[] list = new RangeItem[candidates.Length];
			for (int i = 0; i < list.Length; ++i)
			{
				if (!RangeItem.TryParse(candidates[i], out list[i]))
				{
					return null;
				}
			}

			// The list can still be empty here when the text holds only separators, such as ",,".
			if (list.Length == 0)
			{
				return list;
			}

			Array.Sort(list);

			List<RangeItem> result = new List<RangeItem>(list.Length);
			result.Add(list[0]);
			for (int i = 1; i < list.Length; ++i)
			{
				// Sorting puts duplicates next to each other, so comparing with the last kept item
				// removes them all.
				if (!list[i].Equals(result[result.Count - 1]))
				{
					result.Add(list[i]);
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Gives every item explicit ends. For a single mass, Ppm uses mass × tolerance /
		/// 1,000,000: 500 at 5 ppm becomes 499.9975–500.0025. Mmu uses tolerance / 1000: 5 mmu is
		/// ±0.005. The start is clamped at 0, and results are re-sorted because widening can change
		/// the order. A null list stays null.
		/// </summary>
		internal static RangeItem[] ResolveMassRanges(RangeItem[] list, ChromatogramSettingsModel model, bool round)
		{
			if (list == null)
			{
				return null;
			}

			RangeItem[] ranges = new RangeItem[list.Length];
			for (int i = 0; i < list.Length; ++i)
			{
				decimal start = list[i].Start;
				decimal end;
				if (list[i].End.HasValue)
				{
					end = list[i].End.Value;
				}
				else
				{
					decimal tolerance = 0;
					switch (model.MassToleranceType)
					{
						case ToleranceType.Ppm:
						{
							tolerance = list[i].Start * (model.MassTolerance/1000000);
						} break;
						case ToleranceType.Mmu:
						{
							tolerance = model.MassTolerance/1000;
						} break;
					}
					end = start + tolerance;
					start = Math.Max(0, start - tolerance);
				}

				if (round)
				{
					start =  Math.Round(start, 5);
					end = Math.Round(end, 5);
				}

				ranges[i] = new RangeItem(start, end);
			}

			Array.Sort(ranges);

			return ranges;
		}

		/// <summary>
		/// Returns null when the text does not parse; otherwise the items are joined with the list
		/// separator and a space.
		/// </summary>
		internal string NormalizeMassRanges(string massRangeString)
		{
			RangeItem[] items = MassRanges(massRangeString);
			if (items == null)
			{
				return null;
			}

			StringBuilder text = new StringBuilder(200);
			for (int i = 0; i < items.Length; ++i)
			{
				if (i != 0)
				{
					text.Append(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
					text.Append(' ');
				}
				text.Append(items[i]);
			}
			
			return text.ToString();
		}

		internal decimal MassTolerance
		{
			get { return m_massTolerance; }
			set
			{
				bool changing = !(value == m_massTolerance);
				m_massTolerance = value; 
				FireChanged(changing);
			}
		}

		internal ToleranceType MassToleranceType
		{
			get { return m_massToleranceType; }
			set 
			{
				bool changing = !(value == m_massToleranceType);
				m_massToleranceType = value; 
				FireChanged(changing);
			}
		}

		#region Settings Builder
		/// <summary>
		/// Builds a new settings object on every read. FragmentMass is set only for the neutral
		/// fragment trace. Mass ranges are added for every trace except TIC and are resolved
		/// without rounding. Range text that is empty or invalid leaves MassRangeCount untouched,
		/// and MassRangeCount is assigned before the MassRanges entries are written.
		/// </summary>
		internal ChromatogramSettings Settings
		{
			get
			{
				ChromatogramSettings settings = new ChromatogramSettings();

				switch (Trace)
				{
					case TraceType.Tic:
					{
						settings.Trace = ChromatogramSettings.TraceType.Tic;
					} break;
					case TraceType.NeutralFragment:
					{
						settings.Trace = ChromatogramSettings.TraceType.NeutralFragment;
						settings.FragmentMass = (double)NeutralFragmentMass;
					} break;
					case TraceType.MassRange:
					{
						settings.Trace = ChromatogramSettings.TraceType.MassRange;
					} break;
					case TraceType.BasePeak:
					{
						settings.Trace = ChromatogramSettings.TraceType.BasePeak;
					} break;
				}

				if (FilterString != "")
				{
					settings.Filter = ScanFilter.FromString(FilterString);
				}

				if (Trace != TraceType.Tic)
				{
					RangeItem[] list = MassRanges(MassRangesString);
					list = ResolveMassRanges(list, this, false);
					if (list != null && list.Length > 0)
					{
						settings.MassRangeCount = list.Length;
						for (int i = 0; i < list.Length; ++i)
						{
							// End has a value here because ResolveMassRanges sets both ends of
							// every item.
							settings.MassRanges[i] = new Range((double)list[i].Start, (double)list[i].End.Value);
						}
					}
				}

				return settings;
			}
		}
		#endregion
	};
}
