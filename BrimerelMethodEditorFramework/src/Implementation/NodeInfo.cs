/*
 * Stores per-node overrides of name, description, icon, template types and visibility for an
 * activity node, where a null override means the node's own value applies. The public properties
 * return the overrides as stored. The internal Resolved properties fill gaps from the node, or
 * from template data when the node is an ITemplate. Changeable reports whether a template node is
 * still visible and has no overrides at all.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
    using Brimerel.MethodEditor.Link.Management;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;
    using Brimerel.MethodEditor.Link;

    internal class NodeInfo : INodeInfo
    {
        public IActivityNode m_node;
        public string m_name, m_description;
        public Icon m_icon;
        public string[] m_templates;
        public bool m_visible;

        internal NodeInfo(INodeInfo info)
        {
            m_node = info.Node;
            m_name = info.Name;
            m_description = info.Description;
            // The icon and template array are cloned so later changes to the source's objects do
            // not reach this copy, while the node reference itself is shared.
            m_icon = info.Icon == null ? null : (Icon)info.Icon.Clone();
            m_templates = info.TemplateType == null ? null : (string[])info.TemplateType.Clone();
            m_visible = info.Visible;
        }

        internal NodeInfo(IActivityNode node)
        {
            m_node = node;
            m_name = null;
            m_description = null;
            m_icon = null;
            m_templates = null;
            // A fresh entry overrides nothing and starts visible.
            m_visible = true;
        }

        #region INodeInfo Members

        public IActivityNode Node { get { return m_node; } }
        public string Name { get { return m_name; } }
        internal string ResolvedName
        {
            get { return m_name ?? m_node.UserName; }
        }
        public string Description { get { return m_description; } }
        internal string ResolvedDescription
        {
            get {
                // Falls back in this order: own description, the template description if not
                // blank, the template user name if not blank, the long description of a sole
                // child, then an empty string. A template with two children and blank texts
                // therefore yields "".
                if (m_description != null)
                    return m_description;

                if (m_node is ITemplate)
                {
                    var tmpl = (ITemplate)m_node;
                    if ((tmpl.TemplateDescription ?? "").Trim() != "")
                        return tmpl.TemplateDescription;

                    if ((tmpl.UserName ?? "").Trim() != "")
                        return tmpl.UserName;

                    if (tmpl.Children.Count == 1)
                        return tmpl.Children[0].Get(DescriptionType.Long);

                    return "";
                }
                else
                    return m_node.Get(DescriptionType.Long);
            }
        }
        public Icon Icon { get { return m_icon; } }
        internal Icon ResolvedIcon
        {
            get {
                if (m_icon != null)
                    return m_icon;

                if ((m_node is ITemplate) && ((ITemplate)m_node).Icon != null)
                    return ((ITemplate)m_node).Icon;

                return null;
            }
        }
        public string[] TemplateType { get { return m_templates; } }
        internal string[] ResolvedTemplateType
        {
            // A non-template node has no template types, so null comes back when no override
            // exists.
            get { return m_templates ?? ((m_node is ITemplate) ? ((ITemplate)m_node).TemplateType : null); }
        }
        public bool Visible { get { return m_visible; } }

        internal bool Changeable
        {
            get 
            {
                return (Node is ITemplate) && Name == null && Description == null && Icon == null && TemplateType == null && Visible == true;
            }
        }

        #endregion
    }
}
