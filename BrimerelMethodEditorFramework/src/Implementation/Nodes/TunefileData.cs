using System;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
  /// <summary>
  /// The implementation of ITunefileData.
  /// </summary>
  internal class TunefileData : ITunefileData, IComparable, IComparable<TunefileData>
  {
    #region Fields
    /// <summary>
    /// The current value.
    /// </summary>
    private decimal m_switchingTime;

    /// <summary>
    /// The current reference to the new tuning file.
    /// </summary>
    private ITuneInformationReference m_reference;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="TunefileData"/> class.
    /// </summary>
    internal TunefileData()
    {
      // NOP
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TunefileData"/> class.
    /// </summary>
    /// <param name="switchingTime">The switching time.</param>
    /// <param name="reference">The reference to a tune file (can be <c>null</c>).</param>
    internal TunefileData(decimal switchingTime, ITuneInformationReference reference)
    {
      m_switchingTime = switchingTime;
      m_reference = reference;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TunefileData"/> class.
    /// </summary>
    /// <param name="source">The <see cref="ITunefileData"/> interface that is the blueprint.</param>
    internal TunefileData(ITunefileData source)
      : this(source.SwitchingTime, source.Reference)
    {
      // NOP
    }
    #endregion

    #region ITunefileData Members
    /// <summary>
    /// Gets or sets the switching time that is affected by this change.
    /// </summary>
    /// <value>The switching time.</value>
    public decimal SwitchingTime
    {
      get { return m_switchingTime; }
      set
      {
        // The old value is read before assignment so Changed fires only on a real change, not on
        // setting the same time.
        decimal oldValue = this.SwitchingTime;
        m_switchingTime = value;

        if (this.SwitchingTime != oldValue)
          FireChanged();
      }
    }

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="ref1">The first reference to be compared.</param>
    /// <param name="ref2">The second reference to be compared.</param>
    /// <returns><c>true</c> if the objects are considered equal</returns>
    internal static bool SameReferences(ITuneInformationReference ref1, ITuneInformationReference ref2)
    {
      if (ref1 == null)
      {
        // Two null references count as the same, because null means no tuning file.
        return (ref2 == null);
      }
      else
      {
        // ref1.Equals(ref2) decides equality, so a reference type without an Equals override is
        // compared by identity.
        return ref1.Equals(ref2);
      }
    }

    /// <summary>
    /// Gets or sets the reference to the new tuning file.
    /// <c>null</c> indicates no tuning file.
    /// </summary>
    /// <value>The reference to a tuning file.</value>
    public ITuneInformationReference Reference
    {
      get { return m_reference; }
      set
      {
        ITuneInformationReference oldValue = this.Reference;
        m_reference = value;

        // Changed fires only when the two references differ by SameReferences.
        if (!SameReferences(this.Reference, oldValue))
          FireChanged();
      }
    }
    #endregion

    #region IChanged Members
    /// <summary>
    /// Occurs when this instance changed its content.
    /// </summary>
    public event EventHandler Changed;

    /// <summary>
    /// Fires the change.
    /// </summary>
    private void FireChanged()
    {
      // The handler is tested for null, so raising the event with no subscribers does nothing.
      if (this.Changed != null)
        this.Changed(this, EventArgs.Empty);
    }

    /// <summary>
    /// Determines whether the specified <see cref="ITunefileData"/> is smaller or equal/bigger.
    /// </summary>
    /// <param name="obj">The <see cref="T:ITunefileData"/>.</param>
    /// <returns>
    /// Value Meaning Less than zero This object is the first in the sort order.
    /// Zero This object occurs in the same position in the sort order as obj.
    /// Greater than zero This object follows obj in the sort order.
    /// </returns>
    int IComparable.CompareTo(object obj)
    {
      // A non-TunefileData object becomes null here, so it sorts before this instance instead of
      // throwing.
      return this.CompareTo(obj as TunefileData);
    }
    #endregion

    #region IComparable<TunefileData> Members
    /// <summary>
    /// Determines whether the specified <see cref="T:TunefileData"/> is smaller or equal/bigger.
    /// </summary>
    /// <param name="other">The other <see cref="TunefileData"/>.</param>
    /// <returns>
    /// Value Meaning Less than zero This object is the first in the sort order.
    /// Zero This object occurs in the same position in the sort order as other.
    /// Greater than zero This object follows other in the sort order.
    /// </returns>
    public int CompareTo(TunefileData other)
    {
      // Null sorts first, so this instance always follows a null.
      if (other == null)
        return 1;

      int result = this.SwitchingTime.CompareTo(other.SwitchingTime);
      if (result == 0)
      {
        if (SameReferences(this.Reference, other.Reference))
          return 0;

        // A null reference or file name counts as an empty string, so entries with no tune file
        // sort before named files at the same time.
        string thisRef = (this.Reference != null) ? (this.Reference.Filename ?? "") : "";
        string otherRef = (other.Reference != null) ? (other.Reference.Filename ?? "") : "";

        // File names are compared ignoring case, so "A.tune" and "a.tune" at the same time compare
        // as 0 even when Equals says they differ.
        result = String.Compare(thisRef, otherRef, StringComparison.InvariantCultureIgnoreCase);
      }

      return result;
    }
    #endregion
  }
}
