/*
 * A full scan component variant that drops the data dependent settings from its relevant elements.
 * It creates new instances of its own type and uses its own XML name.
 */
using System;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
	internal class TopN_FullscanComponent1 : TopN_FullscanComponent2
	{
		internal TopN_FullscanComponent1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			Relevant &= ~PrometheusElements.DdSettings;
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_FullscanComponent1(Toolbox, InstrumentValues);
		}

		protected override String XmlName
		{
			get
			{
				return "TopNComponent.1";
			}
		}
	}
}
