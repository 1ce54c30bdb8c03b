using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;



namespace Brimerel.MethodEditor.Deukalion.TargetedSim
{
	// ==========================================================================================
	//  TargetedSimFullscan1 
	// ==========================================================================================
	/// <summary>
	/// Triple-P: A Polymorphously Perverse Pointlessly Polymorphic Plugin.
	/// </summary>
	internal class TargetedSimFullscan1 : TargetedSimFullscan2
	{
		#region constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="toolbox">Toolbox object (to get a view, ...)</param>
		/// <param name="instrumentValues">Instrument dependent Limits</param>
		internal TargetedSimFullscan1(IToolbox toolbox, InstrumentValues instrumentValues) : base (toolbox, instrumentValues)
		{
			// remove the spectrum data type from base
			Relevant &= ~PrometheusElements.SpectrumDataType;
		}
		#endregion






		#region abstracts and overrides


		/// <summary>
		/// Create a new instance of the same object type.
		/// </summary>
		/// <returns>A new instance</returns>
		protected override PrometheusAction CreateNewInstance()
		{
			// Returns this variant again, so a duplicate keeps the TargetedSimFullscan.1 tag and
			// the element set without SpectrumDataType instead of becoming the base experiment.
			return new TargetedSimFullscan1(Toolbox, InstrumentValues);
		}


		/// <summary>
		/// XML tag
		/// </summary>
		protected override string XmlName { get { return "TargetedSimFullscan.1"; } }

		#endregion
	}
}
