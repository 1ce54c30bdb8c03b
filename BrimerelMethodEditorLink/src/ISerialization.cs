// ISerialization: a node that writes itself into a method's XML.
using System.Xml;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Numbers itself before saving and writes itself below an XML parent.
    /// </summary>
    public interface ISerialization
    {
        void SerializationPrepare(ICounter counter);
        XmlNode Serialize(XmlNode parent);
    }
}
