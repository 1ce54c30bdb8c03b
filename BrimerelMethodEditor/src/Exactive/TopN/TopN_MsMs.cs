/*
 * Defines the MS² child action that sits under a TopN_Fullscan. It can link only to such a parent
 * and, on every parent content change, copies the parent's polarity and source energy onto itself.
 * The Parent setter manages the change subscription, and deserialization suppresses syncing until
 * FinishDeserialization runs it once. TopN_MsMs1 and TopN_MsMs2 handle the XML names "TopN_MsMs.1"
 * and "TopN_MsMs.2" and narrow the relevant elements. After reading, they convert themselves into
 * a plain TopN_MsMs through the copy constructor. Layout collapses the bounds and every paint
 * method is empty, so the node draws nothing of its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Exactive.TopN
{
    public class TopN_MsMs : PrometheusAction
    {
        TopN_MsMsView m_view;

        protected internal TopN_MsMs(IToolbox toolbox, InstrumentValues instrumentValues)
            :base(toolbox, instrumentValues)
        {
            // The full set of elements this action carries. The subclass constructors clear flags
            // from it after this runs.
            Relevant = PrometheusElements.Runtime
                     | PrometheusElements.Resolution
                     | PrometheusElements.AgcTarget
                     | PrometheusElements.HcdEnergy
                     | PrometheusElements.SourceEnergy
                     | PrometheusElements.Polarity
                     | PrometheusElements.MaxInjectTime
                     | PrometheusElements.Microscans
                     | PrometheusElements.SteppedCollisionEnergy
                     | PrometheusElements.Loop_Count
                     | PrometheusElements.MsxCount
                     | PrometheusElements.UnderfillRatio
                     | PrometheusElements.IntensityThresholdMinimum
                     | PrometheusElements.IntensityThresholdMaximum
                     | PrometheusElements.IsotopicPattern
                     | PrometheusElements.Tags
                     | PrometheusElements.ProductIons
                     | PrometheusElements.Inclusion
                     | PrometheusElements.Exclusion
                     | PrometheusElements.ExcludeIsotopes
                     | PrometheusElements.DynamicExclusion
                     | PrometheusElements.ChargeExclusionMask
                     | PrometheusElements.LcHoldoff
                     | PrometheusElements.DdFirstMass
                     | PrometheusElements.PickOtherIfIdle
                     | PrometheusElements.RequirePeptideIsodistance
                     | PrometheusElements.DdMasterId
                     | PrometheusElements.MwInsteadOfMz
                     | PrometheusElements.SpectrumDataType
                     ;

            // The view is assigned before the sync call so Recheck can reach it. The null check in
            // Parent_ContentChanged covers calls that arrive earlier.
            m_view = new TopN_MsMsView(this);
            Parent_ContentChanged();
        }

        /// <summary>
        /// Converts an instance of a derived type into a plain TopN_MsMs. A TopN_MsMs source
        /// throws, because its type equals the new object's type, while a TopN_MsMs2 source passes.
        /// The state and Guid are copied over, and then the source is disposed.
        /// </summary>
        internal TopN_MsMs(TopN_MsMs source)
            : this(source.Toolbox, source.InstrumentValues)
        {
            if (source.GetType() == GetType())
            {
                throw new ArgumentException("Parameter must be of a derived class type.", "source");
            }
            source.CopyTo(this);
            Guid = source.Guid;
            source.Dispose();
        }

        void Parent_ContentChanged()
        {
            // Skipped while reading XML. FinishDeserialization calls it again once reading
            // completes.
            if (InDeserialization)
            {
                return;
            }
            if (m_view != null)
            {
                m_view.Recheck();
            }
            TopN_Fullscan parent = Parent as TopN_Fullscan;
            if (parent != null)
            {
                // Keeps the child's polarity and source energy equal to the parent's after every
                // change notification.
                Polarity = parent.Polarity;
                SourceEnergy = parent.SourceEnergy;
            }
        }

        void Parent_ContentChanged(object sender, EventArgs e)
        {
            Parent_ContentChanged();
        }

        /// <summary>
        /// This name sets the plain class apart from the ".1" and ".2" names read by the
        /// subclasses.
        /// </summary>
        protected override string XmlName
        {
            get { return "TopN_MsMs.3"; }
        }

        public override IPrometheusActionView CoreView
        {
            get { return m_view; }
        }

        protected override bool InheritParentsMasterId
        {
            get { return false; }
        }

        public override PrometheusElements Check
        {
            // The same elements as Relevant, with the Choose_MS1_Or_MS2 flag always cleared.
            get { return Relevant & ~PrometheusElements.Choose_MS1_Or_MS2; }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new TopN_MsMs(Toolbox, InstrumentValues);
        }

        public override bool CanCollapse()
        {
            return true;
        }

        public override bool CanExpand()
        {
            return false;
        }

        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        /// <summary>
        /// Only a TopN_Fullscan is accepted as a parent. A null candidate returns false.
        /// </summary>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }
            if (parentCandidate is TopN_Fullscan)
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
                // The handler is detached from the old parent before switching, so assigning the
                // same parent twice never leaves a duplicate subscription. The new parent is
                // synced at once.
                if (Parent != null)
                {
                    Parent.ContentChanged -= Parent_ContentChanged;
                }
                base.Parent = value;
                if (Parent != null)
                {
                    Parent.ContentChanged += Parent_ContentChanged;
                    Parent_ContentChanged();
                }
            }
        }

        public override void Layout(IPosition upperLeft)
        {
            // Both the core and outer bounds get the range -1 to 0 on each axis. The position
            // passed in is ignored.
            IRange factor = Toolbox.CreateRange(-1, 0);
            CoreBounds.RangeX = factor;
            CoreBounds.RangeY = factor;
            Bounds.RangeX = factor;
            Bounds.RangeY = factor;
        }

        public override void New()
        {
            // Defaults are applied inside a delayed update. ResetModified then clears the modified
            // state, so a new node does not count as edited.
            using (GetDelayedUpdate())
            {
                base.New();

                if (HasD20)
                {
                    // 60000 is used when HasD20 holds and 35000 otherwise.
                    Resolution = 60000;
                }
                else
                {
                    Resolution = 35000;
                }
                AgcTarget = 3000000;
                MaxInjectTime = 100;
                IntensityThresholdMinimum = 330000;

                UnderfillRatio = 0;
                Loop_Count = 5;
                ResetModified();
            }
        }

        public override string PublicName
        {
            get { return "Full MS / dd-AIF (TopN) MS² component"; }
        }

        public override void SerializationPrepare(ICounter counter)
        {
            // Before saving, DdMasterId is set from the parent's MasterId, since
            // InheritParentsMasterId is false.
            base.SerializationPrepare(counter);
            var parent = Parent as TopN_Fullscan;
            if (parent != null)
            {
                DdMasterId = parent.MasterId;
            }
        }

        public override bool FinishDeserialization()
        {
            // Syncs with the parent after the base finishes. It reports success in every case.
            base.FinishDeserialization();
            Parent_ContentChanged();
            return true;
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
    }

    /// <summary>
    /// Derives from TopN_MsMs2, so it drops both MwInsteadOfMz and IntensityThresholdMaximum. It
    /// also inherits that class's Deserialize conversion and New.
    /// </summary>
    class TopN_MsMs1 : TopN_MsMs2
    {
        internal TopN_MsMs1(IToolbox toolbox, InstrumentValues instrumentValues)
          : base(toolbox, instrumentValues)
        {
            Relevant &= ~PrometheusElements.IntensityThresholdMaximum;
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new TopN_MsMs1(Toolbox, InstrumentValues);
        }

        protected override string XmlName
        {
            get { return "TopN_MsMs.1"; }
        }
    }

    class TopN_MsMs2 : TopN_MsMs
    {
        internal TopN_MsMs2(IToolbox toolbox, InstrumentValues instrumentValues)
          : base(toolbox, instrumentValues)
        {
            Relevant &= ~PrometheusElements.MwInsteadOfMz;
        }

        /// <summary>
        /// The copy constructor disposes this instance, so callers must keep the returned TopN_MsMs
        /// rather than this object.
        /// </summary>
        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            FinishDeserialization();
            return new TopN_MsMs(this);
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new TopN_MsMs2(Toolbox, InstrumentValues);
        }

        public override void New()
        {
            base.New();

            // Replaces the 0 ratio set by base.New with one computed from the instrument's minimum
            // AGC target default and the current AgcTarget, which base.New sets to 3000000.
            UnderfillRatio = CalculateUnderfillRatioFromMinimumAgcTarget(InstrumentValues.MinimumAgcTargetDefault, AgcTarget);
        }

        protected override string XmlName
        {
            get { return "TopN_MsMs.2"; }
        }
    }
}
