/*
 * Supplies a Description whose text is looked up by key each time it is read, from an
 * InstrumentDescriptions instance built from the given type, or from InstrumentDescriptions itself
 * when none is given.
 */
using System;

namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// Attribute providing a lookup for a description.
    /// </summary>
    public class DescriptionNameAttribute : System.ComponentModel.DescriptionAttribute
    {
        /// <summary>
        /// Constructor. 
        /// </summary>
        public DescriptionNameAttribute (string key) : this (key, null)
        {
        }

        /// <summary>
        /// Constructor. 
        /// </summary>
        public DescriptionNameAttribute (string key, Type lookup)
        {
            m_key = key;
            if (lookup == null)
            {
                lookup = typeof (InstrumentDescriptions);
            }
            // The type must have a public parameterless constructor and derive from
            // InstrumentDescriptions, or construction throws.
            m_lookup = (InstrumentDescriptions)Activator.CreateInstance (lookup);
        }

        /// <summary>
        /// Get the description.
        /// </summary>
        public override string Description
        {
            get
            {
                // Each read calls Lookup again rather than caching its result.
                return (m_lookup != null ? m_lookup.Lookup (m_key) : "");
            }
        }

        private string m_key;
        private InstrumentDescriptions m_lookup;
    }
}
