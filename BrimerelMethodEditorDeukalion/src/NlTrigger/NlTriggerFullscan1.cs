/*
 * Variant of NlTriggerFullscan2 that is stored under the "NlTriggerFullscan.1" XML name.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;


namespace Brimerel.MethodEditor.Deukalion.NlTrigger {
	/// <summary>This is left in for compatibility for older methods</summary>
	internal class NlTriggerFullscan1 : NlTriggerFullscan2 {
		#region Constructors

		internal NlTriggerFullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues) {
			Relevant &= ~PrometheusElements.None;
		}

		#endregion Constructors

		#region Actions

		/// <summary>
		/// Clones as this type, so copies keep the ".1" XML name.
		/// </summary>
		protected override PrometheusAction CreateNewInstance() {
			return new NlTriggerFullscan1(Toolbox, InstrumentValues);
		}

		#endregion Actions

		protected override string XmlName { get { return "NlTriggerFullscan.1"; } }
	}
}
