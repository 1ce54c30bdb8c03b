/*
 * Models the MS/MS confirmation step that hangs under a QuantSim_Fullscan. It keeps its view
 * rechecked and forwards its own content changes to the parent. It copies polarity and in-source
 * energy from the parent whenever the parent changes. When its parent fullscan sits under another
 * QuantSim_Fullscan, it links to that grandparent's MS/MS as a clone source. It then copies the
 * source's settings with the opposite polarity, stops following the parent, and is destroyed when
 * the source is disposed. Special sentinel values below the instrument minimums are mapped to -1
 * to mean auto or off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Link.Data;


namespace Brimerel.MethodEditor.Deukalion.Quant.Sim
{
    internal class QuantSim_MsMs : DeukalionAction
    {
        /// <summary>
        /// Created in the constructor and returned by CoreView.
        /// </summary>
        private QuantSim_MsMsView m_view;

        /// <summary>
        /// The grandparent's MS/MS whose settings this one copies. When it is not null, changes
        /// from the parent are ignored.
        /// </summary>
        private QuantSim_MsMs m_cloneSource;



        internal QuantSim_MsMs(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            Relevant = PrometheusElements.Resolution | PrometheusElements.IsolationRange
                | PrometheusElements.IsolationOffset | PrometheusElements.HcdEnergy | PrometheusElements.SteppedCollisionEnergy
                | PrometheusElements.DdFirstMass | PrometheusElements.DefaultChargeState
                | PrometheusElements.AgcTarget | PrometheusElements.MaxInjectTime
                | PrometheusElements.Loop_Count | PrometheusElements.UnderfillRatio
                | PrometheusElements.LcHoldoff | PrometheusElements.DynamicExclusion
                | PrometheusElements.SpectrumDataType | PrometheusElements.DdMasterId;

            // The view is built after Relevant is set and is rechecked at once, so initial values
            // start inside instrument limits.
            m_view = new QuantSim_MsMsView(this);
            m_view.Recheck();

            // Content changes here are forwarded to the parent, and isolation-range edits trigger
            // a recheck.
            this.ContentChanged +=
                new EventHandler(QuantFullMS_MsMs_ContentChanged);

            (this.IsolationRange as IChanged).Changed +=
                new EventHandler(Range_Changed);
        }


        /// <summary>
        /// Unlinks from the clone source first so the source's events no longer reach this object.
        /// Failures while unsubscribing are swallowed.
        /// </summary>
        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                UnlinkCloneSource();

                try
                {
                    this.ContentChanged -=
                        new EventHandler(QuantFullMS_MsMs_ContentChanged);

                    (this.IsolationRange as IChanged).Changed -=
                        new EventHandler(Range_Changed);
                }
                catch
                { }
            }

            base.Dispose(disposeEvenManagedStuff);
        }


        /// <summary>
        /// Skipped while deserializing; FinishDeserialization rechecks once loading is complete.
        /// </summary>
        private void Range_Changed(object sender, EventArgs e)
        {
            if (InDeserialization)
            {
                return;
            }

            m_view.Recheck();
        }


        /// <summary>
        /// The field is cleared before unsubscribing, so a reentrant call finds nothing to unlink.
        /// Unsubscribe errors are ignored.
        /// </summary>
        internal void UnlinkCloneSource()
        {
            if (m_cloneSource != null)
            {
                QuantSim_MsMs copySource = m_cloneSource;

                m_cloneSource = null;

                if (copySource != null)
                {
                    try
                    {
                        copySource.Disposing -= new EventHandler(CloneSource_Disposing);
                        copySource.ContentChanged -= new EventHandler(CloneSource_ContentChanged);
                    }
                    catch
                    { }
                }
            }
        }



        /// <summary>
        /// Walks from this action to its parent fullscan, then to that fullscan's parent fullscan,
        /// and takes its MsMs. Any earlier link is dropped first, so relinking never subscribes
        /// twice. After subscribing, it copies from the source at once.
        /// </summary>
        internal void LinkCloneSource()
        {
            UnlinkCloneSource();

            QuantSim_Fullscan fullscan = this.Parent as QuantSim_Fullscan;
            if (fullscan != null)
            {
                fullscan = fullscan.Parent as QuantSim_Fullscan;

                if (fullscan != null)
                {
                    QuantSim_MsMs masterMsMs = fullscan.MsMs;

                    // This object is itself the grandparent's MS/MS, so there is nothing to clone.
                    if (masterMsMs == this)
                    {
                        return;
                    }

                    // No link is made during deserialization; FinishDeserialization calls this
                    // again afterwards.
                    if ((masterMsMs != null) && (!InDeserialization))
                    {
                        masterMsMs.Disposing += new EventHandler(CloneSource_Disposing);
                        masterMsMs.ContentChanged += new EventHandler(CloneSource_ContentChanged);

                        m_cloneSource = masterMsMs;

                        CloneSource_ContentChanged(masterMsMs);
                    }
                }
            }
        }


        /// <summary>
        /// A clone does not outlive its source: the clone is unlinked and removed from the toolbox.
        /// </summary>
        private void CloneSource_Disposing(object sender, EventArgs e)
        {
            UnlinkCloneSource();

            Toolbox.Destroy(this);
        }


        /// <summary>
        /// Re-derives the current grandparent MS/MS on every call. If the sender is no longer that
        /// object, for example after the tree changed, the link is dropped and nothing is copied.
        /// </summary>
        private void CloneSource_ContentChanged(QuantSim_MsMs master)
        {
            QuantSim_MsMs master2 = null;
            {
                QuantSim_Fullscan p1 = this.Parent as QuantSim_Fullscan;
                if (p1 != null)
                {
                    p1 = p1.Parent as QuantSim_Fullscan;
                    if (p1 != null)
                    {
                        master2 = p1.MsMs;
                    }
                }
            }

            if ((master == null) || (master != master2))
            {
                UnlinkCloneSource();
                return;
            }

            // Copies every relevant element except Microscans and DdMasterId, so the clone keeps
            // its own master id.
            master.CopyRelevantData(this, Relevant & (~(PrometheusElements.Microscans | PrometheusElements.DdMasterId)));

            // force the inverse polarity of the master
            this.Polarity = master.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative :
                InstrumentPolarity.Positive;
        }


        private void CloneSource_ContentChanged(object sender, EventArgs e)
        {
            CloneSource_ContentChanged(sender as QuantSim_MsMs);
        }


        /// <summary>
        /// While cloning, the source owns the values, so parent changes would overwrite the copied
        /// settings and the inverted polarity. Otherwise the view is rechecked and the parent's
        /// polarity and in-source energy are adopted.
        /// </summary>
        private void Parent_ContentChanged()
        {
            if (InDeserialization || m_cloneSource != null)
            {
                return;
            }

            if (m_view != null)
            {
                m_view.Recheck();
            }

            QuantSim_Fullscan parent = this.Parent as QuantSim_Fullscan;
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


        private void QuantFullMS_MsMs_ContentChanged(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                Parent.FireContentChanged();
            }
        }



        /// <summary>
        /// The minimum lies one epsilon below the instrument's real minimum and acts as an "off"
        /// sentinel. The getter reports that sentinel as -1 on either end. For example, with a
        /// minimum of 5 and epsilon 0.1, a Start of 4.9 reads as -1.
        /// </summary>
        public override decimal LcHoldoffRangeMinimum { get { return InstrumentValues.LcHoldoffRangeMinimum - InstrumentValues.LcHoldoffRangeEpsilon; } }


        public override IRange LcHoldoff
        {
            get
            {
                IRange result = base.LcHoldoff;

                if (result.Start == LcHoldoffRangeMinimum)
                {
                    result.Start = decimal.MinusOne;
                }

                if (result.End == LcHoldoffRangeMinimum)
                {
                    result.End = decimal.MinusOne;
                }

                return result;
            }
        }


        /// <summary>
        /// One epsilon below the real minimum, so that value can represent "auto". The value itself
        /// is stored through MaxInjectTimeAuto.
        /// </summary>
        public override decimal MaxInjectTimeMinimum { get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; } }


        public override decimal MaxInjectTime
        {
            get
            {
                return MaxInjectTimeAuto;
            }

            set
            {
                MaxInjectTimeAuto = value;
            }
        }


        public override decimal UnderfillMinimum { get { return InstrumentValues.UnderfillMinimum - InstrumentValues.UnderfillEpsilon; } }


        public override decimal UnderfillRatio
        {
            get
            {
                return base.UnderfillRatio;
            }
            set
            {
                // Setting exactly the sentinel minimum stores -1; with a minimum of 0.5 and
                // epsilon 0.1, 0.4 is stored as -1.
                base.UnderfillRatio = value == UnderfillMinimum ? decimal.MinusOne : value;
            }
        }


        /// <summary>
        /// Applied by New; the fullscan view uses its own default on the parent.
        /// </summary>
        internal int DefaultAgcTarget { get { return 200000; } }


        internal decimal DefaultSteppedCollisionEnergy { get { return 50m; } }


        internal const decimal DefaultNce = 30m;



        protected override string XmlName
        {
            get { return "Quant.Sim.MsMs.1"; }
        }

        public override IPrometheusActionView CoreView
        {
            get { return m_view; }
        }

        protected override bool InheritParentsMasterId
        {
            get { return false; }
        }

        /// <summary>
        /// DdMasterId is excluded from checking because SerializationPrepare fills it from the
        /// parent rather than the user.
        /// </summary>
        public override PrometheusElements Check
        {
            get { return Relevant & (~PrometheusElements.DdMasterId); }
        }

        public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, 
            HashSet<string> errorCausingFeatures)
        {
            base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);

            // Only the first energy is tested: a value below 10 requires the LabileCompounds
            // feature. The defaults from New start at 15, so they do not trigger it.
            if ((HcdEnergies.Count > 0) && (HcdEnergies[0] < 10 * decimal.One))
            {
                requiredFeatures.Add("LabileCompounds");
            }
        }


        protected override PrometheusAction CreateNewInstance()
        {
            return new QuantSim_MsMs(Toolbox, InstrumentValues);
        }


        public override bool CanCollapse() { return true; }


        public override bool CanExpand() { return false; }


        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }


        public override IAction Parent
        {
            get
            {
                return base.Parent;
            }

            // Order matters. The old clone link and old parent subscription are dropped first. The
            // new parent is attached and synced, and only then is the new grandparent's MS/MS
            // linked. Its copied values therefore win over the parent sync.
            set
            {
                UnlinkCloneSource();

                if (Parent != null)
                {
                    Parent.ContentChanged -= new EventHandler(Parent_ContentChanged);
                }

                base.Parent = value;

                if (Parent != null)
                {
                    Parent.ContentChanged += new EventHandler(Parent_ContentChanged);

                    Parent_ContentChanged();
                }

                LinkCloneSource();
            }
        }


        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }

            // An exact type comparison, so a subclass of QuantSim_Fullscan is rejected.
            if (parentCandidate.GetType() == typeof(QuantSim_Fullscan))
            {
                return true;
            }

            return false;
        }


        public override bool Accepts(INode orphan)
        {
            return false;
        }


        /// <summary>
        /// Gives the node a fixed empty footprint from -1 to 0 on both axes; the paint methods
        /// below draw nothing.
        /// </summary>
        public override void Layout(IPosition upperLeft)
        {
            IRange range = Toolbox.CreateRange(decimal.MinusOne, decimal.Zero);

            CoreBounds.RangeX = range;
            CoreBounds.RangeY = range;
            Bounds.RangeX = range;
            Bounds.RangeY = range;
        }


        /// <summary>
        /// New defaults: 60000 on D20 and 35000 otherwise, each a value from the matching selection
        /// list in the fullscan view. -1 marks auto or off for injection time, underfill, exclusion
        /// and LC holdoff. ResetModified comes last, so the defaults do not count as user edits.
        /// </summary>
        public override void New()
        {
            using (GetDelayedUpdate())
            {
                base.New();

                if (HasD20)
                {
                    Resolution = 60000;
                }
                else
                {
                    Resolution = 35000;
                }

                AgcTarget = DefaultAgcTarget;
                HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[]
                {
                    15.0m
                    , 30m
                    , 45.0m
                });
                MaxInjectTime = decimal.MinusOne;
                Inclusion = 1;
                Loop_Count = 1;
                UnderfillRatio = decimal.MinusOne;
                DynamicExclusion = decimal.MinusOne;


                // Start holds a dummy width; only End carries the real isolation window, matching
                // DeserializeValues.
                IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
                IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;


                LcHoldoff.Start = decimal.MinusOne;
                LcHoldoff.End = decimal.MinusOne;
                MsxCount = 1;
                DefaultChargeState = 1;

                ResetModified();
            }
        }


        public override string PublicName { get { return "SIM MS² component"; } }


        public override void SerializationPrepare(ICounter counter)
        {
            base.SerializationPrepare(counter);

            QuantSim_Fullscan p = this.Parent as QuantSim_Fullscan;

            if (p != null)
            {
                // The master id always comes from the parent fullscan, since
                // InheritParentsMasterId is false.
                DdMasterId = p.MasterId;
            }
        }


        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // After the base load, Start is reset to the dummy width. End is read from
            // "Isolation_high" in m/z, replacing what the base read.
            IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
            
            ISerializationAttributes attrs;
            IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attrs, UnitsMz);
        }


        public override bool FinishDeserialization()
        {
            // The base runs first, then the parent sync and the clone link that were skipped
            // during loading. The method returns true whatever the base returned.
            base.FinishDeserialization();

            Parent_ContentChanged();

            LinkCloneSource();

            return true;
        }


        public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child,
            Region region, decimal scale)
        { }


        public override void PaintItem(Graphics g, IActivityNode node,
            Region region, decimal scale)
        {
        }


        public override void PaintIcon(Graphics g, IActivityNode node, IArea position,
            INodeVisualState state, decimal scale)
        {
        }
    }
}
