namespace Brimerel.MethodEditor.Framework.Helper
{
	#region using

	using System;
	using System.Globalization;

	#endregion // using

	internal	class	NumericSelectionItem : INumericSelectionItem
	{
		#region fields

		#endregion // fields

		#region ctor

		internal	NumericSelectionItem (decimal? value, string description)
		{
			Value          = value;
			Description    = description;
		}

		#endregion // ctor

		#region properties

		public	decimal?	Value
		{
			get;
			private set;
		}
		public	string	PropertyDescription
		{
			get
			{
				return Description;
			}
		}
		public	string	Description
		{
			get;
			private set;
		}
		public	string	Bound
		{
			get
			{
				return null;
			}
		}

		#endregion // properties

		#region methods

		/// <summary>
		/// Returns -1 only for an empty list. Otherwise an exact match wins, including a null value
		/// matching a null entry; a null value with no exact match yields 0.
		/// </summary>
		internal static int	Find (INumericSelectionItem[] list, decimal? value)
		{
			if (list.Length == 0)
			{	// EXIT
				return -1;
			}

			//
			// Exakter Vergleich
			//
			int i;

			for (i = 0; i < list.Length; i++)
			{
				if (list[i].Value == value)				// Dies vergleicht nicht auf reference sondern Wert
				{	// EXIT - direkt Treffer
					return i;
				}
			}

			// 
			// Ungefaehrer Vergleich
			// Es wird der naehste kleinere oder groessere Wert gefunden
			// Bei Wertegleichstand ueber den Bound findet die "genaue" Mitte zwischen den Grenzen
			// wenn kein Bound angegeben ist dann findet die genaue Mitte im Zahlenraum zwischen den Grenzen
			// vom kleineren Wert zum grossern Wert.
			// Getestet wird dann ob der Wert groesser als die Mitte ist.
			// Falls ja wird der groessere Wert genommen falls nein der kleine Wert.
			//
			if ( ! value.HasValue)
			{	// EXIT So und nicht anders da nachher . noetig
				return 0;
			}

			int		count   = -1;	// index kleinster Wert
			int		greater = -1;	// index groesser Wert
			// Assumes non-null values are sorted ascending: the scan stops at the first entry
			// above value, so count is the last entry at or below it and greater the first above
			// it. Null entries are skipped.
			for (i = 0; i < list.Length; i++)
			{
				if (list[i].Value != null)
				{
					if (value.Value < list[i].Value.Value )
					{
						greater = i;
						break;
					}
					else
					{
						count = i;
					}
				}
			}		

			// Value below every entry gives greater, above every entry gives count; an all-null
			// list gives 0.
			if (count == -1)
			{
				return (greater == -1) ? 0 : greater;
			}
			else if (greater == -1)
			{
				return count;
			}			

			//
			// Feststellen naehster Wert
			//
			decimal? f = list[count].Value;			// naechst kleineren Wert 
			decimal  fdecimal = f.Value;

			decimal? g = list[greater].Value;		// naechst groesseren Wert
			decimal  gdecimal = g.Value;

			decimal  valueToConvert = value.Value;

			decimal? m = null;							// Wert dazwischen mittig zwischen Kleiner und Groesser, oder Bound
			decimal  mdecimal;

			// A parseable Bound on the lower neighbour replaces the midpoint as the split point,
			// but only if it lies within [lower, upper]; a Bound equal to either neighbour sends
			// every value to the other one.
			if (list[count].Bound != null && decimal.TryParse(list[count].Bound, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out mdecimal))
			{	// von links her ist ein Boundwert bekannt 
				if      (mdecimal == fdecimal)	// Bound identisch mit kleinster Wert -> somit Bound = groesster Wert
				{										// EXIT - groesster Wert ist die naehste Wert
					return greater;
				}
				else if (mdecimal == gdecimal)		// Bound identisch mit groesster Wert -> somit bound = kleinster Wert
				{										// EXIT - kleinster Wert ist der naehste Wert			
					return count;
				}
				else if (mdecimal >= fdecimal && mdecimal <= gdecimal)
				{	// Wert zwar existiert aber nicht gleich den Grenzen 
					m = mdecimal;							// Wert wird verwendet		
				}
			}


			
			if (m == null)
			{	// mittig
				// Example: neighbours 10 and 20 give a split at 15, so 15 picks 10 and 15.1 picks
				// 20.
				m = (gdecimal + fdecimal) / 2;			// Dazwischen-Wert
			}

			if (valueToConvert > m.Value)
			{
				return greater; 
			}

			return count;
		}


		// Ohne Bound Vergleich
		internal static int	Find (INumericSelectionItem[] list, string value, bool strict)
		{
			// Throws on a null value; the input is trimmed, but list texts are not.
			string	s = value.ToString().Trim();

			//
			// Vergleich, exakt zuerst
			//
			int?	propdesc = default(int?);
			int?	desc     = default(int?);

			// Later comparers and later items overwrite earlier hits, so the last matching index
			// is kept, and a PropertyDescription hit beats a Description hit.
			foreach (var comp in new [] { StringComparison.CurrentCultureIgnoreCase, StringComparison.InvariantCultureIgnoreCase,
			                                StringComparison.CurrentCulture,         StringComparison.InvariantCulture })
			{
				for (int i = 0; i < list.Length; i++)
				{
					var item = list[i];
					if (item.PropertyDescription != null && item.PropertyDescription.Equals (s, comp))
					{
						propdesc = i;
					}
					if (item.Description != null && item.Description.Equals (s, comp))
					{
						desc = i;
					}
				}
			} // foreach comparer

			int index = propdesc ?? desc ?? -1;
			// With strict, only an exact match counts and -1 means no match.
			if (index >= 0 || strict)
			{
				return index;
			}

			//
			// Zweiter Vergleich der ungefaehr Stimmt, aber einmaliges vorkommt
			//
			if (s != "")
			{
				foreach (var comp in new [] { StringComparison.CurrentCultureIgnoreCase, StringComparison.InvariantCultureIgnoreCase,
										        StringComparison.CurrentCulture,         StringComparison.InvariantCulture })
				{
					for (int i = 0; i < list.Length; i++)
					{
						var item = list[i];
						if ((item.PropertyDescription != null && item.PropertyDescription.StartsWith(s, comp)) ||
							(item.Description         != null && item.Description        .StartsWith (s, comp)))
						{	
							// A prefix shared by two different items is ambiguous and yields -1;
							// the same item hit by several comparers still counts once.
							if (index >= 0 && index != i)
							{	// EXIT not final!
								return -1;
							}
							else
							{
								index = i;
							}
						}
					}
				} // foreach comparer
			}

			return index;
		}
		#endregion // methods
	}
}
