/*
 * Drop-down property-grid editor that shows RangeTypeEditorUi on the stored range and reports
 * through Canceled whether the user cancelled. When the drop-down opens, the returned object comes
 * from the stored range rather than from the value passed in.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    /// This class implements the drop-down <see cref="UITypeEditor"/> 
    /// for range values. 
    /// </summary>
    public class RangeTypeEditor : UITypeEditor, ICancelableUiTypeEditor
    {
        private IUiRange m_range;

        /// <summary>
        /// Requires a descriptor flagged as a range and keeps its Value as the range to edit.
        /// </summary>
        public RangeTypeEditor(StandardPropertyDescriptor parameter)
        {
            if (!parameter.IsRange)
            {
                throw new NotSupportedException("The RangeTypeEditor needs to be used with a range argument.");
            }
            m_range = parameter.Value as IUiRange;
        }

        internal RangeTypeEditor(IUiRange range)
        {
            m_range = range;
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
            get
            {
                return true;
            }
        }

        public bool Canceled
        {
            get; private set;
        }

        public override object EditValue(
            ITypeDescriptorContext context, 
            IServiceProvider provider, 
            object value)
        {
            // Canceled starts true, so a missing provider or editor service returns value
            // untouched and counts as cancelled.
            Canceled = true;
            if (provider != null)
            {
                IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    using (RangeTypeEditorUi rangeTypeEditorUi = new RangeTypeEditorUi())
                    {
                        IUiRange oldValue = m_range;
                        // Takes a copy of the bounds before the drop-down opens, while the UI is
                        // given the stored range itself.
                        IUiRange newValue = oldValue.CreateFrom(oldValue.Low, oldValue.High);
                        rangeTypeEditorUi.Data = oldValue;
                        edSvc.DropDownControl(rangeTypeEditorUi);

                        // On cancel, the pre-edit copy is returned. Otherwise the object handed to
                        // the UI is returned and Canceled is cleared.
                        if (rangeTypeEditorUi.Canceled)
                        {
                            value = newValue;
                        }
                        else
                        {
                            value = oldValue;
                            Canceled = false;
                        }
                    }
                }
            }

            return value;
        }
    }
}
