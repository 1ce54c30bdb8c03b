using System.Globalization;
using System.Xml;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
  /// <summary>
  /// Concreted class of a timed switch value (timed valve events).
  /// </summary>
  internal class TimedSwitchValve : TimedSwitchTime, ITimedSwitchValve, ITimedSwitchData
  {
    #region Fields
    /// <summary>
    /// Holds the valve ID.
    /// </summary>
    private int m_valveId;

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
    /// Initializes a new instance of the <see cref="TimedSwitchValve"/> class.
    /// </summary>
    /// <param name="toolbox">The toolbox tools.</param>
    /// <param name="id">A valve ID.</param>
    internal TimedSwitchValve(IToolbox toolbox, int id)
      : base(toolbox)
    {
      m_valveId = id;
      // The toolbox ID is the valve number as text in the current culture, so valve 1 gets the ID
      // "1".
      this.Id = m_valveId.ToString(NumberFormatInfo.CurrentInfo);
      // The letter is 'A' plus the valve ID, so ID 0 gives "Divert Valve A" and ID 1 gives "Divert
      // Valve B"; the byte cast wraps for IDs above 190.
      m_name = "Divert Valve " + ((char)((byte)'A' + m_valveId)).ToString();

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
      get
      {
        // Valve 0 persists as TimedSwitchValve and every other ID as TimedSwitchValve2, so a third
        // valve would share the second valve's element.
        if (m_valveId == 0)
          return EditorElements.TimedSwitchValve;
        else
          return EditorElements.TimedSwitchValve2;
      }
    }
    #endregion

    #region TimedContactBase Members
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <returns>The new instance.</returns>
    public override TimedSwitch CreateNewInstance()
    {
      // The copy keeps the valve ID, so it gets the same name, ID and persistence element as this
      // instance.
      return new TimedSwitchValve(Toolbox, m_valveId);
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
      get { return "Divert_valve"; }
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

        // Labels and model sync are applied only when a UI exists; unlike the contact closure,
        // labels are skipped entirely without a UI.
        if ((value != null) && (Toolbox.UiAvailable))
        {
          View.Labels = this.Labels;
          // Labels are set before the model sync so the view already knows its state texts when
          // values arrive.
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
      get
      {
        // This must match Element, or the flag and the persisted element would disagree for the
        // same valve.
        if (m_valveId == 0)
          return EditorElements.TimedSwitchValve;
        else
          return EditorElements.TimedSwitchValve2;
      }
    }

    /// <summary>
    /// Gets the default labels for other active and inactive default value.
    /// </summary>
    /// <value>String array of two elements.</value>
    protected override string[] Labels
    {
      get
      {
        // A new array is returned on each call, so a caller that changes it does not alter the
        // labels seen by others.
        return new string[] { "1-2", "1-6" };
      }
    }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public override string Id
    {
      get
      {
        return base.Id;
      }
      set
      {
        base.Id = value;
        // The valve is the one of its ID, with that ID's name and element.
        m_valveId = int.Parse(value, NumberFormatInfo.CurrentInfo);
        m_name = "Divert Valve " + ((char)((byte)'A' + m_valveId)).ToString();
      }
    }

    /// <summary>
    /// Every valve is read through the one registered for the type, so the read valve takes the ID it
    /// was written with before the base asks whether the instrument serializes it.
    /// </summary>
    public override INode Deserialize(XmlNode node)
    {
      Id = Serializer.GetAttributes(node)["id"];
      return base.Deserialize(node);
    }
    #endregion
  }
}
