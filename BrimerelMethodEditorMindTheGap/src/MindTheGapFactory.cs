using System.Collections.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Generic;

using Brimerel.MethodEditor.MindTheGap.FS;
using Brimerel.MethodEditor.MindTheGap.TargetedSim;

namespace Brimerel.MethodEditor.MindTheGap
{
  // factory of factories for all experiments
  internal class MindTheGapFactory : IFactory
  {
    #region private members

    // toolbox reference
    IToolbox m_toolbox;

    #endregion

    #region IFactory Members

    /// <summary>
    /// Factory name reported to the host.
    /// </summary>
    public string Name { get { return "ExactiveGC"; } }

    /// <summary>
    /// Each call creates new experiment instances, and every experiment appears as a hidden tool as
    /// well as a General template, except TargetedSimFullscan1, which is only hidden.
    /// </summary>
    public IList<INodeInfo> GetNodes()
    {
      // toolbox will be shared by experiment templates
      MindTheGapValues instrumentValues = (MindTheGapValues)Toolbox.InstrumentValues;

      // return templates of experiments defined in this assembly
      return new List<INodeInfo>()
        {
          // "plain" experiments
          // ===================
          // Hidden one itself
          new HiddenTool(new PlainFullscan(Toolbox, instrumentValues)),

          // standard ones
          new ToolTemplate(new PlainFullscan(Toolbox, instrumentValues), "General"),


          new HiddenTool(new TargetedSimFullscan1(Toolbox, instrumentValues)),
          new HiddenTool(new TargetedSimFullscan(Toolbox, instrumentValues)),

          new ToolTemplate(new TargetedSimFullscan(Toolbox, instrumentValues), "General"),
        };
    }

    // sets toolbox reference
    public Brimerel.MethodEditor.Link.Toolbox.IToolbox Toolbox
    {
      get { return m_toolbox; }
      // Also gives the instrument values a back-reference to this toolbox; the cast throws if the
      // values are not InstrumentValues.
      set 
      { 
        m_toolbox = value;

        // A null toolbox is stored without touching the instrument values.
        if (Toolbox != null)
          ((InstrumentValues)Toolbox.InstrumentValues).Toolbox = Toolbox;
      }
    }

    #endregion
  }
}
