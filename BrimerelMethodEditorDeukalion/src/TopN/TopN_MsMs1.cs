using System;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
	/// <summary>
	/// Variant saved under its own XML name that drops the IntensityThresholdMaximum section but otherwise keeps
	/// the TopN_MsMs2 behaviour.
	/// </summary>
	internal class TopN_MsMs1 : TopN_MsMs2
	{
		#region Constructors and Destructors

		internal TopN_MsMs1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			// remove non-relevant sections from TopN_MsMs1
			Relevant &= ~PrometheusElements.IntensityThresholdMaximum;
		}

		#endregion

		#region Properties

		protected override String XmlName
		{
			get
			{
				return "TopN_MsMs.1";
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Overridden so clones are of this type and keep the reduced section set.
		/// </summary>
		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_MsMs1(Toolbox, InstrumentValues);
		}

		#endregion
	}
}
