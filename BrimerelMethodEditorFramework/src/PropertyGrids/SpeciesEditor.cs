/*
 * Drop-down editor for choosing a species string for the current formula in a property grid. The
 * public EditValue gets a ListView from the service provider. When that view has a Toolbox, it
 * wraps the view in an ExtendedFormulaData for the length of the internal EditValue. The internal
 * EditValue reads the calculator's standard species for the result's polarity, preselects the
 * current reduced species and returns the chosen string.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.Design;
using System.Globalization;
using Brimerel.MassCalculator;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	#region Using directives.
	using RetractableControls.GlobalLists.Views;
	using Helper;
	#endregion

	public class SpeciesEditor : UITypeEditor, ICancelableUiTypeEditor
	{
		internal SpeciesEditor()
		{ }

		#region overrides of UITypeEditor

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		#endregion

		public override bool IsDropDownResizable
		{
			get
			{
				return true;
			}
		}

		public bool Canceled { get; private set; }

		public override object? EditValue(ITypeDescriptorContext? context, IServiceProvider provider, object? value)
		{
			// Without a ListView or its Toolbox, the value comes back unchanged and Canceled keeps
			// its previous state.
			var listView = (ListView?) provider.GetService(typeof(ListView));
			if ((listView != null) && (listView.Toolbox != null))
			{
				using (ExtendedFormulaData dataStore = new ExtendedFormulaData(listView))
				{
					value = EditValue(dataStore, provider, value);
				}
			}

			return value;
		}

		internal object? EditValue(ExtendedFormulaData dataStore, IServiceProvider? provider, object? value)
		{
			Canceled = true;
			if (provider != null)
			{
				var windowsFormsEditorService = (IWindowsFormsEditorService?) provider.GetService(typeof(IWindowsFormsEditorService));
				if (windowsFormsEditorService != null)
				{
                    dataStore.Calculator.GetStandardSpeciesStrings(out string[] posSpecies, out string[] negSpecies);

                    IEnumerable<string> species;
                    var polarity = dataStore.Calculator.Result.Polarity;
                    // A result with no polarity is treated as positive.
                    if ((polarity ?? Polarity.Positive) == Polarity.Positive)
                        species = posSpecies;
                    else
                        species = negSpecies;

                    using (ListboxWithCancel ctrl = new ListboxWithCancel(windowsFormsEditorService))
					{
						ctrl.Items.AddRange(species.Cast<object>().ToArray());
						ctrl.SetOptimalSize();

						// FindString matches the first item starting with the text, ignoring case,
						// so the preselection may be a prefix match.
						int index = ctrl.FindString(dataStore.Calculator.Result.GetReducedSpecies(CultureInfo.CurrentCulture));
						if (index >= 0)
						{
							ctrl.SelectedIndex = index;
						}

						bool confirmed = false;
						ctrl.SelectedValueChanged += (sender, e) => confirmed = true;
						windowsFormsEditorService.DropDownControl(ctrl);

						// Only a changed selection not dismissed with Escape replaces the value,
						// and the chosen list string is returned as it is.
						if (confirmed && (ctrl.Canceled == false) && (ctrl.SelectedItem != null))
						{
							value = ctrl.SelectedItem;
							Canceled = false;
						}
					}
				}
			}

			return value;
		}
	}
}
