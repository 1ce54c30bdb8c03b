/*
 * Sets up the generic collision energy converter for this instrument. Energies run from 10 to 200
 * with one fractional digit, the count runs from 1 to 3, units come from a string naming eV, and
 * the default energy type is HCD.
 */
namespace Brimerel.MethodEditor.Exactive.Editors
{
	using System.Collections.Generic;

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Toolbox.Serialization;

	public class CollisionEnergyConverter : Generic.Editors.CollisionEnergyConverter
	{
		private IList<IUnit> m_units = Generic.Unit.ParseUnits(";" + "eV");
		public CollisionEnergyConverter()
		{
			FractionalDigits = 1;
			Minimum = 10m;
			Maximum = 200m;
			CountMinimum = 1;
			CountMaximum = 3;
			DefaultEnergyType = CalculateDefaultEnergyType(CollisionEnergyMode.Hcd, CollisionEnergyMode.Hcd);
		}

		protected override IList<IUnit> Units
		{
			get { return m_units; }
		}
	}
}
