/*
 * Defines the syringe-pump node of the method editor: a timed on/off switch that also holds a flow
 * rate, inner diameter, syringe type and stop-at-end-of-run flag. Those four values live in a
 * SyringeData model, and a second SyringeData serves as the backup that the change checks compare
 * against. Values move between the model and an ISyringeView through SyncToView and SyncToModel.
 * The node writes them into a summary table, a property table, XML and audit entries, and reads
 * them back in DeserializeValues. Each override handles the syringe fields first or last around
 * its base call, and the base class does the switching-time part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
  internal class TimedSwitchSyringePump : TimedSwitchTime, ITimedSwitchSyringe
  {
    #region static data array
    /// <summary>
    /// Lazily built lookup table shared by every instance; each entry pairs a decimal key, matched
    /// against InnerDiameter, with a description shown as the volume in µL.
    /// </summary>
    private static INumericSelectionItem[]	m_knownVolumes;
    /// <summary>
    /// Fixed to "Syringe" in the constructor; it is returned as PublicName and prefixes every audit
    /// entry path.
    /// </summary>
    private	string					m_name;
    private	SyringeData				m_model;
    /// <summary>
    /// Constructed without an owner, unlike m_model. QuickIsModified and GetStorageState compare it
    /// field by field with m_model.
    /// </summary>
    private	SyringeData				m_modelBackup;
    #endregion //	static	data	array

    internal	TimedSwitchSyringePump(IToolbox toolbox)
      : base(
       toolbox)
    {
      m_name	= "Syringe";
      m_model	= new SyringeData(this);
      m_modelBackup	= new	SyringeData(null);
      Id = null;
    }
    #region disposable handling
    /// <summary>
    /// Disposes and clears both models before the base class runs its own disposal.
    /// </summary>
    protected override	void	Dispose(bool disposeAlsoManagedStuff)
    {
      if (disposeAlsoManagedStuff)
      {
        if(m_model != null)
        {
          m_model.Dispose();
          m_model = null;
        }
        if(m_modelBackup != null)
        {
          m_modelBackup.Dispose();
          m_modelBackup	= null;
        }
      }
      base.Dispose(disposeAlsoManagedStuff);
    }
    #endregion //disposable handling

    private static INumericSelectionItem[]	KnownVolumes
    {
      get
      {
        // Filled on first access only, then reused. For example, the default diameter 2.303 set in
        // New equals the key of the "250" entry.
        if(m_knownVolumes	== null)
        {
          m_knownVolumes =
                       new	List<INumericSelectionItem>
          {
            new	NumericSelectionItem(0.103m, "0.5"),
            new	NumericSelectionItem(0.146m, "1"),
            new	NumericSelectionItem(0.206m, "2"),
            new	NumericSelectionItem(0.326m, "5"),
            new	NumericSelectionItem(0.461m, "10"),
            new	NumericSelectionItem(0.728m, "25"),
            new	NumericSelectionItem(1.030m, "50"),
            new	NumericSelectionItem(1.457m, "100"),
            new	NumericSelectionItem(2.303m, "250"),
            new	NumericSelectionItem(3.257m, "500"),
            new	NumericSelectionItem(4.607m, "1000"),
            new	NumericSelectionItem(7.284m, "2500"),
            new	NumericSelectionItem(10.301m, "5000"),
            new	NumericSelectionItem(14.567m, "10000"),
            new	NumericSelectionItem(23.033m, "25000"),
            new	NumericSelectionItem(32.574m, "50000"),
          }.ToArray();
      }
        return m_knownVolumes;
      }
    }

    #region ITimedSwitchSyringe	impl
    ISyringeView ITimedSwitchSyringe.View
    {
      // The cast throws InvalidCastException if the base view is some other ITimedSwitchView.
      get	{	return (ISyringeView)View; }
      set	{ View	= value; }
    }
    #endregion ITimedSwitchSyringe impl

    #region Interface	ISyringeData
    public	bool StopAtEndOfRun
    {
      get	{	return m_model.StopAtEndOfRun; }
      set	{	m_model.StopAtEndOfRun =	value; }
    }

    public	decimal FlowRate
    {
      get	{	return m_model.FlowRate; }
      set	{	m_model.FlowRate =	value; }
    }

    public	decimal InnerDiameter
    {
      get	{	return m_model.InnerDiameter; }
      set	{	m_model.InnerDiameter =	value; }
    }

    public	SyringeType SyringeType
    {
      get	{	return m_model.SyringeType; }
      set	{	m_model.SyringeType = value; }
    }
    #endregion inteface	ISYringeData
    #region OwnMethods
    /// <summary>
    /// Copies the four syringe values and then the base state into the target, all inside the
    /// target's delayed-update scope.
    /// </summary>
    protected	void CopyTo(TimedSwitchSyringePump target)
    {
      using (target.GetDelayedUpdate())
      {
        target.StopAtEndOfRun	= StopAtEndOfRun;
        target.FlowRate	= FlowRate;
        target.InnerDiameter = InnerDiameter;
        target.SyringeType = SyringeType;
        base.CopyTo(target);
      }
    }
    #endregion	OwnMethods
    #region  INode implementation
    /// <summary>
    /// The cast throws InvalidCastException when the target is a different TimedSwitchTime subtype.
    /// </summary>
    protected override	void CopyTo(TimedSwitchTime target)	{ CopyTo((TimedSwitchSyringePump)target); }
    public override	void New()
    {
      // The base reset runs first, then the syringe defaults are set: 3 µL/min, 2.303 mm, BD and
      // no stop at end of run.
      using (GetDelayedUpdate())
      {
        base.New();
        StopAtEndOfRun	= false;
        FlowRate	=	3;
        InnerDiameter	= 2.303m;
        SyringeType	=	SyringeType.BD;
      }
    }
    #endregion INode implementation

    #region TimedSwitchData implementation
    protected override	void SyncToView()
    {
      // A null view makes this a no-op. Otherwise the fields are pushed inside the view's
      // delayed-update scope, and the base values follow.
      ISyringeView v = (ISyringeView)View;
      if (v != null)
      {
        using (v.GetDelayedUpdate())
        {
          v.StopAtEndOfRun =	m_model.StopAtEndOfRun;
          v.FlowRate = FlowRate;
          v.InnerDiameter	= InnerDiameter;
          v.SyringeType =	SyringeType;
          base.SyncToView();
        }
      }
    }

    protected override void SyncToModel()
    {
      // Copies view values into the model under this node's delayed-update scope, then lets the
      // base read its part.
      ISyringeView v = (ISyringeView)View;
      using (GetDelayedUpdate())
      {
        StopAtEndOfRun = v.StopAtEndOfRun;
        FlowRate = v.FlowRate;
        InnerDiameter = v.InnerDiameter;
        SyringeType = v.SyringeType;
        base.SyncToModel();
      }
    }
    public override TimedSwitchData Model
    {
      get	{ return m_model; }
    }
    public override TimedSwitchData	ModelBackup
    {
      get	{ return m_modelBackup;	}
    }
    #endregion TimedSwitchData implementation

    #region other	functions
    /// <summary>
    /// Builds tab-separated rows, with section headers marked by {\b ...} and \f. Numbers are
    /// formatted with the given culture, so a flow rate of 3 prints as "3.000" under F3.
    /// </summary>
    protected	override	void AddSummaryTableContent(StringBuilder	builder,
      CultureInfo	culture	)
    {
      builder.AppendLine(@"{\b General}\t \f\t \f");
      builder.AppendFormat(culture, "Used\t{0}\t\n", Model.Controlled);
      builder.AppendFormat(culture,
                 "Start in {0}\t{1}\t\n", Labels[0], Model.StartInLow);
      builder.AppendFormat(culture,
                 "Stop at end of run\t{0}\t\n",
                 StopAtEndOfRun);
      builder.AppendFormat(culture,
                 "Switch Count\t{0}\t\n",
                 Model.SwitchPoints.Count);
      builder.AppendLine(@"{\b Pump setup}\t \f\t \f");
      builder.AppendFormat(culture,
                 "Syringe type\t{0}\t\n", SyringeType);
      builder.AppendFormat(culture,
                 "Flow rate\t{0:F3}\t{1}\n",
                 FlowRate,"µL/min");
      builder.AppendFormat(culture,
                 "Inner diameter\t{0:F3}\tmm\n",
                 InnerDiameter);
      // The volume row appears only for BD and Hamilton types; it shows the description of the
      // KnownVolumes entry that Find returns for the current diameter.
      if(SyringeType == SyringeType.BD || SyringeType ==
         SyringeType.Hamilton)
      {
        int index	=	NumericSelectionItem.Find(KnownVolumes,
          InnerDiameter);
        builder.AppendFormat(culture,
                   "Volume\t{0}\tµL\n", KnownVolumes[index].Description);
      }
      for (int i = 0; i < Model.SwitchPoints.Count; i++)
      {
        // Doubled braces give literal braces, so for i = 0 this emits "{\b Element 1}".
        builder.AppendFormat(culture, "{{\\b Element {0}}}\t\f\t\f\r\n",i+1);
        builder.AppendFormat(culture, "At\t{0:F2}\tmin\n",
                   Model.SwitchPoints[i]);
        // Switch points alternate the state, starting after the start state. With an "OFF" start
        // element 1 (i = 0) switches to "ON", element 2 to "OFF", element 3 to "ON" again.
        builder.AppendFormat(culture,
                   "Switches to\t{0}\t\n", Labels[(i + (Model.StartInLow ? 1 : 0)) %
          2]);
      }
    }

    /// <summary>
    /// Writes the same content as the summary as nested Chromeleon objects and properties, with
    /// child properties one indentation level deeper than their object.
    /// </summary>
    protected	override	void	AddCmTableContent(StringBuilder	builder,	CultureInfo	culture,	int	indentionLevel)
    {
      using (Toolbox.Chromeleon.Object(culture, builder,	"General",	"General", indentionLevel))
      {
        Toolbox.Chromeleon.Property(culture, builder, "Used",
                   Model.Controlled.ToString(), null, "Determines whether this hardware element is used at all.",
                   "Controlled", null, indentionLevel + 1);
        Toolbox.Chromeleon.Property(culture, builder, "Start in "
                   + Labels[0], Model.StartInLow.ToString(),
          null, "Determines the start mode of the hardware element.",
                   "StartMode",	null,	indentionLevel + 1);
        Toolbox.Chromeleon.Property(culture, builder,
                   "Stop at end of run", StopAtEndOfRun.ToString(), null, "Determines whether to disengage the pump after the method run.",
                   "StopMode", null,	indentionLevel + 1);
        Toolbox.Chromeleon.Property(culture, builder,	"Switch Count",
                   Model.SwitchPoints.Count,	indentionLevel + 1);
      }
      using (Toolbox.Chromeleon.Object(culture, builder,
                   "PumpSettings","Pump setup", indentionLevel))
      {
        Toolbox.Chromeleon.Property(culture, builder, "Syringe type",
                   SyringeType.ToString(), null,	"Determines setup mode or syringe type was selected.", "SyringeType", null, indentionLevel + 1);
        Toolbox.Chromeleon.Property(culture, builder, "Flow rate",
                   FlowRate,	"µL/min",	"Flow rate of pump is running",	"FlowRate", null,	indentionLevel + 1);
        Toolbox.Chromeleon.Property(culture, builder,
                   "Inner diameter", InnerDiameter,	"mm",
          "Inner diameter of the syringe",	"InnerDiameter", null,	indentionLevel + 1);
        // Unlike the summary, this path writes the volume property for every syringe type.
        int	index	=	NumericSelectionItem.Find(KnownVolumes,
          InnerDiameter);
        Toolbox.Chromeleon.Property(culture, builder,	"Volume",
                   KnownVolumes[index].Description, "µL", "Standard syringe volume", indentionLevel+1);
      }
      for (int i = 0; i < Model.SwitchPoints.Count;	i++)
      {
        // The display name uses the given culture, while the key passed to Object and Property
        // uses the invariant culture, so element 1 is always keyed "1".
        using (Toolbox.Chromeleon.Object(culture, builder,
                     "Element", "Element " + (i+1).ToString(culture),
          (i+1).ToString(CultureInfo.InvariantCulture), indentionLevel))
        {
          Toolbox.Chromeleon.Property(culture, builder, "At",
                     Model.SwitchPoints[i], "min", "Switching time to a different state", "SwitchingTime", (i +1).ToString(CultureInfo.InvariantCulture), indentionLevel +	1);
          Toolbox.Chromeleon.Property(culture, builder,
                     "Switches to", Labels[(i + (Model.StartInLow ? 1 : 0)) %	2], null, "New state",
            "State", (i + 1).ToString(CultureInfo.InvariantCulture),
                     indentionLevel	+ 1);
        }
      }
    }

    public override EditorElements Element
    {
      get	{	return EditorElements.SyringePump; }
    }

    public override TimedSwitch	CreateNewInstance()
    {
      return	new	TimedSwitchSyringePump(Toolbox);
    }

    public override	string PublicName
    {
      get	{	return m_name; }
    }

    public override	string XmlName
    {
      get	{	return "SyringePump";	}
    }
    /// <summary>
    /// Adds entries only when the desired flags include NewState. It writes one entry per changed
    /// syringe field, then lets the base add its own entries after them.
    /// </summary>
    public override void GetStorageState(Cfr21Entry.Type desired,	IList<Cfr21Entry>	items,
      Cfr21Entry.Type	reset)
    {
      if ((desired	& Cfr21Entry.Type.NewState) != 0)
      {
        string desiredValue, backupedValue;
        if (m_model.FlowRate != m_modelBackup.FlowRate)
        {
          // Invariant F3 formatting keeps the audit text culture-neutral, for example 3 becomes
          // "3.000" in the path "Syringe.Pump setup.Flow rate".
          desiredValue = m_model.FlowRate.ToString("F3",
            CultureInfo.InvariantCulture);
          backupedValue	= m_modelBackup.FlowRate.ToString("F3",
            CultureInfo.InvariantCulture);
          items.Add(new Cfr21Entry	(Cfr21Entry.CauseEdited,
            PublicName + ".Pump setup.Flow rate",
              desiredValue,	backupedValue));
        }
        if (m_model.InnerDiameter	!= m_modelBackup.InnerDiameter)
        {
          desiredValue = m_model.InnerDiameter.ToString("F3",
            CultureInfo.InvariantCulture);
          backupedValue	= m_modelBackup.InnerDiameter.ToString("F3",
            CultureInfo.InvariantCulture);
          items.Add(new Cfr21Entry	(Cfr21Entry.CauseEdited,
            PublicName + ".Pump setup.Inner diameter",
              desiredValue,	backupedValue));
        }
        if (m_model.SyringeType	!= m_modelBackup.SyringeType)
        {
          desiredValue = m_model.SyringeType.ToString();
          backupedValue = m_modelBackup.SyringeType.ToString();
          items.Add(new Cfr21Entry	(Cfr21Entry.CauseEdited,
            PublicName + ".Pump setup.Syringe type",
              desiredValue,	backupedValue));
        }
        if (m_model.StopAtEndOfRun !=	m_modelBackup.StopAtEndOfRun)
        {
          desiredValue	= m_model.StopAtEndOfRun.ToString(CultureInfo.InvariantCulture);
          backupedValue	= m_modelBackup.StopAtEndOfRun.ToString(CultureInfo.InvariantCulture);
          items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited,PublicName+".General.Stop at end of run",	desiredValue, backupedValue));
        }
      }
      base.GetStorageState(desired,	items, reset);
    }
    #endregion other	func
    #region	properties
    public override	ITimedSwitchView View
    {
      get	{	return base.View;	}
      set
      {
        // A non-syringe view throws InvalidCastException; null passes the cast and skips the
        // labels and sync below.
        base.View	= (ISyringeView)value;
        if (View !=	null)
        {
          // Labels are assigned before SyncToView so the view has the OFF/ON names when values
          // arrive. The sync happens only when the toolbox reports a UI.
          View.Labels =	Labels;
          if(Toolbox.UiAvailable)
          {
            SyncToView();
          }
        }
      }
    }

    protected override	EditorElements	SerializableFlag
    {
      get	{	return EditorElements.SyringePump; }
    }

    protected override string[]	Labels
    {
      // A new two-item array on every call. Index 0 is the start state "OFF" and index 1 is "ON";
      // the report code indexes it from the start state.
      get	{ return new	[]{"OFF", "ON"};	}
    }
    #endregion properties

    #region	overrides
    public override	XmlNode	Serialize(XmlNode parent)
    {
      // The base node is always returned. The four syringe attributes are added to it only when
      // the switch is controlled and CanSerialize is true.
      XmlNode	node	= base.Serialize(parent);
      if (Model.Controlled && CanSerialize)
      {
        // These attribute names are the keys DeserializeValues reads back. Flow rate and diameter
        // carry their µL/min and mm units.
        List <ISerializationObject>	attributes = new List<ISerializationObject>
        {
          new	SerializationObject("Stop_pump_at_end",
            StopAtEndOfRun),
          new	SerializationObject("Flow_rate",
            FlowRate,	Toolbox.SerializeToolbox.Unit("µL/min")),
          new	SerializationObject("Syringe_type",
            SyringeType.ToString()),
          new	SerializationObject("Syringe_diameter",
            InnerDiameter,	Toolbox.SerializeToolbox.Unit("mm"))
        };
        Toolbox.SerializeToolbox.Serialize(node, attributes);
      }
      return node;
    }

    public override	string Id
    {
      get	{	return base.Id;	}
      // Every assignment is discarded, so Id always reflects the base getter.
      set {	}
    }

    protected override	void DeserializeValues(ISerializationDictionary	values)
    {
      ISerializationAttributes unit;
      // The shared unit variable is overwritten by each retrieval and not read afterwards.
      StopAtEndOfRun = values.RetrieveBool("Stop_pump_at_end",
        out	unit);
      FlowRate = values.RetrieveDecimal("Flow_rate",	out unit,
        Unit.MicroLiterPerMinute);
      // The type name is parsed case-insensitively; a name that matches no SyringeType member
      // makes Enum.Parse throw.
      SyringeType	= (SyringeType)	Enum.Parse(typeof (SyringeType),
                          values.RetrieveString("Syringe_type",	out
          unit), true);
      InnerDiameter =	values.RetrieveDecimal("Syringe_diameter", out unit,
        Unit.Millimeter);
      base.DeserializeValues(values);
    }
    #endregion overrides

    #region QuickIsModified	implementation
    public override	bool QuickIsModified
    {
      get
      {
        // Returns true as soon as any syringe field differs from the backup, without consulting
        // the base; only when all four match does the base check decide.
        if(m_model.FlowRate != m_modelBackup.FlowRate
        || m_model.InnerDiameter !=	m_modelBackup.InnerDiameter
        || m_model.SyringeType != m_modelBackup.SyringeType
        || m_model.StopAtEndOfRun	!= m_modelBackup.StopAtEndOfRun
        )
        {
          return true;
        }
        return base.QuickIsModified;
      }
    }
    #endregion //QuickIsModified implementation
  }
}
