using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
  /// <summary>
  /// Concreted class of a CC event in the timed switch selector.
  /// </summary>
  internal class TimedSwitchContactClosure : TimedSwitchTime, ITimedSwitchContactClosure, ITimedSwitchData
  {
    #region Fields
    /// <summary>
    /// Holds the name.
    /// </summary>
    private string m_name;

    /// <summary>
    /// Holds the TimedSwitchData.
    /// </summary>
    private TimedSwitchData m_model;

    /// <summary>
    /// Holds the Backup.
    /// </summary>
    private TimedSwitchData m_modelBackup;
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="TimedSwitchContactClosure"/> class.
    /// </summary>
    /// <param name="toolbox">The toolbox tools.</param>
    internal TimedSwitchContactClosure(IToolbox toolbox)
      : base(toolbox)
    {
      m_name = "Contact Closure";

      // The live model is bound to this instance, while the backup gets no owner, so changes to
      // the backup are not tied back to this switch.
      m_model = new TimedSwitchData(this);
      m_modelBackup = new TimedSwitchData(null);
    }
    #endregion

    #region Destructor
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposeAlsoManagedStuff"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposeAlsoManagedStuff)
    {
      if (disposeAlsoManagedStuff)
      {
        if (m_model != null)
        {
          // Both models are disposed and cleared before the base class is released; the null
          // checks make a second Dispose call harmless.
          m_model.Dispose();
          m_model = null;
        }
        if (m_modelBackup != null)
        {
          m_modelBackup.Dispose();
          m_modelBackup = null;
        }
      }

      base.Dispose(disposeAlsoManagedStuff);
    }
    #endregion

    #region ITimedSwitchData Members
    /// <summary>
    /// Gets the model interaction implementation.
    /// </summary>
    /// <value>The <see cref="T:ITimedSwitchData"/> instance.</value>
    public override TimedSwitchData Model
    {
      get { return m_model; }
    }

    /// <summary>
    /// Gets the model interaction implementation.
    /// </summary>
    /// <value>The <see cref="T:ITimedSwitchData"/> instance.</value>
    public override TimedSwitchData ModelBackup
    {
      get { return m_modelBackup; }
    }
    #endregion

    #region ISerialization Members
    /// <summary>
    /// Gets the element affiliation of this instance to support persistence.
    /// </summary>
    /// <value>The <see cref="T:EditorElements"/> flag.</value>
    public override EditorElements Element
    {
      get { return EditorElements.ContactClosure; }
    }
    #endregion

    #region TimedContactBase Members
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <returns>The new instance.</returns>
    public override TimedSwitch CreateNewInstance()
    {
      // No ID is passed, because the ID setter ignores values and every contact closure looks the
      // same.
      return new TimedSwitchContactClosure(Toolbox);
    }

    /// <summary>
    /// Gets the public name for an instance of this class.
    /// </summary>
    /// <value>The name used by the UI.</value>
    public override string PublicName
    {
      get { return m_name; }
    }

    /// <summary>
    /// Gets the internal name/code for the type of this instance.
    /// This is a non-localized constant to enable, for instance, serialization.
    /// Moreover, this can blind out specific data such method types that are not currently supposed to be
    /// available on the tool that is "masquerading".
    /// </summary>
    /// <value>The code for the type of this instance.</value>
    public override string XmlName
    {
      get { return "ContactClosure"; }
    }

    /// <summary>
    /// Gets or sets the presenter view.
    /// </summary>
    /// <value>Set the <see cref="T:ITimedContactView"/>.</value>
    public override ITimedSwitchView View
    {
      get
      {
        return base.View;
      }
      set
      {
        base.View = value;

        // Labels are pushed to any view, even with no UI, but syncing from the model happens only
        // when the UI is available.
        if (value != null)
        {
          View.Labels = this.Labels;
          
          if(Toolbox.UiAvailable)
            SyncToView();
        }
      }
    }

    /// <summary>
    /// Gets the flag that for this type.
    /// </summary>
    /// <value>The <see cref="T:EditorElements"/> flag.</value>
    protected override EditorElements SerializableFlag
    {
      get { return EditorElements.ContactClosure; }
    }

    /// <summary>
    /// Gets the default labels for other active and inactive default value.
    /// </summary>
    /// <value>String array of two elements.</value>
    protected override string[] Labels
    {
      get
      {
        // The first label is for the active state and the second for the inactive one, so "Closed"
        // is the active state.
        return new string[] { "Closed", "Open" };
      }
    }

    /// <summary>
    /// Gets the XML tag name for the start state on.
    /// </summary>
    /// <value>The XML tag name for the start state on.</value>
    protected override string StartStateOnName
    {
      get
      {
        // This overrides the start-state tag name written for this switch type, so existing method
        // files depend on this exact text.
        return "Start_state_open";
      }
    }

    /// <summary>
    /// Gets or sets the ID.
    /// The toolbox item's ID is irrelevant for this class, so setting it is ignored.
    /// </summary>
    /// <value>The ID.</value>
    public override string Id
    {
      get
      {
        return base.Id;
      }
      // The setter does nothing, so the ID always stays whatever the base class holds.
      set
      {
        // NOP
      }
    }
    #endregion
  }
}
