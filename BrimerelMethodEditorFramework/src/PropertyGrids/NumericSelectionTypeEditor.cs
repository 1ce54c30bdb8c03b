using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;
using Brimerel.MethodEditor.Framework.Helper;



namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <remarks>
    ///  Inherit from <see cref="UITypeEditor" />
    ///  Implements interface:
    /// <see cref="ICancelableUiTypeEditor" />
    ///  </remarks>
     public class NumericSelectionTypeEditor : UITypeEditor, ICancelableUiTypeEditor
    {
        #region member variables
         /// <summary>
         /// The parameter.
         /// </summary>
        private StandardPropertyDescriptor m_parameter;
        #endregion // member variables

        #region construction
         /// <summary>
         /// The numeric selection type editor.
         /// </summary>
         /// <param name="parameter">
         /// The parameter.
         /// </param>
         /// <exception cref="NotSupportedException">
         /// The Numeric Selection Type Editor needs to be used with a numeric argument,
         /// attributed with selection statements.
         /// </exception>
         public NumericSelectionTypeEditor(StandardPropertyDescriptor parameter)
        {
            m_parameter = parameter;
            if (!m_parameter.IsNumericSelection)
            {
                throw new NotSupportedException(
                    "The NumericSelectionTypeEditor needs to be used with a numeric argument, attributed with selection statements."
                    );
            }
        }
        #endregion // construction

        #region Semantic methods

         /// <summary>
         /// This function overrides from UITypeEditor.
         /// </summary>
         /// <param name="context">
         /// Context is ignored.
         /// </param>
         /// <returns>
         /// A <see cref="DropDown"/>.
         /// </returns>
         public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// This function overrides from UITypeEditor.
        /// </summary>
        /// <param name="context">
        ///     Context of evaluation is ignored.
        /// </param>
        /// <returns>
        /// Always false.
        /// </returns>
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

         /// <summary>
         /// This function overrides from UITypeEditor.
         /// </summary>
         /// <value>
         /// The is drop down resizable.
         /// </value>
         public override bool IsDropDownResizable => true;

         /// <summary>
        /// This function implements from ICancelableUiTypeEditor.
        /// </summary>
        /// <value>
        ///  <see langword="true" />  in case the last edit was canceled.
        /// </value>
        public bool Canceled { get; private set; }

        /// <summary> Edits the given object value using the editor style indicated by the 
        /// GetEditStyle method. </summary>
        /// <returns> The new value of the object. If the value of the object hasn't changed, 
        /// this should return the same object it was passed. </returns>
        /// <param name="context"> An ITypeDescriptorContext that can be used to gain additional context information. </param>
        /// <param name="provider"> A service provider object through which editing services may be obtained. </param>
        /// <param name="value"> An instance of the value being edited. </param>
        public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            // Starts as canceled and is cleared only after the user actually makes a choice.
            Canceled = true;

            if (provider != null)
            {
                if (provider.GetService(typeof(IWindowsFormsEditorService)) is IWindowsFormsEditorService editorService)
                {
                    using (ListboxWithCancel box = new ListboxWithCancel(editorService))
                    {
                        // Rebuilt each time the list opens, so visibility follows the current
                        // state. List positions match the order of the items array.
                        NumericSelectionAttributeBroker[] items = NumericSelectionAttributeBroker.Construct(m_parameter);
                        for (int i = 0; i < items.Length; i++)
                        {
                            box.Items.Add(items[i].Description);
                        }
                        box.SetOptimalSize();
                        Decimal? subject = (Decimal?)m_parameter.Converter.ConvertTo(value ?? m_parameter.ActiveDefaultValue,
                                                                                typeof(Decimal?));
                        int index = NumericSelectionItem.Find(items, subject);
                        // If an entry with a value equal to the current value exists,
                        // then preselect this entry
                        if (index >= 0)
                        {
                            // Set before the handler below is attached, so the preselection does
                            // not count as a choice.
                            box.SelectedIndex = index;
                        }

                        bool confirmed = false;
                        // Only a selection change made while the drop-down is open counts as
                        // confirmation.
                        box.SelectedValueChanged += (sender, e) => confirmed = true;
                        editorService.DropDownControl(box);

                        if (confirmed && !box.Canceled && (box.SelectedItem != null))
                        {
                            // The item's Decimal? value goes through the non-string path of the
                            // converter and is converted to the property type.
                            value = m_parameter.Converter.ConvertFrom(items[box.SelectedIndex].Value);
                            Canceled = false;
                        }
                    }
                }
            }

            return value;
        }

        #endregion // Semantic methods
    }
}
