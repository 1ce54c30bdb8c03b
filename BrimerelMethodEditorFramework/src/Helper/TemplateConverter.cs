/*
 * Normalizes comma-separated lists of template folders and compares them. Normalize trims entries,
 * turns commas into dots, and drops empty and duplicate entries. It collapses the set to just
 * "user" or "system" when either appears. ToString and FromString both go through Normalize, and
 * Changed works out which entries were removed and which were added between two lists.
 */
namespace Brimerel.MethodEditor.Framework.Helper
{
	#region using

	using System;
	using System.Collections.Generic;

	using System.Collections.Specialized;

	#endregion // using

	internal static class TemplateConverter
	{
		public	const	string	SystemFolder = "system";
		public	const	string	UserFolder   = "user";

		public	static string[] Normalize (string[] templates)
		{
			if (templates == null)
			{	// EXIT
				return null;
			}

			// Remove duplicates
			StringDictionary	dict = new StringDictionary();

			foreach (string template in templates)
			{
				// StringDictionary keys ignore case, so " A " and "a" collapse into one entry,
				// keeping the last spelling.
				string			s = template.Trim().Replace(",",".");
				if (s != "")
				{
					dict[s] = s;
				}
			}

			bool	bUser = false;
			bool	bSystem = false;
			List<string> 	returnedDict = new List<string>();

			foreach (var temppath in dict.Values)
			{
				var s = temppath.ToString();
				if (s.Equals (SystemFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					bSystem = true;
				}

				if (s.Equals (UserFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					bUser = true;
				}
				returnedDict.Add(temppath.ToString());
			}

			returnedDict.Sort();
			
			// An empty set, or any "user" entry, wins over "system". For example, {"system",
			// "User"} gives {"user"}.
			if (dict.Count == 0 || bUser)
			{
				return new string [] { UserFolder };
			}
			if (bSystem)
			{
				return new string [] { SystemFolder };
			}
			else
			{
				return returnedDict.ToArray();
			}
		}


		internal static string	ToString (string[] templates)
		{
			if (templates == null)
			{	// EXIT
				return null;
			}

			string	all =  String.Join ( ", ", Normalize (templates));
			// "user" alone is written as "". FromString("") splits to {""}, which normalizes back
			// to {"user"}.
			return all == UserFolder ? "" : all;
		}
		internal static string[] FromString (string templates)
		{
			if (templates == null)
			{	// EXIT
				return null;
			}

			return Normalize (templates.Split (new char [] { ',' }));
		}

		internal static void	Changed (string[] from, string[] to, out string[] removed, out string[] added)
		{
			// A null list counts as empty. The other array is handed back as the result itself.
			if (from == null)
			{
				removed = new string [0];
				if (to == null)
				{
					added = new string [0];
				}
				else
				{
					added = to;
				}
			}
			else
			{
				if (to == null)
				{
					added   = new string [0];
					removed = from;
				}
				else
				{	
					var lfrom = new List<string>(from);
					var lto   = new List<string>(to);

					// Each entry of to cancels at most one case-insensitive match in from, and
					// both lists lose it. For example, from {"a","b"} and to {"A","c"} give
					// removed {"b"} and added {"c"}.
					foreach (var str in to)
					{
						bool	removedtoo = false;
						foreach (string f in lfrom)
						{
							if (str.Equals (f, StringComparison.InvariantCultureIgnoreCase))
							{	// gleicher Wert
								lto.Remove(str);
								lfrom.Remove(f);
								removedtoo = true;
								break;
							}
						}

						if (removedtoo)
						{	// hast du etwa zweimal der gleiche Eintrag
							// This drops one more copy of the same spelling from lto. So to
							// {"a","a"} against from {"a"} adds nothing.
							lto.Remove (str);
						}
					}
					removed = lfrom.ToArray ();
					added   = lto.ToArray ();
				}

			}
		}

		internal static void	Changed (string[] from, string to, out string[] removed, out string[] added)
		{
			Changed (from, FromString (to), out removed, out added);
		}
		internal static void	Changed (string from, string[] to, out string[] removed, out string[] added)
		{
			Changed (FromString (from), to, out removed, out added);
		}
		internal static void	Changed (string from, string to, out string[] removed, out string[] added)
		{
			Changed (FromString (from), FromString (to), out removed, out added);
		}
	}
}
