using System;

namespace Brimerel.MethodEditor.MindTheGap
{
  // class to attribute a factory as a factory for instrument experiments, that are indicated by ME
  public class MindTheGapExperimentAttribute : Attribute 
  { 
    /// <summary>
    /// Marker attribute with no data; only its presence is tested.
    /// </summary>
    public MindTheGapExperimentAttribute()
    { 
    } 
  }

  // class to attribute an experiment as a single instance experiment
  public class SingleInstanceExperimentAttribute : Attribute 
  { 
    /// <summary>
    /// Checked by CanLinkTo so that a marked experiment never shares its parent with another child.
    /// </summary>
    public SingleInstanceExperimentAttribute()
    { 
    } 
  }
}
