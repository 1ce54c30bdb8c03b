/*
 * Writes method settings as indented XML-style text into a caller's StringBuilder. Property emits
 * a whole Property element. StartObject opens an Object element with its header children and
 * EndObject closes it; Object pairs the two by returning a disposable that writes the closing tag,
 * so a using block brackets nested output. The shorter overloads pass null for omitted arguments,
 * and the decimal and int overloads format the value with the given culture before calling the
 * string form. The indention count sets the spaces before the element line, child lines get one
 * extra space, and callers pass their own larger count for nested elements.
 */
using System;
using System.Linq;
using System.Text;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	class ChromeleonToolbox : IChromeleonToolbox
	{
		/// <summary>
		/// Each text value goes through TextUtils.MaskXml. Name, id, description and unit are left
		/// out when null or empty, and a null value is written as empty. Example: Flow, 1.5, ml/min
		/// at indention 2 give lines &lt;Property&gt;, &lt;DisplayName value="Flow"/&gt;, &lt;Value
		/// value="1.5 [ml/min]"/&gt; and &lt;/Property&gt;, with the child lines indented one space
		/// further.
		/// </summary>
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, string value, string unit, string description, string nameAttribute, string idAttribute, int indention)
		{
			// The indent string is built once and reused for every line of the element.
			string id = new String(' ', indention);
			sb.Append(id);
			sb.Append("<Property");
			if (!string.IsNullOrEmpty(nameAttribute))
			{
				sb.Append(" name=\"");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, nameAttribute);
				sb.Append('"');
			}
			if (!string.IsNullOrEmpty(idAttribute))
			{
				sb.Append(" id=\"");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, idAttribute);
				sb.Append('"');
			}
			sb.AppendLine(">");
			sb.Append(id);
			sb.Append(" <DisplayName value=\"");
			Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, displayName);
			sb.AppendLine("\"/>");
			if (!string.IsNullOrEmpty(description))
			{
				sb.Append(id);
				sb.Append(" <Description value=\"");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, description);
				sb.AppendLine("\"/>");
			}
			sb.Append(id);
			sb.Append(" <Value value=\"");
			Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, value ?? "");
			// The unit goes inside the same value attribute, after a space and in brackets, and is
			// not written as its own attribute.
			if (!string.IsNullOrEmpty(unit))
			{
				sb.Append(" [");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, unit);
				sb.Append(']');
			}
			sb.AppendLine("\"/>");
			sb.Append(id);
			sb.AppendLine("</Property>");
		}

		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, string value, string unit, string description, int indention)
		{
			this.Property(culture, sb, displayName, value, unit, description, null, null, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, string value, string unit, int indention)
		{
			this.Property(culture, sb, displayName, value, unit, null, null, null, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, string value, int indention)
		{
			this.Property(culture, sb, displayName, value, null, null, null, null, indention);
		}

		/// <summary>
		/// Formats with the given culture, so 1.5 becomes 1,5 under a culture whose decimal
		/// separator is a comma.
		/// </summary>
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, decimal value, string unit, string description, string nameAttribute, string idAttribute, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), unit, description, nameAttribute, idAttribute, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, decimal value, string unit, string description, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), unit, description, null, null, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, decimal value, string unit, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), unit, null, null, null, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, decimal value, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), null, null, null, null, indention);
		}

		/// <summary>
		/// Same as the decimal forms, with the integer formatted by the culture.
		/// </summary>
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, int value, string unit, string description, string nameAttribute, string idAttribute, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), unit, description, nameAttribute, idAttribute, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, int value, string unit, string description, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), unit, description, null, null, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, int value, string unit, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), unit, null, null, null, indention);
		}
		public void Property(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string displayName, int value, int indention)
		{
			this.Property(culture, sb, displayName, value.ToString(culture), null, null, null, null, indention);
		}

		/// <summary>
		/// Writes the opening part at once; the returned object writes the closing tag when
		/// disposed. Anything written to sb between the call and disposal ends up inside the Object
		/// element.
		/// </summary>
		public IDisposable Object(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, string description, string shortName, string idAttribute, int indention)
		{
			this.StartObject(culture, sb, typeName, displayName, description, shortName, idAttribute, indention);

			return new EndObjectEmitter(this, culture, sb, typeName, idAttribute, indention);
		}

		/// <summary>
		/// Holds the EndObject arguments until disposal.
		/// </summary>
		private class EndObjectEmitter : System.IDisposable
		{
			private ChromeleonToolbox m_toolbox;
			private System.Globalization.CultureInfo m_culture;
			private System.Text.StringBuilder m_sb;
			private string m_typeName;
			private string m_idAttribute;
			private int m_indention;

			internal EndObjectEmitter(ChromeleonToolbox toolbox, System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string idAttribute, int indention)
			{
				m_toolbox = toolbox;
				m_culture = culture;
				m_sb = sb;
				m_typeName = typeName;
				m_idAttribute = idAttribute;
				m_indention = indention;
			}

			#region IDisposable Members

			public void Dispose()
			{
				// The toolbox reference is cleared before use, so a second Dispose writes nothing
				// and the closing tag appears at most once.
				ChromeleonToolbox toolbox = m_toolbox; m_toolbox = null;
				if (toolbox != null)
					toolbox.EndObject(m_culture, m_sb, m_typeName, m_idAttribute, m_indention);
			}

			#endregion
		}

		public IDisposable Object(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, string description, string idAttribute, int indention)
		{
			return this.Object(culture, sb, typeName, displayName, description, null, idAttribute, indention);
		}
		public IDisposable Object(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, string idAttribute, int indention)
		{
			return this.Object(culture, sb, typeName, displayName, null, null, idAttribute, indention);
		}
		public IDisposable Object(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, int indention)
		{
			return this.Object(culture, sb, typeName, displayName, null, null, null, indention);
		}

		/// <summary>
		/// Writes the Object start tag with the type and an optional id, then the DisplayName,
		/// Description and ShortName children in that order; the last two only when non-empty. The
		/// element stays open until EndObject.
		/// </summary>
		public void StartObject(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, string description, string shortName, string idAttribute, int indention)
		{
			string id = new String(' ', indention);
			sb.Append(id);
			sb.Append("<Object type=\"");
			Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, typeName);
			sb.Append('"');
			if (!string.IsNullOrEmpty(idAttribute))
			{
				sb.Append(" id=\"");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, idAttribute);
				sb.Append('"');
			}
			sb.AppendLine(">");
			sb.Append(id);
			sb.Append(" <DisplayName value=\"");
			Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, displayName);
			sb.AppendLine("\"/>");
			if (!string.IsNullOrEmpty(description))
			{
				sb.Append(id);
				sb.Append(" <Description value=\"");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, description);
				sb.AppendLine("\"/>");
			}
			if (!string.IsNullOrEmpty(shortName))
			{
				sb.Append(id);
				sb.Append(" <ShortName value=\"");
				Brimerel.MethodEditor.Framework.Editor.Helper.TextUtils.MaskXml(sb, shortName);
				sb.AppendLine("\"/>");
			}
		}

		public void StartObject(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, string description, string idAttribute, int indention)
		{
			this.StartObject(culture, sb, typeName, displayName, description, null, idAttribute, indention);
		}
		public void StartObject(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, string idAttribute, int indention)
		{
			this.StartObject(culture, sb, typeName, displayName, null, null, idAttribute, indention);
		}
		public void StartObject(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string displayName, int indention)
		{
			this.StartObject(culture, sb, typeName, displayName, null, null, null, indention);
		}

		/// <summary>
		/// Writes the closing tag at the given indent followed by an empty line, which separates
		/// consecutive objects.
		/// </summary>
		public void EndObject(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, string idAttribute, int indention)
		{
			string id = new String(' ', indention);
			sb.Append(id);
			sb.Append("</Object>");
			sb.AppendLine();
			sb.AppendLine();
		}

		public void EndObject(System.Globalization.CultureInfo culture, System.Text.StringBuilder sb, string typeName, int indention)
		{
			this.EndObject(culture, sb, typeName, null, indention);
		}
	}
}
