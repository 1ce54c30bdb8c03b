/*
 * Stores serialization objects keyed by name and reads them back as typed values. Each public
 * Retrieve or OptRetrieve method wraps a private lookup that also reports, through a found flag,
 * whether the name existed, so a stored null can be told apart from a missing entry. Retrieve
 * variants throw when the name is absent, while OptRetrieve variants return null along with a
 * fresh, empty attribute set. Int and decimal lookups scale the stored value by a factor that
 * FindUnit derives from the element's "unit" attribute and the caller's list of allowed units.
 * String lookups tell plain text from object text by the "FullInternalName" attribute that typed
 * SerializationObject instances carry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    #region Dictionary

    /// <summary>
    /// Keys are expected to equal each element's Name: the list constructor and CopyTo key entries
    /// that way, but the inherited indexer and Add accept any key.
    /// </summary>
    internal class SerializationDictionary : Dictionary<string, ISerializationObject>, ISerializationDictionary
    {
        internal SerializationDictionary()
        {
        }

        /// <summary>
        /// A null list yields an empty dictionary; when two elements share a Name, the later one in
        /// the list replaces the earlier.
        /// </summary>
        internal SerializationDictionary(IList<ISerializationObject> list)
        {
            if (list != null)
            {
                foreach (ISerializationObject element in list)
                {
                    this[element.Name] = element;
                }
            }
        }

        /// <summary>
        /// Clears the target first, so entries it held are dropped even when their names are absent
        /// here; each element is then stored under its own Name rather than under the key it had in
        /// this dictionary.
        /// </summary>
        public void CopyTo(ISerializationDictionary o)
        {
            o.Clear();
            foreach (ISerializationObject element in Values)
            {
                o[element.Name] = element;
            }
        }

        /// <summary>
        /// Sets found and returns the bool only when the name exists and its value is a boxed bool;
        /// an existing entry of any other type, including null, throws rather than reporting
        /// not-found. On a miss the attributes out value is a new empty set, so callers never
        /// receive null.
        /// </summary>
        private bool? OptRetrieveBool(String name, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;
                if (result.Value is bool)
                {
                    found = true;
                    return (bool) result.Value;
                }
                throw new SerializationException("Element " + name + " is expected to be a bool.");
            }
            found = false;
            attributes = new SerializationAttributes();
            return null;
        }

        /// <summary>
        /// Returns the multiplier applied to numeric values. A null list means units are not
        /// checked and gives 1; an empty list forbids the "unit" attribute and gives 1; a non-empty
        /// list requires the attribute and a factor from Unit.Get for it. For example, if Unit.Get
        /// yields 1000 for the attribute's unit, a stored 3 is read back as 3000.
        /// </summary>
        private decimal FindUnit(String name, ISerializationAttributes attributes, IList<IUnit> possibleUnits)
        {
            if (possibleUnits == null)
            {
                return Decimal.One;
            }

            String unit;

            if (possibleUnits.Count == 0)
            {
                if (attributes.TryGetValue("unit", out unit))
                {
                    throw new SerializationException("Element " + name + " is expected to have no attribute named \"unit\" at all.");
                }
                return Decimal.One;
            }
            if (!attributes.TryGetValue("unit", out unit))
            {
                throw new SerializationException("Element " + name + " is expected to have an attribute named \"unit\".");
            }
            decimal? factor = Unit.Get(possibleUnits, unit);
            if (!factor.HasValue)
            {
                throw new SerializationException("Element " + name + "'s unit \"" + unit + "\" is unknown.");
            }

            return factor.Value;
        }

        /// <summary>
        /// FindUnit runs before the type test, so an element with a bad unit fails on the unit even
        /// when its value is also of the wrong type.
        /// </summary>
        private int? OptRetrieveInt(String name, IList<IUnit> units, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;

                decimal factor = FindUnit(name, attributes, units);
                
                if (result.Value is int)
                {
                    found = true;
                    // The product is a decimal, and the explicit cast to int truncates toward
                    // zero: a factor of 0.5 on a stored 3 gives 1.5 and returns 1. A product
                    // outside the int range makes the cast throw an OverflowException.
                    return (int?) (factor*(int) result.Value);
                }
                throw new SerializationException("Element " + name + " is expected to be an int.");

            }
            found = false;
            attributes = new SerializationAttributes();
            return null;
        }

        private decimal? OptRetrieveDecimal(String name, IList<IUnit> units, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;

                decimal factor = FindUnit(name, attributes, units);

                if (result.Value is decimal)
                {
                    found = true;
                    // Decimal scaling keeps the fraction, so a factor of 0.5 on a stored 3 returns
                    // 1.5.
                    return factor*(decimal) result.Value;
                }
                throw new SerializationException("Element " + name + " is expected to be a decimal.");
            }
            found = false;
            attributes = new SerializationAttributes();
            return null;
        }

        /// <summary>
        /// found is true only when a bool was read, so value.Value always has a value here. A
        /// missing name throws below, while a wrong type has already thrown inside the private
        /// lookup.
        /// </summary>
        public bool RetrieveBool(String name, out ISerializationAttributes attributes)
        {
            bool found;
            bool? value = OptRetrieveBool(name, out attributes, out found);

            if (found)
            {
                return value.Value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        /// <summary>
        /// Discards the found flag; a null result can only mean the name was absent, since a
        /// present non-bool entry throws.
        /// </summary>
        public bool? OptRetrieveBool(String name, out ISerializationAttributes attributes)
        {
            bool found;
            return OptRetrieveBool(name, out attributes, out found);
        }

        /// <summary>
        /// The units list comes last here but second in the private overload; either way it reaches
        /// FindUnit, so a null list skips unit checking.
        /// </summary>
        public int RetrieveInt(String name, out ISerializationAttributes attributes,  IList<IUnit> units)
        {
            bool found;
            int? value = OptRetrieveInt(name, units, out attributes, out found);
            
            if (found)
            {
                return value.Value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public int? OptRetrieveInt(String name, out ISerializationAttributes attributes, IList<IUnit> units)
        {
            bool found;
            return OptRetrieveInt(name, units, out attributes, out found);
        }

        public decimal RetrieveDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units)
        {
            bool found;
            decimal? value = OptRetrieveDecimal(name, units, out attributes, out found);
            
            if (found)
            {
                return value.Value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public decimal? OptRetrieveDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units)
        {
            bool found;
            return OptRetrieveDecimal(name, units, out attributes, out found);
        }

        /// <summary>
        /// Unlike OptRetrieveBool, a stored null counts as found, so RetrieveOptBool returns null
        /// for a present null but throws for a missing name. A boxed bool passes the bool? test
        /// because nullable values box to their underlying type.
        /// </summary>
        private bool? OptRetrieveOptBool(String name, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;
                if (result.Value == null)
                {
                    found = true;
                    return null;
                }
                else if (result.Value is bool?)
                {
                    found = true;
                    return (bool?) result.Value;
                }
                throw new SerializationException("Element " + name + " is expected to be a bool?.");
            }
            attributes = new SerializationAttributes();
            found = false;
            return null;
        }

        private int? OptRetrieveOptInt(String name, IList<IUnit> units, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;

                // FindUnit runs before the null test, so a present null value still needs a unit
                // attribute that satisfies the units list and throws if it does not.
                decimal factor = FindUnit(name, attributes, units);

                if (result.Value == null)
                {
                    found = true;
                    return null;
                }
                else if (result.Value is int?)
                {
                    found = true;
                    return (int?) (factor*(int) result.Value);
                }
                throw new SerializationException("Element " + name + " is expected to be a int?.");

            }
            attributes = new SerializationAttributes();
            found = false;
            return null;
        }

        private decimal? OptRetrieveOptDecimal(String name, IList<IUnit> units, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;

                decimal factor = FindUnit(name, attributes, units);

                if (result.Value == null)
                {
                    found = true;
                    return null;
                }
                else if (result.Value is decimal?)
                {
                    found = true;
                    return factor*(decimal) result.Value;
                }
                throw new SerializationException("Element " + name + " is expected to be a decimal?.");
            }
            attributes = new SerializationAttributes();
            found = false;
            return null;
        }

        /// <summary>
        /// Returns null without throwing when the element exists with a null value; only a missing
        /// name throws.
        /// </summary>
        public bool? RetrieveOptBool(String name, out ISerializationAttributes attributes)
        {
            bool found;
            bool? value = OptRetrieveOptBool(name, out attributes, out found);
            
            if (found)
            {
                return value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public bool? OptRetrieveOptBool(String name, out ISerializationAttributes attributes)
        {
            bool found;
            return OptRetrieveOptBool(name, out attributes, out found);
        }

        public int? RetrieveOptInt(String name, out ISerializationAttributes attributes,  IList<IUnit> units)
        {
            bool found;
            int? value = OptRetrieveOptInt(name, units, out attributes, out found);

            if (found)
            {
                return value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public int? OptRetrieveOptInt(String name, out ISerializationAttributes attributes, IList<IUnit> units)
        {
            bool found;
            return OptRetrieveOptInt(name, units, out attributes, out found);
        }

        public decimal? RetrieveOptDecimal(String name, out ISerializationAttributes attributes,  IList<IUnit> units)
        {
            bool found;
            decimal? value = OptRetrieveOptDecimal(name, units, out attributes, out found);

            if (found)
            {
                return value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public decimal? OptRetrieveOptDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units)
        {
            bool found;
            return OptRetrieveOptDecimal(name, units, out attributes, out found);
        }

        /// <summary>
        /// Accepts only entries whose value is null or a string and that lack a "FullInternalName"
        /// attribute. SerializationObject's typed and object constructors set that attribute, so
        /// their entries throw here even when their Text looks like a string. The result comes from
        /// Text, not Value.
        /// </summary>
        public String OptRetrieveString(String name, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;
                if ((result.Value == null || result.Value is String) && !attributes.ContainsKey("FullInternalName"))
                {
                    found = true;
                    String s = result.Text;
                    if (s == null)
                    {
                        return s;
                    }
                    else
                    {
                        // Line breaks are normalized in two passes so that a mix of platform
                        // newlines and bare line feeds ends up entirely in the platform form. On
                        // Windows, "a\r\nb\nc" first becomes "a\nb\nc" and then "a\r\nb\r\nc".
                        // Converting platform newlines first keeps the second pass from turning an
                        // existing "\r\n" into "\r\r\n".
                        if (s.Contains(Environment.NewLine))
                        {
                            s = s.Replace(Environment.NewLine, "\n");
                        }
                        return s.Replace("\n", Environment.NewLine);
                    }
                }
                throw new SerializationException("Element " + name + " is expected to be a string.");
            }
            found = false;
            attributes = new SerializationAttributes();
            return null;
        }

        /// <summary>
        /// Accepts a null value, or a value whose "FullInternalName" attribute equals type exactly.
        /// The object constructor of SerializationObject records the runtime type's full name
        /// there, so type must be given in that form, such as "System.Guid". Plain strings without
        /// the attribute are rejected, and the result is the element's Text rather than its Value.
        /// </summary>
        private String OptRetrieveObjectString(String name, String type, out ISerializationAttributes attributes, out bool found)
        {
            ISerializationObject result;

            if (TryGetValue(name, out result))
            {
                attributes = result.Attributes;
                if (result.Value == null || (attributes.ContainsKey("FullInternalName") && attributes["FullInternalName"] == type))
                {
                    found = true;
                    return result.Text;
                }
                throw new SerializationException("Element " + name + " is expected to be an object.");
            }
            found = false;
            attributes = new SerializationAttributes();
            return null;
        }


        /// <summary>
        /// Throws both when the name is missing and, through the private lookup, when the entry is
        /// not a plain string; a present entry with null text returns null.
        /// </summary>
        public String RetrieveString(String name, out ISerializationAttributes attributes)
        {
            bool found;
            String value = OptRetrieveString(name, out attributes, out found);

            if (found)
            {
                return value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public String OptRetrieveString(String name, out ISerializationAttributes attributes)
        {
            bool found;
            return OptRetrieveString(name, out attributes, out found);
        }

        /// <summary>
        /// Only a missing name throws here; a present entry with a null value is returned as its
        /// Text, which may be null.
        /// </summary>
        public String RetrieveObjectString(String name, String type,  out ISerializationAttributes attributes)
        {
            bool found;
            String value = OptRetrieveObjectString(name, type, out attributes, out found);

            if (found)
            {
                return value;
            }
            throw new SerializationException("Element " + name + " is expected to be present.");
        }

        public String OptRetrieveObjectString(String name, String type, out ISerializationAttributes attributes)
        {
            bool found;
            return OptRetrieveObjectString(name, type, out attributes, out found);
        }

        private static readonly ValueReplacement Identity = new ValueReplacement("identity", Decimal.One);
    }
    #endregion
}
