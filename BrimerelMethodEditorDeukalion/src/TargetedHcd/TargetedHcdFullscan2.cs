/*
 * A variant serialized under the element name TargetedHcdFullscan.2, deriving from
 * TargetedHcdFullscan3. Its CreateNewInstance override makes duplicates keep this type, and its
 * constructor masks only the PrometheusElements.None bits out of Relevant.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
	internal class TargetedHcdFullscan2 : TargetedHcdFullscan3
	{
		#region Construction and disposal

		internal TargetedHcdFullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues) {
			Relevant &= ~PrometheusElements.None;
		}

		protected override PrometheusAction CreateNewInstance() {
			return new TargetedHcdFullscan2(Toolbox, InstrumentValues);
		}

		#endregion

		protected override string XmlName {
			get { return "TargetedHcdFullscan.2"; }
		}
	}
}
