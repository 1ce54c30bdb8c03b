using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
  /// <summary>
  /// Property grid that encapsulates all internals to avoid confusion.
  /// </summary>
  public class PropertyGridMe : PropertyGrid
  {
    const int StandardHelpPaneHeight                          = 50;

    Control                         m_descriptionPane;
    Control                         m_gridView;
    ToolStrip                       m_toolbar;

    LocalSite                       m_localSite;
    Toolbox                         m_toolbox;

    BoolDelegate                    m_delayedSelectionUpdated;
    bool                            m_delayedSelectionUpdatedArgument;

    private IContainer              components;

    /// <summary>
    /// Constructor
    /// </summary>
    public PropertyGridMe()
    {
      InitializeComponent();
      this.AutoScaleMode                            = AutoScaleMode.Font;
      // Before OS major version 6 the grid uses GDI+ compatible text rendering, and from version 6
      // on it uses GDI rendering.
      if ( Environment.OSVersion.Version.Major      < 6 )
        base.UseCompatibleTextRendering             = true;
      else
        base.UseCompatibleTextRendering             = false;

      // These read private fields of PropertyGrid by name. If any lookup fails, the rest are
      // skipped, the fields stay null, and the help pane getters return -1.
      try
      {
        m_descriptionPane                           = BaseField<Control>( "doccomment" );
        m_gridView                                  = BaseField<Control>( "gridView" );
        m_toolbar                                   = BaseField<ToolStrip>( "toolStrip" );


        HelpPaneHeight                              = StandardHelpPaneHeight;
      }
      catch
      {
      }
      SetupView();
    }



    /// <summary>
    /// OnCreateControl
    /// </summary>
    protected override void OnCreateControl()
    {
      // The local site is made only outside the designer, so at design time Site stays the plain
      // base site.
      if ( !Designer.IsDesigning( this ))
      {
        m_localSite                                 = new LocalSite( this );
        m_localSite.HostedSite                      = base.Site;
      }

      base.OnCreateControl();
    }

    protected override void OnSelectedGridItemChanged( SelectedGridItemChangedEventArgs e )
    {
      base.OnSelectedGridItemChanged( e );

      GridItem item = e.NewSelection;
      // The help pane is shown only when the selected item has a description, which keeps an empty
      // pane from taking space.
      if (( item == null ) || ( item.PropertyDescriptor == null ))
        HelpVisible             = false;
      else
        HelpVisible             = !String.IsNullOrEmpty( item.PropertyDescriptor.Description );
    }

    #region m_localSite internals

    /// <summary>
    /// Defines Toolbox (really a subset that the user can interact with)
    /// </summary>
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public Toolbox                 Toolbox
    {
      get
      {
        return m_toolbox;
      }

      set
      {
        m_toolbox                   = value;
      }
    }

    #endregion

    #region Private Utility Functions to Access Base Class (also works with derivatives, much easier than hard coded resolution.)

    /// <summary>Get the drop down holder.</summary>
    /// More hackish than we'd like, but the drop down holder isn't accessible otherwise.
    internal Form                  DropDownHolder
    {
      get
      {
        try
        {
          FieldInfo dropDown              = Field( m_gridView, "dropDownHolder" );
          if ( dropDown != null )
            return dropDown.GetValue( m_gridView ) as Form;
        }
        catch
        {
        }

        return null;
      }
    }

    /// <summary>Determines if the view needs committing; cannot just use PreferCommit, that switches more than desired.</summary>
    /// More hackish than we'd like, but the commit state isn't accessible otherwise.
    internal bool                  ViewNeedsCommit
    {
      get
      {
        try
        {
          PropertyInfo    commit          = Property( m_gridView, "NeedsCommit" );
          if ( commit != null )
            return ( bool ) commit.GetValue( m_gridView, null );
        }
        catch
        {
        }

        return false;
      }
    }

    /// <summary>Wrap the provided site in a local site (so we can override services)</summary>
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public override ISite          Site
    {
      get
      {
        if ( m_localSite != null )
        {
          // Once it exists, the local site wraps the real site, so type editors get the overridden
          // services first.
          return m_localSite;
        }

        return base.Site;
      }

      set
      {
        base.Site                   = value;
        if ( m_localSite != null )
          m_localSite.HostedSite    = value;
      }
    }

    /// <summary>
    /// Private utility to get class member determined at run-time; done once per class.
    /// </summary>
    /// <typeparam name="T">Type of base class field requested.</typeparam>
    /// <param name="name">Field name.</param>
    /// <returns>Non-recalculated value.</returns>
    private T BaseField<T>( string name ) where T : class
    {
      BindingFlags    GetFlags        = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField;
      // Looks up the field on the direct base type through InvokeMember, which throws when the
      // field is not found. Callers catch that.
      return GetType().BaseType.InvokeMember( name, GetFlags, null, this, null ) as T;
    }

    /// <summary>
    /// Get a non-public class member field info
    /// </summary>
    /// <param name="instance">Instance to query from.</param>
    /// <param name="name">Name of field.</param>
    /// <returns>Field (or null)</returns>
    private FieldInfo BaseField( object instance, string name )
    {
      BindingFlags GetFlags           = BindingFlags.Instance | BindingFlags.NonPublic;
      return instance.GetType().BaseType.GetField( name, GetFlags );
    }

    /// <summary>
    /// Get a non-public class member field info; shortcut for my base class
    /// </summary>
    /// <param name="name">Name of field.</param>
    /// <returns>Field (or null)</returns>
    private FieldInfo BaseField( string name )
    {
      return BaseField( this, name );
    }

    /// <summary>
    /// Get non-public class member field info.
    /// </summary>
    /// <param name="instance">Instance to query from.</param>
    /// <param name="name">Name of field.</param>
    /// <returns>Field (or null)</returns>
    private FieldInfo Field( object instance, string name )
    {
      BindingFlags GetFlags           = BindingFlags.Instance | BindingFlags.NonPublic;
      return instance.GetType().GetField( name, GetFlags );
    }

    /// <summary>
    /// Get a non-public class member property info.
    /// </summary>
    /// <param name="instance">Instance to query from.</param>
    /// <param name="name">Name of field.</param>
    /// <returns>Field (or null)</returns>
    private PropertyInfo Property( object instance, string name )
    {
      BindingFlags GetFlags           = BindingFlags.Instance | BindingFlags.NonPublic;
      return instance.GetType().GetProperty( name, GetFlags );
    }

    #endregion

    /// <summary>
    /// Crufty
    /// </summary>
    /// <param name="e">Standard.</param>
    protected override void OnSelectedObjectsChanged( EventArgs e )
    {
      base.OnSelectedObjectsChanged( e );
      // Refresh runs first so disposed nodes are dropped before the view is set up.
      Refresh();
      SetupView();
    }

    /// <summary>
    /// Hide the poor user interface possibilities.
    /// </summary>
    private void HidePropertyPages()
    {
      try
      {
        if ( m_toolbar != null )
        {
          ToolStripButton pageBtn                   = BaseField<ToolStripButton>( "btnViewPropertyPages" );

          if ( pageBtn != null )
            pageBtn.Visible                         = false;
          ToolStripItem[] allItems                  = new ToolStripItem[ m_toolbar.Items.Count ];
          m_toolbar.Items.CopyTo( allItems, 0 );
          // After the pages button is hidden, walks back from the end, hiding trailing separators
          // and invisible items until the first shown non-separator. Every item before that is
          // then made visible.
          int i                                     = allItems.Length - 1;
          for ( ; i >= 0; i-- )
          {
            if (( allItems[i].Visible || allItems[i].Available ) && !( allItems[i] is ToolStripSeparator ))
              break;
            allItems[i].Visible                     = false;
          }

          for ( ; i >= 0; i-- )
            allItems[i].Visible                     = true;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Doesn't chase after deleted nodes.
    /// </summary>
    public override void Refresh()
    {
      if ( SelectedObjects != null )
      {
        List<object>    keep   = new List<object>();
        foreach ( object i in SelectedObjects )
        {
          INode act           = i as INode;

          if (( act == null )||( !act.Disposed ))
            keep.Add( i );
        }

        // SelectedObjects is reassigned only when a disposed node was dropped, because each
        // assignment rebuilds the grid.
        if ( keep.Count != SelectedObjects.Length )
          SelectedObjects     = keep.ToArray();
      }
      base.Refresh();
    }

    protected override void OnPropertyValueChanged( PropertyValueChangedEventArgs e )
    {
      base.OnPropertyValueChanged( e );
      // While a value is still being typed or a drop-down is open, the deferred work waits for the
      // next change event.
      if ( InPropertyChanging )
        return;

      // The pending callback is cleared before it is invoked, so a callback that calls
      // DelayRefresh again queues a new request instead of being wiped.
      BoolDelegate         layoutChange           = m_delayedSelectionUpdated;
      m_delayedSelectionUpdated                   = null;
      if ( layoutChange != null )
        layoutChange( m_delayedSelectionUpdatedArgument );
    }

    private bool InPropertyChanging
    {
      get
      {
        // More hackish than we'd like, but stock .NET doesn't provide a full editing state tester.
        return ViewNeedsCommit || ( DropDownHolder != null );
      }
    }

    public bool                    InMultiEdit
    {
      get
      {
        // This is true only during an edit with more than one object selected.
        if ( !InPropertyChanging )
          return false;

        object []                         selected      = SelectedObjects;
        if (( selected != null ) && ( selected.Length  > 1 ))
          return true;

        return false;
      }
    }

    public void                    DelayRefresh( bool layoutChanged, BoolDelegate selectionUpdated )
    {
      // The layoutChanged flags from all calls are OR-ed together, but only the most recent
      // callback is kept.
      if ( m_delayedSelectionUpdated == null )
        m_delayedSelectionUpdatedArgument         = layoutChanged;
      else
        m_delayedSelectionUpdatedArgument        |= layoutChanged;
      m_delayedSelectionUpdated                   = selectionUpdated;
    }

    private void HandleExpanded( GridItemCollection toplevelItems )
    {
      if ( SelectedObjects == null )
        return;

      // If any selected object is not a PropertyContainer, the expansion state is left as it is.
      foreach ( object i in SelectedObjects )
      {
        if ( ! ( i is PropertyContainer ))
          return;
      }


      foreach ( GridItem i in toplevelItems )
      {
        if ( i.Expandable )
        {
          bool preference    = true;
          // A category is collapsed only when every selected container prefers it collapsed; one
          // container that does not is enough to keep it open.
          foreach ( object j in SelectedObjects )
            preference         = preference && ((( PropertyContainer )j ).PreferCollapsed( i.Label ));
          i.Expanded         = !preference;
        }
      }
    }

    private void SetupView()
    {
      GridItem top  = SelectedGridItem;
      if ( top != null )
      {
        while ( top.Parent != null )
          top       = top.Parent;

        // Expansion is adjusted only when there is more than one top-level item.
        if (( top.GridItems.Count > 1 ) && ( SelectedObjects != null ))
          HandleExpanded( top.GridItems );
      }
      HidePropertyPages();
    }

    #region Hidden Internals Expose
    /// <summary>
    /// Gets or sets the size of the HelpPane in pixels
    /// </summary>
    [DefaultValue(StandardHelpPaneHeight)]
    [Browsable(true)]
    public int HelpPaneHeight
    {
      get
      {
        // Invalid query - throws exceptions.
        if ( m_descriptionPane == null )
          return -1;
        return m_descriptionPane.Height;
      }

      set
      {
        try
        {
          if ( m_descriptionPane != null )
          {
            // The pane's private userSized flag is set so the height stays as given and is not
            // reset by the grid's own layout. If that flag cannot be found, the height is left
            // unchanged.
            FieldInfo userSizedFlag = BaseField( m_descriptionPane, "userSized" );
            if ( userSizedFlag != null )
            {
              userSizedFlag.SetValue( m_descriptionPane, true );
              m_descriptionPane.Height = value;
            }
          }
        }
        catch ( Exception )
        {
        }
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="HelpPaneMinimumHeight"/> in pixels
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public int HelpPaneMinimumHeight
    {
      get
      {
        // Invalid query - throws exceptions.
        if ( m_descriptionPane == null )
          return -1;
        return m_descriptionPane.MinimumSize.Height;
      }

      set
      {
        try
        {
          if ( m_descriptionPane != null )
          {
            FieldInfo userSizedFlag = BaseField( m_descriptionPane, "userSized" );
            if ( userSizedFlag != null )
            {
              // The flag is set before MinimumSize for the same reason; the width is kept and only
              // the height changes.
              userSizedFlag.SetValue( m_descriptionPane, true );
              m_descriptionPane.MinimumSize = new Size( m_descriptionPane.MinimumSize.Width, value );
            }
          }
        }
        catch ( Exception )
        {
        }
      }
    }
    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed.</param>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ))
        components.Dispose();
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      components                                  = new System.ComponentModel.Container();
    }

    #region PropertyGrid effectively 


    /// <summary>
    /// Redirect support for these entities (specifically TypeEditors) that expect to be able to query for a redirected service.
    /// </summary>
    private class LocalSite : ISite, IServiceProvider, IPropertyValueUIService
    {
      private PropertyGridMe             m_parent;
      private ISite                      m_hostedSite;
      private string                     m_name = "";

      internal LocalSite( PropertyGridMe parent )
      {
        m_parent = parent;
      }

      internal ISite                     HostedSite
      {
        get
        {
          return m_hostedSite;
        }
        set
        {
          m_hostedSite = value;
        }
      }

      public IComponent                  Component
      {
        get
        {
          if ( m_hostedSite != null )
            return m_hostedSite.Component;
          else
            return m_parent;
        }
      }

      public IContainer                  Container
      {
        get
        {
          if ( m_hostedSite != null )
            return m_hostedSite.Container;
          else
            return null;
        }
      }

      public bool                        DesignMode
      {
        get
        {
          if ( m_hostedSite != null )
            return m_hostedSite.DesignMode;
          else
            return false;
        }
      }

      public string                     Name
      {
        get
        {
          return m_name;
        }
        set
        {
          m_name                      = value;
        }
      }

      public object                     GetService( Type serviceType )
      {
        // Local services are answered before asking the hosted site, so these four always come
        // from this grid.
        if ( serviceType == typeof( IPropertyValueUIService ))
          return this;
        if ( serviceType == typeof( IWin32Window ))
          return m_parent;
        if ( serviceType == typeof( Toolbox ))
          return m_parent.Toolbox;
        if ( serviceType == typeof( Link.Toolbox.IToolbox ))
          return m_parent.Toolbox;
        if ( m_hostedSite != null )
          return m_hostedSite.GetService( serviceType );
        return null;
      }

      /// <summary>
      /// Redirect to the container's service if possible.
      /// </summary>
      /// <param name="propertyDescriptor">Descriptor.</param>
      /// <returns>The container's service, or null.</returns>
      private IPropertyValueUIService    GetRedirection( PropertyDescriptor propertyDescriptor )
      {
        StandardPropertyDescriptor      prop           = propertyDescriptor as StandardPropertyDescriptor;
        // UI value items come only from a StandardPropertyDescriptor whose Container implements
        // the service itself.
        if (( prop != null ) && ( prop.Container is IPropertyValueUIService ))
          return ( IPropertyValueUIService )prop.Container;
        return null;
      }

      /// <summary>
      /// Do nothing
      /// </summary>
      /// <param name="newHandler">Ignored.</param>
      public void AddPropertyValueUIHandler( PropertyValueUIHandler newHandler )
      {
      }

      /// <summary>
      /// Redirect to the container's IPropertyValueUIService if it supports.
      /// </summary>
      /// <param name="context">Context.</param>
      /// <param name="propDesc">Descriptor.</param>
      /// <returns>Null, generally.</returns>
      public PropertyValueUIItem[]       GetPropertyUIValueItems( ITypeDescriptorContext context, PropertyDescriptor propDesc )
      {
        IPropertyValueUIService redirect = GetRedirection( propDesc );
        if ( redirect != null )
          return redirect.GetPropertyUIValueItems( context, propDesc );

        return null;
      }

      public void                        NotifyPropertyValueUIItemsChanged()
      {
      }

      public event                       EventHandler PropertyUIValueItemsChanged
      {
        add
        {
          // Subscribing is refused outright, while unsubscribing is quietly ignored.
          throw new NotSupportedException();
        }
        remove
        {
        }
      }

      public void                        RemovePropertyValueUIHandler( PropertyValueUIHandler newHandler )
      {
      }
    }

    #endregion
  }
}
