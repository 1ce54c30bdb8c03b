/*
 * Wraps one row of a table or list view: it reads the row's polarity, charge, neutral formula and
 * species cells, hands them to a MassCalculator once, and exposes the calculated results (m/z,
 * delta, formula strings, charge, polarity) as a read-only dictionary of cell data. The private
 * constructor creates the calculator and loads adduct settings from the instrument values. Each
 * public constructor then sets Data before calling GetAll, which is the only place
 * Calculator.Setup runs. DataContent asks the outer TryGetValue lazily, one field at a time, and
 * caches both hits and misses. DelayedChange runs a delay delegate at construction and a resume
 * delegate at most once on disposal or finalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Brimerel.MassCalculator;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views;
using System.Collections;
using System.Threading;
using Polarity = Brimerel.MethodEditor.Link.Data.Polarity;

namespace Brimerel.MethodEditor.Framework.Helper
{
    /// <summary>
    /// Extension of table data which also offers access to calculated fields
    /// </summary>
    internal class ExtendedFormulaData : IDisposable, IRowData
    {

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="values"></param>
        /// <param name="culture"></param>
        /// <param name="row"></param>
        private ExtendedFormulaData(IInstrumentValues values, CultureInfo culture, int row)
        {
            // Instrument values are kept because GetAll and TryGetValue later read the charge
            // state maximum and rounding precisions from them.
            m_values = values;
            m_culture = culture;
            Row = row;
            // Creating the dictionary here is harmless even though Data is not yet set, because
            // DataContent computes nothing until a field is first requested.
            ColumnData = new DataContent(this);

            m_calculator = new MassCalculator.MassCalculator();

            String[] symbolsPositive, inhibitoryPositive, symbolsNegative, inhibitoryNegative;
            String inhibitoryStringPositive, inhibitoryStringNegative;
            // Adduct symbols and the inhibitory defaults are passed straight from the instrument
            // values into the calculator, so the calculator's species parsing follows the
            // instrument configuration.
            values.GetAdductsAndDefaults(out symbolsPositive, out inhibitoryPositive, out symbolsNegative, out inhibitoryNegative, out inhibitoryStringPositive, out inhibitoryStringNegative);
            m_calculator.SetAdductsAndDefaults(symbolsPositive, inhibitoryPositive, symbolsNegative, inhibitoryNegative, inhibitoryStringPositive, inhibitoryStringNegative);

            // Reading the settings back through ref parameters overwrites the local arrays; only
            // the two default species strings are kept in fields, for GetAll's empty-row case.
            m_calculator.GetAdductsAndDefaults(ref symbolsPositive, ref inhibitoryPositive, ref symbolsNegative, ref inhibitoryNegative, ref m_defaultPositive, ref m_defaultNegative);
        }

        #region Retrieving Data

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view"></param>
        /// <param name="row"></param>
        internal ExtendedFormulaData(ListView view, int row)
            : this(view.Toolbox.InstrumentValues, CultureInfo.CurrentCulture, row)
        {
            // Data must be assigned before GetAll, because GetAll reads every cell through Data.
            Data = view.DataProvider;
            // get the raw values
            GetAll();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view"></param>
        internal ExtendedFormulaData(ListView view)           
            : this(view, view.EditingRow >= 0 ? view.EditingRow : view.FocusRow)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="values"></param>
        /// <param name="culture"></param>
        /// <param name="table"></param>
        /// <param name="row"></param>
        internal ExtendedFormulaData(IInstrumentValues values, CultureInfo culture, ITable table, int row)
            : this(values, culture, row)
        {
            // As in the list view constructor, Data is set first because GetAll reads from it
            // immediately.
            Data = table;
            // get the raw values
            GetAll();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="values"></param>
        /// <param name="culture"></param>
        /// <param name="table"></param>
        internal ExtendedFormulaData(IInstrumentValues values, CultureInfo culture, ITable table)             
            : this(values, culture, table, table.View.EditingRow >= 0 ? table.View.EditingRow : table.View.FocusRow)
        { }

        #endregion

        #region Destruction

        /// <summary>
        /// Destructor
        /// </summary>
        ~ExtendedFormulaData()
        {
            // make sure all resources get freed
            Dispose(false);
        }

        /// <summary>
        /// Free remaining resources
        /// </summary>
        /// <param name="disposeEvenManagedStuff">True if managed resources may be freed too.</param>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            // skip if an inherited class would call this function a second time.
            if (Interlocked.Exchange(ref m_disposed, 1) != 0)
            {
                // Interlocked.Exchange makes the check-and-set atomic, so Dispose and the
                // finalizer cannot both run the cleanup; every call after the first returns here.
                return;
            }

            // free resources
            if (disposeEvenManagedStuff)
            {
                // free managed stuff
                m_values = null;
                // Managed references are released only on the Dispose() path; the finalizer passes
                // false and touches none of them.
                m_culture = null;
                ColumnData = null;
                if (m_calculator != null)
                {
                    // After this, Calculator returns null, so TryGetValue and any uncached
                    // DataContent lookup would fail on a disposed object.
                    m_calculator.Dispose();
                }
              m_calculator = null;
            }
        }

        /// <summary>
        /// Return whether this object is disposed
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                // m_disposed is 0 while live and 1 once either dispose path has run.
                return m_disposed != 0;
            }
        }

        /// <summary>
        /// Dispose @this class
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after the cleanup stops the finalizer from running
            // Dispose(false) later.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Implementation

        /// <summary>
        /// Analyse the data and retrieve all fields
        /// </summary>
        private void GetAll()
        {
            String error;
            // The "as Polarity?" cast yields null when the cell holds no Polarity, so a missing or
            // foreign value simply leaves polarity unset; only the cell values are used, not the
            // error text.
            Polarity? polarity0 = Data.CellValueNeeded(Row, TableField.PolarityField, out error) as Polarity?;
            MassCalculator.Polarity? polarity = null;
            if (polarity0.HasValue)
            {
                // Any link polarity other than Positive maps to the calculator's Negative.
                polarity = polarity0.Value == Polarity.Positive ? MassCalculator.Polarity.Positive : MassCalculator.Polarity.Negative;
            }

            // A cell that does not hold an int leaves charge null, and the same applies to the two
            // string cells below.
            int? charge = Data.CellValueNeeded(Row, TableField.ChargeField, out error) as int?;
            String formula = Data.CellValueNeeded(Row, TableField.NeutralField, out error) as String;
            String species = Data.CellValueNeeded(Row, TableField.SpeciesField, out error) as String;

            // if all fields are empty, and we have a polarity, take default values
            if (!charge.HasValue && String.IsNullOrEmpty(formula) && String.IsNullOrEmpty(species) && polarity.HasValue)
            {
                // override empty data with defaults
                species = (polarity.Value == MassCalculator.Polarity.Positive) ? m_defaultPositive : m_defaultNegative;
                // there should be a charge too
                charge = 1;
            }

            // Example: a Negative row whose charge, formula and species are all empty is set up
            // with species m_defaultNegative and charge 1. A row with a formula but no charge is
            // set up with charge 0. The calculator's Result, which TryGetValue reads, comes from
            // this single call.
            Calculator.Setup(formula, species, charge.HasValue ? charge.Value : 0, polarity, null, m_culture, m_values.ChargeStateMaximum);
        }
        #endregion

        #region IRowData derivations
        /// <summary>
        /// Source of the row's cells: the list view's DataProvider or the given table.
        /// </summary>
        internal ITableData Data { get; private set; }
        #endregion

        /// <summary>
        /// Null after Dispose(true).
        /// </summary>
        internal MassCalculator.MassCalculator Calculator
        {
            get
            {
                return m_calculator;
            }
        }
        /// <summary>
        /// Row index read by GetAll; the chained constructors choose the editing row when it is 0
        /// or more, otherwise the focus row.
        /// </summary>
        public int Row { get; private set; }
        private IInstrumentValues m_values;
        private CultureInfo m_culture;
        private MassCalculator.MassCalculator m_calculator;
        /// <summary>
        /// Default species for each polarity, taken from the calculator in the constructor and
        /// substituted by GetAll for fully empty rows.
        /// </summary>
        private String m_defaultPositive;
        private String m_defaultNegative;
        /// <summary>
        /// Held as an int rather than a bool so Interlocked.Exchange can flip it atomically.
        /// </summary>
        private int m_disposed;


        /// <summary>
        /// Return the requested value
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool TryGetValue(TableField field, out Object value)
        {
            String formula;
            // Mass and MassDelta always return true, with a null value when no m/z exists, so
            // DataContent caches them as hits. The other fields return false on failure, so
            // DataContent records them as misses.
            switch (field)
            {
                case TableField.Mass:
                    if (Calculator.Result.MassOverZ != null)
                    {
                        // The value is rounded first and the sign dropped afterwards. With
                        // MassRangeFractionsValue 4, an m/z of -250.12346 becomes 250.1235.
                        value = Math.Abs(Math.Round((decimal)Calculator.Result.MassOverZ.Value, m_values.MassRangeFractionsValue));
                        return true;
                    }
                    else
                    {
                        value = null;
                        // A null mass is still reported as found, so the cell exists but is empty.
                        return true;
                    }

                case TableField.MassDelta:
                    if (Calculator.Result.MassOverZ != null)
                    {
                        // Unlike Mass, the sign is kept, and the rounding uses DeltaMzFractions
                        // instead.
                        value = Math.Round((decimal)Calculator.Result.MassOverZ, m_values.DeltaMzFractions);
                        return true;
                    }
                    else
                    {
                        value = null;
                        return true;
                    }

                case TableField.NeutralField:
                    // The neutral formula is offered only when the calculator reported neither an
                    // invalid formula nor a failed default species lookup.
                    if ((Calculator.Result.Code & (FormulaCalculationResultCodes.InvalidFormulaAtPosition | FormulaCalculationResultCodes.FailedToFindDefaultSpecies)) == 0)
                    {
                        formula = Calculator.Result.GetFormulaWithDomain(CultureInfo.CurrentCulture);
                        if (formula != null)
                        {
                            value = formula;
                            return true;
                        }
                    }
                    break;
                case TableField.SpeciesField:
                    // The reduced species is offered only when no invalid species position was
                    // reported.
                    if ((Calculator.Result.Code & FormulaCalculationResultCodes.InvalidSpeciesAtPosition) == 0)
                    {
                        formula = Calculator.Result.GetReducedSpecies(CultureInfo.CurrentCulture);
                        if (formula != null)
                        {
                            value = formula;
                            return true;
                        }
                    }
                    break;
                case TableField.AllFormulaFields:
                    formula = null;
                    // Fallback order: with species and formula both valid, the combined string is
                    // returned. With only the species valid, the reduced species is returned. With
                    // only the formula valid, the formula with domain is returned. With neither,
                    // the case falls through to false.
                    if ((Calculator.Result.Code & (FormulaCalculationResultCodes.InvalidSpeciesAtPosition |  FormulaCalculationResultCodes.InvalidFormulaAtPosition | FormulaCalculationResultCodes.FailedToFindDefaultSpecies)) == 0)
                    {
                        formula = Calculator.Result.GetFormulaWithDomainWithSpecies(CultureInfo.CurrentCulture);
                    }
                    else if ((Calculator.Result.Code & FormulaCalculationResultCodes.InvalidSpeciesAtPosition) == 0)
                    {
                        formula = Calculator.Result.GetReducedSpecies(CultureInfo.CurrentCulture);
                    }
                    else if ((Calculator.Result.Code & (FormulaCalculationResultCodes.InvalidFormulaAtPosition | FormulaCalculationResultCodes.FailedToFindDefaultSpecies)) == 0)
                    {
                        formula = Calculator.Result.GetFormulaWithDomain(CultureInfo.CurrentCulture);
                    }
                    if (formula != null)
                    {
                        value = formula;
                        return true;
                    }
                    break;
                case TableField.ChargeField:
                    // Charge requires a calculated value and no empty-data or invalid-charge flag.
                    // It is returned without its sign, so -2 becomes 2, and the sign is carried by
                    // the polarity field instead.
                    if (Calculator.Result.Charge != null && (Calculator.Result.Code & (FormulaCalculationResultCodes.InvalidEmptyData | FormulaCalculationResultCodes.InvalidChargeAtPosition)) == 0)
                    {
                        value = Math.Abs(Calculator.Result.Charge.Value);
                        return true;
                    }
                    break;

                case TableField.PolarityField:
                    if (Calculator.Result.Polarity != null)
                    {
                        // Maps the calculator polarity back to the link polarity used by the
                        // table.
                        value = Calculator.Result.Polarity.Value == MassCalculator.Polarity.Positive ? Polarity.Positive : Polarity.Negative;
                        return true;
                    }
                    break;
            }
            // Reached by every case that breaks out, and by any field without a case, so these are
            // reported as missing.
            value = null;
            return false;
        }

        #region inner Classes

        /// <summary>
        /// Column data implementation for this data
        /// </summary>
        public IDictionary<TableField, ICellData> ColumnData { get; set;}
        #region DataContent implementation

        /// <summary>
        /// A private class delivering the readonly values of this class
        /// </summary>
        private class DataContent : IDictionary<TableField, ICellData>
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="parent"></param>
            internal DataContent(ExtendedFormulaData parent)
            {
                // The parent supplies every value; this class only caches what the parent returns.
                m_parent = parent;
            }

            /// <summary>
            /// Try to get a certain field value from the field
            /// </summary>
            /// <param name="key"></param>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryGetValue(TableField key, out ICellData value)
            {
                // The cache is created on first use.
                if (m_all == null)
                {
                    m_all = new Dictionary<TableField, ICellData>();
                }
                // Cached hits are answered without recalculating. Nothing is ever invalidated, so
                // values reflect the calculator state at the first lookup.
                if (m_all.TryGetValue(key, out value))
                {
                    return true;
                }

                // Once expanded, every field has already been tried, so anything not in m_all is
                // definitely missing. Recorded misses are also final.
                if (m_expanded || m_missing.Contains(key))
                {
                    return false;
                }

                Object val;
                if (m_parent.TryGetValue(key, out val))
                {
                    // Each successful value, including a null mass, is wrapped as a cell and
                    // cached under its field.
                    value = new SimpleCellData(null, null, val);
                    // cache it
                    m_all[key] = value;
                    return true;
                }
                // A miss is recorded separately so the parent is not asked again for that
                // field.
                m_missing.Add(key);
                return false;
            }

            /// <summary>
            /// Expand all fields
            /// </summary>
            private void Expand()
            {
                if (m_expanded)
                {
                    return;
                }
                // Asks for every TableField enum value so that m_all holds every field the parent
                // can supply.
                foreach (TableField f in Enum.GetValues(typeof(TableField)))
                {
                    ICellData t;
                    TryGetValue(f, out t);
                }
                // The flag is set only after the loop. Set earlier, the TryGetValue calls inside
                // the loop would return false without asking the parent.
                m_expanded = true;
            }

            public bool ContainsKey(TableField key)
            {
                ICellData t;
                // Computes and caches the field if it has not been asked for yet, so a miss here
                // is recorded as well.
                return TryGetValue(key, out t);
            }

            public ICollection<TableField> Keys
            {
                get
                {
                    // Keys, Values, Count, CopyTo and enumeration all expand first, so they see
                    // every available field, not just those already requested.
                    Expand();
                    return m_all.Keys;
                }
            }

            public ICollection<ICellData> Values
            {
                get
                {
                    Expand();
                    return m_all.Values;
                }
            }

            public bool Contains(KeyValuePair<TableField, ICellData> item)
            {
                // Unlike the other members, this neither expands nor computes. It checks only
                // entries already cached, and is false before any lookup.
                return m_all != null && m_all.Contains(item);
            }

            public void CopyTo(KeyValuePair<TableField, ICellData>[] array, int arrayIndex)
            {
                Expand();
                ((ICollection<KeyValuePair<TableField, ICellData>>)m_all).CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get
                {
                    Expand();
                    return m_all.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            public IEnumerator<KeyValuePair<TableField, ICellData>> GetEnumerator()
            {
                Expand();
                return m_all.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public ICellData this[TableField key]
            {
                get
                {
                    ICellData val;
                    if (TryGetValue(key, out val))
                    {
                        return val;
                    }
                    // Both an unavailable field and a recorded miss end in KeyNotFoundException.
                    throw new KeyNotFoundException();
                }
                set
                {
                    // Every mutating member throws, matching IsReadOnly returning true.
                    throw new NotSupportedException("The dictionary is readonly");
                }
            }

            public void Add(TableField key, ICellData value)
            {
                throw new NotSupportedException("The dictionary is readonly");
            }

            public void Add(KeyValuePair<TableField, ICellData> item)
            {
                throw new NotSupportedException("The dictionary is readonly");
            }

            public void Clear()
            {
                throw new NotSupportedException("The dictionary is readonly");
            }

            public bool Remove(KeyValuePair<TableField, ICellData> item)
            {
                throw new NotSupportedException("The dictionary is readonly");
            }

            public bool Remove(TableField key)
            {
                throw new NotSupportedException("The dictionary is readonly");
            }

            private Dictionary<TableField, ICellData> m_all;
            /// <summary>
            /// Fields the parent could not supply, so they are not asked for again.
            /// </summary>
            private HashSet<TableField> m_missing = new HashSet<TableField>();
            /// <summary>
            /// True once every enum field has been tried.
            /// </summary>
            private bool m_expanded;
            private ExtendedFormulaData m_parent;
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Runs a delay action immediately on construction and a resume action when disposed, so a
    /// using block brackets its body between the two actions, both called with the same argument.
    /// </summary>
    public class DelayedChange : IDisposable
    {
        /// <summary>
        /// Set an insert into the code in which you want to temporarily modify the rest 
        /// </summary>
        /// <param name="delay">This action will be performed before the execution of the innner code</param>
        /// <param name="resume">This action is performed after the inner code is done</param>
        /// <param name="arg">arg for both delegates</param>
        public DelayedChange(SimpleDelegate delay, SimpleDelegate resume, Object arg)
        {
            // The argument is stored so the resume action later receives the same object as the
            // delay action.
            m_arg = arg;
            m_resume = resume;
            if (delay != null)
            {
                // The delay action runs synchronously inside the constructor; a null delay action
                // is skipped, but resume still runs later.
                delay(arg);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DelayedChange()
        {
            // If the object is never disposed, the finalizer still runs the resume action, on the
            // finalizer thread. Dispose does not suppress finalization, but after an explicit
            // Dispose the cleared m_resume makes this call do nothing.
            Dispose();
        }

        /// <summary>
        /// Undo the changed state
        /// </summary>
        public void Dispose()
        {
            if (m_resume != null)
            {
                try
                {
                    var rep = m_resume;
                    // Clearing the field before invoking means the resume action runs at most
                    // once, even if it throws or Dispose is called again.
                    m_resume = null;
                    rep(m_arg);
                }
                catch
                {
                    // nothing to do
                }
            }
        }
        /// <summary>
        /// Becomes null after the first Dispose.
        /// </summary>
        private SimpleDelegate m_resume;
        private Object m_arg;
    }
}
