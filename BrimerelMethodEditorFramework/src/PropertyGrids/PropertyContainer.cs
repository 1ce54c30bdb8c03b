/*
 * Builds a property-grid type descriptor for one object by collecting its own properties through
 * reflection and, when the object is a node's property content, adding properties that child nodes
 * lend to it. Children come from compound children, actions or activity children, leaves and
 * link-helper children, each matched through LendAttribute. The parent's lending rules then hide
 * properties or force them read-only, and every descriptor gets a category. Child properties are
 * grouped under numbered labels, and the rest are ordered by CategorySortAttribute. The
 * ICustomTypeDescriptor members serve the fixed collection built in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
  /// <summary>
  /// How to convert a collection of <see cref="INode"/> into a component model compliant property...
  /// </summary>
  [Browsable( false )]
  public class PropertyContainer : ICustomTypeDescriptor
  {
    /// <summary>
    /// Zero-width space, used to prefix category names so labels that look the same can still
    /// differ in how they compare.
    /// </summary>
    const char InvisibleSpace = ( Char )0x200B;

    object                         m_container;
    PropertyDescriptorCollection   m_properties;
    /// <summary>
    /// Descriptor named by DefaultPropertyAttribute; reset to null if lending rules later removed
    /// it from the list.
    /// </summary>
    StandardPropertyDescriptor     m_default;
    /// <summary>
    /// Labels from CategorySortAttribute.PreferCollapsed; stays null when the container type has no
    /// such attribute.
    /// </summary>
    HashSet<string>                m_preferCollapsed;

    // For re-evaluating properties
    EditorUi                       m_editor;
    /// <summary>
    /// Called through RaiseRequiresDelayedRefresh, which first checks that m_editor is still alive.
    /// </summary>
    Action                         m_requiresDelayedRefresh;

    /// <summary>
    /// Child label word from ChildEnumerationAttribute, trimmed and lower-cased; m_elementNameUpper
    /// holds the same word with its first letter capitalized.
    /// </summary>
    string                         m_elementName = "";
    string                         m_elementNameUpper = "";
    /// <summary>
    /// Added to a child's zero-based list position to form the number shown in its category label.
    /// </summary>
    int                            m_startingIndex = 1;

    /// <summary>
    /// Constructor
    /// </summary>
    internal PropertyContainer( EditorUi editor, Action requiresDelayedRefresh, Link.Toolbox.IToolbox toolbox, object container )
    {
      m_editor                 = editor;
      m_requiresDelayedRefresh = requiresDelayedRefresh;

      Toolbox                  = toolbox;
      Container                = container;
      List<StandardPropertyDescriptor> props = new List<StandardPropertyDescriptor>();

      // A null container skips all gathering and produces an empty descriptor collection.
      if (Container != null)
      {
        foreach ( var i in PropertiesOf( container ))
        {
          // A property whose descriptor constructor throws is left out without affecting the
          // others.
          try
          {
            props.Add( new StandardPropertyDescriptor( this, i, Source.Standard ));
          }
          catch
          {
          }
        }

        // Capture default override
        object[]                    attributes;
        // Only a non-inherited attribute counts, and only when exactly one is present.
        attributes                  = container.GetType().GetCustomAttributes( typeof( DefaultPropertyAttribute ), false );
        if (( attributes.Length    == 1 ) && ( attributes[0] is DefaultPropertyAttribute ))
        {
          DefaultPropertyAttribute  def = attributes[0] as DefaultPropertyAttribute;
          foreach ( StandardPropertyDescriptor i in props )
          {
            if ( i.Name == def.Name )
            {
              m_default = i;
              break;
            }
          }
        }

        // Delve into concrete activity and property link helper.
        IParentNode parent = container as IParentNode;
        if ( parent != null )
        {
          INode               node         = parent.Node as INode;
          IPropertyLinkHelper propertyLink = parent.Node as IPropertyLinkHelper;

          // Children are merged only when this object is the node's own PropertyContent, not some
          // other object sharing the node.
          if ( node != null && node.PropertyContent == container )
          {
            IActivityNode act   = node as IActivityNode;
            IAction       act0  = node as IAction; 
            ICompoundMaster cpd = node as ICompoundMaster;
          
            if ( cpd != null )
              AddMatching( props, cpd.CompoundChildren, Source.InnerChild );

            // A node that is both IAction and IActivityNode contributes its IAction children once,
            // as outer children.
            if ( act0 != null )
              AddMatching( props, act0.Children, Source.OuterChild );
            else if ( act != null )
              AddMatching( props, act.Children, Source.OuterChild );

            if ( act != null )
              AddMatching( props, act.Leaves );

            // Lending rules come from the node's parent, so that parent decides what is hidden or
            // read-only here.
            ProcessLentProperties( props, ( INode )StandardPropertyDescriptor.AnyParentOf( node ));
          }

          if ( propertyLink != null && propertyLink.PropertyContent == container )
          {
            AddMatching( props, propertyLink.Children, Source.LinkHelperChild );
            ProcessLentProperties( props, propertyLink );
          }
        }
        
        // Confirm default property still available
        if ( !props.Contains( m_default ))
          m_default                   = null;

        // Automated Category Sorting
        CategorySortAttribute catSort = new CategorySortAttribute( "" );
        // Inherited attributes count here, but a sort order is used only when exactly one is
        // found.
        attributes                  = container.GetType().GetCustomAttributes( typeof( CategorySortAttribute ), true );
        if ( attributes.Length     == 1 )
        {
          catSort                   = attributes[0] as CategorySortAttribute;
          m_preferCollapsed         = catSort.PreferCollapsed;
        }

        ChildEnumerationAttribute enumAttr = new ChildEnumerationAttribute( "element" );
        attributes                  = container.GetType().GetCustomAttributes( typeof( ChildEnumerationAttribute ), true );
        // The default label word is "element"; when several attributes exist, the first one
        // returned wins.
        if ( attributes.Length    >= 1 )
        {
          enumAttr                  = attributes[0] as ChildEnumerationAttribute;
        }
        // For example, a name of " Step " gives "step" and "Step".
        m_elementName               = ( enumAttr.Name ?? "" ).Trim().ToLower();
        m_elementNameUpper          = "";
        if ( m_elementName.Length  > 0 )
          m_elementNameUpper        = Char.ToUpper(m_elementName[0]).ToString() + m_elementName.Substring(1);
        m_startingIndex             = enumAttr.StartingIndex;

        // AutoSort must run after all lent properties are added and removed, because it assigns
        // every descriptor's final category.
        AutoSort( props, catSort );
      }
      m_properties               = new PropertyDescriptorCollection(( PropertyDescriptor [] ) props.ToArray() );
    }

    /// <summary>
    /// Labels each descriptor name plus its displayed number, walking from the highest index down.
    /// Whenever a label would compare greater than the previous one, the prefix depth grows by one.
    /// For example, with twelve outer children starting at 1, labels go 12, 11, 10, then "9"
    /// compares above "10". So 9 down to 1 all get one more invisible prefix than 12 to 10.
    /// </summary>
    private void AssignCategory( IEnumerable<StandardPropertyDescriptor> props, ref int insertDepth, string name, ref string lastName )
    {
      string thisName;
      string actual   = new string( InvisibleSpace, insertDepth );
      foreach ( StandardPropertyDescriptor i in props.Reverse() )
      {
        // Numbers are formatted with the current culture.
        thisName      = name + ( i.Index + m_startingIndex ).ToString( System.Globalization.NumberFormatInfo.CurrentInfo );
        string full   = actual + thisName;
        if (( lastName != null ) && ( String.Compare( full, lastName ) > 0 ))
        {
          insertDepth++;
          actual      = new string( InvisibleSpace, insertDepth );
          full        = actual + thisName;
        }

        i.SetCategory( full );
        lastName      = full;
      }
    }


    /// <summary>
    /// Ranks each distinct BaseCategory. A category listed in sortProp keeps its listed value. A
    /// category the lookup returns negative for gets its alphabetical position plus sortProp.Count,
    /// which pushes it past the listed ranks. For example, with only "General" listed at 0 and
    /// Count 1, the categories Data, General and Misc rank 1, 0 and 3. Labels are then assigned
    /// from the highest rank down, using the same growing-prefix rule as the numbered overload.
    /// </summary>
    private void AssignCategory( IEnumerable<StandardPropertyDescriptor> props, ref int insertDepth, CategorySortAttribute sortProp, ref string lastName )
    {
      Dictionary<string,int> map = new Dictionary<string,int>();
      foreach ( StandardPropertyDescriptor i in props )
      {
        // Placeholder only; the loop below overwrites every key.
        map[i.BaseCategory]   = Int32.MaxValue;
      }

      List<string> keys = new List<string>( map.Keys );
      keys.Sort( ( s1, s2 ) => (String.Compare( s1, s2 ) ));
      for ( int i = 0; i < keys.Count; i++ )
      {
        int val        = sortProp[keys[i]];;
        map[keys[i]]   = val >= 0 ? val : i + sortProp.Count;
      }

      foreach ( StandardPropertyDescriptor i in props )
      {
        // For these descriptors, Index now holds a category rank, replacing any child position.
        i.Index        = map[i.BaseCategory];
      }

      string actual   = new string( InvisibleSpace, insertDepth );
      foreach ( StandardPropertyDescriptor i in props.OrderByDescending( n => n.Index ))
      {
        string full   = actual + i.BaseCategory;
        if (( lastName != null ) && ( String.Compare( full, lastName ) > 0 ))
        {
          insertDepth++;
          actual      = new string( InvisibleSpace, insertDepth );
          full        = actual + i.BaseCategory;
        }

        i.SetCategory( full );
        lastName      = full;
      }
    }


    /// <summary>
    /// Guarantees that the outermost child index appears somewhere before each index for the inner child.
    /// </summary>
    /// <param name="descriptors">List of property descriptors.</param>
    private void AutoSort( List<StandardPropertyDescriptor> descriptors, CategorySortAttribute sortProp )
    {
      // Inner children are labelled first, then outer children, then the rest. The three groups
      // share insertDepth and lastValue, so prefixes keep growing across groups. Descriptors
      // marked ParentCollect always fall into the remainders, whatever their source.
      IEnumerable<StandardPropertyDescriptor> inners     = descriptors.Where(  n => (( n.Source & Source.InnerChild ) != 0 ) && ( !n.ParentCollect )).OrderBy( n => n.Index );
      IEnumerable<StandardPropertyDescriptor> outers     = descriptors.Where(  n => (( n.Source & Source.Outer      ) != 0 ) && ( !n.ParentCollect )).OrderBy( n => n.Index );
      IEnumerable<StandardPropertyDescriptor> remainders = descriptors.Where(  n => ( n.Source == Source.Standard ) || ( n.ParentCollect ));
      bool                                    hasOuter   = outers.Count() > 0;
      bool                                    hasInner   = inners.Count() > 0;
      string                                  lastValue  = null;
      int                                     insertDepth= 0;

      // Group by base type
      if ( hasInner )
      {
        // Labels say "Inner"/"Outer" only when both kinds exist; otherwise the capitalized word
        // alone is used, e.g. "Step 1".
        if ( hasOuter )
          AssignCategory( inners, ref insertDepth, "Inner " + m_elementName + " ", ref lastValue );
        else
          AssignCategory( inners, ref insertDepth, m_elementNameUpper + " ", ref lastValue );
      }

      if ( hasOuter )
      {
        if ( hasInner )
          AssignCategory( outers, ref insertDepth, "Outer " + m_elementName + " ", ref lastValue );
        else
          AssignCategory( outers, ref insertDepth, m_elementNameUpper + " ", ref lastValue );
      }

      // Sort by primary properties
      AssignCategory( remainders, ref insertDepth, sortProp, ref lastValue );
    }


    /// <summary>
    /// A ParentCollect property whose name already exists is not added; the existing descriptor is
    /// marked instead. ParentHidden properties are dropped, and lent properties are read-only
    /// unless ParentWritable is set.
    /// </summary>
    private void AddMatching( List<StandardPropertyDescriptor> descriptors, object container, PropertyInfo info, LendAttribute lending, Source source, int index )
    {
      if ( lending.ParentCollect )
      {
        var existing = descriptors.Find( n => n.Name == info.Name );
        if ( existing != null )
        {
          existing.HasPiggybacks();
          return;
        }
      }

      if ( lending.ParentHidden )
        return;
      var prop              = new StandardPropertyDescriptor( this, info, source, container );
      prop.Index            = index;
      if ( !lending.ParentWritable )
        prop.ForceReadOnly();
      descriptors.Add( prop );
    }

    /// <summary>
    /// A child property is lent when one of its LendAttributes names this container's exact type or
    /// an interface it implements. Only the first matching attribute is used.
    /// </summary>
    private void AddMatching( List<StandardPropertyDescriptor> descriptors, object container, Source source, int index )
    {
      if ( !( container is IParentNode ))
        return;

      // Type of this descriptor's Container, the receiving object, not of the child being scanned.
      Type type = Container.GetType();
      foreach ( PropertyInfo info in PropertiesOf( container ))
      {
        // Check matching deputy types
        foreach ( var lending in StandardPropertyDescriptor.AttributesOf<LendAttribute>( info ))
        {
          Type candidate = lending.Type;
          if (( candidate == type ) || (( candidate.IsInterface ) && ( candidate.IsInstanceOfType( Container ))))
          {
            AddMatching( descriptors, container, info, lending, source, index );
            break;
          }
        }
      }
    }

    /// <summary>
    /// Leaves are tagged Source.Leaf, with their list position as index.
    /// </summary>
    private void AddMatching( List<StandardPropertyDescriptor> descriptors, IList<INode> list )
    {
      for ( int i = 0; i < list.Count; i++ )
      {
        AddMatching( descriptors, list[i].PropertyContent, Source.Leaf, i );
      }
    }

    /// <summary>
    /// The overloads for activity, action and link-helper lists differ only in element type; each
    /// passes the list position as index.
    /// </summary>
    private void AddMatching( List<StandardPropertyDescriptor> descriptors, IList<IActivityNode> list, Source source )
    {
      for ( int i = 0; i < list.Count; i++ )
      {
        AddMatching( descriptors, (( INode )list[i]).PropertyContent, source, i );
      }
    }

    private void AddMatching( List<StandardPropertyDescriptor> descriptors, IList<IAction> list, Source source )
    {
      for ( int i = 0; i < list.Count; i++ )
      {
        AddMatching( descriptors, (( INode )list[i]).PropertyContent, source, i );
      }
    }

    private void AddMatching( List<StandardPropertyDescriptor> descriptors, IList<IPropertyLinkHelper> list, Source source )
    {
      for ( int i = 0; i < list.Count; i++ )
      {
        AddMatching( descriptors, (( IPropertyLinkHelper )list[i]).PropertyContent, source, i );
      }
    }

    /// <summary>
    /// Sweep logic that allows certain properties to be hidden, or have read-only logic overridden by the LendAttribute
    /// </summary>
    private void ProcessLentProperties( List<StandardPropertyDescriptor> descriptors, object propertyContent )
    {
      // Only IParentNode contents apply rules. The rules themselves come from each descriptor's
      // ActiveLending.
      if ( !( propertyContent is IParentNode ))
        return;

      Type                                  type             = propertyContent.GetType();
      List<StandardPropertyDescriptor>      toDelete         = new List<StandardPropertyDescriptor>();

      foreach ( StandardPropertyDescriptor i in descriptors )
      {
        LendAttribute lending   = i.ActiveLending;
        if ( lending != null )
        {
          if ( lending.Hidden )
            toDelete.Add( i );
          // Own properties obey Writable, and lent properties obey ParentWritable.
          if ( i.Source == Source.Standard )
          {
            if ( !lending.Writable )
              i.ForceReadOnly();
          }
          else
          {
            if ( !lending.ParentWritable )
              i.ForceReadOnly();
          }
        }
      }
      // Removal happens after the loop, since the list is being enumerated above.
      descriptors.RemoveAll( n => toDelete.Contains( n ));
    }

    /// <summary>
    /// Sweep logic that allows certain properties to be hidden, or have read-only logic overridden by the LendAttribute
    /// </summary>
    private void ProcessLentProperties( List<StandardPropertyDescriptor> descriptors, INode parent )
    {
      // A node without a parent applies no rules.
      if ( parent == null )
        return;
      ProcessLentProperties( descriptors, parent.PropertyContent );
    }

    /// <summary>
    /// Sweep logic that allows certain properties to be hidden, or have read-only logic overridden by the LendAttribute
    /// </summary>
    private void ProcessLentProperties( List<StandardPropertyDescriptor> descriptors, IPropertyLinkHelper parent )
    {
      if ( parent == null )
        return;
      ProcessLentProperties( descriptors, parent.PropertyContent );
    }

    /// <summary>
    /// Read by PropertyGridMe when deciding whether to expand a top-level category.
    /// </summary>
    internal bool PreferCollapsed( string label )
    {
      if ( m_preferCollapsed == null )
        return false;
      return m_preferCollapsed.Contains( label );
    }

    internal Link.Toolbox.IToolbox          Toolbox      { get; private set; }
  
    /// <summary>
    /// The node for which this property is being created.
    /// </summary>
    public object                           Container
    {
      get
      {
        return m_container;
      }

      private set
      {
        m_container = value;
      }
    }

    private int                             Count
    {
      get
      {
        return m_properties.Count;
      }
    }

    /// <summary>
    /// Does nothing when no callback was given, or when the editor is missing, disposed or
    /// disposing.
    /// </summary>
    internal void RaiseRequiresDelayedRefresh()
    {
      if ( m_requiresDelayedRefresh == null )
        return;
      if ( m_editor == null || m_editor.IsDisposed || m_editor.Disposing )
        return;
      m_requiresDelayedRefresh();
    }

    #region Private PropertyInfo Get

    /// <summary>
    /// Get property info for provided instance; externalized to allow reuse in next class.
    /// </summary>
    /// <param name="container">Instance</param>
    /// <returns>Property info.</returns>
    private PropertyInfo[] PropertiesOf( object container )
    {
      // Includes static and non-public properties as well as public instance ones.
      const BindingFlags BindFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.SetProperty;
      return container.GetType().GetProperties( BindFlags );
    }

    #endregion

    #region ICustomTypeDescriptor Members

    /// <summary>
    /// The class, component, attributes and events are reported as empty or null, so the grid shows
    /// only the property list.
    /// </summary>
    public AttributeCollection GetAttributes()
    {
      return new AttributeCollection();
    }

    public string GetClassName()
    {
      return null;
    }

    public string GetComponentName()
    {
      return null;
    }

    public EventDescriptor GetDefaultEvent()
    {
      return null;
    }

    public EventDescriptorCollection GetEvents( Attribute[] attributes )
    {
      return EventDescriptorCollection.Empty;
    }

    public EventDescriptorCollection GetEvents()
    {
      return EventDescriptorCollection.Empty;
    }

    /// <summary>
    /// Null when no default was declared or the default was removed.
    /// </summary>
    public PropertyDescriptor GetDefaultProperty()
    {
      return m_default;
    }
    
    /// <summary>
    /// Filters the stored collection and returns a new one each time. Only
    /// StandardPropertyDescriptor entries can match. A BrowsableAttribute filter is checked against
    /// IsBrowsable. Any other filter attribute must be present on the descriptor and compare Equal.
    /// An empty filter returns every StandardPropertyDescriptor.
    /// </summary>
    public PropertyDescriptorCollection GetProperties( Attribute[] attributes )
    {
      PropertyDescriptorCollection ret = new PropertyDescriptorCollection( new PropertyDescriptor[0] );
      foreach ( PropertyDescriptor i in m_properties )
      {
        bool match     = false;
        StandardPropertyDescriptor myprop = i as StandardPropertyDescriptor;

        if ( myprop != null )
        {
          match          = true;
          foreach ( Attribute j in attributes )
          {
            if ( j is BrowsableAttribute )
            {
              if (( ( BrowsableAttribute )( object )j ).Browsable == myprop.IsBrowsable )
              continue;

              match          = false;
              break;
            }

            Attribute at   = myprop.Get( j.GetType());
            if ( at == null )
            {
              match          = false;
              break;
            }
            if ( !at.Equals( j ))
            {
              match          = false;
              break;
            }
          }
        }
        if ( match )
          ret.Add( i );
      }
      return ret;
    }

    public PropertyDescriptorCollection GetProperties()
    {
      return GetProperties( new Attribute[ 0 ] );
    }

    /// <summary>
    /// The grid is told this container owns every property, whichever child actually supplies it.
    /// </summary>
    public object GetPropertyOwner( PropertyDescriptor pd )
    {
      return this;
    }

    /// <summary>
    /// No converter or editor is supplied for the container itself, so the grid uses its defaults.
    /// </summary>
    public TypeConverter   GetConverter()
    {
      return null;
    }

    public object GetEditor( Type editorBaseType )
    {
      return null;
    }

    #endregion
  }
}
