/*
 * Supplies a drop-down list editor for a string property. The list holds an empty "none" entry
 * followed by the filter strings from the chromatogram model's loader, which is reached through
 * the property descriptor's container. EditValue shows the list through the forms editor service
 * and preselects the entry matching the current value, ignoring case. It returns the chosen item
 * only when the user changed the selection without cancelling, and the Canceled flag reports
 * whether the value was left unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Brimerel.MethodEditor.Framework.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
    /// <summary>
    /// An editor UI for a String property with a "filter string" TypeConverter to select from valid strings.
    /// </summary>
    internal class FilterStringEditor : UITypeEditor, ICancelableUiTypeEditor
    {
        PropertyDescriptor m_descriptor;

        internal FilterStringEditor(PropertyDescriptor descriptor)
        {
            m_descriptor = descriptor;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        /// <summary>
        /// True after any EditValue call that returned the incoming value unchanged, including when
        /// no provider or editor service was available.
        /// </summary>
        public bool Canceled { get; private set; }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Starts as canceled so every early exit reports no change; only a confirmed selection
            // clears it.
            Canceled = true;
            if (provider != null)
            {
                IWindowsFormsEditorService editorService =
                    (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (editorService != null)
                {
                    using (ListboxWithCancel box = new ListboxWithCancel(editorService))
                    {
                        // If the descriptor is not a StandardPropertyDescriptor, the model stays
                        // null and the list shows only the empty entry.
                        StandardPropertyDescriptor descriptor = context.PropertyDescriptor as StandardPropertyDescriptor;
                        ChromatogramSettingsModel model = null;
                        if (descriptor != null)
                        {
                            model = (descriptor.Container as ChromatogramProperty).Model;
                        }

                        // An empty default lets the loop below add nothing when the loader or its
                        // strings are missing.
                        string[] validFilterStrings = new string[0];
                        if (model != null && model.Loader != null && model.Loader.FilterStrings != null)
                        {
                            validFilterStrings = model.Loader.FilterStrings;
                        }

                        // Trimming lets a stored " ms2 " match a listed "MS2".
                        string currentValue = (value == null) ? "" : value.ToString().Trim();
                        int selectedItemIndex = -1;

                        // First item should always be an empty string for none
                        box.Items.Add("");
                        if (currentValue == "")
                        {
                            selectedItemIndex = 0;
                        }
                        for (int i = 0; i < validFilterStrings.Length; i++)
                        {
                            if (currentValue.Equals(validFilterStrings[i], StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Shifted by one because index 0 is the empty entry; for example,
                                // with current "b" and filters ["a","b"], the index is 2. If the
                                // list has duplicates, the last match wins.
                                selectedItemIndex = i + 1;
                            }
                            box.Items.Add(validFilterStrings[i]);
                        }

                        if (selectedItemIndex >= 0)
                        {
                            box.SelectedIndex = selectedItemIndex;
                        }
                       
                        box.SetOptimalSize();

                        // The handler is attached after preselection, so setting SelectedIndex
                        // above does not count as a user choice.
                        bool confirmed = false;
                        box.SelectedValueChanged += (sender, e) => { confirmed = true; return; };

                        // Blocks until the drop-down closes.
                        editorService.DropDownControl(box);

                        if (confirmed && !box.Canceled && box.SelectedItem != null)
                        {
                            // Choosing the empty entry returns "", which clears the filter.
                            value = box.SelectedItem.ToString();
                            Canceled = false;
                        }
                    }
                }
            }

            return value;
        }
    }
}
