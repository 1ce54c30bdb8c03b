namespace Brimerel.MethodEditor.Framework.Implementation
{
    using System;
    using Brimerel.MethodEditor.Link;
    using Brimerel.MethodEditor.Link.Toolbox;
    using Brimerel.MethodEditor.Link.PropertyGrids;
    /// <summary>
    /// A named range that stands for a start and an end value
    /// </summary>
    class RangeReplacement : IRangeReplacement
    {
        private string m_name;
        private StringComparison m_comparer;
        private decimal m_start;
        private decimal m_end;
        private bool m_matchDistance;
        /// <summary>
        /// Gets the name
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return m_name; }
        }
        /// <summary>
        /// Gets the comparison used for the name
        /// </summary>
        /// <value>
        /// The name comparer.
        /// </value>
        public StringComparison NameComparer
        {
            get { return m_comparer; }
        }
        /// <summary>
        /// Gets the start
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        public decimal Start
        {
            get { return m_start; }
        }
        /// <summary>
        /// Gets the end
        /// </summary>
        /// <value>
        /// The end.
        /// </value>
        public decimal End
        {
            get { return m_end; }
        }
        /// <summary>
        /// Gets whether a range of the same width matches too
        /// </summary>
        /// <value>
        /// <c>true</c> if match distance; otherwise, <c>false</c>.
        /// </value>
        public bool MatchDistance
        {
            get { return m_matchDistance; }
        }
        internal RangeReplacement(string name, StringComparison comparer, decimal start, decimal end, bool matchDistance)
        {
            m_name = name;
            m_comparer = comparer;
            m_start = start;
            m_end = end;
            m_matchDistance = matchDistance;
        }   //RangeReplacement(name, comparer, start, end, matchDistance)
        /// <summary>
        /// creates a replacement with the given name
        /// </summary>
        /// <param name="name">
        /// the name
        /// </param>
        internal RangeReplacement(string name)
            : this(name, StringComparison.CurrentCultureIgnoreCase, 0, 0, true)
        {
        }   //RangeReplacement(name)
        /// <summary>
        /// creates a copy of the given replacement
        /// </summary>
        /// <param name="replacement">
        /// the replacement to copy
        /// </param>
        internal RangeReplacement(IRangeReplacement replacement)
            : this(replacement.Name, replacement.NameComparer, replacement.Start, replacement.End, replacement.MatchDistance)
        {
        }   //RangeReplacement(replacement)
        /// <summary>
        /// gets the name if the bounds match
        /// </summary>
        /// <param name="start">
        /// A <see cref="decimal"/>
        /// </param>
        /// <param name="end">
        /// A <see cref="decimal"/>
        /// </param>
        /// <returns>
        /// A <see cref="string"/>
        /// </returns>
        private string Get(decimal start, decimal end)
        {
            // An exact match of both bounds always wins.
            if (start == Start && end == End) return m_name;
            else if (MatchDistance && end - start == End - Start) return m_name;
            return null;
        }
        /// <summary>
        /// gets the name if the range matches
        /// </summary>
        /// <param name="range">
        /// A <see cref="IRange"/>
        /// </param>
        /// <returns>
        /// A <see cref="string"/>
        /// </returns>
        internal string Get(IRange range)
        {
            return Get(range.Start, range.End);
        }
        /// <summary>
        /// gets the name if the range matches
        /// </summary>
        /// <param name="range">
        /// A <see cref="IUiRange"/>
        /// </param>
        /// <returns>
        /// A <see cref="string"/>
        /// </returns>
        internal string Get(IUiRange range)
        {
            return Get(range.Low, range.High);
        }
        /// <summary>
        /// sets the range if the name matches
        /// </summary>
        /// <param name="name">
        /// A <see cref="string"/>
        /// </param>
        /// <param name="range">
        /// A <see cref="IRange"/>
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>
        /// </returns>
        internal bool Get(string name, IRange range)
        {
            // A null name counts as empty, and the given name is trimmed before comparing, while
            // the stored Name is compared as it stands.
            if ((name ?? "").Trim().Equals(Name,NameComparer))
            {
                // The preset's bounds are copied onto the range, and the method returns true only
                // when it changed them.
                range.Start = Start;
                range.End = End;
                return true;
            }
            else return false;
        }
        /// <summary>
        /// sets the range if the name matches
        /// </summary>
        /// <param name="name">
        /// A <see cref="string"/>
        /// </param>
        /// <param name="range">
        /// A <see cref="IUiRange"/>
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>
        /// </returns>
        internal bool Get(string name, IUiRange range)
        {
            if ((name ?? "").Trim().Equals(Name, NameComparer))
            {
                range.Low = Start;
                range.High = End;
                return true;
            }
            else return false;
        }
        /// <summary>
        /// equalses the other replacement
        /// </summary>
        /// <param name="other">
        /// A <see cref="IRangeReplacement"/>
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>
        /// </returns>
        public bool Equals(IRangeReplacement other)
        {
            // The comparers must also be equal, so the name test gives the same result whichever
            // side is asked. Name must not be null here or in GetHashCode.
            if (null != (object)other
                && Name.Equals(other.Name, NameComparer)
                && NameComparer == other.NameComparer
                && Start == other.Start
                && End == other.End
                && MatchDistance == other.MatchDistance) return true;
            return false;
        }
        /// <summary>
        /// gets the hash code
        /// </summary>
        /// <returns>
        /// A <see cref="int"/>
        /// </returns>
        public override int GetHashCode()
        {
            // Each part is shifted differently so that swapping Start and End usually changes the
            // hash. The sum wraps on overflow in the default unchecked context.
            return (Start.GetHashCode() << 3)
                + (End.GetHashCode() << 2)
                + (Unit.NameHash(Name, NameComparer) << 1)
                + (NameComparer.GetHashCode()
                + MatchDistance.GetHashCode());
        }   //GetHashCode()
        /// <summary>
        /// equalses the obj
        /// </summary>
        /// <param name="obj">
        /// A <see cref="object"/>
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>
        /// </returns>
        public override bool Equals(Object obj)
        {
            // An object that is an IRangeReplacement but not a RangeReplacement is never equal
            // here.
            return Equals(obj as RangeReplacement);
        }   //Equals(obj)
        /// <summary>
        /// compares the first and the second for equality
        /// </summary>
        /// <param name="first">
        /// A <see cref="RangeReplacement"/>
        /// </param>
        /// <param name="second">
        /// A <see cref="IRangeReplacement"/>
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>
        /// </returns>
        public static bool operator ==(RangeReplacement first, IRangeReplacement second)
        {
            // Two nulls are equal, and a null on the left never equals a non-null right side.
            if ((object)first == null)
            {
                return (object)second == null;
            }
            return first.Equals(second);
        }   //operator ==(first, second)
        /// <summary>
        /// compares the first and the second for inequality
        /// </summary>
        /// <param name="first">
        /// A <see cref="RangeReplacement"/>
        /// </param>
        /// <param name="second">
        /// A <see cref="IRangeReplacement"/>
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>
        /// </returns>
        public static bool operator !=(RangeReplacement first, IRangeReplacement second)
        {
            if ((object)first == null)
            {
                return (object)second != null;
            }
            return !first.Equals(second);
        }   //operator !=(first, second)
    }   //class RangeReplacement
}	//namespace Brimerel.MethodEditor.Framework.Implementation
