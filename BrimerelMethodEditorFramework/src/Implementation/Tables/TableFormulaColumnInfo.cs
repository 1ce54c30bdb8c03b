/*
 * Describes a formula column that appears in text as two sub-columns, the formula itself and its
 * type, and converts a cell to and from those pieces. The constructor builds both sub-column
 * headers. They share the master column's field and visibility and refer back to it, while the
 * type header accepts no header names and has a fixed title. GetPiece splits a cell's text with
 * FormulaDomainParser.DetectDomain into formula text and a domain name. Merge reverses this,
 * building one cell text from the values found under each header.
 */
namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	using System;
	using System.ComponentModel;
	using System.Globalization;

	using Brimerel.MassCalculator;
	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Data;

	internal class TableFormulaColumnInfo : TableColumnInfo
	{
		private readonly FormulaCore m_core;

		private readonly FormulaType m_type;

		internal TableFormulaColumnInfo(bool visible, bool required, string name, string unit, string header, string tooltip, string[] acceptedHeaderNames, int coreIndex, int visibleIndex, TypeConverter converter)
			: base(TableField.FormulaColumn, visible, required, name, unit, header, tooltip, acceptedHeaderNames, coreIndex, visibleIndex, converter)
		{
			m_core = new FormulaCore(this);
			m_type = new FormulaType(this);
			// GetPiece and Merge compare against these two instances by reference, so no other
			// header object is treated as a sub-column.
			SubColumns = new ITableColumnHeaderInfo[] { m_core, m_type };
			NeedsTranslation = true;
		}

		/// <summary>
		/// Rebuilding through the constructor gives the copy its own new sub-column objects;
		/// HtmlNumericFormatSpecifier is copied across separately.
		/// </summary>
		internal override TableColumnInfo Clone()
		{
			return new TableFormulaColumnInfo(Visible, Required, Name, Unit, Header, Tooltip, AcceptedHeaderNames, CoreIndex, VisibleIndex, Converter)
			{
				HtmlNumericFormatSpecifier = HtmlNumericFormatSpecifier
			};
		}

		public override string GetPiece(CultureInfo culture, ICellData item, ITableColumnHeaderInfo subColumn)
		{
			FormulaDomain? domain = null;
			// Text comes from the converted raw value when there is one, otherwise from the
			// display text, then the invariant text; a null cell gives null.
			var text = item != null ? (item.Data != null ? Converter.ConvertToString(item.Data) : item.Text ?? item.InvariantText) : null;
			var formula = text;
			// DetectDomain gets a copy, so text keeps the whole input while formula may be
			// rewritten; the result says whether it was read as a formula.
			var isFormula = FormulaDomainParser.DetectDomain(ref formula, ref domain);

			if (subColumn == m_core)
			{
				// Formula
				return isFormula ? formula : text;
			}

			if (subColumn == m_type)
			{
				// Formula type
				if (isFormula)
				{
					if (string.IsNullOrEmpty(text))
					{
						return null;
					}

					// No detected domain counts as a molecule, so it and every domain other than
					// peptide and amino acid show as a chemical formula.
					switch (domain ?? FormulaDomain.Molecule)
					{
						case FormulaDomain.Peptide:
							return "Peptide";
						case FormulaDomain.AminoAcid:
							return "Amino acid";
						default:
							return "Chemical formula";
					}
				}

				return null;
			}

			// Any header other than the two built in the constructor is rejected.
			throw new ArgumentException("unknown sub-column");
		}

		public override ICellData Merge(CultureInfo culture, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<ITableColumnHeaderInfo, string>> set)
		{
			// Null or empty input gives no cell.
			if (set == null || set.Count == 0)
			{
				return null;
			}

			string formula = null;
			string type = null;
			var foundCore = false;
			var foundType = false;

			// Pairs under other headers are skipped, and a header seen twice throws instead of one
			// value being chosen.
			foreach (var pair in set)
			{
				if (pair.Key == m_core)
				{
					if (foundCore)
					{
						throw new ArgumentException("sub-column \"" + m_core.Header + "\" found twice");
					}

					foundCore = true;
					formula = pair.Value;
				}
				else if (pair.Key == m_type)
				{
					if (foundType)
					{
						throw new ArgumentException("sub-column \"" + m_type.Header + "\" found twice");
					}

					foundType = true;
					type = pair.Value;
				}
			}

			FormulaDomain? domain = null;

			var result1 = formula;
			// The type value is used only when the formula is read as a formula with no domain of
			// its own; otherwise the formula is kept as given.
			if (FormulaDomainParser.DetectDomain(ref result1, ref domain))
			{
				if (!domain.HasValue)
				{
					formula = result1;

					// The type text, with a colon added, goes through the same parser to obtain a
					// domain.
					var result2 = string.Concat(type, ":");
					if (FormulaDomainParser.DetectDomain(ref result2, ref domain))
					{
						if (domain.HasValue)
						{
							// The current culture is used here, not the culture argument.
							formula = AnalysisResult.GetFormulaWithDomain(domain, formula, System.Globalization.CultureInfo.CurrentCulture);
						}
					}
				}
			}

			// Without a formula value no cell is made, even when a type was given; the cell
			// carries only display text.
			return formula != null ? new SimpleCellData(formula, null, null) : null;
		}

		private class FormulaType : FormulaCore
		{
			// ReSharper disable LocalizableElement
			internal FormulaType(TableFormulaColumnInfo master)
				: base(master)
			{
				// An empty array means the type sub-column accepts no alternative header names.
				AcceptedHeaderNames = new string[0];
				Header = "Formula type";
			}
			// ReSharper restore LocalizableElement
		}

		private class FormulaCore : ITableColumnHeaderInfo
		{
			internal FormulaCore(TableFormulaColumnInfo master)
			{
				AcceptedHeaderNames = master.AcceptedHeaderNames;
				Column = master.Column;
				Header = master.Header;
				Visible = master.Visible;
				Master = master;
			}

			public string[] AcceptedHeaderNames { get; protected set; }

			public TableField Column { get; private set; }

			public string Header { get; protected set; }

			public bool Visible { get; private set; }

			public TableColumnInfo Master { get; private set; }

			public string HtmlNumericFormatSpecifier => null;

			public Link.Toolbox.IToolbox Toolbox
			{
				// ReSharper disable once ValueParameterNotUsed
				set { }
			}
		}
	}
}
