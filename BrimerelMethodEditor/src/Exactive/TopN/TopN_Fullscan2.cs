/*
 * Reads a "TopN.2" XML element through the base TopN_Fullscan logic, then returns a TopN_Fullscan
 * built from itself, so callers receive the base type.
 */
using System.Windows.Forms;
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Exactive.TopN
{
    internal class TopN_Fullscan2 : TopN_Fullscan
    {
        internal TopN_Fullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            FinishDeserialization();

            // The caller gets a new TopN_Fullscan constructed from this instance, not this
            // TopN_Fullscan2 itself.
            return new TopN_Fullscan(this);
        }

        protected override PrometheusAction CreateNewInstance()
        {
            // Clones are given this instance's toolbox and instrument values.
            return new TopN_Fullscan2(Toolbox, InstrumentValues);
        }

        protected override string XmlName
        {
            get { return "TopN.2"; }
        }
    }
}
