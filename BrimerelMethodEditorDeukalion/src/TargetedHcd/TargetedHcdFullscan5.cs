/*
 * A variant serialized under the element name TargetedHcdFullscan.5, deriving directly from
 * TargetedHcdFullscan. It overrides only XmlName, so the inherited CreateNewInstance produces a
 * TargetedHcdFullscan.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
	internal class TargetedHcdFullscan5 : TargetedHcdFullscan
	{
		#region Construction and disposal

		internal TargetedHcdFullscan5(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues) {
			Relevant &= ~PrometheusElements.None;
		}

		#endregion
		#region Implementation

		protected override string XmlName {
			get { return "TargetedHcdFullscan.5"; }
		}

		#endregion
	}
}
