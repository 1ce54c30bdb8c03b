using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Framework.Helper;
using System.Globalization;
using System.Runtime.Serialization;
using System.IO.Compression;
using System.IO;
using Brimerel.MethodEditor.Framework.Editor.Helper;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
    /// <summary>
    /// Purpose: Provide encapsulation for the (de-)serialization of scattered
    ///          tables, including signing and compression.
    /// </summary>
    /// <example>
    ///  Signing, step by step:
    ///  - Feed the type name of the table, e.g. "Framework.Masses", into an MD5 digest.
    ///  - Feed the container type name, e.g. "Framework.MassesContainer", into the digest.
    ///  - Feed the outer XML of the signed node into the digest.
    ///  - Convert the hash to text: hex bytes separated by minus.
    /// </example>
    internal class XmlAccessor
    {
        #region CTOR, FIELDS, PROPERTIES

        /// <summary>
        /// The element name of the container of the scattered table instances.
        /// </summary>
        private readonly string m_xmlElementName;

        /// <summary>
        /// The full internal type name of the scattered table instance.
        /// </summary>
        private readonly string m_xmlElementTypeName;

        /// <summary>
        /// The full internal type name of the container of the scattered table instances.
        /// </summary>
        private readonly string m_xmlElementContainerTypeName;

        /// <summary>
        /// String containing the CFR 21 title of the table.
        /// </summary>
        private readonly string m_cfr21Title;

        /// <summary>
        /// The columns that are essential, bitwise-or'ed.
        /// </summary>
        private readonly TableField m_essential;

        /// <summary>
        /// The columns that are required, bitwise-or'ed.
        /// </summary>
        private readonly TableField m_required;

        /// <summary>
        /// Access to the toolbox and its instrument values.
        /// </summary>
        private readonly IToolbox m_toolbox;

        /// <summary>
        /// Shared fallback values for the rows of imported tables.
        /// </summary>
        private readonly TableRowModel m_defaultValues;

        /// <summary>
        /// Bearer of the column names.
        /// </summary>
        private readonly InstanceData m_instanceData;

        /// <summary>
        /// The <see cref="CollisionEnergyMode"/> of the instrument.
        /// </summary>
        private readonly CollisionEnergyMode m_collisionEnergyMode;

        /// <summary>
        /// The default <see cref="CollisionEnergyMode"/> of the instrument, used when a file does not specify one.
        /// </summary>
        private readonly CollisionEnergyMode m_collisionEnergyModeDefault;

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="xmlName">
        /// Element name of the table container; also the base of the type names.
        /// </param>
        /// <param name="cfr21Title">
        /// CFR 21 title of the table.
        /// </param>
        /// <param name="essential">
        /// Columns that are essential.
        /// </param>
        /// <param name="required">
        /// Columns that are required.
        /// </param>
        /// <param name="toolbox">
        /// The toolbox giving access to the instrument values.
        /// </param>
        /// <param name="defaultValues">
        /// Shared fall-back values for all masses tables.
        /// </param>
        /// <param name="instanceData">
        /// A data set which contains access to the column names.
        /// </param>
        internal XmlAccessor(string xmlName, string cfr21Title, TableField essential, TableField required, IToolbox toolbox, TableRowModel defaultValues, InstanceData instanceData)
        {
            m_xmlElementName = xmlName;
            // For example, xmlName "Masses" gives "Framework.Masses" and
            // "Framework.MassesContainer". Both names feed the signature, so changing them
            // invalidates every signed file.
            m_xmlElementTypeName = "Framework." + xmlName;
            m_xmlElementContainerTypeName = m_xmlElementTypeName + "Container";
            m_cfr21Title = cfr21Title;
            m_essential = essential;
            m_required = required;
            m_toolbox = toolbox;
            m_defaultValues = defaultValues;
            m_instanceData = instanceData;
            // Both modes are read once here; later changes to the instrument values do not affect
            // this accessor.
            m_collisionEnergyMode = toolbox.InstrumentValues.CollisionEnergyMode;
            m_collisionEnergyModeDefault = toolbox.InstrumentValues.CollisionEnergyModeDefault;
        }

        /// <summary>
        /// Computes the signature of a node.
        /// </summary>
        /// <param name="node">
        /// The node to sign.
        /// </param>
        /// <returns>
        /// Hex text, minus separated.
        /// </returns>
        private string Sign(XmlNode node)
        {
            using (MD5 digest = MD5.Create())
            {
                byte[] dataStream;

                // we sign the type name...
                dataStream = Encoding.UTF8.GetBytes(m_xmlElementTypeName);
                // The output buffer is the input buffer itself. The data only passes through; only
                // the accumulated hash matters.
                digest.TransformBlock(dataStream, 0, dataStream.Length, dataStream, 0);
                // ...the container type name...
                dataStream = Encoding.UTF8.GetBytes(m_xmlElementContainerTypeName);
                digest.TransformBlock(dataStream, 0, dataStream.Length, dataStream, 0);
                // ...and the XML content.
                string xml = node.OuterXml;
                dataStream = Encoding.UTF8.GetBytes(xml);
                digest.TransformFinalBlock(dataStream, 0, dataStream.Length);

                // MD5 yields 16 bytes, so the text is always 47 chars: 16 pairs of hex digits
                // joined by 15 minus signs.
                return BitConverter.ToString(digest.Hash);
            }
        }

        /// <summary>
        /// The full internal type name of the table container.
        /// </summary>
        internal string ContainerTypeName => m_xmlElementContainerTypeName;

        #endregion CTOR, FIELDS, PROPERTIES
        #region XML 2 Table - Important Helpers

        /// <summary>
        /// Minimum number of rows from which on a table is written compressed; 0 or less disables compression.
        /// </summary>
        internal int MinimumRowCountOfCompression { get; set; }

        #endregion XML 2 Table
        #region Table 2 XML - Helpers

        /// <summary>
        /// Adds an element containing a decimal value.
        /// </summary>
        /// <param name="parent">
        /// XML parent node, say a mass node.
        /// </param>
        /// <param name="name">
        /// Element name.
        /// </param>
        /// <param name="value">
        /// Value to insert as XML content.
        /// </param>
        /// <param name="unit">
        /// Column unit, or <c>null</c> for none.
        /// </param>
        private void Add(XmlElement parent, string name, decimal value, string unit)
        {
            XmlDocument doc = parent.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            _ = parent.AppendChild(element);
            if (unit != null)
            {
                XmlAttribute unitAttribute = doc.CreateAttribute("unit");
                unitAttribute.Value = unit;
                _ = element.Attributes.Append(unitAttribute);
            }
            {
                XmlAttribute typeAttribute = doc.CreateAttribute("FullInternalName");
                // The reader requires this type attribute on decimal elements and throws without
                // it.
                typeAttribute.Value = "decimal";
                _ = element.Attributes.Append(typeAttribute);
            }
            // The pattern drops trailing zeros and uses the invariant dot with no grouping, e.g.
            // 12.3400m becomes "12.34" and 5.0m becomes "5".
            _ = element.AppendChild(doc.CreateTextNode(value.ToString("0.#############################", NumberFormatInfo.InvariantInfo)));
        }

        /// <summary>
        /// Adds a decimal value if it is present and its column is essential.
        /// </summary>
        /// <param name="parent">
        /// Parent node, a mass node.
        /// </param>
        /// <param name="value">
        /// Value to add (null for none).
        /// </param>
        /// <param name="unit">
        /// Unit string.
        /// </param>
        /// <param name="essential">
        /// The column of the value.
        /// </param>
        private void Add(XmlElement parent, decimal? value, string unit, TableField essential)
        {
            if (value is null || (m_essential & essential) == 0)
            {
                return;
            }
            Add(parent, m_instanceData.GetFieldName(essential, TableColumnText.XmlName), value.Value, unit);
        }

        /// <summary>
        /// Integer analog to its decimal counterpart.
        /// </summary>
        /// <param name="parent">
        /// Parent node, a mass node.
        /// </param>
        /// <param name="value">
        /// Value to add (null for none).
        /// </param>
        /// <param name="unit">
        /// Unit string.
        /// </param>
        /// <param name="essential">
        /// The column of the value.
        /// </param>
        private void Add(XmlElement parent, int? value, string unit, TableField essential)
        {
            if (value is null || (m_essential & essential) == 0)
            {
                return;
            }
            // This forwards to the named overload, which repeats the null and column check.
            Add(parent, m_instanceData.GetFieldName(essential, TableColumnText.XmlName), value, unit, essential);
        }

        /// <summary>
        /// Adds an element containing an integer value.
        /// </summary>
        /// <param name="parent">
        /// Parent of this node.
        /// </param>
        /// <param name="name">
        /// Element name.
        /// </param>
        /// <param name="value">
        /// Value to insert as XML content.
        /// </param>
        /// <param name="unit">
        /// Column unit, or <c>null</c> for none.
        /// </param>
        /// <param name="essential">
        /// The column of the value.
        /// </param>
        private void Add(XmlElement parent, string name, int? value, string unit, TableField essential)
        {
            if (value is null || (m_essential & essential) == 0)
            {
                return;
            }
            XmlDocument doc = parent.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            _ = parent.AppendChild(element);
            if (unit != null)
            {
                XmlAttribute unitAttribute = doc.CreateAttribute("unit");
                unitAttribute.Value = unit;
                _ = element.Attributes.Append(unitAttribute);
            }
            {
                XmlAttribute typeAttribute = doc.CreateAttribute("FullInternalName");
                typeAttribute.Value = "int";
                _ = element.Attributes.Append(typeAttribute);
            }
            _ = element.AppendChild(doc.CreateTextNode(value.Value.ToString(NumberFormatInfo.InvariantInfo)));
        }

        /// <summary>
        /// Adds an element containing a string value.
        /// </summary>
        /// <param name="parent">
        /// Parent of this node.
        /// </param>
        /// <param name="name">
        /// Element name.
        /// </param>
        /// <param name="value">
        /// Value to insert as XML content.
        /// </param>
        /// <param name="unit">
        /// Column unit, or <c>null</c> for none.
        /// </param>
        private void Add(XmlElement parent, string name, string value, string unit)
        {
            XmlDocument doc = parent.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            _ = parent.AppendChild(element);
            if (unit != null)
            {
                XmlAttribute unitAttribute = doc.CreateAttribute("unit");
                unitAttribute.Value = unit;
                _ = element.Attributes.Append(unitAttribute);
            }
            // String elements carry no type attribute; DeserializeString skips the type check
            // accordingly.
            _ = element.AppendChild(doc.CreateTextNode(value));
        }

        /// <summary>
        /// Add elements only if the accessor needs them, by means of <see cref="TableField"/> comparison.
        /// </summary>
        /// <param name="parent">
        /// Parent of this node.
        /// </param>
        /// <param name="value">
        /// Value to insert as XML content OR <c>null</c> to not insert anything.
        /// </param>
        /// <param name="unit">
        /// Column unit, or <c>null</c> for none.
        /// </param>
        /// <param name="essential">
        /// Essential columns bit to use as mask.
        /// </param>
        private void Add(XmlElement parent, string value, string unit, TableField essential)
        {
            if (value is null || (m_essential & essential) == 0)
            {
                return;
            }
            Add(parent, m_instanceData.GetFieldName(essential, TableColumnText.XmlName), value, unit);
        }

        /// <summary>
        /// Adds the polarity as "0" (positive) or "1" (negative), skipping it when absent.
        /// </summary>
        /// <param name="parent">
        /// Parent node, a mass node.
        /// </param>
        /// <param name="value">
        /// The polarity, or <c>null</c> for none.
        /// </param>
        private void Add(XmlElement parent, Polarity? value)
        {
            if (value is null)
            {
                return;
            }
            // Written as "0" or "1", which DeserializePolarity reads back before trying any other
            // form.
            Add(parent, value == Polarity.Positive ? "0" : "1", null, TableField.Polarity);
        }

        /// <summary>
        /// Adds the collision energy element with its target and type attributes.
        /// </summary>
        /// <param name="parent">
        /// The mass row node.
        /// </param>
        /// <param name="value">
        /// The internal collision energy.
        /// </param>
        private void AddCollisionEnergy(XmlElement parent, decimal value)
        {
            // A column that is not essential, or a null energy, is skipped entirely rather than
            // written as an empty element.
            if ((m_essential & TableField.CollisionEnergy) == 0 || CollisionEnergyHelper.IsNull(value))
            {
                return;
            }
            string content = CollisionEnergyHelper.Format(value, out CollisionEnergyMode mode);
            XmlDocument doc = parent.OwnerDocument;
            XmlElement element = (XmlElement)parent.AppendChild(doc.CreateElement(m_instanceData.GetFieldName(TableField.CollisionEnergy, TableColumnText.XmlName)));
            XmlAttribute targetAttribute = doc.CreateAttribute("target");
            targetAttribute.Value = "HCD";
            _ = element.Attributes.Append(targetAttribute);
            XmlAttribute unitAttribute = doc.CreateAttribute("type");
            // Only these two modes have an XML name. The reader maps them back the same way, so
            // the round trip keeps the mode.
            switch (mode)
            {
                case CollisionEnergyMode.CollisionEnergy:
                    unitAttribute.Value = "NCE";
                    break;
                case CollisionEnergyMode.StepCollisionEnergy:
                    unitAttribute.Value = "CE";
                    break;
                default:
                    throw new NotSupportedException($"CollisionEnergyMode \"{mode}\" not supported on serialization.");
            }
            _ = element.Attributes.Append(unitAttribute);
            _ = element.AppendChild(doc.CreateTextNode(content));
        }

        #endregion Table 2 XML - Helpers
        #region Table 2 XML - Native MEF-Based Object

        /// <summary>
        /// Converts a <c>TableRowModel</c> into its <c>Mass</c> element.
        /// </summary>
        /// <param name="model">
        /// Row to serialize.
        /// </param>
        /// <param name="owner">
        /// Document creating the element.
        /// </param>
        /// <param name="id">
        /// ID of the row.
        /// </param>
        private XmlElement SerializeRow(TableRowModel model, XmlDocument owner, int id)
        {
            // constructor
            XmlElement mass = owner.CreateElement("Mass");
            XmlAttribute attrId = owner.CreateAttribute("id");
            {
                attrId.Value = id.ToString(NumberFormatInfo.InvariantInfo);
                _ = mass.Attributes.Append(attrId);
            }

            // Arguments
            Add(mass, model.ValueMz, "m/z", TableField.ValueMz);
            Add(mass, model.DeltaMz, "m/z", TableField.DeltaMz);
            Add(mass, model.Formula, null, TableField.Formula);
            Add(mass, model.Species, null, TableField.Species);
            Add(mass, model.Polarity);
            Add(mass, model.TimeStart, "min", TableField.TimeStart);
            Add(mass, model.TimeEnd, "min", TableField.TimeEnd);
            AddCollisionEnergy(mass, model.CollisionEnergyInternal);
            Add(mass, model.MsxGroupId, null, TableField.MsxGroup);
            Add(mass, model.ChargeState, null, TableField.ChargeState);
            Add(mass, model.SourceCid, null, TableField.SourceCid);
            Add(mass, model.Comment, null, TableField.Comment);

            // Done!
            return mass;
        }

        #endregion
        #region Masses Table Serialization Worker Logic

        /// <summary>
        /// Create the mass nodes of all non-empty rows.
        /// </summary>
        /// <param name="model">
        /// Table content to serialize.
        /// </param>
        /// <param name="container">
        /// Container to insert the subelements into.
        /// </param>
        private void SerializeMassesContentUncompressed(TableModel model, XmlElement container)
        {
            XmlDocument owner = container.OwnerDocument;
            // Ids count up from the instrument's start value over non-empty rows only, so written
            // ids have no gaps. The reader checks only that an id is present.
            int idLocal = m_toolbox.InstrumentValues.MassTableIdStart;
            foreach (TableRowModel row in model)
            {
                if (!row.IsEmpty)
                {
                    _ = container.AppendChild(SerializeRow(row, owner, idLocal++));
                }
            }
        }

        /// <summary>
        /// Create the mass nodes, compressed if the table is large enough.
        /// </summary>
        /// <param name="model">
        /// Table content to serialize.
        /// </param>
        /// <param name="container">
        /// Container to insert the subelements into.
        /// </param>
        /// <returns>
        /// Whether the <c>xml_wholetablecontent_deflate_base64</c> compression was applied.
        /// </returns>
        private bool SerializeMassesContent(TableModel model, XmlElement container)
        {
            // The threshold counts all rows, including empty ones, although only non-empty rows
            // are written. A value of 0 or less always writes plain rows.
            if (MinimumRowCountOfCompression > 0 && model.Count >= MinimumRowCountOfCompression)
            {
                // Intermediate document holding the uncompressed rows.
                XmlDocument root = new XmlDocument();
                // The wrapper element gives the compressed rows a single document root. On
                // reading, its children are the Mass nodes.
                XmlElement masses = root.CreateElement("root");

                // First of all: Fill the buffer:
                _ = root.AppendChild(masses);
                SerializeMassesContentUncompressed(model, masses);

                // compress the intermediate document, then store it base64-encoded as the container's text
                using (MemoryStream stream = new MemoryStream(Math.Min(1024 * 1024 * 256, (5 + model.Count) * 256)))
                {
                    XmlWriterSettings settings = new XmlWriterSettings
                    {
                        CheckCharacters = true,
                        CloseOutput = false,
                        Encoding = Encoding.UTF8,
                        Indent = false,
                        IndentChars = "  ",
                        OmitXmlDeclaration = true,
                    };
                    // leaveOpen keeps the memory stream usable after the deflate stream is
                    // disposed. Disposing the deflate stream writes the final block, so the length
                    // is read only after this using block.
                    using (Stream deflate = new DeflateStream(stream, CompressionMode.Compress, true))
                    {
                        // The writer must be flushed and closed before the deflate stream, or the
                        // last XML bytes would not be compressed.
                        using (XmlWriter writer = XmlWriter.Create(deflate, settings))
                        {
                            root.WriteTo(writer);
                            writer.Flush();
                        }
                        deflate.Flush();
                    }
                    stream.Flush();
                    // GetBuffer avoids a copy, but its array may be longer than the data, hence
                    // the explicit length.
                    container.InnerText = Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length, Base64FormattingOptions.None);
                }
                return true;
            }
            else
            {
                SerializeMassesContentUncompressed(model, container);
                return false;
            }
        }

        /// <summary>
        /// Converts a given <see cref="TableModel"/> to XML. With an id >= 0 the id and the source
        /// file name are written too.
        /// </summary>
        /// <param name="model">
        /// Content to serialize.
        /// </param>
        /// <param name="owner">
        /// Document root.
        /// </param>
        /// <param name="id">
        /// Any ID >= 0, or a negative value to write neither id nor source.
        /// </param>
        private XmlElement SerializeMassList(TableModel model, XmlDocument owner, int id)
        {
            XmlElement masses = owner.CreateElement("Masses");
            if (id >= 0)
            {
                XmlAttribute attrId = owner.CreateAttribute("id");
                attrId.Value = id.ToString(NumberFormatInfo.InvariantInfo);
                _ = masses.Attributes.Append(attrId);
                XmlAttribute attrSource = owner.CreateAttribute("source");
                attrSource.Value = model.Filename;
                _ = masses.Attributes.Append(attrSource);
            }
            {
                XmlAttribute attrType = owner.CreateAttribute("FullInternalName");
                attrType.Value = m_xmlElementTypeName;
                _ = masses.Attributes.Append(attrType);
            }
            if (SerializeMassesContent(model, masses))
            {
                XmlAttribute attrCompression = owner.CreateAttribute("compression");
                attrCompression.Value = "xml_wholetablecontent_deflate_base64";
                _ = masses.Attributes.Append(attrCompression);
            }
            return masses;
        }

        /// <summary>
        /// Serialize a group of tables.
        /// </summary>
        /// <param name="models">
        /// The group of similar tables.
        /// </param>
        /// <param name="parent">
        /// Element to receive the tables.
        /// </param>
        /// <param name="startId">
        /// Identifier of the first table, incremented per table.
        /// </param>
        private void SerializeMasses(IEnumerable<TableModel> models, XmlElement parent, ref int startId)
        {
            XmlDocument owner = parent.OwnerDocument;
            foreach (TableModel model in models)
            {
                // Every table must share the accessor's column sets. Otherwise its elements would
                // not match what this accessor reads back. Tables before the failing one have
                // already been appended.
                if ((model.Essential != m_essential) || (model.Required != m_required))
                {
                    throw new ArgumentException($"Table {model} inconsistent to current accessor of {m_essential}({m_required})");
                }
                // startId is passed by reference, so the caller continues numbering with the next
                // free id for further containers.
                XmlElement masses = SerializeMassList(model, owner, startId++);
                _ = parent.AppendChild(masses);
            }
        }

        /// <summary>
        /// Serialize a group of masses tables of a single method.
        /// </summary>
        /// <param name="models">
        /// Set of scattered tables.
        /// </param>
        /// <param name="method">
        /// Target of incorporating the XML elements of scattered tables.
        /// </param>
        /// <param name="startId">
        /// Starting point of table instance id's.
        /// </param>
        internal XmlNode SerializeMassesMethodContainer(IEnumerable<TableModel> models, XmlNode method, ref int startId)
        {
            // Tables inside a method always need id and source, which
            // DeserializeMassesMethodContainer requires. A negative start would suppress them.
            if (startId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startId), "value must be at least 0");
            }

            // set up the container
            XmlDocument doc = method.OwnerDocument;
            XmlElement massesMethodContainer = doc.CreateElement(m_xmlElementName);
            #region Specify The Container Type
            XmlAttribute type = doc.CreateAttribute("FullInternalName");
            type.Value = m_xmlElementContainerTypeName;
            _ = massesMethodContainer.Attributes.Append(type);
            #endregion
            #region Insert Elements
            SerializeMasses(models, massesMethodContainer, ref startId);
            #endregion
            // attach the container to the method
            _ = method.AppendChild(massesMethodContainer);

            return massesMethodContainer;
        }

        /// <summary>
        /// Serialize a complete file.
        /// </summary>
        /// <param name="model">
        /// The individual table the file shall contain.
        /// </param>
        /// <param name="owner">
        /// The document to fill.
        /// </param>
        private void SerializeMassesFileRoot(TableModel model, XmlDocument owner)
        {
            XmlElement topLevel = owner.CreateElement(m_xmlElementName);
            XmlAttribute attrType = owner.CreateAttribute("FullInternalName");
            attrType.Value = m_xmlElementContainerTypeName;
            _ = topLevel.Attributes.Append(attrType);

            // A negative id suppresses the id and source attributes, matching the reader, which
            // does not parse them for files.
            int startId = -1;      // no id and source for the single table of a file
            SerializeMasses(new TableModel[] { model }, topLevel, ref startId);

            // Apply the signature
            // (a) get an element
            XmlElement signature = owner.CreateElement("signature");
            // (b) add the digest of the table to this element
            _ = signature.AppendChild(owner.CreateTextNode(Sign(topLevel.FirstChild)));
            // (c) add the element next to the signed table
            _ = topLevel.AppendChild(signature);

            _ = owner.AppendChild(topLevel);
        }

        /// <summary>
        /// Serialize a file.
        /// </summary>
        /// <param name="model">
        /// The scattered table to serialize.
        /// </param>
        /// <param name="filename">
        /// Path of the file to create.
        /// </param>
        /// <remarks>
        /// A partially written file is deleted.
        /// </remarks>
        internal void SerializeFile(TableModel model, string filename)
        {
            // This starts as true so that a failure to open the file, for example because it is
            // locked, does not delete an existing file.
            bool successfulWrite = true;
            try
            {
                using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // FileMode.Create has already truncated any previous file. From here on, a
                    // failure leaves a broken file, which the finally block deletes.
                    successfulWrite = false; // the file exists now, but holds no valid table yet
                    XmlWriterSettings settings = new XmlWriterSettings
                    {
                        CheckCharacters = true,
                        CloseOutput = false,
                        Encoding = Encoding.UTF8,
                        Indent = true,
                        IndentChars = "  ",
                        OmitXmlDeclaration = false,
                    };

                    using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
                    {
                        XmlDocument doc = new XmlDocument();
                        SerializeMassesFileRoot(model, doc);
                        // The declaration is inserted once the tree is complete; DeserializeFile
                        // rejects files that do not start with it. Encoding.UTF8.WebName yields
                        // "utf-8".
                        doc.InsertBefore(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, "yes"), doc.DocumentElement);
                        doc.WriteTo(writer);
                    }
                }
                // This is set only after the writer and the stream are disposed, so errors while
                // flushing on dispose also count as a failed write.
                successfulWrite = true;
            }
            finally
            {
                if (!successfulWrite)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                        // Deleting is best effort only.
                    }
                }
            }
        }
        #endregion Masses Table Serialization Worker Logic
        #region XML 2 Table	- Helpers

        /// <summary>
        /// Very little type checking, enough to recognize states which need correction.
        /// </summary>
        /// <param name="node">
        /// Any node to check.
        /// </param>
        /// <param name="typeName">
        /// Expected type, <c>null</c> to skip this check.
        /// </param>
        /// <param name="unitName">
        /// Expected unit, <c>null</c> to skip this check.
        /// </param>
        /// <returns>
        /// Whether the node has content.
        /// </returns>
        private bool TypeCheck(XmlNode node, string typeName, string unitName)
        {
            if (typeName != null)
            {
                // When a type is expected, its attribute is mandatory and must match exactly, e.g.
                // "decimal" or "int".
                XmlAttribute typespec = node.Attributes["FullInternalName"];
                if (typespec == null)
                {
                    throw new InvalidOperationException("XML content \"" + node.Name + "\" misses type specifier, supported is " + typeName);
                }
                if (typespec.Value != typeName)
                {
                    throw new NotSupportedException("XML content specifier for \"" + node.Name + "\" is unknown, supported is " + typeName);
                }
            }

            if (unitName != null)
            {
                XmlAttribute unitspec = node.Attributes["unit"];
                if (unitspec == null)
                {
                    throw new NotSupportedException("XML attribute \"unit\" expected for " + node.Name);
                }
                if (unitspec.Value != unitName)
                {
                    throw new NotSupportedException("XML attribute \"unit\" is expected to be \"" + unitName + "\" for " + node.Name);
                }
            }

            // Elements with child elements or mixed content throw. An element with no children
            // counts as absent, so the caller returns null.
            if (node.HasChildNodes)
            {
                if ((node.ChildNodes.Count != 1) || !(node.FirstChild is XmlText))
                {
                    throw new InvalidOperationException("XML content of \"" + node.Name + "\" is expected to be simple text");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retrieve a decimal value from a parent node, using the given element name.
        /// </summary>
        /// <param name="node">
        /// Parent node, mass node.
        /// </param>
        /// <param name="itemLookup">
        /// Name of element we look up.
        /// </param>
        /// <param name="unit">
        /// The expected unit, or <c>null</c> to skip this check.
        /// </param>
        /// <param name="essential">
        /// The column of the value.
        /// </param>
        /// <returns>
        /// The number, or <c>null</c> if the column is not essential or the element is missing or empty.
        /// </returns>
        private decimal? DeserializeDecimal(XmlNode node, string itemLookup, string unit, TableField essential)
        {
            if ((m_essential & essential) == 0)
            {
                return null;
            }
            // The indexer returns the first child with this name, so the element order within a
            // Mass node does not matter.
            XmlElement content = node[itemLookup];
            if (content == null)
            {
                return null;
            }
            if (!TypeCheck(content, "decimal", unit))
            {
                return null;
            }
            string value = content.InnerText.Trim();
            if (value == "")
            {
                return null;
            }
            // NumberStyles.Float allows exponents, so "1.5E2" is read as 150. AllowTrailingSign
            // reads "5-" as -5, and AllowThousands accepts "1,234.5".
            return decimal.Parse(value, NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Retrieve a decimal value from a parent node, using the column name as the element name.
        /// </summary>
        /// <param name="node">
        /// Parent node, mass node.
        /// </param>
        /// <param name="unit">
        /// The expected unit, or <c>null</c> to skip this check.
        /// </param>
        /// <param name="essential">
        /// The column of the value.
        /// </param>
        private decimal? DeserializeDecimal(XmlNode node, string unit, TableField essential)
        {
            if ((m_essential & essential) == 0)
            {
                return null;
            }
            return this.DeserializeDecimal(node, m_instanceData.GetFieldName(essential, TableColumnText.XmlName), unit, essential);
        }

        /// <summary>
        /// Analog with <c>int</c> instead of <c>decimal</c>.
        /// </summary>
        private int? DeserializeInt(XmlNode node, string unit, TableField essential)
        {
            if ((m_essential & essential) == 0)
            {
                return null;
            }
            XmlElement content = node[m_instanceData.GetFieldName(essential, TableColumnText.XmlName)];
            if (content == null)
            {
                return null;
            }
            if (!TypeCheck(content, "int", unit))
            {
                return null;
            }
            string value = content.InnerText.Trim();
            if (value == "")
            {
                return null;
            }
            // This accepts the same number forms as the decimal reader, e.g. "1e3" is read as
            // 1000.
            return int.Parse(value, NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Retrieve a trimmed string from the given element; <c>null</c> if missing or empty.
        /// </summary>
        private string DeserializeString(XmlNode node, string itemLookup, string unit, TableField essential)
        {
            if ((m_essential & essential) == 0)
            {
                return null;
            }
            XmlElement content = node[itemLookup];
            if (content == null)
            {
                return null;
            }
            if (!TypeCheck(content, null, unit))
            {
                return null;
            }
            string value = content.InnerText.Trim();
            return value == "" ? null : value;
        }

        /// <summary>
        /// Retrieve a trimmed string, using the column name as the element name.
        /// </summary>
        private string DeserializeString(XmlNode node, string unit, TableField essential)
        {
            if ((m_essential & essential) == 0)
            {
                return null;
            }
            return DeserializeString(node, m_instanceData.GetFieldName(essential, TableColumnText.XmlName), unit, essential);
        }
        #endregion XML 2 Table - Helpers
        #region XML 2 Table - Native MEF-Based Object

        /// <summary>
        /// Reads the polarity: "0" or "1", a prefix of "positive" or "negative", or a number 0 or 1.
        /// </summary>
        private Polarity? DeserializePolarity(XmlNode node)
        {
            string value = DeserializeString(node, null, TableField.Polarity);
            if (value == null)
            {
                return null;
            }
            // Exact "0" and "1" are checked first, as the writer produces them. Next come
            // case-insensitive prefixes, so "p", "Pos" and "NEG" are accepted. Last come numbers,
            // so "1.00" means negative and "0e0" positive, while "2" throws.
            if (value == "0")
            {
                return Polarity.Positive;
            }
            else if (value == "1")
            {
                return Polarity.Negative;
            }
            if ("positive".StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
            {
                return Polarity.Positive;
            }
            else if ("negative".StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
            {
                return Polarity.Negative;
            }
            if (!decimal.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign, NumberFormatInfo.InvariantInfo, out decimal polarity) || ((polarity != decimal.One) && (polarity != decimal.Zero)))
            {
                throw new FormatException("XML content for \"" + m_instanceData.GetFieldName(TableField.Polarity, TableColumnText.XmlName) + "\" not evaluable");
            }
            return polarity == 0m ? Polarity.Positive : Polarity.Negative;
        }

        /// <summary>
        /// Reads the collision energy, honoring its target and type attributes; falls back to a
        /// "NormalizedCollisionEnergy" element in the instrument's default mode.
        /// </summary>
        /// <param name="node">
        /// Parent node, mass node.
        /// </param>
        private decimal DeserializeCollisionEnergy(XmlNode node)
        {
            if ((m_essential & TableField.CollisionEnergy) == 0)
            {
                return CollisionEnergyHelper.Null;
            }
            string fieldName = m_instanceData.GetFieldName(TableField.CollisionEnergy, TableColumnText.XmlName);
            XmlElement content = node[fieldName];
            if (content == null)
            {
                // Without the collision energy element, an element named
                // "NormalizedCollisionEnergy" is read instead and interpreted in the instrument's
                // default mode.
                return CollisionEnergyHelper.Convert(DeserializeDecimal(node, "NormalizedCollisionEnergy", null, TableField.CollisionEnergy), m_collisionEnergyModeDefault);
            }
            XmlAttribute targetAttribute = content.Attributes["target"];
            // A missing target attribute is accepted; only a present value other than "HCD" is
            // rejected.
            if (targetAttribute != null && targetAttribute.Value != "HCD")
            {
                throw new NotSupportedException("The XML fragmentation energy attribute target=\"" + targetAttribute.Value + "\" is not supported. Only \"HCD\" is allowed for " + fieldName);
            }
            XmlAttribute unitAttribute = content.Attributes["type"];
            // A missing type attribute means the instrument's default mode. A present one follows
            // the same mapping the writer uses: "NCE" for CollisionEnergy and "CE" for
            // StepCollisionEnergy.
            CollisionEnergyMode mode = m_collisionEnergyModeDefault;
            if (unitAttribute != null)
            {
                switch (unitAttribute.Value)
                {
                    case "CE":
                        mode = CollisionEnergyMode.StepCollisionEnergy;
                        break;
                    case "NCE":
                        mode = CollisionEnergyMode.CollisionEnergy;
                        break;
                    default:
                        throw new NotSupportedException($"The XML attribute type\"{unitAttribute.Value}\" is not supported. Expected values are \"CE\" and \"NCE\" for {fieldName}");
                }
            }
            if ((CollisionEnergyHelper.TryParse(content.InnerText.Trim(), mode, out decimal result) == false))
            {
                throw new FormatException("XML content for \"" + fieldName + "\" not evaluable");
            }
            return result;
        }

        /// <summary>
        /// Import all values of a mass node.
        /// </summary>
        /// <param name="model">
        /// The row receiving the values.
        /// </param>
        /// <param name="mass">
        /// The mass node.
        /// </param>
        private void DeserializeMassContent(TableRowModel model, XmlElement mass)
        {
            // ValueMz and DeltaMz both require the unit "m/z", and the time columns require "min".
            // A different unit throws rather than being converted.
            model.ValueMz = DeserializeDecimal(mass, "m/z", TableField.ValueMz);
            model.DeltaMz = DeserializeDecimal(mass, "m/z", TableField.DeltaMz);
            model.Formula = DeserializeString(mass, null, TableField.Formula);
            model.Species = DeserializeString(mass, null, TableField.Species);
            model.Polarity = DeserializePolarity(mass);
            model.TimeStart = DeserializeDecimal(mass, "min", TableField.TimeStart);
            model.TimeEnd = DeserializeDecimal(mass, "min", TableField.TimeEnd);
            model.CollisionEnergyInternal = DeserializeCollisionEnergy(mass);
            model.MsxGroupId = DeserializeInt(mass, null, TableField.MsxGroup);
            model.ChargeState = DeserializeInt(mass, null, TableField.ChargeState);
            model.SourceCid = DeserializeDecimal(mass, null, TableField.SourceCid);
            model.Comment = DeserializeString(mass, null, TableField.Comment);
        }

        /// <summary>
        /// Import a single row after checking the node.
        /// </summary>
        /// <param name="row">
        /// The row receiving the values.
        /// </param>
        /// <param name="mass">
        /// The mass node.
        /// </param>
        private void DeserializeMass(TableRowModel row, XmlElement mass)
        {
            if (mass.Name != "Mass")
            {
                throw new InvalidOperationException("XML node is not of the expected type (Mass)");
            }
            // The id must be present but its value is not used. Rows are renumbered when written.
            if (mass.Attributes["id"] == null)
            {
                throw new NotSupportedException("XML attribute \"id\" expected for type Mass");
            }
            DeserializeMassContent(row, mass);
        }
        #endregion Masses Import Handling
        #region Masses Import Worker Logic

        /// <summary>
        /// Import the mass nodes of an uncompressed table.
        /// </summary>
        /// <param name="model">
        /// Entity to receive the import.
        /// </param>
        /// <param name="masses">
        /// Node to import data from.
        /// </param>
        /// <param name="maximumRowCount">
        /// Maximum number of rows added to the table; further rows are read but not added.
        /// </param>
        private void DeserializeMassListUncompressed(TableModel model, XmlElement masses, int maximumRowCount)
        {
            // Every child must be an element; the foreach cast throws for any other node type.
            // Rows beyond maximumRowCount are still parsed, so bad content in them still throws.
            foreach (XmlElement mass in masses.ChildNodes)
            {
                TableRowModel row = model.NewRow();
                if (model.Count < maximumRowCount)
                {
                    model.Add(row);
                }
                DeserializeMass(row, mass);
            }
        }

        /// <summary>
        /// Import the rows of a table, decompressing them if needed.
        /// </summary>
        /// <param name="model">
        /// Entity to receive the import.
        /// </param>
        /// <param name="masses">
        /// Node the import is done from.
        /// </param>
        /// <param name="maximumRowCount">
        /// Maximum number of rows added to the table.
        /// </param>
        private void DeserializeMassList(TableModel model, XmlElement masses, int maximumRowCount)
        {
            // Import replaces the table content, so existing rows are removed first.
            model.Clear();
            XmlAttribute compression = masses.Attributes["compression"];
            // The compression name is compared trimmed and case-insensitively. A missing or blank
            // attribute means plain rows, and any other value throws below.
            if ((compression != null) && (compression.Value.Trim().Equals("xml_wholetablecontent_deflate_base64", StringComparison.InvariantCultureIgnoreCase)))
            {
                string text = masses.InnerText;
                if (text.Length > 0)
                {
                    if (char.IsWhiteSpace(text, 0) || char.IsWhiteSpace(text, text.Length - 1))
                    {
                        text = text.Trim();
                    }
                }
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text), false))
                {
                    using (Stream deflate = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        XmlReaderSettings settings = new XmlReaderSettings
                        {
                            CheckCharacters = true,
                            CloseInput = false,
                            IgnoreComments = true,
                            IgnoreProcessingInstructions = true,
                            IgnoreWhitespace = true,
                        };
                        using (XmlReader reader = XmlReader.Create(deflate, settings))
                        {
                            XmlDocument root = new XmlDocument();
                            root.Load(reader);
                            DeserializeMassListUncompressed(model, root.DocumentElement, maximumRowCount);
                            // This returns from inside the using blocks; the disposals still run,
                            // and the plain-row branch below is skipped.
                            return;
                        }
                    }
                }
            }
            if ((compression == null) || (compression.Value.Trim() == ""))
            {
                DeserializeMassListUncompressed(model, masses, maximumRowCount);
            }
            else
            {
                throw new NotSupportedException("The table compression algorithm \"" + compression.Value + "\" is unknown to the method editor's table reader.");
            }
        }

        /// <summary>
        /// Import a table node.
        /// </summary>
        /// <param name="model">
        /// Entity to receive the import.
        /// </param>
        /// <param name="masses">
        /// Node to import data from.
        /// </param>
        /// <param name="parseSourceAndId">
        /// Whether the node holds a file name and an ID to be read.
        /// </param>
        /// <param name="maximumRowCount">
        /// Maximum number of rows added to the table.
        /// </param>
        private void DeserializeMasses(TableModel model, XmlElement masses, bool parseSourceAndId, int maximumRowCount)
        {
            XmlAttribute type = masses.Attributes["FullInternalName"];
            // Type and name are checked before any attribute is read, so an unrelated element
            // fails with a clear message.
            if (masses.Name != "Masses")
            {
                throw new InvalidOperationException("XML node is not of the expected type (Masses)");
            }
            if (type == null)
            {
                throw new InvalidOperationException("XML content misses type specifier, supported is " + m_xmlElementTypeName);
            }
            if (type.Value != m_xmlElementTypeName)
            {
                throw new NotSupportedException("XML content specifier is unknown, supported is " + m_xmlElementTypeName);
            }
            if (parseSourceAndId)
            {
                XmlAttribute source = masses.Attributes["source"];
                XmlAttribute id = masses.Attributes["id"];
                // Tables inside a method must carry both attributes, which SerializeMassList
                // always writes for ids of 0 or more.
                if (source == null)
                {
                    throw new NotSupportedException("XML attribute \"source\" expected for type " + m_xmlElementTypeName);
                }
                if (id == null)
                {
                    throw new NotSupportedException("XML attribute \"id\" expected for type " + m_xmlElementTypeName);
                }
                model.Filename = source.Value;
                model.Id = id.Value;
            }
            DeserializeMassList(model, masses, maximumRowCount);
            // This is set after all values are assigned, so a freshly read table counts as
            // unmodified.
            model.Dirty = false;
        }
        #endregion Masses Import Worker Logic
        #region Import Scattered Tables

        /// <summary>
        /// Import all tables of a method's table container.
        /// </summary>
        /// <param name="models">
        /// List receiving the imported tables.
        /// </param>
        /// <param name="node">
        /// The container node.
        /// </param>
        internal void DeserializeMassesMethodContainer(IList<TableModel> models, XmlNode node)
        {
            XmlAttribute type = node.Attributes["FullInternalName"];
            if (type == null)
            {
                throw new InvalidOperationException("XML content misses type specifier, supported is " + m_xmlElementContainerTypeName);
            }
            if (type.Value != m_xmlElementContainerTypeName)
            {
                throw new NotSupportedException("XML content specifier is unknown, supported is " + m_xmlElementContainerTypeName);
            }
            // Every child node must be an element, as the foreach cast requires.
            foreach (XmlElement masses in node.ChildNodes)
            {
                TableModel table = new TableModel(m_cfr21Title, m_required, m_essential, m_instanceData);
                // The table is added before it is filled, so after an exception the list already
                // holds the partially imported table.
                models.Add(table);
                table.DefaultValues = m_defaultValues;
                // Int32.MaxValue places no limit on the row count of tables inside a method.
                DeserializeMasses(table, masses, true, Int32.MaxValue);
            }
        }
        #endregion
        #region Import Individual Table

        /// <summary>
        /// Import the root node of a file after checking its type and signature.
        /// </summary>
        /// <param name="model">
        /// Receiving table for import.
        /// </param>
        /// <param name="root">
        /// The root node of the file.
        /// </param>
        /// <param name="maximumRowCount">
        /// Maximum number of rows added to the table.
        /// </param>
        private void DeserializeMassesFileRoot(TableModel model, XmlNode root, int maximumRowCount)
        {
            XmlElement signature = root["signature"];
            XmlElement masses = root["Masses"];
            XmlAttribute type = root.Attributes["FullInternalName"];
            // A file must hold exactly the Masses table and its signature. Comments and whitespace
            // are dropped by the reader settings and do not count toward the two children.
            if ((root.Name != m_xmlElementName) || (root.ChildNodes.Count != 2) || (masses == null) || (signature == null))
            {
                throw new InvalidOperationException("XML content is not of the expected type");
            }
            if (type == null)
            {
                throw new InvalidOperationException("XML content misses type specifier, supported is " + m_xmlElementContainerTypeName);
            }
            if (type.Value != m_xmlElementContainerTypeName)
            {
                throw new NotSupportedException("XML content specifier is unknown, supported is " + m_xmlElementContainerTypeName);
            }
            {
                string actual = DeserializeString(root, "signature", null, m_essential);
                // The stored signature is compared with a digest of the freshly loaded Masses
                // node. This only works because IgnoreWhitespace removes the indentation the
                // writer added, so OuterXml is the same unindented text that was hashed when
                // writing.
                string expected = Sign(masses);
                // The signature is checked before any row is imported, so a table whose content
                // does not match its digest never reaches the model.
                if (actual != expected)
                {
                    throw new InvalidDataContractException("Signature mismatch");
                }
            }
            DeserializeMasses(model, masses, false, maximumRowCount);
        }

        /// <summary>
        /// Import a file.
        /// </summary>
        /// <param name="model">
        /// The receiver of the table.
        /// </param>
        /// <param name="filename">
        /// Path to import from.
        /// </param>
        /// <param name="maximumRowCount">
        /// Maximum number of rows added to the table.
        /// </param>
        /// <returns>
        /// <c>false</c> if the file does not start with an XML declaration.
        /// </returns>
        internal bool DeserializeFile(TableModel model, string filename, int maximumRowCount)
        {
            // FileShare.None keeps other writers out while the declaration is sniffed and the file
            // is parsed.
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // streamReader is never disposed, because disposing it would also close
                // fileStream, which the XML reader still reads afterwards.
                StreamReader streamReader = null;
                if (fileStream.CanSeek)                            // check for an XML declaration first
                {
                    try
                    {
                        streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 128);
                        char[] buffer = new char[6];
                        if (streamReader.ReadBlock(buffer, 0, buffer.Length) != buffer.Length)
                        {
                            // too short
                            return false;
                        }
                        string s = new string(buffer, (buffer[0] == '\uFEFF') ? 1 : 0, buffer.Length - 1);
                        // expected: "<?xml"
                        if (!s.Equals("<?xml", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                        // The reader has buffered up to 128 bytes ahead, so both its buffer and
                        // the stream position must be reset. Otherwise the XML reader below would
                        // start in the middle of the file.
                        streamReader.DiscardBufferedData();
                        fileStream.Seek(0, SeekOrigin.Begin);
                    }
                    catch
                    {
                        // Any failure while sniffing the first chars, such as a decoding error,
                        // means "not an XML file" rather than an exception. Only content past this
                        // point throws.
                        return false;
                    }
                }

                XmlReaderSettings settings = new XmlReaderSettings
                {
                    CheckCharacters = true,
                    CloseInput = false,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true,
                };
                using (XmlReader reader = XmlReader.Create(fileStream, settings))
                {
                    XmlDocument root = new XmlDocument();
                    root.Load(reader);
                    // Type, structure and signature errors throw, whereas a file that is not XML
                    // at all returns false above.
                    DeserializeMassesFileRoot(model, root.DocumentElement, maximumRowCount);
                    // For a file, the file path replaces any source, and the table has no id.
                    model.Filename = filename;
                    model.Id = null;
                }
                return true;
            }
        }
        #endregion
    }
}
