using Brimerel.MethodEditor.Framework.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    ///   Helps to evaluate <see cref="NumericSelectionAttribute" /> three-sums. </summary>
    ///   <remarks>Instances of corresponding classes to a <see cref="NumericSelectionAttribute" /> three-sum
    ///         can be constructed to direct them to the <see cref="NumericSelectionTypeEditor" /></remarks>
    internal sealed class NumericSelectionAttributeBroker : INumericSelectionItem
    {
        #region Construction

        /// <summary> The m_attribute. </summary>
        private Link.PropertyGrids.NumericSelectionAttribute m_attribute;

        /// <summary> The m_descriptor. </summary>
        private StandardPropertyDescriptor m_descriptor;

        /// <summary> The m_instance. </summary>
        private Object m_instance;

        /// <summary>
        ///   Init a new instance for the given three-sum of If, Text and Value. </summary>
        /// <param name="attribute"> The <see cref="NumericSelectionAttribute"/>. </param>
        /// <param name="descriptor"> The descriptor. </param>
        private NumericSelectionAttributeBroker(Link.PropertyGrids.NumericSelectionAttribute attribute, StandardPropertyDescriptor descriptor)
        {
            m_instance = descriptor.Container;
            Type instanceType = m_instance.GetType();
            m_attribute = attribute;
            // Checked first, so a broken attribute fails before any reflection is done.
            if (m_attribute.InvalidConditionalExpression)
            {
                throw new InvalidOperationException("The bound numeric selection attribute \"" + m_attribute.Value + "\" -> \"" + m_attribute.Text + "\" has an invalid conditional relation.");
            }

            if (m_attribute.PresentConditionalExpression)
            {
                if (m_attribute.PresentRelation)
                {
                    // For a relation, each side is either a literal number or a container property
                    // that Visible resolves.
                    m_left = ShowIfAttributeBroker.CheckNumberOrName(m_attribute.If, instanceType, out m_value);
                    m_right = ShowIfAttributeBroker.CheckNumberOrName(m_attribute.To, instanceType, out m_valueRight);
                }
                else
                {
                    // Without a relation, If must name a bool property of the container.
                    m_value = instanceType.GetProperty(m_attribute.If, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty);
                    if (m_value == null)
                    {
                        throw new MissingMemberException(instanceType.Name, m_attribute.If);
                    }
                    if ((m_value.PropertyType != typeof(bool)) && !m_value.PropertyType.IsSubclassOf(typeof(bool)))
                    {
                        throw new InvalidCastException("The property " + m_attribute.If + " doesn't derive from bool");
                    }
                }
            }
            // Assigned last, so a constructor that throws leaves no half-built broker behind.
            m_descriptor = descriptor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This function implements from INumericSelectionItem.
        /// </summary>
        /// <value>
        /// The description text.
        /// </value>
        public string PropertyDescription
        {
            get { return m_attribute.Text; }
        }

        /// <summary>
        /// This function implements from INumericSelectionItem.
        /// </summary>
        /// <value>
        /// The description of the selection.
        /// </value>
        public string Description
        {
            get { return m_attribute.SelectionText; }
        }

        /// <summary>
        /// This function implements from INumericSelectionItem.
        /// </summary>
        /// <value>
        /// The value that represents the texts.
        /// </value>
        public Decimal? Value
        {
            get { return m_attribute.Value; }
        }

        /// <summary>
        /// Gets whether numeric input is accepted.
        /// </summary>
        /// <value>
        /// The accepted numerically.
        /// </value>
        internal bool AcceptedNumerically
        {
            get { return m_attribute.AcceptedNumerically; }
        }

        /// <summary>
        /// This function implements from INumericSelectionItem.
        /// </summary>
        /// <value>
        /// The bound information.
        /// </value>
        public string Bound
        {
            get { return m_attribute.Bound; }
        }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>
        /// The Unit type.
        /// </value>
        internal string Unit
        {
            get { return m_attribute.Unit; }
        }

        /// <summary>
        /// This function implements from INumericSelectionItem.
        /// </summary>
        /// <value>
        /// A boolean value that determines whether the current three-some is visible or not.
        /// </value>
        public bool Visible
        {
            get
            {
                if (!m_attribute.PresentConditionalExpression)
                    return true;

                if (!m_attribute.PresentRelation)
                {
                    // Read on every call, so visibility follows the current state of the
                    // container.
                    return (Boolean)m_value.GetValue(m_instance, null);
                }

                // A literal side is used as is. Otherwise the property is read at call time.
                Decimal left = m_left ?? ShowIfAttributeBroker.ValueResolve(m_instance, m_value);
                Decimal right = m_right ?? ShowIfAttributeBroker.ValueResolve(m_instance, m_valueRight);

                return ShowIfAttributeBroker.Comparer(left, m_attribute.Rel, right);
            }
        }

        #endregion

        #region Static

        /// <summary>
        /// This helper function constructs an array of NumericSelectionAttributeBroker that
        /// contains all visible presentations specified in the also given StandardPropertyDescriptor.
        /// </summary>
        /// <param name="descriptor">
        /// The StandardPropertyDescriptor that might contain several NumericSelectionAttributes.
        /// </param>
        /// <returns>
        /// The array of broker
        /// </returns>
        internal static NumericSelectionAttributeBroker[] Construct(StandardPropertyDescriptor descriptor)
        {
            List<NumericSelectionAttributeBroker> returned = new List<NumericSelectionAttributeBroker>();
            // Attributes whose constructor throws are skipped silently, not reported.
            foreach (Link.PropertyGrids.NumericSelectionAttribute item in descriptor.NumericSelections)
            {
                NumericSelectionAttributeBroker broker;
                try
                {
                    broker = new NumericSelectionAttributeBroker(item, descriptor);
                }
                catch
                {
                    continue;
                }
                if (broker.Visible)
                {
                    returned.Add(broker);
                }
            }
            // Where null-valued items go depends on the last visible item. If it has a null value,
            // nulls sort to the end; otherwise they sort to the front. For example, [1, 2, null]
            // stays [1, 2, null], while [null, 2, 1] becomes [null, 1, 2].
            int nullSortOrder = 1;
            if (returned.Count > 0)
            {
                if (returned[returned.Count - 1].Value == null)
                {
                    nullSortOrder = -1;
                }
            }
            returned.Sort(
                (item1, item2) =>
                {
                    if (item1.Value == null)
                    {
                        if (item2.Value == null)
                        {
                            return 0;
                        }
                        return -nullSortOrder;
                    }
                    if (item2.Value == null)
                    {
                        return nullSortOrder;
                    }
                    // List.Sort is not stable, so items with equal values may change their
                    // relative order.
                    return item1.Value.Value.CompareTo(item2.Value.Value);
                });
            return returned.ToArray();
        }

        #endregion
        #region Set atomic values

        /// <summary> The property access. </summary>
        private const BindingFlags PropertyAccess =
                  BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.GetField
                | BindingFlags.GetProperty;

        /// <summary> The value. </summary>
        private PropertyInfo m_value;

        /// <summary> The value right. </summary>
        private PropertyInfo m_valueRight;

        /// <summary> Left. </summary>
        private Decimal? m_left;

        /// <summary> Right. </summary>
        private Decimal? m_right;
        #endregion
    }
}
