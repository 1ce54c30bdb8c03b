using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Brimerel.MethodEditor.Generic.Editors
{
	/// <summary>
	/// Base class for charge set editor.
	/// </summary>
	public class ChargeSetEditor : UITypeEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChargeSetEditor"/> class.
		/// </summary>
		public ChargeSetEditor()
		{
		}

		/// <summary>
		/// Gets or sets the instrument values.
		/// </summary>
		/// <value>The instrument values.</value>
		public Link.Data.ICombinedInstrumentValues InstrumentValues
		{
			get;
			set;
		}

		/// <override/>
		public override UITypeEditorEditStyle GetEditStyle(
			ITypeDescriptorContext context)
		{
			return (UITypeEditorEditStyle.DropDown);
		}

		/// <override/>
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			/* not needed as well */
			return (false);
		}

		/// <override/>
		public override bool IsDropDownResizable
		{
			get
			{
				return (true);
			}
		}

		/// <override/>
		public override object EditValue(
			ITypeDescriptorContext context,
			IServiceProvider provider,
			object value)
		{
			// Only int or null values are edited. Other types are returned unchanged without
			// showing the drop-down.
			if (	(value is int)
				||	(value == null))
			{
				// A null value opens the editor with no charges selected.
				int charges = (value == null) ? 0 : ((int)value);

				if (null != provider)
				{
					IWindowsFormsEditorService svc =
						(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

					if (null != svc)
					{
						ChargeSetEditorUi ui =
							new ChargeSetEditorUi();

						// InstrumentValues must be set before Value, so the control knows the bit
						// limits.
						ui.InstrumentValues = this.InstrumentValues;
						ui.Value = charges;

						// This blocks until the drop-down closes.
						svc.DropDownControl(ui);

						// On cancel the original value is returned, even if it was null.
						if (!ui.Canceled)
						{
							value = ui.Value;
						}
					}
				}
			}

			return (value);
		}
	}
}
