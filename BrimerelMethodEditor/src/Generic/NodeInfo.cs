using System.Drawing;
using System.ComponentModel;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Generic
{
  /// <summary>
  /// Represents the INodeInfo implementation.
  /// </summary>
  public class NodeInfo : INodeInfo
  {
    #region private members

    private IActivityNode m_node;
    private string m_name;
    private string m_description;
    private Icon m_icon;
    private string[] m_templateType;
    private bool m_visible;

    #endregion

    #region ctors

    /// <summary>
    /// Initializes a new instance of the <see cref="NodeInfo"/> class.
    /// </summary>
    /// <param name="node">A node.</param>
    /// <param name="name">A node name string.</param>
    /// <param name="description">A description string.</param>
    /// <param name="icon">An icon.</param>
    /// <param name="templateType">A template type array.</param>
    /// <param name="visible">A node visibility flag.</param>
    public NodeInfo( IActivityNode node, string name, string description, Icon icon, string[] templateType, bool visible )
    {
      this.m_node = node;
      this.m_name = name;
      this.m_description = description;
      this.m_icon = icon;
      this.m_templateType = templateType;
      this.m_visible = visible;
    }

    #endregion
    #region INodeInfo Members

    /// <summary>
    /// Gets the type of the node.
    /// </summary>
    public IActivityNode Node
    {
      get { return m_node; }
      // Node can be changed only by derived classes, and Icon can be set by anyone. The name,
      // description, template types and visibility are fixed at construction.
      protected set { m_node = value; }
    }

    /// <summary>
    /// Gets the name of the node.
    /// </summary>
    public string Name
    {
      get { return m_name; }
    }
    

    /// <summary>
    /// Gets the description of the node.
    /// </summary>
    public string Description
    {
      get { return m_description; }
    }

    /// <summary>
    /// Gets the icon of the node.
    /// </summary>
    public Icon Icon
    {
      get { return m_icon; }
      set { m_icon = value; }
    }

    /// <summary>
    /// Gets the TemplateType of the node.
    /// </summary>
    /// <remarks>
    /// The returned string array is a fixed size.
    /// </remarks>
    public string[] TemplateType
    {
      // This returns the stored array itself, so changes made through it alter this node info.
      get { return m_templateType; }
    }

    /// <summary>
    /// Gets the visible.
    /// </summary>
    /// <value>The visible.</value>
    public bool Visible
    {
      get { return m_visible; }
    }

    #endregion

  }
}
