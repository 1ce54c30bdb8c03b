/*
 * Holds one named value together with its text form, a type code and a private copy of its
 * attributes, and writes itself to XML. The typed constructors format the text with the invariant
 * culture and, through SetType, record the type code in the "FullInternalName" attribute, which
 * SerializationDictionary later checks to tell strings from other values; the string constructor
 * leaves that attribute out. TryCreateEmpty makes a placeholder with Present false and a resolved
 * type. Setting Text afterwards parses the text by the type code, fills Value and marks the object
 * present. Serialize emits an element named after Name, carrying the attributes and the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    #region SerializationObject

    internal class SerializationObject : ISerializationObject
    {
        private String m_name;
        private Object m_value;
        private String m_text;
        private Type m_type;
        private String m_typeCode;
        private ISerializationAttributes m_attributes;
        /// <summary>
        /// Index 0 is the text written for true and index 1 the text for false; custom arrays
        /// passed to the bool constructors follow the same order.
        /// </summary>
        internal static readonly String[] TrueFalse = new String[] {"true", "false"};
        /// <summary>
        /// Number formatting and parsing use the invariant culture, so the text does not depend on
        /// the machine's culture; for example, "." is always the decimal separator.
        /// </summary>
        private static CultureInfo m_invariant = CultureInfo.InvariantCulture;
        /// <summary>
        /// Stays true for every constructed object except those made by TryCreateEmpty; setting
        /// Text makes it true again.
        /// </summary>
        private bool m_present = true;

        private SerializationObject()
        {
        }

        /// <summary>
        /// A null or empty code maps to String and the six primitive codes map to their types.
        /// Anything else goes to Type.GetType, which returns null for a name it cannot find.
        /// </summary>
        internal static Type Resolve(String typeCode)
        {
            switch (typeCode ?? String.Empty)
            {
                case "" :
                    return typeof(String);
                case "bool" :
                    return typeof(bool);
                case "bool?" :
                    return typeof(bool?);
                case "int" :
                    return typeof(int);
                case "int?" :
                    return typeof(int?);
                case "decimal" :
                    return typeof(decimal);
                case "decimal?" :
                    return typeof(decimal?);
                default :
                    return Type.GetType(typeCode);
            }
        }

        /// <summary>
        /// On an unresolvable type code, the out value is reset to null and false is returned.
        /// Otherwise the object has no value or text and Present is false. It keeps the given
        /// attributes instance itself rather than a copy, since the field is set directly.
        /// </summary>
        public static bool TryCreateEmpty(String name, String typeCode, ISerializationAttributes attributes, out SerializationObject value)
        {
            value = new SerializationObject();
            value.m_name = name;
            value.m_value = null;
            value.m_text = null;
            value.m_typeCode = typeCode;
            value.m_type = SerializationObject.Resolve(typeCode);
            if (value.m_type == null) 
            {
                value = null;
                return false;
            }
            value.m_present = false;
            value.m_attributes = attributes;
            return true;
        }

        /// <summary>
        /// The type code is the runtime type's full name, or "System.Object" for a null value; the
        /// text is the value's ToString result, or null.
        /// </summary>
        public SerializationObject(String name, Object value, ISerializationAttributes attributes)
        {
            m_name = name;
            m_value = value;
            m_text = value == null ? null : value.ToString();
            Attributes = attributes;
            Type type = value == null ? typeof(object) : value.GetType();
            SetType(type, type.FullName);
        }

        public SerializationObject(String name, bool? value, ISerializationAttributes attributes)
            : this(name, value, attributes, TrueFalse)
        {
        }

        /// <summary>
        /// A null value gives null text and a stored null Value, while the type code stays "bool?".
        /// </summary>
        public SerializationObject(String name, bool? value, ISerializationAttributes attributes, String[] trueFalse)
        {
            m_name = name;
            m_value = value;
            m_text = ToString(value, trueFalse);
            Attributes = attributes;
            SetType(typeof(bool?), "bool?");
        }

        public SerializationObject(String name, int? value, ISerializationAttributes attributes)
        {
            m_name = name;
            m_value = value;
            m_text = ToString(value);
            Attributes = attributes;
            SetType(typeof(int?), "int?");
        }

        public SerializationObject(String name, decimal? value, ISerializationAttributes attributes)
        {
            m_name = name;
            m_value = value;
            m_text = ToString(value);
            Attributes = attributes;
            SetType(typeof(decimal?), "decimal?");
        }

        public SerializationObject(String name, bool value, ISerializationAttributes attributes = null)
            : this(name, value, attributes, TrueFalse)
        {
        }

        public SerializationObject(String name, bool value, ISerializationAttributes attributes, String[] trueFalse)
        {
            m_name = name;
            m_value = value;
            m_text = ToString(value, trueFalse);
            Attributes = attributes;
            SetType(typeof(bool), "bool");
        }

        public SerializationObject(String name, int value, ISerializationAttributes attributes)
        {
            m_name = name;
            m_value = value;
            m_text = ToString(value);
            Attributes = attributes;
            SetType(typeof(int), "int");
        }

        public SerializationObject(String name, decimal value, ISerializationAttributes attributes)
        {
            m_name = name;
            m_value = value;
            m_text = ToString(value);
            Attributes = attributes;
            SetType(typeof(decimal), "decimal");
        }

        /// <summary>
        /// Leaves the type code null and writes no "FullInternalName" attribute, which is what lets
        /// SerializationDictionary.OptRetrieveString accept this object; Parse then returns any
        /// later Text unchanged.
        /// </summary>
        public SerializationObject(String name, String value, ISerializationAttributes attributes = null)
        {
            m_name = name;
            m_value = value;
            m_text = value;
            Attributes = attributes;
            m_type = typeof(String);
            m_typeCode = null;
        }

        /// <summary>
        /// Must run after Attributes is set, since it adds the "FullInternalName" entry to that
        /// collection. The setter copies the caller's attributes, so the caller's own collection
        /// does not gain this entry.
        /// </summary>
        private void SetType(Type type, String typeCode)
        {
            m_type = type;
            m_typeCode = typeCode;
            if (Attributes == null)
            {
                Attributes = null;
            }
            Attributes["FullInternalName"] = typeCode;
        }

        public String Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }

        public String Text
        {
            get { return m_text; }
            // Parse runs before any field changes, so a text that fails to parse throws and leaves
            // the previous value, text and Present flag as they were.
            set
            {
                m_value = Parse(value);
                m_text = value;
                m_present = true;
                m_text = value;
            }
        }

        public Object Value
        {
            get { return m_value; }
            private set { m_value = value; }
        }

        public String TypeCode
        {
            get { return m_typeCode; }
        }

        public Type Type
        {
            get { return m_type; }
        }

        public bool Present
        {
            get { return m_present; }
        }

        public ISerializationAttributes Attributes
        {
            get { return m_attributes; }
            // Always replaces the collection with a new SerializationAttributes and copies each
            // pair into it; assigning null leaves an empty collection rather than null.
            private set
            {
                m_attributes = new SerializationAttributes();
                if (value != null)
                {
                    foreach (KeyValuePair<string, string> p in value)
                    {
                        m_attributes[p.Key] = p.Value;
                    }
                }
            }
        }

        /// <summary>
        /// The branch follows the type code. For "int" the text " 42 " yields 42, and for "int?" an
        /// empty or blank text yields null. For a null or any other code, the text itself is
        /// returned as the value.
        /// </summary>
        private Object Parse(String value)
        {
            switch (m_typeCode)
            {

                case "bool" :
                {
                    return BoolFrom(value);
                }
                case "bool?" :
                {
                    return BoolOrNullFrom(value);
                }
                case "int":
                {
                     return IntFrom(value);
                }
                case "int?" :
                {
                    return IntOrNullFrom(value);
                }
                case "decimal":
                {
                    return DecimalFrom(value);
                }

                case "decimal?" :
                {
                    return DecimalOrNullFrom(value);
                }
                default:
                {
                    return value;
                }
            }
        }

        private String ToString(bool value, String[] trueFalse)
        {
            return value ? trueFalse[0] : trueFalse[1];
        }

        private String ToString(bool? value, String[] trueFalse)
        {
            return value == null ? null : ToString(value.Value, trueFalse);
        }

        private String ToString(int value)
        {
            return value.ToString(m_invariant);
        }

        private String ToString(int? value)
        {
            return value == null ? null : ToString(value.Value);
        }

        /// <summary>
        /// The custom format drops trailing zeros and uses no group separators: 2.50 becomes "2.5",
        /// 1000 becomes "1000", and 0.0 becomes "0".
        /// </summary>
        private String ToString(decimal value)
        {
            return value.ToString("0.#############################", m_invariant);
        }

        private String ToString(decimal? value)
        {
            return value == null ? null : ToString(value.Value);
        }


        /// <summary>
        /// Matches yes, no, true and false case-insensitively, then falls back to a number, so
        /// "1.0" gives true and "0.00" gives false. Any other number, such as 2, and a null or
        /// unmatched text throw. Callers trim first because the word matches need the exact text.
        /// </summary>
        private bool NoTrimBoolFrom(String value)
        {
            if (value != null)
            {
                switch (value.ToUpperInvariant())
                {
                        case "YES" :
                        {
                            return true;
                        }
                        case "NO" :
                        {
                            return false;
                        }
                        case "TRUE" :
                        {
                            return true;
                        }
                        case "FALSE" :
                        {
                            return false;
                        }
                }
                
                if (Boolean.TrueString == value)
                {
                    return true;
                }
                if (Boolean.FalseString == value)
                {
                    return false;
                }
                
                {
                    decimal number;
                    if (Decimal.TryParse(value, NumberStyles.Number, m_invariant, out number))
                    {
                        if (number == 1)
                        {
                            return true;
                        } else if (number == 0)
                        {
                            return false;
                        }
                    }
                }
            }
            throw new SerializationException("Value of \"" + Name + "\" is expected to be a bool.");
        }

        private bool BoolFrom(String value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            return NoTrimBoolFrom(value);
        }

        /// <summary>
        /// Null, empty and whitespace-only text give null, whereas BoolFrom throws for them.
        /// </summary>
        private bool? BoolOrNullFrom(String value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            if (value == null || value.Length == 0)
            {
                return null;
            }
            return NoTrimBoolFrom(value);
        }

        /// <summary>
        /// NumberStyles.Integer permits a leading sign but no decimal point or group separator, so
        /// "-7" parses while "1.0" and "1,000" throw; values outside the int range also throw.
        /// </summary>
        private int NoTrimIntFrom(String value)
        {
            int number;
            if (value != null && Int32.TryParse(value, NumberStyles.Integer, m_invariant, out number))
            {
                return number;
            }
            throw new SerializationException("Value of \"" + Name + "\" is expected to be a int.");
        }

        private int IntFrom(String value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            return NoTrimIntFrom(value);
        }

        private int? IntOrNullFrom(String value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            if (value == null || value.Length == 0)
            {
                return null;
            }
                return IntFrom(value);
        }

        /// <summary>
        /// NumberStyles.Number allows a sign, a decimal point and group separators, so "1,234.5"
        /// parses to 1234.5, while exponent notation such as "1e3" throws.
        /// </summary>
        private decimal NoTrimDecimalFrom(String value)
        {
            decimal number;
            if (value != null && Decimal.TryParse(value, NumberStyles.Number, m_invariant, out number))
            {
                return number;
            }
            throw new SerializationException("Value of \"" + Name + "\" is expected to be a decimal.");
        }

        private decimal DecimalFrom(String value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            return NoTrimDecimalFrom(value);
        }

        private decimal? DecimalOrNullFrom(String value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            if (value == null || value.Length == 0)
            {
                return null;
            }
            return DecimalFrom(value);
        }

        /// <summary>
        /// The document comes from OwnerDocument, or is the parent itself when the parent is an
        /// XmlDocument, whose OwnerDocument is null. Name becomes the element name, so it must be a
        /// valid XML name or CreateElement throws.
        /// </summary>
        public void Serialize(XmlNode parent)
        {
            XmlDocument doc = parent.OwnerDocument ?? parent as XmlDocument;
            XmlElement elem = doc.CreateElement(Name);

            if (Attributes != null)
            {
                foreach (KeyValuePair<string, string> p in Attributes)
                {
                    XmlAttribute attr = doc.CreateAttribute(p.Key);
                    attr.Value = p.Value;
                    elem.Attributes.Append(attr);
                }
            }

            // Null text adds no text node, leaving an empty element.
            if (Text != null)
            {
                elem.AppendChild(doc.CreateTextNode(Text));
            }
            parent.AppendChild(elem);
        }
    }

    #endregion
}
