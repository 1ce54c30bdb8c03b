/*
 * Offers the values of an enumeration as a drop-down list in a property grid. EditValue fills a
 * ListboxWithCancel with one label per value from Enum.GetValues and preselects the current or
 * default value. It maps the chosen row index back into that same array, which works because
 * labels are added in the array's order. Canceled reports whether the last edit left the value
 * unchanged.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	#region Using directives.
	using Link.PropertyGrids;
	#endregion

	public class EnumTypeEditor: UITypeEditor, ICancelableUiTypeEditor
    {
        #region fields
        private Type m_propertyType;
        private object m_defaultValue;
        #endregion

        public EnumTypeEditor(StandardPropertyDescriptor parameter)
        {
            if (!parameter.IsEnum)
            {
                throw new NotSupportedException("The EnumTypeEditor needs to be used with a enumeration argument.");
            }

            m_propertyType = parameter.PropertyType;
            // The active default value is used for the preselection when the edited value is null.
            m_defaultValue = parameter.ActiveDefaultValue;
        }

        public EnumTypeEditor(Type type, object defaultValue)
        {
            m_propertyType = type;
            m_defaultValue = defaultValue;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override bool GetPaintValueSupported(ITypeDescriptorContext? context)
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

        /// <summary>
        /// Finds the enum field whose value equals the given one and returns its
        /// DescriptionAttribute text, else its PropertyDescriptionAttribute text, else ToString.
        /// This is the reverse of the order EnumTypeConverter.ConvertTo uses. The instance field
        /// holding the underlying integer yields a non-enum value, so it never matches.
        /// </summary>
        private string GetEnumItemDescription(object value)
        {
            Type type = value.GetType();
            if (type.IsEnum)
            {
                var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.GetField | BindingFlags.GetProperty);
                foreach (FieldInfo field in fields)
                {
                    var m = field.GetValue(value);
                    if (System.Object.Equals(value, m))
                    {
                        var att = field.GetCustomAttributes(typeof(DescriptionAttribute), true);
                        if ((att != null) && (att.Length > 0))
                        {
                            var desc = att[0] as DescriptionAttribute;
                            if (desc != null)
                                return desc.Description;
                        }
                        att = field.GetCustomAttributes(typeof(PropertyDescriptionAttribute), true);
                        if ((att != null) && (att.Length > 0))
                        {
                            var desc = att[0] as PropertyDescriptionAttribute;
                            if (desc != null)
                                return desc.PropertyDescription;
                        }
                        return value.ToString();
                    }
                }
            }
            return value.ToString();
        }

        public bool Canceled { get; private set; }

        public override object? EditValue(ITypeDescriptorContext? context, IServiceProvider? provider, object? value)
		{
			// Canceled stays true unless the selection changed, Escape did not close the list and
			// a row is selected. In every other case the incoming value is returned.
			Canceled = true;
			if (provider != null)
			{
                var windowsFormsEditorService = (IWindowsFormsEditorService?) provider.GetService(typeof(IWindowsFormsEditorService));
				if (windowsFormsEditorService != null)
				{
					using (ListboxWithCancel ctrl = new ListboxWithCancel(windowsFormsEditorService))
					{
                        
                        object val = value ?? m_defaultValue;
						var enumValues = Enum.GetValues(m_propertyType);
						int selected = -1;
						for(int i=0; i<enumValues.Length; i++)
						{
							object e = enumValues.GetValue(i);
							if(Object.Equals(val, e))
							{
								selected = i;
							}
							ctrl.Items.Add(GetEnumItemDescription(e));
						}
						if (selected >= 0)
						{
							ctrl.SelectedIndex = selected;
						}

						ctrl.SetOptimalSize();
						bool confirmed = false;
						ctrl.SelectedValueChanged += (sender, e) => confirmed = true;
							// DropDownControl returns only once the drop-down closes, for example
							// after a click in the list or Escape. Only a selection change made
							// before that counts as confirmation.
							windowsFormsEditorService.DropDownControl(ctrl);

						if ((confirmed) && (ctrl.Canceled == false) && (ctrl.SelectedItem != null))
						{
							value = enumValues.GetValue(ctrl.SelectedIndex);
							Canceled = false;
						}
					}
				}
			}

			return value;
		}
	}
}
