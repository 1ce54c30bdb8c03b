/*
 * A variant of the PRM experiment serialized under the element name TargetedHcdFullscan.1. It
 * derives from TargetedHcdFullscan2 and overrides only the factory and the name, so duplicates are
 * created as TargetedHcdFullscan1.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
	internal class TargetedHcdFullscan1 : TargetedHcdFullscan2
	{
		#region Construction and disposal

		internal TargetedHcdFullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues) {
			Relevant &= ~PrometheusElements.None;
		}

		#endregion
		#region Implementation

		protected override PrometheusAction CreateNewInstance() {
			return new TargetedHcdFullscan1(Toolbox, InstrumentValues);
		}

		protected override string XmlName {
			get { return "TargetedHcdFullscan.1"; }
		}

		#endregion
	}
}
