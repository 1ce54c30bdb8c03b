/*
 * Gives the host this assembly's factories through IFactoryProvider. Get returns a one-element
 * list holding a new provider, and each read of MethodEditorFactories builds a new list with one
 * new MindTheGapFactory, so callers never share list instances.
 */
using System.Collections.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.MindTheGap.FS;
using Brimerel.MethodEditor.MindTheGap.TargetedSim;

namespace Brimerel.MethodEditor.MindTheGap
{
  // container for all factories of this experiment
  public class Factories : IFactoryProvider
  {
    #region IFactoryProvider Members

    /// <summary>
    /// Private, so instances can only be made through Get.
    /// </summary>
    private Factories()
    { 
    }

    public static List<IFactoryProvider> Get()
    {
      List<IFactoryProvider> l = new List<IFactoryProvider>();
      l.Add(new Factories());
      return l;
    }

    // factories for method editor
    public IList<IFactory> MethodEditorFactories
    {
      get
      {
        List<IFactory> l = new List<IFactory>();
        l.Add(new MindTheGapFactory());
        return l;
      }
    }

    #endregion
  }
}
