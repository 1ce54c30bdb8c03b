/*
 * Converts trees of method-editor nodes to XML and back. The static byte-array Serialize prepares
 * the root with a Counter, lets the node write itself into a new XmlDocument and returns the
 * document as UTF-8 bytes. The instance Serialize writes one node's element with its
 * FullInternalName and id attributes, simple values and descendants. Descendants are nested inside
 * that element or, in flat mode, written beside it and tagged with ParentId. Reading parses the
 * bytes, picks a prototype from the toolbox's KnownTypes by FullInternalName, lets a new instance
 * deserialize itself, and then Finish repeats FinishDeserialization; SortChildren, LinkChildren,
 * ApplyBasics and ApplyId read back what the instance Serialize writes.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Facilitates an implementation of <see cref="IEnhancedSerialize">serialization</see> to XML.
    /// </summary>
    /// <remarks>
    /// The pre-existing infrastructure <see cref="IEnhancedSerialize"/> was defined
    /// in a fashion heavily influenced by mimicking the Binary Formatter.
    /// This toolbox-provided class abstracts about that aspect.
    /// Differing from the toolbox documentation, serialized forms can also be Xml documents,
    /// not necessarily XmlElements.
    /// </remarks>
    internal class Serializer
    {
        /// <summary>
        /// Element being written into or read from; in flat mode it also receives descendant
        /// records as siblings of the node's own element.
        /// </summary>
        XmlNode m_node;
        /// <summary>
        /// Link node whose id, values and descendants are applied when reading; only the
        /// three-argument constructor sets it.
        /// </summary>
        INode m_inode;
        /// <summary>
        /// Document that creates new elements and attributes; only the two-argument constructor
        /// sets it, so Attribute(string, string) and the instance Serialize depend on that
        /// constructor.
        /// </summary>
        XmlDocument m_doc;
        Toolbox m_toolbox;

        // used for serializing from a Serializable object, not a link node - node acts as destination
        internal Serializer(Toolbox toolbox, XmlNode node)
        {
            m_toolbox = toolbox;
            m_node = node;
            // The target may itself be the document, whose OwnerDocument is null, so the cast is
            // tried before falling back to OwnerDocument.
            m_doc = node as XmlDocument;
            if (m_doc == null)
                m_doc = m_node.OwnerDocument;
        }

        // used for serializing and deserializing from a link node - mostly as a convenience for the caller
        internal Serializer(Toolbox toolbox, INode inode, XmlNode node)
        {
            m_toolbox = toolbox;
            m_inode = inode;
            m_node = node;
        }

        /// <summary>
        /// Creates an attribute owned by the given document without attaching it; the caller must
        /// append it to a node.
        /// </summary>
        internal static XmlAttribute Attribute(XmlDocument owner, string name, string value)
        {
            XmlAttribute xa = owner.CreateAttribute(name);
            xa.Value = value;
            return xa;
        }

        private XmlAttribute Attribute(string name, string value)
        {
            return Attribute(m_doc, name, value);
        }

        internal static XmlAttribute Attribute(XmlDocument owner, KeyValuePair<string, string> attribute)
        {
            return Attribute(owner, attribute.Key, attribute.Value);
        }

        private XmlAttribute Attribute(KeyValuePair<string, string> attribute)
        {
            return Attribute(attribute.Key, attribute.Value);
        }

        /// <summary>
        /// Writes a simple value as one element: each attribute pair, then a text child only when
        /// Text is non-null, so a null Text gives an empty element.
        /// </summary>
        internal static void WriteElement(XmlDocument owner, ISerializationObject item, XmlNode target)
        {
            XmlElement xe = owner.CreateElement(item.Name);
            if (item.Attributes != null)
            {
                foreach (KeyValuePair<string, string> attribute in item.Attributes)
                    xe.Attributes.Append(Attribute(owner, attribute));
            }
            if (item.Text != null)
                xe.AppendChild(owner.CreateTextNode(item.Text));
            target.AppendChild(xe);
        }

        /// <summary>
        /// Unlike the static overload, hands the target to the item itself, so the item chooses its
        /// own XML form.
        /// </summary>
        public void WriteElement(ISerializationObject item, XmlNode target)
        {
            item.Serialize(target);
        }

        /// <summary>
        /// Appends each pair as an attribute in enumeration order; XmlAttributeCollection.Append
        /// replaces an attribute of the same name already on the node.
        /// </summary>
        private static void AttachAttributes(XmlDocument owner, XmlNode node, ISerializationAttributes attributes)
        {
            foreach (KeyValuePair<string, string> part in attributes)
            {
                XmlAttribute xa = owner.CreateAttribute(part.Key);
                xa.Value = part.Value;
                node.Attributes.Append(xa);
            }
        }

        /// <summary>
        /// Uses the node's own OwnerDocument, so the node must not be an XmlDocument, whose
        /// OwnerDocument is null.
        /// </summary>
        internal static void AttachAttributes(XmlNode node, ISerializationAttributes attributes)
        {
            AttachAttributes(node.OwnerDocument, node, attributes);
        }

        public void WriteElement(ISerializationObject item)
        {
            this.WriteElement(item, m_node);
        }

        /// <summary>
        /// A null list writes nothing; otherwise each item is written in order directly under the
        /// target node.
        /// </summary>
        internal void Serialize(IEnumerable<ISerializationObject> list)
        {
            if (list == null)
                return;
            foreach (ISerializationObject item in list)
            {
                this.WriteElement(item);
            }
        }

        /// <summary>
        /// Writes one link node as an element under the target and returns that element, or returns
        /// null for a null node. Caller attributes are merged after FullInternalName and id.
        /// </summary>
        internal XmlNode Serialize(INode inode, string elementName, ISerializationAttributes attributes)
        {
            if (inode == null)
                return null;
            // The flat setting from the instrument values is only a starting point; the checks
            // below can turn it off but never on.
            bool isFlat = m_toolbox.InstrumentValues.SerializeFlat;
            SerializationAttributes mine = new SerializationAttributes();
            mine["FullInternalName"] = inode.FullInternalName;
            // Without an id, descendants could not point back through ParentId, so they are nested
            // instead.
            if (inode.Id != null)
                mine["id"] = inode.Id;
            else
                isFlat = false; // must be a template on its own
            if (attributes != null)
            {
                foreach (KeyValuePair<string, string> pair in attributes)
                {
                    // The first value for a key is kept, so a caller pair keyed FullInternalName,
                    // or keyed id when the node has an id, is dropped.
                    if (!mine.ContainsKey(pair.Key))
                        mine.Add(pair);
                }
            }
            if (elementName != null)
            {
                // A blank or whitespace-only name counts as none and falls through to the computed
                // name.
                elementName = elementName.Trim();
                if (elementName == "")
                    elementName = null;
            }
            if (elementName == null)
            {
                // compute an element name.
                if (inode is IMethod)
                    elementName = "InstrumentSetupMethod";
                else if (inode is ITemplate && (m_node is XmlDocument || m_node is XmlDocumentFragment))
                    // an ITemplate essentially denotes the root node of a tree written to a file or to
                    // the clipboard. In either case the serializer hands in a dom node or a dom fragment
                    // which isn't used otherwise. Only in such cases do we simply write out ITemplate items
                    elementName = "Template";
                else if (inode is ISegment)
                    elementName = "Segment";
                else if (inode is IAction)
                    elementName = "ScanEvent";
                else
                {
                    // Uses the part after the last dot: "A.B.Widget" gives "Widget"; "Widget" has
                    // no dot (index -1) and "A.B." ends in one (index equals length minus one), so
                    // both give "Node".
                    int index = inode.FullInternalName.LastIndexOf('.');
                    if (index >= 0 && index < inode.FullInternalName.Length - 1)
                        elementName = inode.FullInternalName.Substring(index + 1);
                    else
                        elementName = "Node";
                }
            }
            XmlElement output = m_doc.CreateElement(elementName);
            // Appending this element before any descendants are written puts it ahead of the flat
            // sibling records written to the same target.
            m_node.AppendChild(output); // so we can save children as siblings
            Serializer.AttachAttributes(m_doc, output, mine);
            // This check runs after the id check, so even a method, template or segment that has
            // an id still nests its own descendants; so does a node that is the document's root,
            // which can have no siblings.
            if (inode is IMethod || inode is ITemplate || inode is ISegment || m_node is XmlDocument)
                isFlat = false; // Method is always standalone; Template[null] doesn't appear alone; Segment is standalone in a Template only.
            // Activity nodes write UserName only when it differs from PublicName. Their
            // descendants follow in three groups, compound children, children and then leaves,
            // each tagged with DescendantType so SortChildren can split them again.
            IActivityNode activity = inode as IActivityNode;
            if (activity != null)
            {
                // write non-standard content
                if (activity.UserName != inode.PublicName)
                    this.WriteElement(new SerializationObject("UserName", activity.UserName), output);
                ICompoundMaster cm = inode as ICompoundMaster;
                if (cm != null)
                {
                    // Expanded is written for every compound master, whether or not it has
                    // compound children.
                    this.WriteElement(new SerializationObject("Expanded", cm.Expanded), output);
                    foreach (IActivityNode child in cm.CompoundChildren)
                    {
                        XmlNode record;
                        if (isFlat)
                        {
                            record = child.Serialize(m_node);
                            // In flat mode the child's record lands beside this element, and
                            // ParentId ties it back to this node for the sibling scan in
                            // SortChildren.
                            record.Attributes.Append(this.Attribute("ParentId", inode.Id));
                        }
                        else
                        {
                            record = child.Serialize(output);
                        }
                        // DescendantType is appended after the child has written its record, so it
                        // goes on the element the child returned.
                        record.Attributes.Append(this.Attribute("DescendantType", "CompoundChild"));
                    }
                }
                // now write children and leaves
                foreach (IActivityNode child in activity.Children)
                {
                    XmlNode record;
                    if (isFlat)
                    {
                        record = child.Serialize(m_node);
                        record.Attributes.Append(this.Attribute("ParentId", inode.Id));
                    }
                    else
                    {
                        record = child.Serialize(output);
                    }
                    record.Attributes.Append(this.Attribute("DescendantType", "Child"));
                }
                foreach (INode leaf in activity.Leaves)
                {
                    XmlNode record;
                    if (isFlat)
                    {
                        record = leaf.Serialize(m_node);
                        record.Attributes.Append(this.Attribute("ParentId", inode.Id));
                    }
                    else
                    {
                        record = leaf.Serialize(output);
                    }
                    record.Attributes.Append(this.Attribute("DescendantType", "Leaf"));
                }
            }
            // Only nodes directly under a segment get Start and End. Start is left out when it is
            // not positive, and End when it is not below MethodTimeMaximum. ApplyBasics restores
            // the missing values as 0 and the maximum.
            IGanttItem gantt = inode as IGanttItem;
            if (gantt != null && inode.Parent is ISegment)
            { // root does not get runtime data, nor do segments, as they are handled by the document template
                if (gantt.Runtime.Start > 0)
                    this.WriteElement(new SerializationObject("Start", gantt.Runtime.Start, SerializationAttributes.Minutes), output);
                if (gantt.Runtime.End < m_toolbox.InstrumentValues.MethodTimeMaximum)
                    this.WriteElement(new SerializationObject("End", gantt.Runtime.End, SerializationAttributes.Minutes), output);
            }
            return output;
        }

        /// <summary>
        /// Turns a node tree into indented UTF-8 XML bytes with a standalone XML declaration ahead
        /// of the root element.
        /// </summary>
        internal static byte[] Serialize(INode node, IToolbox toolbox)
        {
            byte[] rv = null;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.CheckCharacters = true;
                settings.CloseOutput = false; // preserve the stream
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "  "; // Note: does NOT validate, but disallowed whitespaces results in exception
                settings.OmitXmlDeclaration = false;
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    XmlDocument document = new XmlDocument();
                    // SerializationPrepare runs on the root before any XML is produced, receiving
                    // a Counter built from the toolbox.
                    node.SerializationPrepare(new Counter(toolbox));
                    // The node writes itself into the empty document; the declaration is then
                    // inserted before the DocumentElement this produced.
                    node.Serialize(document);
                    document.InsertBefore(document.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, "yes"), document.DocumentElement);
                    document.WriteTo(writer);
                }
                // The buffer is read only after the writer is disposed, so all output has been
                // flushed; GetBuffer can return more bytes than were written, so only
                // stream.Length bytes are copied.
                byte[] buffer = stream.GetBuffer();
                rv = new byte[stream.Length];
                Array.Copy(buffer, rv, rv.Length);
            }
            return rv;
        }

        /// <summary>
        /// Copies every attribute of the node into a new dictionary; a node without an attribute
        /// collection, such as a text node, gives an empty one.
        /// </summary>
        internal static SerializationAttributes GetAttributes(XmlNode node)
        {
            SerializationAttributes attributes = new SerializationAttributes();
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    attributes.Add(attribute.Name, attribute.Value);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Rebuilds a simple value from its element: the element name is the type, FullInternalName
        /// is taken out of the attributes and passed separately, and the text content becomes Text.
        /// </summary>
        internal static SerializationObject DeserializeValue(XmlNode node)
        {
            string type = node.Name;
            string text = null;
            string internalTypeName = null;
            SerializationAttributes attributes = GetAttributes(node);
            // Text is null for a self-closing element, empty for an element with open and close
            // tags but nothing between, and the inner text for a single text child; more than one
            // child or a non-text child throws.
            if (node.HasChildNodes)
            {
                if (node.ChildNodes.Count > 1)
                    throw new SerializationException("Value of \"" + type + "\" is not encoded in a single element");
                if (!(node.FirstChild is XmlText))
                    throw new InvalidOperationException("XML content of \"" + node.Name + "\" is expected to be simple text");
                text = node.FirstChild.InnerText;
            }
            else
            {
                XmlElement element = node as XmlElement;
                if (element != null && !element.IsEmpty) // note: if it's not empty there should have been a childnode...
                    text = "";
            }
            if (attributes.TryGetValue("FullInternalName", out internalTypeName))
                attributes.Remove("FullInternalName");
            SerializationObject output;
            // An unknown type name throws instead of returning a partly built value.
            if (!SerializationObject.TryCreateEmpty(type, internalTypeName, attributes, out output))
                throw new SerializationException("Data type of \"" + node.Name + "\" is expected to a known type but is " + internalTypeName);
            output.Text = text;
            return output;
        }

        /// <summary>
        /// Copies the element's Id attribute onto the link node, so the instance must come from the
        /// three-argument constructor.
        /// </summary>
        internal void ApplyId()
        {
            // this doesn't go into the dictionary, but it's the toolbox's responsibility to save these
            SerializationAttributes dictionary = Serializer.GetAttributes(m_node);
            m_inode.Id = dictionary["Id"];
        }

        /// <summary>
        /// Splits the element's child nodes into descendant records, simple values and everything
        /// else. A record that has a DescendantType and also carries a ParentId is skipped here,
        /// because it is a flat record of some other parent.
        /// </summary>
        internal void SortChildren(out IList<XmlNode> leaves, out IList<XmlNode> children, out IList<XmlNode> compoundChildren, out IList<XmlNode> values, out IList<XmlNode> rest)
        {
            // to identify flat serialized children, we need the id of the parent;
            SerializationAttributes dictionary = Serializer.GetAttributes(m_node);
            string id = dictionary["Id"];
            leaves = new List<XmlNode>();
            children = new List<XmlNode>();
            compoundChildren = new List<XmlNode>();
            values = new List<XmlNode>();
            rest = new List<XmlNode>();
            string parent;
            string internalTypeName;
            string mode;
            foreach (XmlNode node in m_node.ChildNodes)
            {
                dictionary = Serializer.GetAttributes(node);
                parent = dictionary["ParentId"];
                mode = dictionary["DescendantType"];
                // A node with no recognised DescendantType falls out of the switch and is checked
                // as a possible simple value.
                switch (mode)
                {
                    case "Child":
                        if (parent != null)
                            continue;
                        children.Add(node);
                        continue;
                    case "Leaf":
                        if (parent != null)
                            continue;
                        leaves.Add(node);
                        continue;
                    case "CompoundChild":
                        if (parent != null)
                            continue;
                        compoundChildren.Add(node);
                        continue;
                }
                // Such a node stays a value candidate only if it has no children, or at most two
                // with a text node first; otherwise it goes to rest.
                if (node.HasChildNodes)
                {
                    if (node.ChildNodes.Count > 2)
                    {
                        rest.Add(node);
                        continue;
                    }
                    if (!(node.FirstChild is XmlText))
                    {
                        rest.Add(node); // contains weird serialized content
                        continue;
                    }
                }
                // A node whose FullInternalName is a toolbox type, or which
                // SerializationObject.Resolve cannot map, also goes to rest; only what remains is
                // a value.
                internalTypeName = dictionary["FullInternalName"];
                if (internalTypeName != null && m_toolbox.KnownTypes.ContainsKey(internalTypeName))
                    rest.Add(node);
                else if (SerializationObject.Resolve(internalTypeName) == null)
                    rest.Add(node); // seriously, this object cannot be converted.
                else
                    values.Add(node);
            }
            // When nothing was found inside, the siblings of this element are searched for flat
            // records whose ParentId equals this element's Id, passing over this element itself; a
            // matching record with an unrecognised DescendantType is ignored.
            if (children.Count == 0 && compoundChildren.Count == 0 && leaves.Count == 0 && m_node.ParentNode != null && id != null)
            {
                // this is for flat serialization, where the data following is under a different parent
                // but *this* node has the id we're looking for this...
                foreach (XmlNode node in m_node.ParentNode) // requires a known parent; flat is always contained in a template; document -> template -> instrument setup
                {
                    dictionary = Serializer.GetAttributes(node);
                    parent = dictionary["Id"];
                    if (parent == id)
                        continue; // pass on ourselves
                    parent = dictionary["ParentId"];
                    if (parent != id)
                        continue;
                    mode = dictionary["DescendantType"];
                    switch (mode)
                    {
                        case "Child":
                            children.Add(node);
                            break;
                        case "Leaf":
                            leaves.Add(node);
                            break;
                        case "CompoundChild":
                            compoundChildren.Add(node);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks all three parent types before linking anything, so a mismatch throws with no
        /// partial links. It then links leaves, children and compound children in that order: the
        /// first two to the activity node with false, the last to the compound master with true.
        /// Null lists are skipped.
        /// </summary>
        internal void LinkChildren(IList<XmlNode> leaves, IList<XmlNode> children, IList<XmlNode> compoundChildren)
        {
            ICompoundMaster cmaster = m_inode as ICompoundMaster;
            IActivityNode results = m_inode as IActivityNode;
            if (leaves != null && leaves.Count > 0 && results == null)
                throw new SerializationException("Desired parent for node leaves is not of the desired type.");
            if (children != null && children.Count > 0 && results == null)
                throw new SerializationException("Desired parent for node children is not of the desired type.");
            if (compoundChildren != null && compoundChildren.Count > 0 && cmaster == null)
                throw new SerializationException("Desired parent for node compound children is not of the desired type.");
            INode deserialized;
            if (leaves != null)
            {
                foreach (XmlNode node in leaves)
                {
                    deserialized = this.Deserialize(node);
                    m_toolbox.EstablishLink(results, deserialized, false);
                }
            }
            if (children != null)
            {
                foreach (XmlNode node in children)
                {
                    deserialized = this.Deserialize(node);
                    m_toolbox.EstablishLink(results, deserialized, false);
                }
            }
            if (compoundChildren != null)
            {
                foreach (XmlNode node in compoundChildren)
                {
                    deserialized = this.Deserialize(node);
                    m_toolbox.EstablishLink(cmaster, deserialized, true);
                }
            }
        }

        /// <summary>
        /// Puts the basic values written by the instance Serialize back onto the link node,
        /// according to the interfaces it implements.
        /// </summary>
        internal void ApplyBasics(ISerializationDictionary values)
        {
            ISerializationAttributes attributes;
            IActivityNode activity = m_inode as IActivityNode;
            if (activity != null)
                activity.UserName = values.OptRetrieveString("UserName", out attributes);
            IGanttItem gantt = m_inode as IGanttItem;
            if (gantt != null)
            {
                // crop incorrectly serialized values, to ensure backwards compatibility.
                gantt.Runtime.Start = Math.Max(values.OptRetrieveOptDecimal("Start", out attributes, Unit.Minutes) ?? 0, 0m);
                decimal? end = values.OptRetrieveOptDecimal("End", out attributes, Unit.Minutes);
                if (end.HasValue)
                    gantt.Runtime.End = Math.Max(Math.Min(m_toolbox.InstrumentValues.MethodTimeMaximum, end.Value), 0m);
                else
                    gantt.Runtime.End = m_toolbox.InstrumentValues.MethodTimeMaximum;
            }
            // Expanded is read with the non-optional RetrieveBool, while Serialize writes Expanded
            // for every compound master.
            ICompoundMaster compound = m_inode as ICompoundMaster;
            if (compound != null)
                compound.Expanded = values.RetrieveBool("Expanded", out attributes);
        }

        /// <summary>
        /// Creates a node from an element: the FullInternalName attribute selects a prototype in
        /// KnownTypes, and a new instance made from it deserializes the element itself. A missing
        /// attribute or an unknown name throws.
        /// </summary>
        internal INode Deserialize(XmlNode node)
        {
            XmlAttribute type = node.Attributes["FullInternalName"];
            if (type == null)
                throw new SerializationException("FullInternalName missing for deserialization of " + node.Name);
            INode example = null;
            if (!m_toolbox.KnownTypes.TryGetValue(type.Value, out example))
                throw new SerializationException("Unknown type \"" + type.Value + "\" in deserialization of " + node.Name);
            return example.CreateNewInstance().Deserialize(node);
        }

        /// <summary>
        /// Appends the node and then, recursively, its compound children, children and leaves in
        /// that order, giving a pre-order list of the whole tree.
        /// </summary>
        internal static void Add(List<INode> list, INode node)
        {
            list.Add(node);
            ICompoundMaster master = node as ICompoundMaster;
            IActivityNode results = node as IActivityNode;
            if (master != null)
            {
                foreach (IActivityNode child in master.CompoundChildren)
                {
                    Add(list, child);
                }
            }
            if (results != null)
            {
                foreach (IActivityNode child in results.Children)
                {
                    Add(list, child);
                }
                foreach (INode leaf in results.Leaves)
                {
                    Add(list, leaf);
                }
            }
        }

        /// <summary>
        /// Example: of five nodes, two report unfinished in the first pass; the next pass visits
        /// only those two. The loop stops once every node has finished, or when a pass finishes
        /// none of the nodes it visited.
        /// </summary>
        internal static void Finish(INode node)
        {   // finish deserialization may rely on other items being completely serialized internally (e.g. compound gantt elements); this takes care of it.
            List<INode> nodes = new List<INode>();
            Add(nodes, node);
            List<INode> unfinished = new List<INode>();
            bool changed = true;
            while (changed)
            {
                foreach (INode item in nodes)
                {
                    if (!item.FinishDeserialization())
                        unfinished.Add(item);
                }
                if (unfinished.Count == 0 || unfinished.Count == nodes.Count)
                    break;
                // The lists swap roles: the unfinished items become the next pass's input, and the
                // old input list is cleared for reuse as the collector.
                List<INode> swap = unfinished;
                unfinished = nodes;
                unfinished.Clear();
                nodes = swap;
            }
        }

        /// <summary>
        /// Parses XML bytes into a document, deserializes its root element through the toolbox's
        /// known types, then runs Finish over the whole tree.
        /// </summary>
        internal static INode Deserialize(byte[] xmlData, Toolbox toolbox)
        {
            using (MemoryStream stream = new MemoryStream(xmlData))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CheckCharacters = true;
                settings.CloseInput = false; // preserve the input stream
                settings.ConformanceLevel = ConformanceLevel.Auto;
                settings.IgnoreComments = true; // massively affects correctness of (de)serialization before.
                settings.IgnoreProcessingInstructions = true;
                // Dropping comments, processing instructions and whitespace limits child nodes to
                // elements and text, whose counts and types DeserializeValue and SortChildren
                // check.
                settings.IgnoreWhitespace = true;
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(reader);
                    // Built with the two-argument constructor around the root element, so this
                    // helper has no link node and serves only the type lookup in Deserialize.
                    Serializer helper = new Serializer(toolbox, document.DocumentElement);
                    INode inode = helper.Deserialize(document.DocumentElement);
                    Finish(inode);
                    return inode;
                }
            }
        }
    }
}
