namespace Brimerel.MethodEditor.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MethodEditor.Generic.Editors;
    using Brimerel.MethodEditor.Link;

    /// <summary>
    /// Structure that holds a sorted list of collision energies in a fixed or variable mode.
    /// </summary>
    public class CollisionEnergies
        : IList<decimal>, IEquatable<CollisionEnergies>
    {
        /// <summary>
        /// List of collision energies.
        /// </summary>
        List<decimal> m_list;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollisionEnergies"/> class.
        /// </summary>
        /// <param name="values">Instance values necessary to create or decode energies.</param>
        public CollisionEnergies(IInstrumentValues values)
        {
            // This constructor always starts with exactly one entry, the instrument's default
            // energy for its default mode, so the list is never empty here.
            this.m_list = new List<decimal>(new[]
            {
                values.GetCollisionEnergyDefaultUi(values.CollisionEnergyModeDefault)
            });
            this.Type = CollisionEnergyConverter.CalculateDefaultEnergyType(values);
        }

        /// <summary>
        /// List of collision energies.
        /// </summary>
        /// <param name="values">Instance values necessary to encode energies.</param>
        /// <param name="elements">List of variable collision energies.</param>
        public CollisionEnergies(IInstrumentValues values, IEnumerable<decimal> elements)
        {
            // Sorting before Distinct keeps the list ascending, because Distinct keeps the first
            // occurrence of each value in input order. For example, {5, 2, 5} sorts to {2, 5, 5}
            // and becomes {2, 5}. A null sequence gives an empty list.
            this.m_list = new List<decimal>(from n in elements ?? new decimal[0] orderby n select n);
            this.m_list = this.m_list.Distinct().ToList();
            // The instrument values only choose the type here. The elements are stored as given
            // and are not converted into that type's units.
            this.Type = CollisionEnergyConverter.CalculateDefaultEnergyType(values);
        }

        /// <summary>
        /// List of collision energies.
        /// </summary>
        /// <param name="entries">List of known collision energies.</param>
        /// <param name="type">Interpretation of energies list.</param>
        public CollisionEnergies(IEnumerable<decimal> entries, EnergyType type)
        {
            // Same sort-then-dedupe rule as the other constructor, but the type comes from the
            // caller rather than from instrument settings.
            this.m_list = new List<decimal>(from n in entries ?? new decimal[0] orderby n select n);
            this.m_list = this.m_list.Distinct().ToList();
            this.Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollisionEnergies"/> class.
        /// </summary>
        /// <remarks>Copy ctor.</remarks>
        /// <param name="source">The source to copy from.</param>
        public CollisionEnergies(CollisionEnergies source)
        {
            // The source is already sorted and duplicate-free, so copying its enumeration keeps
            // both rules without re-sorting. The new list is separate, so later edits to either
            // instance do not affect the other.
            this.m_list = new List<decimal>(source);
            this.Type = source.Type;
        }

        /// <summary>
        /// Known types of collision energies.
        /// </summary>
        public enum EnergyType
        {
            /// <summary>
            /// Normalized collision energies - fixed.
            /// </summary>
            FixedNce,
            /// <summary>
            /// Collision energies in eV - fixed.
            /// </summary>
            FixedCe,

            /// <summary>
            /// Normalized collision energies - variable.
            /// </summary>
            Nce,
            /// <summary>
            /// Collision energies in eV - variable.
            /// </summary>
            Ce
        }

        /// <summary>
        /// Gets or sets the type of collision energies that are stored in this class.
        /// </summary>
        public EnergyType Type { get; set; }

        /// <summary>
        /// Gets the index of the specified item.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>The index of the item or -1.</returns>
        public int IndexOf(decimal item)
        {
            return this.m_list.IndexOf(item);
        }

        /// <summary>
        /// NotSupported - the list keeps its own order.
        /// </summary>
        /// <param name="index">ignored.</param>
        /// <param name="item">ignored.</param>
        public void Insert(int index, decimal item)
        {
            // Inserting at a chosen position could break the ascending order, so callers must use
            // Add.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the item from the list.
        /// </summary>
        /// <param name="index">position to remove from.</param>
        public void RemoveAt(int index)
        {
            this.m_list.RemoveAt(index);
        }

        /// <summary>
        /// Gets item at an index (read-ony).
        /// </summary>
        /// <exception cref="System.IndexOutOfRangeException">
        /// index isn't valid.
        /// </exception>
        /// <param name="index">index of item.</param>
        /// <returns>the decimal</returns>
        public decimal this[int index]
        {
            get
            {
                return this.m_list[index];
            }

            set
            {
                // Assigning by index could break ordering or create duplicates, so the indexer is
                // read-only even though IsReadOnly reports false.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Adds the item if not already present and keeps the list sorted.
        /// </summary>
        /// <param name="item">item to add.</param>
        public void Add(decimal item)
        {
            // A duplicate is ignored without error. Re-sorting after each append keeps the list
            // ascending.
            if (!this.m_list.Contains(item))
            {
                this.m_list.Add(item);
                this.m_list.Sort();
            }
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            // An emptied list is allowed. Two empty instances compare equal only when their types
            // match.
            this.m_list.Clear();
        }

        /// <summary>
        /// Returns whether the list contains the item.
        /// </summary>
        /// <param name="item">item to search for.</param>
        /// <returns>true if the item is in the list.</returns>
        public bool Contains(decimal item)
        {
            return this.m_list.Contains(item);
        }

        /// <summary>
        /// Copies the items to an array.
        /// </summary>
        /// <param name="array">destination array.</param>
        /// <param name="arrayIndex">start index in the destination.</param>
        public void CopyTo(decimal[] array, int arrayIndex)
        {
            this.m_list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Member of <cref see="System.Collections.Generic.List&lt;T&gt;"/>Count.
        /// </summary>
        public int Count
        {
            get { return this.m_list.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this list is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            // Add, Remove, RemoveAt and Clear still change the list; only Insert and the indexer
            // setter throw.
            get { return false; }
        }

        /// <summary>
        /// Removes the item from the list.
        /// </summary>
        /// <param name="item">item to remove.</param>
        /// <returns>true if the item was removed.</returns>
        public bool Remove(decimal item)
        {
            return this.m_list.Remove(item);
        }

        /// <summary>
        /// Member of <cref see="System.Collections.Generic.IEnumerable&lt;T&gt;"/>.
        /// </summary>
        /// <returns>the enumerator.</returns>
        public IEnumerator<decimal> GetEnumerator()
        {
            return this.m_list.GetEnumerator();
        }

        /// <summary>
        /// Member of <cref see="System.Collections.Generic.IEnumerable&lt;T&gt;"/>.
        /// </summary>
        /// <returns>the enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.m_list.GetEnumerator();
        }

        /// <summary>
        /// Returns whether another instance has equal mode and collision energies.
        /// </summary>
        /// <remarks>
        /// A collision energies instance is equal to another if every element in 
        /// the other is equal (sames) and in the same order.  Also the type must be equal.
        /// </remarks>
        /// <param name="other">The other instance to compare with.</param>
        /// <returns>true if all elements are the same and type is the same.</returns>
        public bool Equals(CollisionEnergies other)
        {
            // The type takes part in equality, so FixedNce and Nce holding the same values are not
            // equal.
            if (ReferenceEquals(other, null) || 
                (other.Type != this.Type) ||
                (other.m_list.Count != this.m_list.Count))
            {
                return false;
            }

            // Both lists are kept sorted and duplicate-free, so comparing by position is the same
            // as comparing the sets of values.
            for (int i = 0; i < this.m_list.Count; ++i)
            {
                if (this.m_list[i] != other.m_list[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <remarks>
        /// Hash code based upon all the values in this instance.
        /// </remarks>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Starting from the type's hash keeps instances that differ only in type from always
            // sharing a hash.
            int hash = this.Type.GetHashCode();
            for (int i = 0; i < this.m_list.Count; ++i)
            {
                // Equal instances hold the same values in the same order, so they always produce
                // the same hash, as Equals requires.
                hash = hash ^ (this.m_list[i].GetHashCode() << 1);
            }

            return hash;
        }

        /// <summary>
        /// Returns whether another instance has equal mode and collision energies.
        /// </summary>
        /// <param name="obj">The other instance to compare with.</param>
        /// <returns>whether equal .</returns>
        public override bool Equals(object obj)
        {
            // "as" yields null for objects of any other type, and Equals treats null as unequal.
            return this.Equals(obj as CollisionEnergies);
        }

        /// <summary>
        /// Returns whether two instances have equal mode and collision energies.
        /// </summary>
        /// <remarks>
        /// Handles any null instances.  Invokes Equals once both are known to be non-null.
        /// </remarks>
        /// <param name="ce1">The first instance to compare.</param>
        /// <param name="ce2">The second instance to compare.</param>
        /// <returns>True if all elements and mode are the same.</returns>
        public static bool operator ==(CollisionEnergies ce1, CollisionEnergies ce2)
        {
            // Two nulls are equal. When ce1 is non-null, Equals handles a null ce2.
            if (ReferenceEquals(ce1, null))
            {
                return ReferenceEquals(ce2, null);
            }

            return ce1.Equals(ce2);
        }

        /// <summary>
        /// Returns whether two instances do not have equal mode and collision energies.
        /// </summary>
        /// <remarks>
        /// Handles any null instances.  Invokes Equals once both are known to be non-null.
        /// </remarks>
        /// <param name="ce1">The first instance to compare.</param>
        /// <param name="ce2">The second instance to compare.</param>
        /// <returns>True if any element or mode is different.</returns>
        public static bool operator !=(CollisionEnergies ce1, CollisionEnergies ce2)
        {
            // Mirrors operator == so that != is always its exact negation, including for nulls.
            if (ReferenceEquals(ce1, null))
            {
                return !ReferenceEquals(ce2, null);
            }

            return !ce1.Equals(ce2);
        }
    }
}
