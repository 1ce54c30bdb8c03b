/*
 * Wraps a cloned activity node so it can be carried by a Windows Forms drag-and-drop as a
 * read-only IDataObject. Lookups by Type or by format name return the same node when asked for its
 * runtime type, any interface it implements or a fixed node name. Text formats return the node
 * serialized by the toolbox and decoded as UTF-8. GetFormats is the one list behind the
 * string-based GetDataPresent, while the Type-based checks run on their own. Dispose, also called
 * from the finalizer, drops the toolbox and disposes the clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using System.Text;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// The data object used for dragging nodes
    /// </summary>
    internal class DraggingNode : IDataObject, IDisposable
    {
        #region Const Fileds
        private const string NodeType = "MethodEditor.IActivityNode";
        /// <summary>
        /// Full name of the Link node interface, so a drop target can ask for the node by that type
        /// name.
        /// </summary>
        private static readonly string SystemNodeType = typeof(Brimerel.MethodEditor.Link.IActivityNode).FullName;
        #endregion

        #region Ctor

        internal DraggingNode(Brimerel.MethodEditor.Link.IActivityNode node, IToolbox toolbox)
        {
            // The clone keeps the dragged data apart from the source node; this object owns the
            // clone and disposes it in Dispose.
            m_node = (IActivityNode)node.Clone();
            m_toolbox = toolbox;
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Runs Dispose when the object is finalized, so the clone is disposed even if no caller
        /// did it.
        /// </summary>
        ~DraggingNode()
        {
            this.Dispose();
        }

        #endregion

        #region Methods
        public void Dispose()
        {
            m_toolbox = null;
            // The null check makes a second Dispose call do nothing, because the first call sets
            // the field to null.
            if (m_node != null)
            {
                m_node.Dispose();
            }
            m_node = null;
        }
        #endregion

        #region Properties
        public IActivityNode Node { get { return m_node; } }
        #endregion
        #region Private Fields
        private IActivityNode m_node;
        private IToolbox m_toolbox;
        #endregion
        #region IDataObject 成员

        public object GetData(Type format)
        {
            if (format == this.m_node.GetType() || format == typeof(IActivityNode))
            {
                return m_node;
            }

            // Matching any interface of the runtime type lets a target that asks for a base
            // interface still get the node.
            foreach (System.Type type in m_node.GetType().GetInterfaces())
            {
                if (format == type)
                {
                    return m_node;
                }
            }

            if (format == typeof(String))
            {
                return this.ToString();
            }

            if (format == typeof(StringBuilder))
            {
                StringBuilder format1 = new StringBuilder();
                format1.Append(ToString());
                return format1;
            }

            if (format == typeof(String[]))
            {
                // Splitting on both CR and LF with RemoveEmptyEntries turns "a\r\nb" into two
                // elements rather than three with an empty middle one.
                return ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return null;
        }

        public object GetData(String format)
        {
            return GetData(format, true);
        }

        public Object GetData(string format, bool autoConvert)
        {
            // Four names are accepted: the fixed constant, the node's FullInternalName, the
            // interface name and the runtime type name.
            if (format == NodeType || format == m_node.FullInternalName || format == SystemNodeType || format == m_node.GetType().FullName)
            {
                return m_node;
            }

            foreach (System.Type type in m_node.GetType().GetInterfaces())
            {
                if (format == type.FullName)
                {
                    return m_node;
                }
            }

            // Text is offered only on request; with autoConvert false, asking for DataFormats.Text
            // returns null.
            if (autoConvert)
            {
                if (format == DataFormats.Text ||
                    format == DataFormats.UnicodeText ||
                    format == DataFormats.StringFormat)
                {
                    return ToString();
                }
            }
            return null;
        }

        public bool GetDataPresent(Type format)
        {
            // Unlike the string check, this one has no autoConvert, so it always reports the three
            // string types as present.
            if (format == typeof(String) || format == typeof(StringBuilder) || format == typeof(String[]) || format == m_node.GetType() || format == typeof(IActivityNode))
            {
                return true;
            }

            foreach (System.Type type in m_node.GetType().GetInterfaces())
            {
                if (format == type)
                {
                    return true;
                }
            }

            return false;
        }

        public Boolean GetDataPresent(String format)
        {
            return GetDataPresent(format, true);
        }

        public Boolean GetDataPresent(String format, Boolean autoConvert)
        {
            // Presence is just membership in GetFormats, so it answers the same as GetData(string,
            // bool) for the same autoConvert.
            return Array.IndexOf(GetFormats(autoConvert), format) >= 0;
        }

        public string[] GetFormats()
        {
            return GetFormats(true);
        }

        public string[] GetFormats(bool autoConvert)
        {
            List<string> nodeFormat = new List<string>();
            nodeFormat.Add(NodeType);
            nodeFormat.Add(SystemNodeType);
            nodeFormat.Add(m_node.FullInternalName);
            nodeFormat.Add(m_node.GetType().FullName);
            // An interface name can repeat SystemNodeType, so the list may hold duplicates;
            // IndexOf only needs one match.
            foreach (System.Type type in m_node.GetType().GetInterfaces())
            {
                nodeFormat.Add(type.FullName);
            }

            if (autoConvert)
            {
                nodeFormat.Add(DataFormats.Text);
                nodeFormat.Add(DataFormats.UnicodeText);
                nodeFormat.Add(DataFormats.StringFormat);
            }
            return nodeFormat.ToArray();
        }

        public void SetData(object data)
        {
            // The object is read-only, so every SetData overload throws.
            throw new NotSupportedException();
        }

        public void SetData(Type format, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(string format, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(string format, bool autoConvert, object data)
        {
            throw new NotSupportedException();
        }
        #endregion

        public override string ToString()
        {
            // After Dispose both fields are null, so the base type name is returned instead of
            // serialized data.
            if (m_toolbox == null || m_node == null)
            {
                return base.ToString();
            }
            // The toolbox's serializer produces the bytes, which are then decoded as UTF-8 text.
            byte[] data = m_toolbox.SerializeToolbox.Serialize(m_node);
            return System.Text.Encoding.UTF8.GetString(data);
        }
    }
}
