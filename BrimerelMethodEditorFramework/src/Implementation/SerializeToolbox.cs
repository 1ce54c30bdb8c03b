// SerializeToolbox: the toolbox's ISerializeToolbox, through which the nodes write and read their XML with the Serializer.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Serialization services of one toolbox. Whole trees go to and from bytes; a node writes its
    /// element with its descendants and values, and reads it back with its id, its values, its
    /// descendants linked, and the elements it has to read itself.
    /// </summary>
    internal class SerializeToolbox : ISerializeToolbox
    {
        private Toolbox m_toolbox;

        internal SerializeToolbox(Toolbox toolbox)
        {
            m_toolbox = toolbox;
        }

        /// <summary>
        /// The tree below node as a UTF-8 XML document.
        /// </summary>
        public byte[] Serialize(INode node)
        {
            return Serializer.Serialize(node, m_toolbox);
        }

        /// <summary>
        /// Reads a tree written by Serialize; every node of it is finished.
        /// </summary>
        public INode Deserialize(byte[] data)
        {
            return Serializer.Deserialize(data, m_toolbox);
        }

        /// <summary>
        /// Writes node under parent as an element named after its kind, with its descendants.
        /// </summary>
        public XmlNode Serialize(XmlNode parent, INode node)
        {
            return new Serializer(m_toolbox, parent).Serialize(node, null, null);
        }

        /// <summary>
        /// Writes node under parent as an element with the given name, with its descendants.
        /// </summary>
        public XmlNode Serialize(XmlNode parent, INode node, string elementName)
        {
            return new Serializer(m_toolbox, parent).Serialize(node, elementName, null);
        }

        /// <summary>
        /// The element's own attributes (its kind and id) are not replaced by the given ones.
        /// </summary>
        public XmlNode Serialize(XmlNode parent, INode node, ISerializationAttributes attributes)
        {
            return new Serializer(m_toolbox, parent).Serialize(node, null, attributes);
        }

        /// <summary>
        /// Writes the values as elements under parent.
        /// </summary>
        public void Serialize(XmlNode parent, IEnumerable<ISerializationObject> values)
        {
            new Serializer(m_toolbox, parent).Serialize(values);
        }

        /// <summary>
        /// Reads the element of node: applies its id, links its descendants, and returns its simple
        /// values, after applying the user name, runtime and expansion among them. The elements
        /// that are neither go to rest, for the node to read.
        /// </summary>
        public ISerializationDictionary Deserialize(INode node, XmlNode element, out IList<XmlNode> rest)
        {
            Serializer serializer = new Serializer(m_toolbox, node, element);
            IList<XmlNode> leaves;
            IList<XmlNode> children;
            IList<XmlNode> compoundChildren;
            IList<XmlNode> values;
            serializer.ApplyId();
            serializer.SortChildren(out leaves, out children, out compoundChildren, out values, out rest);
            serializer.LinkChildren(leaves, children, compoundChildren);
            ISerializationDictionary dictionary = DeserializeDictionary(values);
            serializer.ApplyBasics(dictionary);
            return dictionary;
        }

        public ISerializationDictionary Deserialize(INode node, XmlNode element)
        {
            IList<XmlNode> rest;
            return Deserialize(node, element, out rest);
        }

        /// <summary>
        /// Reads simple value elements into a dictionary by element name.
        /// </summary>
        public ISerializationDictionary DeserializeDictionary(IEnumerable<XmlNode> values)
        {
            SerializationDictionary dictionary = new SerializationDictionary();
            foreach (XmlNode value in values)
            {
                SerializationObject item = Serializer.DeserializeValue(value);
                dictionary[item.Name] = item;
            }
            return dictionary;
        }

        /// <summary>
        /// A later value of the same name replaces an earlier one.
        /// </summary>
        public ISerializationDictionary ToDictionary(IEnumerable<ISerializationObject> values)
        {
            SerializationDictionary dictionary = new SerializationDictionary();
            foreach (ISerializationObject value in values)
            {
                dictionary[value.Name] = value;
            }
            return dictionary;
        }

        /// <summary>
        /// Takes the first element with the given name out of elements and returns its content and
        /// attributes; null when there is none.
        /// </summary>
        public IList<XmlNode> Unbox(IList<XmlNode> elements, string name, out ISerializationAttributes attributes)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i].Name == name)
                {
                    XmlNode box = elements[i];
                    elements.RemoveAt(i);
                    attributes = Serializer.GetAttributes(box);
                    return box.ChildNodes.OfType<XmlNode>().ToList();
                }
            }
            attributes = null;
            return null;
        }

        /// <summary>
        /// Reads the elements and links them to parent as leaves, children and compound children;
        /// any list may be null.
        /// </summary>
        public void LinkChildren(INode parent, XmlNode element, IList<XmlNode> leaves, IList<XmlNode> children, IList<XmlNode> compoundChildren)
        {
            new Serializer(m_toolbox, parent, element).LinkChildren(leaves, children, compoundChildren);
        }

        public ISerializationObject Encapsulate(string name, string value)
        {
            return new SerializationObject(name, value, null);
        }

        public ISerializationObject Encapsulate(string name, string value, ISerializationAttributes attributes)
        {
            return new SerializationObject(name, value, attributes);
        }

        public ISerializationObject Encapsulate(string name, int value, ISerializationAttributes attributes)
        {
            return new SerializationObject(name, value, attributes);
        }

        public ISerializationObject Encapsulate(string name, decimal value, ISerializationAttributes attributes)
        {
            return new SerializationObject(name, value, attributes);
        }

        public ISerializationObject Encapsulate(string name, decimal? value, ISerializationAttributes attributes)
        {
            return new SerializationObject(name, value, attributes);
        }

        /// <summary>
        /// The element is the value; its type names the kind of node.
        /// </summary>
        public ISerializationObject Encapsulate(string name, XmlNode value, ISerializationAttributes attributes)
        {
            return new SerializationObject(name, (object)value, attributes);
        }

        /// <summary>
        /// The number with its unit is the value; its type names the kind of value.
        /// </summary>
        public ISerializationObject Encapsulate(string name, INumberWithUnit value, ISerializationAttributes attributes)
        {
            return new SerializationObject(name, (object)value, attributes);
        }

        public ISerializationAttributes CreateEmptyAttributes()
        {
            return new SerializationAttributes();
        }

        /// <summary>
        /// Attributes that name the unit of a value.
        /// </summary>
        public ISerializationAttributes Unit(string unit)
        {
            return new SerializationAttributes() { { "unit", unit } };
        }

        /// <summary>
        /// A counter for the element ids that a serialization hands out.
        /// </summary>
        public ICounter NewCounter()
        {
            return new Counter(m_toolbox);
        }
    }
}
