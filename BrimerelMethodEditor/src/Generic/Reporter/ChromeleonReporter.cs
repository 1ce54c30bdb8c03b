/*
 * Writes a nested textual description of an action's settings into a shared StringBuilder through
 * the toolbox's Chromeleon writer. The constructor opens an object for the action, StackNewGroups
 * opens one nested object per group, and PopGroups closes them innermost first. Dispose closes any
 * groups still open and then the action object, so every StartObject is paired with an EndObject.
 * The indent is the starting level plus the number of open groups. The view-based AddValue
 * overloads ignore the passed current and previous values, read the current value from the view by
 * reflection and hand it to SummaryHelper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Generic.Reporter
{
	public class ChromeleonReporter : Reporter
	{
		/// <summary>
		/// The output buffer is shared with m_helper. Dispose sets it to null, so a second Dispose
		/// writes nothing more.
		/// </summary>
		private StringBuilder m_sb;
		private IToolbox m_toolbox;
		private SummaryHelper m_helper;
		/// <summary>
		/// The action object is written at this level, and each open group adds one level.
		/// </summary>
		private int m_indentionLevel;
        /// <summary>
        /// Holds the characters that TypeName keeps.
        /// </summary>
        private static readonly HashSet<char> m_alfaNumericOrUnderscore = CreateAlfaNumericOrUnderscore();

        /// <summary>
        /// Fills the set with ASCII A–Z, a–z, 0–9 and '_' only; accented or other non-ASCII letters
        /// are not included.
        /// </summary>
        private static HashSet<char> CreateAlfaNumericOrUnderscore()
        {
            var hashSet = new HashSet<char>();
            var c = 'A';
            while (c <= 'Z')
			{
			    hashSet.Add(c);
                c++;
			}
            c = 'a';
            while (c <= 'z')
            {
                hashSet.Add(c);
                c++;
            }
            c = '0';
            while (c <= '9')
            {
                hashSet.Add(c);
                c++;
            }
            hashSet.Add('_');
            return hashSet;
        }

        public ChromeleonReporter(StringBuilder builder, CultureInfo culture, IToolbox toolbox, PrometheusAction action, int indentionLevel)
		    : base(action)
		{
			m_sb = builder;
            Culture = culture;
			m_toolbox = toolbox;
			m_indentionLevel = indentionLevel;
			m_helper = new SummaryHelper(Culture, m_toolbox, m_sb);
            // Opens the action's object; the matching EndObject is written in Dispose.
            m_toolbox.Chromeleon.StartObject(Culture, m_sb, Action.FullInternalName, Action.UserName, Action.Get(Link.DescriptionType.Description), Action.Guid.ToString(), m_indentionLevel);
        }

        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                if (m_sb != null)
                {
                    // Errors while closing are swallowed so that the references are still cleared
                    // and base.Dispose is still reached.
                    try
                    {
                        // Open groups are closed before the action object so that the nesting
                        // stays balanced.
                        if (Groups.Count > 0)
                            PopGroups(Groups.Count);
                        m_toolbox.Chromeleon.EndObject(Culture, m_sb, Action.FullInternalName, Action.Guid.ToString(), m_indentionLevel);
                    }
                    catch
                    {
                    }
                }
                m_sb = null;
                m_toolbox = null;
                m_helper = null;
            }
            base.Dispose(disposeEvenManagedStuff);
        }

        public override bool IsChromeleonReporter
        {
            get { return true; }
        }

		/// <summary>
		/// Keeps only ASCII letters, digits and underscores, lowercased; "Pump Flow (ml)" becomes
		/// "pumpflowml", and a name with none of these becomes "".
		/// </summary>
		private string TypeName(string groupName)
		{
			var sb = new StringBuilder();
			foreach (char c in groupName)
			{
			    if (m_alfaNumericOrUnderscore.Contains(c))
                    sb.Append(Char.ToLowerInvariant(c));
			}
			return sb.ToString();
		}

        public override void StackNewGroups(params string[] groupNames)
		{
			if (groupNames != null)
			{
				// Levels use the count before the push; with an indent of 2 and one open group,
				// two new groups start at levels 4 and 5.
				for (var i = 0; i < groupNames.Length; i++)
					m_toolbox.Chromeleon.StartObject(Culture, m_sb, TypeName(groupNames[i]), groupNames[i], m_indentionLevel + Groups.Count + i + 1);
			}
			// The base push comes after the loop because the levels above rely on the old
			// Groups.Count.
			base.StackNewGroups(groupNames);
		}

		public override void PopGroups(int count)
		{
			// Closes at most Groups.Count groups, innermost first. With an indent of 2, three open
			// groups and count 2, Groups[2] ends at level 5 and Groups[1] at level 4, the same
			// levels they started at.
			for (var i = 0; i < Math.Min(count, Groups.Count); i++)
			{
				var groupName = Groups[Groups.Count - 1 - i];
				m_toolbox.Chromeleon.EndObject(Culture, m_sb, TypeName(groupName), m_indentionLevel + Groups.Count - i);
			}
			// The base pop comes after the loop because the loop still reads the groups being
			// closed.
			base.PopGroups(count);
		}

        public override void AddValue(string propertyName, string[] uiValues, string current, string previous)
        {
            // Writes the property one level below the innermost group; uiValues must hold at least
            // three elements, and current and previous are not used.
            m_toolbox.Chromeleon.Property(Culture, m_sb, uiValues[0], uiValues[1], uiValues[2], null, propertyName, null, m_indentionLevel + Groups.Count + 1);
        }

		public override void AddValue(IPrometheusActionView view, string propertyName, object current, object previous)
		{
			var type = view.GetType();
			var property = type.GetProperty(propertyName);
			// The view's property value is reported, not the current argument.
			var current1 = property.GetValue(view, null);
			m_helper.EmitChromeleonComponents(current1, type, propertyName, m_indentionLevel + Groups.Count + 1);
		}

		public override void AddValue(IPrometheusActionView view, string propertyName, decimal? current, decimal? previous)
		{
			var type = view.GetType();
			var property = type.GetProperty(propertyName);
			var current1 = property.GetValue(view, null);
		    decimal? temp;
		    // Converts int, decimal or null to decimal?, so an int property value of 5 becomes 5m;
		    // any other type throws.
		    if (current1 == null)
                temp = null;
		    else if (current1 is int)
		        temp = new decimal?((int)current1);
		    else if (current1 is decimal)
                temp = new decimal?((decimal)current1);
            else if (current1 is decimal?)
                temp = (decimal?)current1;
            else
                throw new ArgumentException("The property type " + property.PropertyType + " is not of a decimal type.", "valueName");
			m_helper.EmitChromeleonComponents(temp, type, propertyName, m_indentionLevel + Groups.Count + 1);
		}

		public override void AddValue(IPrometheusActionView view, string propertyName, decimal? current, decimal? previous, decimal min, decimal max)
		{
			var type = view.GetType();
			var property = type.GetProperty(propertyName);
			var current1 = property.GetValue(view, null);
		    decimal? temp;
		    if (current1 == null)
                temp = null;
		    else if (current1 is int)
		        temp = new decimal?((int)current1);
		    else if (current1 is decimal)
                temp = new decimal?((decimal)current1);
            else if (current1 is decimal?)
                temp = (decimal?)current1;
            else
                throw new ArgumentException("The property type " + property.PropertyType + " is not of a decimal type.", "valueName");
			// Same conversion as the overload above, with min and max passed through to the
			// helper.
			m_helper.EmitChromeleonComponents(temp, type, propertyName, min, max, m_indentionLevel + Groups.Count + 1);
		}

		public override void AddValue(IPrometheusActionView view, string propertyName, IRange current, IRange previous)
		{
			var type = view.GetType();
			var property = type.GetProperty(propertyName);
			var range = property.GetValue(view, null) as IUiRange;
            // Rejects any value that is not an IUiRange, including a null property value.
            if (range == null)
		        throw new ArgumentException("The property type " + property.PropertyType + " is not an IUiRange.", "valueName");
			m_helper.EmitChromeleonComponents(range, type, propertyName, m_indentionLevel + Groups.Count + 1);
		}

		public override void AddValue(IPrometheusActionView view, string propertyName, INumberWithUnit current, INumberWithUnit previous)
		{
			var type = view.GetType();
			var property = type.GetProperty(propertyName);
			var numberWithUnit = property.GetValue(view, null) as IUiNumberWithUnit;
            // Rejects any value that is not an IUiNumberWithUnit, including null.
            if (numberWithUnit == null)
                throw new ArgumentException("The property type " + property.PropertyType + " is not an IUiNumberWithUnit.", "valueName");
            m_helper.EmitChromeleonComponents(numberWithUnit, type, propertyName, m_indentionLevel + Groups.Count + 1);
		}
	}
}
