using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.AIF
{
    /// <summary>
    /// Plain-AIF for B68 (compatible versions only).
    /// </summary>
    internal class PlainAif3 : PlainAif
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="PlainAif3"/> class.
        /// </summary>
        /// <param name="toolbox">The toolbox.</param>
        /// <param name="instrumentValues">The instrument values.</param>
        internal PlainAif3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        #endregion

        #region PlainAif Overrides

        /// <summary>
        /// Version tag that selects this reader for saved methods. PlainAif2 overrides it, so each
        /// tag maps to one reader.
        /// </summary>
        protected override string XmlName => "PlainAif.3";

        #endregion
    }
}
