using System;
using r = Brimerel.Prometheus.Resources;
using g = Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.AIF
{
    /// <summary>Full Scan - AIF</summary>
    internal class PlainAif : CannedExperiment
    {
        internal const string ExperimentName = "AIF";
        internal const string Templates = "General";

        internal const decimal DefaultNce = 35M;

        PlainAifView m_view;

        internal PlainAif(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues, r.MethodAif)
        {
            // Relevant lists every element this experiment owns; derived classes remove entries
            // from it, as PlainAif1 does for the data type.
            Relevant =
                PrometheusElements.Polarity |
                PrometheusElements.Microscans |
                PrometheusElements.SourceEnergy |
                PrometheusElements.AgcTarget |
                PrometheusElements.SteppedCollisionEnergy |
                PrometheusElements.IsolationRange |
                PrometheusElements.DefaultChargeState |
                PrometheusElements.MassRange |
                PrometheusElements.HcdEnergy |
                PrometheusElements.Runtime |
                PrometheusElements.Resolution |
                PrometheusElements.MaxInjectTime |
                PrometheusElements.SpectrumDataType;

            // The view must exist before the event hookup and any use of CoreView; the handler
            // keeps the isolation range in step with every later mass range edit.
            this.m_view = new PlainAifView(this);
            ((IChanged)this.MassRange).Changed += MassRange_Changed;
        }

        /// <summary>
        /// Converts a base instance into a derived type. The source's settings and Guid move to the
        /// new object, and the source is then disposed, so callers must stop using it.
        /// </summary>
        internal PlainAif(PlainAif source) : this(source.Toolbox, source.InstrumentValues)
        {
            // A same-type source is rejected; only a derived instance may take over a plain one.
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
                // Unhooking is best effort; any error here must not stop the base class from
                // disposing.
                try
                {
                    ((IChanged)this.MassRange).Changed -= MassRange_Changed;
                }
                catch
                {
                }
            }
            base.Dispose(disposeEvenManagedStuff);
        }

        void MassRange_Changed(object sender, EventArgs e)
        {
            this.IsolationRange.Set(this.MassRange);
        }

        /// <summary>
        /// Gets the name of the XML element.
        /// </summary>
        /// <value>The name of the XML element.</value>
        protected override string XmlName
        {
            get
            {
                // This element name is written to method files; changing it affects reading
                // methods already saved.
                return "PlainAif.4";
            }
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public override g.IPrometheusActionView CoreView
        {
            get
            {
                return this.m_view;
            }
        }

        protected override bool InheritParentsMasterId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the check clearance set.
        /// </summary>
        /// <value>The check.</value>
        public override PrometheusElements Check
        {
            get
            {
                // Collision energy is kept out of the check set, though it stays relevant for
                // reporting.
                return this.Relevant & ~PrometheusElements.HcdEnergy;
            }
        }


        public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
        {
            base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);

            // An energy below 10 on the first step needs labile compound support, which matches
            // the low-absolute converter in the view.
            if (this.HcdEnergies.Count > 0 && this.HcdEnergies[0] < 10m)
            {
                requiredFeatures.Add("LabileCompounds");
            }

        }

        /// <summary>Creates a new instance of this class.</summary>
        /// <returns>A instance of this class.</returns>
        protected override PrometheusAction CreateNewInstance()
        {
            return new PlainAif(this.Toolbox, this.InstrumentValues);
        }

        /// <summary>
        /// Indicates whether the children of this element can be hidden - that is, whether they can be collapsed.
        /// </summary>
        /// <returns>True if the element can be collapsed, false otherwise.</returns>
        public override bool CanCollapse()
        {
            return true;
        }
         
        /// <summary>
        /// Indicates whether a node can be unfolded e.g. containing a subtree which is hidden - that is, whether it can be expanded.
        /// </summary>
        /// <returns>True if the element can be expanded, false otherwise.</returns>
        public override bool CanExpand()
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this action accepts an orphan action to be located within itself.
        /// </summary>
        /// <param name="orphan">The newcomer.</param>
        /// <returns><c>true</c> if this instance will accept orphan; otherwise, <c>false</c>.</returns>
        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this action can link to its parent candidate .
        /// </summary>
        /// <param name="parentCandidate">The parent candidate.</param>
        /// <returns><c>true</c> if this instance will dock to some other action in the argument; otherwise, <c>false</c>.</returns>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            return base.CanLinkTo(parentCandidate);
        }

        /// <summary>
        /// Gets a value indicating whether this instance will accept a node as child.
        /// </summary>
        /// <param name="orphan">The orphan node.</param>
        /// <returns><c>true</c> if this instance will accept; otherwise, <c>false</c>.</returns>
        public override bool Accepts(INode orphan)
        {
            return false;
        }

        /// <summary>
        /// Returns this experiment to its default appearance.
        /// </summary>
        public override void New()
        {
            // Batches the changes below into one update, then ResetModified makes the defaults
            // count as unmodified.
            using (GetDelayedUpdate())
            {
                base.New();

                this.HcdEnergies = new CollisionEnergies(this.InstrumentValues, new decimal[] 
                { 
                    DefaultNce 
                });
                this.AgcTarget = 3000000;
                this.MassRange.Set(80, 1200);
                // Set explicitly because the Changed handler may not fire while the update is
                // delayed.
                this.IsolationRange.Set(this.MassRange);
                this.DefaultChargeState = 1;

                this.ResetModified();
            }
        }

        public override string PublicName
        {
            get { return ExperimentName; }
        }

        /// <summary>Get a human readable description.</summary>
        /// <param name="description">A type argument indicating what to describe.</param>
        /// <returns>A description text for the element.</returns>
        public override string Get(DescriptionType description)
        {
            switch (description)
            {
                case DescriptionType.ToolTip:
                case DescriptionType.Custom:
                    return "All Ion Fragmentation of whole scan range";
            }
            return base.Get(description);
        }
    }
}
