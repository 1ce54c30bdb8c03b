/*
 * A TopN full scan variant that drops the data dependent settings from its relevant elements. It
 * creates TopN_FullscanComponent1 components and new instances of its own type, and uses its own
 * XML name.
 */
using System;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
	internal class TopN_Fullscan1 : TopN_Fullscan2
	{
		internal TopN_Fullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			Relevant &= ~PrometheusElements.DdSettings;
		}

		protected override TopN_FullscanComponent CreateComponent()
		{
			return new TopN_FullscanComponent1(Toolbox, InstrumentValues);
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_Fullscan1(Toolbox, InstrumentValues);
		}

		protected override String XmlName
		{
			get
			{
				return "TopN.1";
			}
		}
	}
}
