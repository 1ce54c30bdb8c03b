using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Brimerel.Framework.Attributes;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
	/// <summary>
	/// Container for all  <see cref="TableRowModel" /> objects that belong to the same MSX group.
	/// </summary>
	[ClassInfo(Visible = false), WarnOfMissingTranslations]
	internal class MsxGroupInfo
	{
		/// <summary>
		/// Local storage for all TableRows that belong to a single MSX group.
		/// </summary>
		private List<TableRowModel> m_group;

		/// <summary>
		/// True if we know the the sorting of <see cref="m_group"/> is inconsistent with respect to <see cref="TableRowModel.ValueMz"/> or <see cref="TableRowModel.DeltaMz"/>, respectively.
		/// </summary>
		private bool m_pendingResort;

		/// <summary>
		/// Creates a new group starting with a single TableRow.
		/// </summary>
		/// <param name="row">only available (not yet belonging to another MSX group) <see cref="TableRowModel"/> in the current context.</param>
		internal MsxGroupInfo(TableRowModel row)
		{
			// A row without a group id is treated as group 0, the same default used by the range
			// constructor and its id check.
			GroupId = row.MsxGroupId ?? 0;
			WarningBits = 0;

			// A fresh list is owned by this group, so later Add and Remove calls never touch the
			// caller's rows list.
			m_group = new List<TableRowModel>();
			m_group.Add(row);
		}

		/// <summary>
		/// Creates a contiguous group specified by an index interval in list.
		/// </summary>
		/// <param name="list">List of <see cref="TableRowModel"/> that specify a specific group</param>
		/// <param name="start">Index of the first wanted list element.</param>
		/// <param name="oneAfterEnd">Index of the element after the last wanted list element.</param>
		/// <remarks>If the parameters define an empty group ( start == oneAfterEnd ) an <see cref="ArgumentOutOfRangeException"/> is thrown.</remarks>
		internal MsxGroupInfo(List<TableRowModel> list, int start, int oneAfterEnd)
		{
			WarningBits = 0;

			// GetRange copies the slice, so changes to the source list after construction are not
			// seen here; it also throws when start or the length is negative or past the end.
			m_group = list.GetRange(start, oneAfterEnd - start);
			if (Count == 0)
				throw new ArgumentOutOfRangeException("oneAfterEnd", "Empty MSX group created.");

			// Every row must carry the same id (null counting as 0), otherwise construction fails
			// after the copy has been made.
			GroupId = m_group[0].MsxGroupId ?? 0;
			for (int i = 1; i < m_group.Count; ++i)
				if ((m_group[i].MsxGroupId ?? 0) != GroupId)
					throw new ArgumentException("Creating MSX group with different MSX Group IDs.");
		}

		#region Properties
		/// <summary>
		/// Gets/sets the number of the MSX group.
		/// </summary>
		/// <value>Zero to more positive integers.</value>
		internal int GroupId { get; private set; }

		/// <summary>
		/// Gets whether the group is intact after the last call to <see cref="ReCheck"/>.
		/// </summary>
		internal bool IsOk { get { return WarningBits == 0; } }

		/// <summary>
		/// Gets fulfilled preconditions that indicate erroneous conditions of the group that was last checked by ReCheck.
		/// </summary>
		/// <remarks>This value is set by calling <see cref="ReCheck"/>.</remarks>
		internal int WarningBits { get; private set; }

		/// <summary>
		/// Gets the number of <see cref="TableRowModel"/>s of the MSX group.
		/// </summary>
		internal int Count { get { return m_group.Count; } }
		#endregion

		#region Local helper methods
		/// <summary>
		/// Used to sort all TableRowModels stored in <see cref="m_group"/> according to their <see cref="TableRowModel.ValueMz"/> value.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Style", "IDE0060:RemoveUnusedParameters", Justification = "Is only used when an object has to be able to compare itself to other instances. Not for compatibility reasons.")]
		private static int MassComparer(TableRowModel x, TableRowModel y)
		{
			// Rows without a value sort before all rows with one, so after a resort any null
			// entries sit at the front of the group.
			if (!x.ValueMz.HasValue)
			{
				if (!y.ValueMz.HasValue)
					return 0; // both are null
				return -1; // only y has some content -> y is greater
			}
			if (!y.ValueMz.HasValue)
				return 1; //only x has some content -> y is less than x

			return x.ValueMz.Value.CompareTo(y.ValueMz.Value);
		}

		/// <summary>
		/// Used to sort all TableRowModels stored in <see cref="m_group"/> according to their <see cref="TableRowModel.DeltaMz"/> value.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Style", "IDE0060:RemoveUnusedParameters", Justification = "Is only used when an object has to be able to compare itself to other instances. Not for compatibility reasons.")]
		private static int DeltaMassComparer(TableRowModel x, TableRowModel y)
		{
			// Same ordering rule as MassComparer, applied to DeltaMz: nulls first, then ascending.
			if (!x.DeltaMz.HasValue)
			{
				if (!y.DeltaMz.HasValue)
					return 0; // both are null
				return -1; // only y has some content -> y is greater
			}
			if (!y.DeltaMz.HasValue)
				return 1; //only x has some content -> y is less than x

			return x.DeltaMz.Value.CompareTo(y.DeltaMz.Value);
		}
		#endregion

		/// <summary>
		/// Additional method for manipulating the enclosed Table(Rows) of the object <see cref="m_group"/>.
		/// </summary>
		/// <param name="row">a valid reference to a <see cref="TableRowModel"/></param>
		/// <remarks>(Currently) This method does NOT trigger a <see cref="ReCheck"/>.</remarks>
		internal void Add(TableRowModel row)
		{
			if (row != null)
			{
				m_group.Add(row);
				// Any addition may break the ascending order the overlap check relies on, so the
				// next ReCheck sorts again.
				m_pendingResort = true; // manipulation of m_group but we do not know which changes where executed
			}
		}

		/// <summary>
		/// Confirms the need for resorting after changes in essential colummns.
		/// </summary>
		internal void Resort()
		{
			// Callers use this after editing ValueMz or DeltaMz in place, since the group cannot
			// detect such edits itself.
			m_pendingResort = true;
		}

		/// <summary>
		/// Additional method for manipulating the enclosed Table(Rows) of the object <see cref="m_group"/>.
		/// </summary>
		/// <param name="row">a valid reference to a <see cref="TableRowModel"/></param>
		/// <returns print="false">a value indicating whether the remove succeeded or not</returns>
		/// <remarks>(Currently) This method does NOT trigger a <see cref="ReCheck"/>.</remarks>
		internal bool Remove(TableRowModel row)
		{
			// Removing a row keeps the remaining order ascending, so no resort flag is needed
			// here.
			return m_group.Remove(row);
		}

		/// <summary>
		/// Performes an integrity check of <see cref="TableRowModel"/> objects and assignes the result of integrity check (<see cref="WarningBits"/>).
		/// </summary>
		/// <param name="checkInfo">Vital information on the maximal meaningful size of an MSX group as set by instrument or method parameterization.</param>
		/// <returns>a value indicating if entire group is consistent and its overlapping windows are within limits.</returns>
		internal bool ReCheck(MsxGroupIdAnalyzer.GroupCheckInfo checkInfo)
		{
			int count = m_group.Count;

			// Did we include a new object or change some evaluated object? Then we do some sorting.
			bool resort = m_pendingResort;
			// The flag is cleared before checking, so only one ReCheck pays for the sort after a
			// batch of changes.
			m_pendingResort = false;

			// Empty and single-row groups cannot overlap or disagree, so they are always reported
			// as OK.
			if (count <= 1)
				WarningBits = 0;
			else
			{
				if (resort)
				{
					// The first row decides the sort key for the whole group; the overlap loop
					// below picks its key from the same test, so both must stay in agreement.
					if ((m_group[0].Essential & TableField.ValueMz) != TableField.BitsClear)
						m_group.Sort(MassComparer);
					else
						m_group.Sort(DeltaMassComparer);
				}

				int warningBits = 0;

				// Count how many are enclosed by this MSX group. This time with updated information!    
				if (count > checkInfo.MsxGroupCurrentMaximum)
				{
					// Bit 0x1 means the current limit is exceeded; 0x2 is only ever set together
					// with it, when the absolute limit is exceeded too.
					warningBits |= 0x1;

					if (count > checkInfo.MsxGroupAbsoluteMaximum)
						warningBits |= 0x2;
				}

				// Range check: "Uniformity" only value mz or only delta mz can have "valid" values
				TableRowModel first = m_group[0]; // There is no other way to find out which one has values
				// Delta mode is chosen when ValueMz is not essential for the first row, the same
				// test that chose the sort key.
				bool isDelta = (first.Essential & TableField.ValueMz) == TableField.BitsClear;

				// Check "TimesUniform"
				decimal first_Start, first_Ende;

				// A missing start counts as 0 and a missing end as the method's maximum time, so
				// an empty window equals an explicit full-length one.
				first_Start = first.TimeStart ?? decimal.Zero;
				first_Ende = first.TimeEnd ?? checkInfo.MethodTimeMaximum;

				// Only the first mismatch matters, since bit 0x4 just records that windows differ.
				for (int i = 1; i < count; i++)
					if ((m_group[i].TimeStart ?? decimal.Zero) != first_Start || (m_group[i].TimeEnd ?? checkInfo.MethodTimeMaximum) != first_Ende)
					{
						warningBits |= 0x4;
						break;
					}


				// Comparse mass points and isolation windows.
				for (int i = 1; i < count; ++i)
				{
					// Only neighbours are compared, which is enough because the group has been
					// sorted ascending by the same key.
					decimal oldUpper;
					decimal newLower;

					// This algorithm cares for directed overlaps. That means that it is not expected that different groups overlap
					// stability of isolation windows by performance point of view:
					//
					//         vs . . . . . ve   ``more stable``
					//  --*-----*--------*---
					//    ts    vs       te

					//    ts    vs       te   ``less stable``
					//  ---*----*--------*--
					//     vs . . . . . . . ve

					// delta values and absolute isolation window
					if (isDelta)
					{
						if (checkInfo.IsAbsoluteIsolationWindowValue)
						{
							// Absolute width: for 500 and 501 with width 0.7, the upper edge 500.7
							// exceeds the lower edge 500.3, so the rows overlap.
							oldUpper = (m_group[i - 1].DeltaMz ?? decimal.Zero) + checkInfo.IsolationWindowValue;
							newLower = (m_group[i].DeltaMz ?? decimal.Zero) - checkInfo.IsolationWindowValue;
						}
						else
						{
							// Relative width is a fraction of the value: 500 with 0.001 gives an
							// upper edge of 500.5. A missing value counts as 0, which gives a
							// window of zero size at 0.
							oldUpper = (m_group[i - 1].DeltaMz ?? decimal.Zero) * (1 + checkInfo.IsolationWindowValue);
							newLower = (m_group[i].DeltaMz ?? decimal.Zero) * (1 - checkInfo.IsolationWindowValue);
						}
					}
					else // value, absolute isolation window
					{
						if (checkInfo.IsAbsoluteIsolationWindowValue)
						{
							oldUpper = (m_group[i - 1].ValueMz ?? decimal.Zero) + checkInfo.IsolationWindowValue;
							newLower = (m_group[i].ValueMz ?? decimal.Zero) - checkInfo.IsolationWindowValue;
						}
						else
						{
							oldUpper = (m_group[i - 1].ValueMz ?? decimal.Zero) * (1 + checkInfo.IsolationWindowValue);
							newLower = (m_group[i].ValueMz ?? decimal.Zero) * (1 - checkInfo.IsolationWindowValue);
						}
					}

					// Touching windows (equal edges) do not count as overlap; the first overlap
					// found is enough.
					if (oldUpper > newLower)
					{
						warningBits |= 0x8;
						break;
					}
				}

				// WarningBits is only written for groups of two or more; smaller groups were set
				// to 0 above.
				WarningBits = warningBits;
			}

			return IsOk;
		}

		/// <summary>
		/// Formats the warnings bits into user readable messages
		/// </summary>
		/// <param name="bits"><see cref="WarningBits"/></param>
		/// <param name="checkInfo">extra cell/comment information</param>
		/// <returns>all pending warning and error messages (or empty string)</returns>
		public static string ToString(int bits, MsxGroupIdAnalyzer.GroupCheckInfo checkInfo)
		{
			if (bits != 0)
			{
				StringBuilder message = new StringBuilder();

				if ((bits & 0x1) != 0)
				{
					message.Append("The maximum number of elements in one group is exceeded.");

					// The hint to change the limiting object is only shown when the absolute
					// maximum is not also exceeded, since changing that object cannot lift the
					// absolute limit.
					if ((bits & 0x2) == 0 && checkInfo != null)
						message.Append(" A change of \"" + checkInfo.GroupLimitingObjectName + "\" can solve this problem.");
				}
				if ((bits & 0x4) != 0)
				{
					// Each further message goes on a new line, with no trailing line break after
					// the last one.
					if (message.Length != 0)
						message.AppendLine();

					message.Append("The members of the group do not share the same retention time window.");
				}
				if ((bits & 0x8) != 0)
				{
					if (message.Length != 0)
						message.AppendLine();

					message.Append("The m/z-values of some group members overlap with respect to the current isolation width.");
				}

				return message.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// A descriptive string of the state of this object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Passing null for checkInfo leaves out the hint about the limiting object.
			string msg = ToString(WarningBits, null);

			if (string.IsNullOrEmpty(msg))
				msg = "The group is consistent.";

			return msg;
		}

	} // MsxGroupInfo
} // Namespace
