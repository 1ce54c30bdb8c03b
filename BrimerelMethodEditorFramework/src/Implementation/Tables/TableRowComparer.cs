using System;
using System.Linq;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
    /// <summary>
    /// Provides sorting for rows, using the specified sorting on the specified data
    /// </summary>
    class TableRowComparer : IComparer<TableRowModel>
    {
        private Comparison<TableRowModel> m_comparer;

        private int m_ascendentingOperator;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="column">column to sort on</param>
        /// <param name="ascendenting">whether the sort should be ascendenting or not</param>
        internal TableRowComparer(TableField column, bool ascendenting)
        {
            // Sign applied to the chosen column's result: 1 keeps it and -1 reverses it, so a
            // descending sort also puts null values and null rows last.
            m_ascendentingOperator = ascendenting ? 1 : -1;
            switch (column)
            {
                case TableField.Mass: // mass
                    m_comparer = ValueMzComparer;
                    break;
                case TableField.Polarity: // polarity
                    m_comparer = PolarityComparer;
                    break;
                case TableField.TimeStart: // TimeStart
                    m_comparer = TimeStartComparer;
                    break;
                case TableField.TimeEnd: // TimeEnd
                    m_comparer = TimeEndComparer;
                    break;
                case TableField.CollisionEnergy: // CE
                    m_comparer = TableRowModel.CollisionEnergyCompare;
                    break;
                case TableField.MsxGroupId: // MsxGroupId
                    m_comparer = MsxGroupIdComparer;
                    break;
                case TableField.ChargeState: // ChargeState
                    m_comparer = ChargeStateComparer;
                    break;
				case TableField.DeltaMass: // DeltaMz
                    m_comparer = DeltaMzComparer;
                    break;
                case TableField.SourceCid: // SourceFragmentation
                    m_comparer = SourceCidComparer;
                    break;
                case TableField.ColumnComment: // Comment
                    m_comparer = CommentComparer;
                    break;
                case TableField.Formula: // Formula
                    m_comparer = FormulaComparer;
                    break;
                case TableField.Species: // Species
                    m_comparer = SpeciesComparer;
                    break;
                case TableField.Unknown: // all columns
                    m_comparer = SafeCommonComparer;
                    break;
                default:
                    // Combined flags and fields not listed above end up here. Pass a single field,
                    // for instance one picked through GetNaturalSort.
                    throw new ArgumentException("not a single column selected", "column");
            }
        }

        /// <summary>
        /// compare two Nullable decimals
        /// </summary>
        /// <param name="x">first value, can be null</param>
        /// <param name="y">second Value, can be null</param>
        /// <returns>standard compareto, but doing it specially for nullability</returns>
        static int ValueComparer(decimal? x, decimal? y)
        {
            // Null sorts before any value and two nulls are equal, e.g. (null, 3.5) gives -1 and
            // (2, null) gives 1. The overloads below follow the same rule.
            return (x == null) ? ((y == null) ? 0 : -1) : ((y == null) ? 1 : x.Value.CompareTo(y.Value));
        }

        /// <summary>
        /// compare two Nullable ints
        /// </summary>
        /// <param name="x">first value, can be null</param>
        /// <param name="y">second Value, can be null</param>
        /// <returns>standard compareto, but doing it specially for nullability</returns>
        static int ValueComparer(int? x, int? y)
        {
            return (x == null) ? ((y == null) ? 0 : -1) : ((y == null) ? 1 : x.Value.CompareTo(y.Value));
        }

        /// <summary>
        /// compare two Nullable polarities
        /// </summary>
        /// <param name="x">first value, can be null</param>
        /// <param name="y">second Value, can be null</param>
        /// <returns>standard compareto, but doing it specially for nullability</returns>
        static int ValueComparer(Polarity? x, Polarity? y)
        {
            return (x == null) ? ((y == null) ? 0 : -1) : ((y == null) ? 1 : x.Value.CompareTo(y.Value));
        }

        /// <summary>
        /// compare two strings
        /// </summary>
        /// <param name="x">first value, can be null</param>
        /// <param name="y">second Value, can be null</param>
        /// <returns>standard compareto, but doing it specially for nullability</returns>
        static int ValueComparer(string x, string y)
        {
            // Culture-sensitive and case-insensitive, so "abc" and "ABC" tie and fall through to
            // the natural-order tie-break. Results can differ between user cultures.
            return (x == null) ? ((y == null) ? 0 : -1) : ((y == null) ? 1 : string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase));
        }

        #region old schemes

        static int ValueMzComparer(TableRowModel x, TableRowModel y)
        {
            return ValueComparer(x.ValueMz, y.ValueMz);
        }

        static int PolarityComparer(TableRowModel x, TableRowModel y)
        {
			return ValueComparer(x.Polarity, y.Polarity);
		}

        static int TimeStartComparer(TableRowModel x, TableRowModel y)
        {
            return ValueComparer(x.TimeStart, y.TimeStart);
        }

        static int TimeEndComparer(TableRowModel x, TableRowModel y)
        {
            return ValueComparer(x.TimeEnd, y.TimeEnd);
        }

        static int MsxGroupIdComparer(TableRowModel x, TableRowModel y)
        {
			return ValueComparer(x.MsxGroupId, y.MsxGroupId);
        }

        static int ChargeStateComparer(TableRowModel x, TableRowModel y)
        {
            return ValueComparer(x.ChargeState, y.ChargeState);
        }

        static int DeltaMzComparer(TableRowModel x, TableRowModel y)
        {
			return ValueComparer(x.DeltaMz, y.DeltaMz);
        }

        static int SourceCidComparer(TableRowModel x, TableRowModel y)
        {
			return ValueComparer(x.SourceCid, y.SourceCid);
		}

        static int CommentComparer(TableRowModel x, TableRowModel y)
        {
			return ValueComparer(x.Comment, y.Comment);
        }

        static int FormulaComparer(TableRowModel x, TableRowModel y)
        {
            return ValueComparer(x.Formula, y.Formula);
        }

        static int SpeciesComparer(TableRowModel x, TableRowModel y)
        {
            return ValueComparer(x.Species, y.Species);
        }

        #endregion

        /// <summary>
        /// returns the TableField to sort by if a list of potential fields are chosen
        /// </summary>
        /// <param name="possible">possible fields</param>
        /// <returns>when no exact match, choose best from natural order</returns>
        internal static TableField GetNaturalSort(TableField possible)
        {
            // Same order as the chain in SafeCommonComparer, so a combined selection sorts by
            // whichever of its fields that chain would consult first.
            foreach (TableField field in new TableField[] {
                TableField.Mass, 
                TableField.DeltaMass,
                TableField.TimeStart, 
                TableField.TimeEnd, 
                TableField.Polarity,
                TableField.CollisionEnergy,
				TableField.MsxGroupId,
                TableField.ChargeState,
				TableField.Formula,
                TableField.Species,
                TableField.SourceCid,
                TableField.ColumnComment
                    } )
            {
                // A field is picked only when all its bits are set in possible, e.g. TimeEnd |
                // Mass yields Mass.
                if ((possible & field) == field)
                {
                    return field;
                }
            }
            // No listed field is present; the constructor maps Unknown to the all-column
            // comparison.
            return TableField.Unknown;
        }

        /// <summary>
        /// does all columns, ignostic to table
        /// </summary>
        static int SafeCommonComparer(TableRowModel x, TableRowModel y)
        {
            int c;
            // Each column is consulted only when all earlier ones tie. Rows that tie everywhere
            // compare equal, so their final order depends on the sort algorithm used.
            if ((c = ValueMzComparer(x, y)) == 0)
                if ((c = DeltaMzComparer(x, y)) == 0)
                    if ((c = TimeStartComparer(x, y)) == 0)
                        if ((c = TimeEndComparer(x, y)) == 0)
                            if ((c = PolarityComparer(x, y)) == 0)
                                if ((c = TableRowModel.CollisionEnergyCompare(x, y)) == 0)
                                    if ((c = MsxGroupIdComparer(x, y)) == 0)
                                        if ((c = ChargeStateComparer(x, y)) == 0)
                                            if((c = FormulaComparer(x,y)) == 0)
                                                if ((c = SpeciesComparer(x, y)) == 0)
                                                    if ((c = SourceCidComparer(x, y)) == 0)
                                                        c = CommentComparer(x, y);
            return c;
        }

        /// <summary>
        /// does all columns, ignostic to table
        /// </summary>
        static internal int CommonComparer(TableRowModel x, TableRowModel y)
        {
            // Null-safe entry point that puts null rows before non-null ones, because
            // SafeCommonComparer dereferences both rows.
            return x == null ? (y == null ? 0 : -1) : y == null ? 1 : SafeCommonComparer(x, y);
        }

        /// <summary>
        /// main compare for IComparer
        /// </summary>
        public int Compare(TableRowModel x, TableRowModel y)
        {
            int c = 0;
            // Null rows come before non-null ones; the column comparer runs only when both rows
            // exist.
            if (x == null)
                c = y != null ? -1 : 0 ;
            else if (y == null)
                c = 1;
            if (c == 0 && x != null)
                c = m_comparer(x, y);
            // Applied before the tie-break, so ties on the chosen column are always broken in
            // ascending natural order, whatever the direction.
            c *= m_ascendentingOperator;
            // Skipped when already sorting on all columns, since that chain just returned 0 and
            // would only repeat itself.
            if (c == 0 && x != null && m_comparer != SafeCommonComparer)
                c = SafeCommonComparer(x, y);
            return c;
        }
    }
}
