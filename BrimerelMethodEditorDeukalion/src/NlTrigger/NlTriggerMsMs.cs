/*
 * Models the MS² part that hangs under an NlTriggerFullscan: it declares which method elements it
 * carries, copies polarity and source energy from its parent, and draws nothing of its own. It
 * subscribes to the parent's ContentChanged whenever Parent is set and to its own isolation
 * range's Changed event, and both handlers call the view's Recheck except while deserializing;
 * FinishDeserialization then runs the parent sync once. During serialization it records the
 * parent's master ID and the AIF part's master ID as its dd master and compare IDs. The copy
 * constructor turns an instance of a derived class into this class, taking over its values and
 * Guid and disposing the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    internal class NlTriggerMsMs : DeukalionAction
    {
        /// <summary>
        /// The normalized collision energy that New puts into a freshly created component.
        /// </summary>
        internal const decimal DefaultNce = 35m;

        private NlTriggerMsMsView m_view;

        #region Constructors and Destructor
        /// <summary>
        /// Relevant lists every element this action carries; Check below derives the required
        /// subset from it.
        /// </summary>
        internal NlTriggerMsMs(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Set the relevant mask => possibly the mask is set even before the work is really done
            Relevant = PrometheusElements.AgcTarget |
                        PrometheusElements.Resolution |
                        PrometheusElements.Microscans |
                        PrometheusElements.HcdEnergy |
                        PrometheusElements.SteppedCollisionEnergy |
                        PrometheusElements.Runtime |
                        PrometheusElements.SourceEnergy |
                        PrometheusElements.Polarity |

                        PrometheusElements.DdMasterId |
                        PrometheusElements.DdCompareId |
                        PrometheusElements.MsxCount |
                        PrometheusElements.Loop_Count |
                        PrometheusElements.MaxInjectTime |
                        PrometheusElements.IsolationRange |
                        PrometheusElements.IsolationOffset |
                        PrometheusElements.DdFirstMass |
                        PrometheusElements.DefaultChargeState |
                        PrometheusElements.ChargeExclusionMask |
                        PrometheusElements.NeutralLoss |
                        PrometheusElements.RequirePeptideIsodistance |

                        PrometheusElements.UnderfillRatio |
                        PrometheusElements.IntensityThresholdMinimum |
                        PrometheusElements.IntensityThresholdMaximum |
                        PrometheusElements.Exclusion |
                        PrometheusElements.DynamicExclusion |
                        PrometheusElements.LcHoldoff |
                        PrometheusElements.MultipleChargeStates |
                        PrometheusElements.SpectrumDataType;


            // Associate the Prometheus action with a property view (just UI)
            m_view = new NlTriggerMsMsView(this);

            // The view is created before this call so that Recheck can reach it; if a parent
            // action is already set, its polarity and source energy are copied as well.
            Parent_ContentChanged();
            IsolationRange.Changed += Range_Changed;
        }


        /// <summary>
        /// Only accepts an instance of a derived class: a source whose type is exactly
        /// NlTriggerMsMs throws. The source is disposed after its values and Guid are copied, so
        /// the caller must not use it afterwards.
        /// </summary>
        internal NlTriggerMsMs(NlTriggerMsMs source)
            : this(source.Toolbox, source.InstrumentValues)
        {
            if (source.GetType() == this.GetType())
            {
                throw new ArgumentException("Parameter must be of a derived class type.", "source");
            }
            source.CopyTo(this);
            this.Guid = source.Guid;
            source.Dispose();
        }


        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                try
                {
                    // Any exception from removing the handler is ignored so that base disposal
                    // still runs.
                    IsolationRange.Changed -= Range_Changed;
                }
                catch
                {
                }
            }
            base.Dispose(disposeEvenManagedStuff);
        }


        private void Range_Changed(object sender, EventArgs e)
        {
            // Range changes raised while values are being read are ignored; FinishDeserialization
            // rechecks once at the end instead.
            if (InDeserialization)
            {
                return;
            }

            m_view.Recheck();
        }


        /// <summary>
        /// Rechecks the view, then copies polarity and source energy when the parent is an
        /// NlTriggerFullscan; under any other parent, or with none, those values stay as they are.
        /// </summary>
        private void Parent_ContentChanged()
        {
            if (InDeserialization)
            {
                return;
            }

            if (m_view != null)
            {
                m_view.Recheck();
            }

            NlTriggerFullscan parent = Parent as NlTriggerFullscan;
            if (parent != null)
            {
                Polarity = parent.Polarity;
                SourceEnergy = parent.SourceEnergy;
            }
        }


        private void Parent_ContentChanged(object sender, EventArgs e)
        {
            Parent_ContentChanged();
        }
        #endregion

        #region Serialization
        protected override string XmlName
        {
            get
            {
                // The element name written for this action; NlTriggerMsMs2 uses "NlTriggerMsMs.2"
                // for the older form it reads.
                return "NlTriggerMsMs.4";
            }
        }
        #endregion

        #region Views
        #region GUI
        public override IPrometheusActionView CoreView
        {
            get
            {
                return m_view;
            }
        }
        #endregion

        protected override bool InheritParentsMasterId
        {
            get
            {
                // The dd master ID is not taken over automatically; SerializationPrepare sets it
                // from the parent instead.
                return false;
            }
        }


        /// <summary>
        /// Gets the elements which are required for proper function.
        /// </summary>
        /// <value>The required elements.</value>
        public override PrometheusElements Check
        {
            get
            {
                // Not checking "NeutralLoss" as we might be really empty
                return Relevant & ~PrometheusElements.NeutralLoss;
            }
        }
        #endregion
        #region Limiter
        public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
        {
            base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
            // Only the first collision energy is checked: a first value of 8 adds
            // "LabileCompounds", while 35 or an empty list adds nothing.
            if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10)
            {
                requiredFeatures.Add("LabileCompounds");
            }
        }
        #endregion

        #region Copy-constructor
        protected override PrometheusAction CreateNewInstance()
        {
            return new NlTriggerMsMs(this.Toolbox, this.InstrumentValues);
        }
        #endregion

        #region Expandable
        /// <summary>
        /// Returns true if the action can be collapsed.
        /// </summary>
        /// <returns></returns>
        public override bool CanCollapse()
        {
            // The component can be collapsed but never expanded, and the Accepts methods below
            // take no children, so it stays a leaf under its full scan parent.
            return true;
        }


        /// <summary>
        /// Returns true if the action can be expanded.
        /// </summary>
        /// <returns></returns>
        public override bool CanExpand()
        {
            return false;
        }
        #endregion

        #region Links
        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }


        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }

            // A full scan trigger is the only parent this component can link to; null and every
            // other action type are refused.
            if (parentCandidate is NlTriggerFullscan)
            {
                return true;
            }

            return false;
        }


        public override bool Accepts(INode orphan)
        {
            return false;
        }


        public override IAction Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                // The handler is removed from the old parent before the base setter swaps the
                // parent, so events from a former parent no longer reach this component.
                if (this.Parent != null)
                {
                    this.Parent.ContentChanged -= this.Parent_ContentChanged;
                }

                base.Parent = value;
                if (this.Parent != null)
                {
                    this.Parent.ContentChanged += this.Parent_ContentChanged;

                    // Syncs at once so a newly attached component takes the parent's polarity and
                    // source energy without waiting for a change event; setting null only
                    // unsubscribes.
                    Parent_ContentChanged();
                }

            }
        }
        #endregion

        #region Size, icon and painting
        public override void Layout(IPosition upperLeft)
        {
            // Every bound is set to the same range from -1 to 0, whatever upperLeft is, and the
            // paint methods below are empty, so this component draws nothing of its own.
            IRange zero = base.Toolbox.CreateRange(-1, 0);

            CoreBounds.RangeX = zero;
            CoreBounds.RangeY = zero;

            Bounds.RangeX = zero;
            Bounds.RangeY = zero;
        }


        public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
        {
        }


        public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
        {
        }


        public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
        {
        }
        #endregion

        #region Toolbox interface
        public override void New()
        {
            // All defaults are set inside one delayed update, and ResetModified at the end keeps
            // these defaults from counting as user edits.
            using (GetDelayedUpdate())
            {
                base.New();

                HcdEnergies = new CollisionEnergies((IInstrumentValues)InstrumentValues, new[] { DefaultNce });

                // The default resolution is picked to be one of the choices offered by the grid
                // property that HasD20 makes visible: 60000 from the D20 list, 35000 from the
                // other.
                if (HasD20)
                {
                    Resolution = 60000;
                }
                else
                {
                    Resolution = 35000;
                }
                AgcTarget = 200000;
                MaxInjectTime = 100;

                NeutralLoss = 1;

                // Start gets the instrument's placeholder width and End the default isolation
                // width; the report treats End as the isolation window.
                IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
                IsolationRange.End = InstrumentValues.IsolationWidthDefault;
                ResetModified();
            }
        }


        public override string PublicName
        {
            get
            {
                return "Full MS / AIF / NL dd-MS² MS² component";
            }
        }
        #endregion
        #region Serialization
        /// <summary>
        /// This method prepares all elements for serialization:
        /// Assigns reference IDs; sets strings.
        /// </summary>
        /// <param name="counter">A counter which assigns consecutive IDs.</param>
        public override void SerializationPrepare(ICounter counter)
        {
            base.SerializationPrepare(counter);

            // Under a full scan trigger the dd master ID becomes the trigger's master ID, and the
            // compare ID becomes the AIF part's master ID when an AIF exists; otherwise the
            // compare ID keeps its value.
            NlTriggerFullscan trigger = Parent as NlTriggerFullscan;
            if (trigger != null)
            {
                DdMasterId = trigger.MasterId;
                NlTriggerAif aif = trigger.Aif;
                if (aif != null)
                {
                    DdCompareId = aif.MasterId;
                }
            }
        }


        /// <summary>
        /// Deserializes all values.
        /// </summary>
        /// <param name="values">Storage holding all values as pure strings.</param>
        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Only the upper isolation value, "Isolation_high", is read from storage, in m/z
            // units; Start is always reset to the instrument's placeholder width.
            IsolationRange.Start = InstrumentValues.IsolationWidthDummy;

            ISerializationAttributes attribs;
            IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attribs, UnitsMz);
        }


        /// <summary>
        /// Called when the deserialization is finished so that all recent changes are reflected.
        /// </summary>
        /// <returns>true if the controler supports delayed updates.</returns>
        public override bool FinishDeserialization()
        {
            base.FinishDeserialization();

            // Handlers skip their work during deserialization, so the view recheck and the parent
            // sync are run once here.
            Parent_ContentChanged();

            return true;
        }
        #endregion
    }
}
