/*
 * Exposes GUI-facing views of an inherited action's settings, in which a stored -1 means
 * "automatic" and the GUI shows the instrument minimum instead. "AutoGui" getters turn -1 into the
 * minimum for display. "Auto" setters, and the DynamicExclusion setter, turn a value equal to the
 * minimum back into -1. Setting the underfill ratio through its Gui setter zeroes both intensity
 * thresholds, and setting either threshold zeroes the ratio. CanLinkTo allows only segment or
 * template parents and keeps single-instance and hmr experiments from sharing a parent with other
 * experiments.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Deukalion
{
    internal abstract class DeukalionAction : PrometheusAction
    {
        internal DeukalionAction(Brimerel.MethodEditor.Link.Toolbox.IToolbox toolbox, Brimerel.MethodEditor.Generic.InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        #region GUI binding properties

        public override decimal UnderfillRatioGui
        {
            get
            {
                return this.UnderfillRatio;
            }
            set
            {
                // Choosing an underfill ratio clears both intensity thresholds, so the two
                // triggering modes do not both hold nonzero values.
                this.UnderfillRatio = value;
                this.IntensityThresholdMinimum = 0;
                this.IntensityThresholdMaximum = 0;
            }
        }

        public decimal UnderfillRatioAutoGui
        {
            get
            {
                // A stored -1 is the automatic setting; with UnderfillMinimum 0.5, a stored -1
                // displays as 0.5 and any other value displays unchanged.
                return UnderfillRatioGui == decimal.MinusOne ? this.UnderfillMinimum : UnderfillRatioGui;
            }
            set
            {
                // Routed through UnderfillRatioGui, so this setter also zeroes both intensity
                // thresholds.
                UnderfillRatioGui = value;
            }
        }

        public decimal UnderfillRatioAuto
        {
            get
            {
                return base.UnderfillRatio;
            }
            set
            {
                // This is the inverse of UnderfillRatioAutoGui: entering exactly the minimum
                // stores -1, so picking the lowest value selects automatic mode. Its getter
                // returns the raw value, -1 included.
                base.UnderfillRatio = value == this.UnderfillMinimum ? decimal.MinusOne : value;
            }
        }

        public override decimal IntensityThresholdMinimumGui
        {
            get
            {
                return this.IntensityThresholdMinimum;
            }
            set
            {
                this.IntensityThresholdMinimum = value;
                // Setting a threshold zeroes the underfill ratio, the counterpart of the
                // UnderfillRatioGui setter.
                this.UnderfillRatio = 0;
            }
        }

        public override decimal IntensityThresholdMaximumGui
        {
            get
            {
                return this.IntensityThresholdMaximum;
            }
            set
            {
                this.IntensityThresholdMaximum = value;
                this.UnderfillRatio = 0;
            }
        }

        public virtual decimal MaxInjectTimeAutoGui
        {
            get
            {
                // Same -1 sentinel scheme as the underfill ratio, with MaxInjectTimeMinimum shown
                // for automatic.
                return MaxInjectTime == decimal.MinusOne ? MaxInjectTimeMinimum : MaxInjectTime;
            }
            set
            {
                MaxInjectTime = value;
            }
        }

        public virtual decimal MaxInjectTimeAuto
        {
            get
            {
                return base.MaxInjectTime;
            }
            set
            {
                base.MaxInjectTime = value == this.MaxInjectTimeMinimum ? decimal.MinusOne : value;
            }
        }

        public virtual int MsxCountAutoGui
        {
            get
            {
                // MsxCount uses the integer -1 as its automatic marker.
                return MsxCount == -1 ? MsxCountMinimum : MsxCount;
            }
            set
            {
                MsxCount = value;
            }
        }

        public virtual int MsxCountAuto
        {
            get
            {
                return base.MsxCount;
            }
            set
            {
                base.MsxCount = value == MsxCountMinimum ? -1 : value;
            }
        }

        public virtual decimal DynamicExclusionGui
        {
            get
            {
                return DynamicExclusion == decimal.MinusOne ? DynamicExclusionMinimum : DynamicExclusion;
            }
            set
            {
                DynamicExclusion = value;
            }
        }

        public override decimal DynamicExclusion
        {
            get
            {
                return base.DynamicExclusion;
            }
            set
            {
                // The conversion happens in the setter itself, so every assignment equal to the
                // minimum becomes -1, including those from DynamicExclusionGui.
                base.DynamicExclusion = value == DynamicExclusionMinimum ? decimal.MinusOne : value;
            }
        }

        public override decimal DynamicExclusionMinimum
        {
            get
            {
                // With an instrument minimum of 10 and an epsilon of 0.1, this gives 9.9. A value
                // of exactly 10 is then stored as a real setting, and only 9.9 becomes -1.
                return base.InstrumentValues.DynamicExclusionMinimum - base.InstrumentValues.DynamicExclusionEpsilon;
            }
        }

        #endregion
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (!((parentCandidate is ISegment) || (parentCandidate is ITemplate)))
            {
                return false;
            }

            // Check SingleInstance experiments
            if (parentCandidate.Children.Count > 0)
            {
                if (Attributes.HasAttribute<SingleInstanceExperimentAttribute>(parentCandidate.Children[0]))
                {
                    return false;
                }
                if (Attributes.HasAttribute<SingleInstanceExperimentAttribute>(this))
                {
                    return false;
                }
            }
            if (parentCandidate.Children.Count > 0)
            {
                bool isHmrCandidate = Attributes.HasAttribute<HmrExperimentAttribute>(this);
                bool alreadyHasHmrExperiment = Attributes.HasAttribute<HmrExperimentAttribute>(parentCandidate.Children[0]);

                // don't allow hmr experiments to mix with non-hmr experiments
                if ((isHmrCandidate && !alreadyHasHmrExperiment) || (!isHmrCandidate && alreadyHasHmrExperiment))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
