using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;

using MEGeneric = Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// Common base for this instrument's experiments; adds the auto inject time, polarity and linking
  /// rules.
  /// </summary>
  internal abstract class MindTheGapAction : MEGeneric.PrometheusAction
  {
    #region MaxInjectTime members

    internal MindTheGapAction(IToolbox toolbox, MEGeneric.InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    [DescriptionResourceKey("Maximum IT")]
    [LocalizedDisplayName("Maximum IT")]
    public virtual decimal MaxInjectTimeAutoGui 
    { 
      // The value -1 marks the automatic setting and is shown as the minimum; for example, a
      // stored -1 with a minimum of 1 is displayed as 1.
      get { return MaxInjectTime == -1m ? MaxInjectTimeMinimum : MaxInjectTime; }
      // This goes through MaxInjectTime, not MaxInjectTimeAuto, so entering the minimum does not
      // store the -1 marker.
      set { MaxInjectTime = value; }
    }

    public virtual decimal MaxInjectTimeAuto 
    {
      get { return base.MaxInjectTime; } 
      // Entering exactly the minimum stores -1, the automatic marker, so a minimum of 1 is saved
      // as -1 while any other value is stored as entered.
      set { base.MaxInjectTime = value == MaxInjectTimeMinimum ? -1m : value; } 
    }

    #endregion

    #region DynamicExclusion members

    [DescriptionResourceKey("Dynamic exclusion")]
    [LocalizedDisplayName("Dynamic exclusion")]
    public override decimal DynamicExclusion 
    { 
      get { return base.DynamicExclusion; } 
      set { base.DynamicExclusion = value; } 
    }

    #endregion

    #region Polarity members

    [LocalizedReadOnly()]
    public override MEGeneric.InstrumentPolarity Polarity 
    { 
      get 
      {
        // In EI mode the polarity is always positive, as electron ionization makes positive ions,
        // whatever value is stored; in any other mode, or with other instrument values, the stored
        // polarity is shown.
        return InstrumentValues is MindTheGapValues
          && ((MindTheGapValues)InstrumentValues).IonizationModeValue == MindTheGapValues.IonizationModeType.EI 
          ? MEGeneric.InstrumentPolarity.Positive // EI mode set -> show '+'
          : base.Polarity; 
      } 
      // The stored value is kept even while the getter overrides it in EI mode.
      set { base.Polarity = value; } 
    }

    #endregion

    #region overridden minimum values of instrument definition values
    
    // use valid minimum for this instrument
    [LocalizedReadOnly()]
    public override decimal DynamicExclusionMinimum
    {
      // Taken from the instrument values rather than from the base class default.
      get { return InstrumentValues.DynamicExclusionMinimum; }
    }

    #endregion

    #region linking

    /// <summary>
    /// Tests if this action can be linked to the given parent
    /// </summary>
    /// <param name="parentCandidate"></param>
    /// <returns></returns>
    public override bool CanLinkTo(IAction parentCandidate)
    {
      // Only segments and templates can be parents.
      bool ret = parentCandidate is ISegment || parentCandidate is ITemplate;

      // MERGES
      // single instance merge: no parent must be child at the same time
      if (ret && parentCandidate.Children.Count == 1)
        ret = !MEGeneric.Attributes.HasAttribute<SingleInstanceExperimentAttribute>(parentCandidate.Children[0]);

      // no other child allowed in case of single instance experiment
      if (ret && parentCandidate.Children.Count > 0) // there will be one yet
        ret = !MEGeneric.Attributes.HasAttribute<SingleInstanceExperimentAttribute>(this);

      // Any parent with one or more children refuses a single-instance experiment, and a parent
      // whose only child is single-instance refuses every further child.
      return ret;
    }

    #endregion
  }
}
