using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    /// Drop-down editor for numeric settings. It tracks whether the last edit was cancelled, so
    /// callers can tell a cancel from the same value being entered again.
    /// </summary>
    public class NumericTypeEditor : UITypeEditor, ICancelableUiTypeEditor
    {
        #region fields
        private TypeConverter m_converter;
        private NumericCheckAttributeBroker m_broker;
        private Object m_defaultValue;
        #endregion

        #region constructor
        /// <summary>
        /// The constructor.
        /// </summary>
        public NumericTypeEditor(StandardPropertyDescriptor parameter)
        {
            if (!parameter.IsNumeric)
                throw new NotSupportedException("The NumericTypeEditor needs to be used with a numeric argument.");
            m_broker = parameter.NumericBroker;
            m_defaultValue = parameter.ActiveDefaultValue;
            // The descriptor's converter has to support conversion to decimal?, and from decimal?
            // back to the property type, for EditValue to work.
            m_converter = parameter.Converter;
        }

        internal NumericTypeEditor(NumericTypeConverter converter, object defaultValue)
        {
            m_converter = converter;
            m_broker = converter.Broker;
            m_defaultValue = defaultValue;
        }
        #endregion

        #region methods
        /// <summary>
        /// Determines the type of edit style to use.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a 
        /// format context.</param>
        /// <returns>
        /// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"/> that determines the type of editor to 
        /// use, or <see cref="P:System.Drawing.Design.UITypeEditorEditStyle.None"/> if the 
        /// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.ComponentModel.ITypeDescriptorContext,System.Object)"/> 
        /// method does not need a user interface (UI) to retrieve an instance of the type.
        /// </returns>
        /// <remarks>
        /// This method is the method of the <see cref="T:System.Drawing.Design.UITypeEditor"/> that is overriden.
        /// </remarks>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        #endregion
        #region UITypeEditor methods

        /// <summary>
        /// Specifies whether an object representing the type editor supports a painting a representation of an
        /// object.
        /// </summary>
        /// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a 
        /// format context.</param>
        /// <returns>
        /// <b>true</b> if <see cref="M:System.Drawing.Design.UITypeEditor.PaintValue(System.Drawing.Design.PaintValueEventArgs)"/> is implemented; 
        /// otherwise, <b>false</b>.
        /// </returns>
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }
        #endregion

        #region properties

        public override bool IsDropDownResizable
        {
            get
            {
                return true;
            }
        }
        #endregion
                
        public bool Canceled
        {
            get;
            private set;
        }

        /// <summary>
        /// Edits the specified object's value using the editor style indicated by the 
        /// <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle(System.ComponentModel.ITypeDescriptorContext)"/> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a 
        /// format context.</param>
        /// <param name="provider">An <see cref="T:System.IServiceProvider"/> that this editor 
        /// can use to obtain services.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>The new value of the object. If the value of the object has not changed, this should return 
        /// the same object it was passed.</returns>
        /// <remarks>
        /// This method is the method of the <see cref="T:System.Drawing.Design.UITypeEditor"/> that is overriden.
        /// </remarks>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Assumes the edit is cancelled until a value is actually accepted. Returning early
            // because there is no provider or editor service also counts as cancelled.
            Canceled = true;
            if (provider != null)
            {
                IWindowsFormsEditorService editorUI = (IWindowsFormsEditorService) 
                    provider.GetService(typeof(IWindowsFormsEditorService));
                if (editorUI != null)
                { 
                    using (NumericTypeEditorUi ui = new NumericTypeEditorUi())
                    {
                        ui.Format = m_broker;
                        try
                        {
                            // An empty value falls back to the default value. Conversion failures
                            // are ignored, so the drop-down opens with its own initial value
                            // instead.
                            ui.Value = (decimal?)m_converter.ConvertTo(value ?? m_defaultValue, typeof(decimal?));
                        }
#pragma warning disable 168
                        catch (Exception exception)  //what else can I do?
                        {
                        }
#pragma warning restore 168
                        try
                        {
                            // A failure while the drop-down is shown is ignored. The result then
                            // depends only on the control's Canceled flag.
                            editorUI.DropDownControl(ui);
                        }
#pragma warning disable 168
                        catch (Exception exception)  //what else can I do?
                        {
                        }
#pragma warning restore 168
                        finally
                        {
                        }
                        if (!ui.Canceled)
                        {
                            // ConvertFrom with no context and no culture sends the decimal?
                            // through the numeric path, so it is converted to the property type
                            // without clamping.
                            value = m_converter.ConvertFrom(ui.Value);
                            Canceled = false;
                        }
                    }
                }
            }
            return value;
        }
    }
}
