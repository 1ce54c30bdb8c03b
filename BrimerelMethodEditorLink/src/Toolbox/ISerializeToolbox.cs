// ISerializeToolbox: the toolbox's serialization services, through which nodes write and read their XML.
using System.Collections.Generic;
using System.Xml;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Writes and reads method trees: whole trees as bytes, and single nodes as elements with
    /// their values and descendants.
    /// </summary>
    public interface ISerializeToolbox
    {
        byte[] Serialize(INode node);
        INode Deserialize(byte[] data);

        XmlNode Serialize(XmlNode parent, INode node);
        XmlNode Serialize(XmlNode parent, INode node, string elementName);

        /// <summary>
        /// Writes node under parent like Serialize(parent, node), with the attributes added to its
        /// element.
        /// </summary>
        XmlNode Serialize(XmlNode parent, INode node, ISerializationAttributes attributes);
        void Serialize(XmlNode parent, IEnumerable<ISerializationObject> values);

        /// <summary>
        /// Reads the element of node: its id, its descendants and its simple values, which are
        /// returned; the other elements go to rest.
        /// </summary>
        ISerializationDictionary Deserialize(INode node, XmlNode element, out IList<XmlNode> rest);

        /// <summary>
        /// Reads the element of node like the overload with rest, for a node that reads no
        /// elements itself.
        /// </summary>
        ISerializationDictionary Deserialize(INode node, XmlNode element);
        ISerializationDictionary DeserializeDictionary(IEnumerable<XmlNode> values);

        /// <summary>
        /// The values by their names.
        /// </summary>
        ISerializationDictionary ToDictionary(IEnumerable<ISerializationObject> values);

        /// <summary>
        /// Takes the first element with the given name out of elements and returns its content;
        /// null when there is none.
        /// </summary>
        IList<XmlNode> Unbox(IList<XmlNode> elements, string name, out ISerializationAttributes attributes);
        void LinkChildren(INode parent, XmlNode element, IList<XmlNode> leaves, IList<XmlNode> children, IList<XmlNode> compoundChildren);

        ISerializationObject Encapsulate(string name, string value);
        ISerializationObject Encapsulate(string name, string value, ISerializationAttributes attributes);
        ISerializationObject Encapsulate(string name, int value, ISerializationAttributes attributes);
        ISerializationObject Encapsulate(string name, decimal value, ISerializationAttributes attributes);
        ISerializationObject Encapsulate(string name, decimal? value, ISerializationAttributes attributes);

        /// <summary>
        /// An element kept as it is, for a reader that reads its content itself.
        /// </summary>
        ISerializationObject Encapsulate(string name, XmlNode value, ISerializationAttributes attributes);
        ISerializationObject Encapsulate(string name, INumberWithUnit value, ISerializationAttributes attributes);
        ISerializationAttributes CreateEmptyAttributes();
        ISerializationAttributes Unit(string unit);
        ICounter NewCounter();
    }
}
