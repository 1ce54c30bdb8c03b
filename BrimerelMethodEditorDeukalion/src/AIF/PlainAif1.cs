using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.AIF
{
    /// <summary>AIF without the spectrum data type setting.</summary>
    internal class PlainAif1 : PlainAif2
    {
        internal PlainAif1(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Removes the data type after the base has built Relevant, so this variant neither
            // checks nor reports it.
            Relevant &= ~PrometheusElements.SpectrumDataType;
        }

        /// <summary>Creates a new instance of this class.</summary>
        /// <returns>A instance of this class.</returns>
        protected override PrometheusAction CreateNewInstance()
        {
            return new PlainAif1(this.Toolbox, this.InstrumentValues);
        }

        /// <summary>
        /// Gets the name of the XML element.
        /// </summary>
        /// <value>The name of the XML element.</value>
        protected override string XmlName
        {
            get
            {
                // A separate element name keeps this variant apart from PlainAif.4 when method
                // files are read.
                return "PlainAif.1";
            }
        }
    }
}
