/*
 * Variant of PlainAif saved under the XML name Aif.1, with SpectrumDataType removed from its
 * relevant and checked elements.
 */
namespace Brimerel.MethodEditor.Exactive.AIF
{
	using Brimerel.MethodEditor.Generic;

	internal class PlainAif1 : PlainAif
	{
		internal PlainAif1(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			Relevant &= (~PrometheusElements.SpectrumDataType);
		}

		protected override string XmlName
		{
			get { return "Aif.1"; }
		}
	}
}
