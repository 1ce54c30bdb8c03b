namespace Brimerel.MethodEditor.Generic.Editors
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing.Design;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.PropertyGrids;

	/// <summary>
	/// Supports the type editor of collision energies.
	/// </summary>
	/// <remarks>
	/// The following declaration must be used in the chromeless executable assembly specifying
	/// an editor:
	/// [assembly: Editor("Brimerel.MethodEditor.Generic.Editors.CollisionEnergyEditor, Fi2", "System.Drawing.Design.UITypeEditor")]
	/// The following declaration must be used in the chromeless executable assembly specifying
	/// a converter:
	/// [assembly: TypeConverter("Type.SomeCollisionEnergyConverterClass, Fi2")]
	/// </remarks>
	public class CollisionEnergyEditor : UITypeEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CollisionEnergyEditor"/> class.
		/// </summary>
		public CollisionEnergyEditor ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CollisionEnergyEditor"/> class.
		/// </summary>
		/// <param name="converter">
		/// The converter used for interpreting values.
		/// </param>
		public CollisionEnergyEditor (CollisionEnergyConverter converter)
		{
			Converter = converter;
		}

		/// <summary>
		/// Gets the converter used for interpreting values.
		/// </summary>
		public CollisionEnergyConverter Converter
		{
			get;
			private set;
		}

		#region UITypeEditor Members

		/// <inheritdoc />
		public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
		
		/// <inheritdoc />
		public override bool GetPaintValueSupported (ITypeDescriptorContext context)
		{
			return false; // Custom painting is not supported by this editor.
		}

		/// <inheritdoc />
		public override bool IsDropDownResizable
		{
			get
			{
				return true;
			}
		}
		
		private decimal? GetDefault (ITypeDescriptorContext context)
		{
			decimal? result = null;

			// Without a property descriptor there are no attributes to read a default from.
			if (context.PropertyDescriptor == null) 
				return result;
			
			var pd = context.PropertyDescriptor;

			var dva = pd.Attributes [typeof (DefaultValueAttribute)] as DefaultValueAttribute;

			// A DefaultValueAttribute holding neither a decimal nor a parsable string is ignored.
			if (dva != null)
				if (dva.Value is decimal)
					result = (decimal)dva.Value;
				else if (!(dva.Value is string))
				{
				}
				else
				{
					decimal n;
					if (decimal.TryParse ((string)dva.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
						result = n;
				}

			var aDefaultValueFor =
				pd.Attributes.OfType <DefaultValueForAttribute> ().FirstOrDefault (a => a.Type == typeof (decimal));
			
			// A DefaultValueForAttribute for decimal takes precedence over DefaultValueAttribute
			// whenever it produces a value.
			if (aDefaultValueFor == null)
				return result;
			else if (aDefaultValueFor.Value is decimal && !aDefaultValueFor.Indirect)
				return (decimal)aDefaultValueFor.Value;
			else if (!(aDefaultValueFor.Value is string))
				return result;
			else if (!aDefaultValueFor.Indirect)
			{
				decimal n;
				if (decimal.TryParse ((string)aDefaultValueFor.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
					return n;
				else
					return result;
			}
			else if (context.Instance == null)
				return result;
			else
				try
				{
					// context.Instance should be Main object. Instead we use .Container
					// because if there are available any values of the main object, then
					// here is available the object itself.

					var pdi = pd.GetType ().GetProperty ("Container");

					// The descriptor must expose a Container property of type object, found by
					// reflection.
					if (pdi == null || pdi.PropertyType != typeof(object))
					{
						return result;
					}
					
					var containerObject = pdi.GetValue (pd, null);

					// The container must itself own the edited property, otherwise it is the wrong
					// object.
					if (containerObject.GetType ().GetProperty (pd.Name) == null)
					{
						return result;
					}

					var referencedPropertyValue = containerObject.GetType ().GetProperty (
						aDefaultValueFor.Value.ToString (),
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					
					if (referencedPropertyValue == null || referencedPropertyValue.PropertyType != typeof (decimal))
					{
						return result;
					}
					
					// Any reflection failure falls into the catch, which then returns null and
					// drops any DefaultValueAttribute result.
					return (decimal)referencedPropertyValue.GetValue (containerObject, null);
				}
				catch
				{
				}

			return null;
		}

		/// <inheritdoc />
		public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CollisionEnergyConverter converter = null;
			if (context.PropertyDescriptor != null)
				converter = context.PropertyDescriptor.Converter as CollisionEnergyConverter;
			if (converter != null)
			{
				if (value is CollisionEnergies || value == null)
				{
					// Without a usable default the dropdown starts from the converter's Minimum.
					var defaultValue = GetDefault (context) ?? converter.Minimum;

					if (provider != null)
					{
						var editorService = (IWindowsFormsEditorService)provider.GetService (typeof (IWindowsFormsEditorService));
						if (editorService != null)
						{
							using (var ui = new CollisionEnergyEditorUi ())
							{
								ui.DefaultValue = defaultValue;
								ui.Converter = converter;
								// A null value passes through the cast as null.
								ui.Value = (CollisionEnergies)value;
								editorService.DropDownControl (ui);
								// A cancelled dropdown leaves the original value unchanged.
								if (!ui.Canceled)
								{
									value = ui.Value;
								}
							}
						}
					}
				}
			}
			return value;
		}

		#endregion UITypeEditor Members
	}
}
