/*
 * Defines the AIF fragmentation step that sits under a full MS / AIF scan, plus a variant that
 * drops the MS1/MS2 choice from its relevant settings. The step links only to an FsAifFullscan
 * parent and accepts no children of its own. Once a compound master is set, the step subscribes to
 * the master's ContentChanged event. On each change outside deserialization it rechecks its view
 * and copies polarity, in-source energy and isolation range from the FsAifFullscan parent.
 * FinishDeserialization runs the same sync once loading ends.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic.Reporter;


namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
    partial class FsAifFragmentation1 : FsAifFragmentation2
    {
        internal FsAifFragmentation1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
        {
            // Clears only the MS1/MS2 choice flag from whatever relevant set the base constructor
            // left, so that setting is neither checked nor reported for this variant.
            Relevant &= ~PrometheusElements.Choose_MS1_Or_MS2;
        }

        protected override PrometheusAction CreateNewInstance() {
            return new FsAifFragmentation1(Toolbox, InstrumentValues);
        }

        protected override string XmlName {
            get { return "FsAifFragmentation.1"; }
        }
    }

    partial class FsAifFragmentation : DeukalionAction
    {
        FsAifFragmentationView m_view;

        internal const decimal DefaultNce = 35;

        internal FsAifFragmentation(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
        {
            // Check returns this same set, so every flag listed here is also validated.
            Relevant = PrometheusElements.Runtime | PrometheusElements.Polarity | PrometheusElements.MassRange | PrometheusElements.Choose_MS1_Or_MS2 |
                PrometheusElements.IsolationRange | PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy |
                PrometheusElements.SteppedCollisionEnergy | PrometheusElements.SourceEnergy | PrometheusElements.MaxInjectTime |
                PrometheusElements.Microscans | PrometheusElements.DefaultChargeState | PrometheusElements.SpectrumDataType;
            // The view is created before the first sync below, because that sync calls Recheck on
            // it.
            m_view=new FsAifFragmentationView(this);
            CompoundMaster_ContentChanged();
        }

        internal FsAifFragmentation(FsAifFragmentation source) : this(source.Toolbox, source.InstrumentValues)
        {
            // GetType() here is the runtime type being built, so this throws whenever source and
            // the new object have the same type; only a differently typed object may be built from
            // source.
            if (source.GetType() == GetType())
            {
                throw new ArgumentException("Parameter must be of a derived class type.", "source");
            }
            source.CopyTo(this);
            // The Guid is copied after CopyTo so the new object keeps the source's identity.
            Guid = source.Guid;
        }

        #region AIF

        /// <summary>
        /// Returns early while deserializing, and FinishDeserialization calls this again once
        /// loading is complete. For a master that is not an FsAifFullscan the view is still
        /// rechecked, but nothing is copied.
        /// </summary>
        void CompoundMaster_ContentChanged()
        {
            if (InDeserialization)
            {
                return;
            }
            if(m_view!=null)
            {
                m_view.Recheck();
            }

            var parent = CompoundMaster as FsAifFullscan;
            if (parent != null) {
                Polarity = parent.Polarity;
                SourceEnergy=parent.SourceEnergy;
                IsolationRange.Set(parent.IsolationRange);
            }
        }

        #endregion

        #region implementation of IXmlObject

        protected override string XmlName
        {
            get { return "FsAifFragmentation.4"; }
        }

        public override IPrometheusActionView CoreView
        {
            get { return m_view; }
        }

        #endregion

        #region method extension

        protected override PrometheusAction CreateNewInstance() {
            return new FsAifFragmentation(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// The sync runs after the base has finished, and true is returned whatever the base
        /// result.
        /// </summary>
        public override bool FinishDeserialization()
        {
            base.FinishDeserialization();
            CompoundMaster_ContentChanged();
            return true;
        }

        protected override bool InheritParentsMasterId
        {
            get { return true; }
        }
        #endregion


        public override PrometheusElements Check { get { return Relevant; } }
        /// <summary>
        /// Only the first HCD energy is examined: with the default 35 nothing is added, with 8
        /// LabileCompounds becomes required, and an empty list adds nothing.
        /// </summary>
        public override void CollectedFeatureRequirements (HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
        {
            base.CollectedFeatureRequirements( requiredFeatures, errorCausingFeatures );

            /*HCD Energies with values below 10 NCE require to have the unlock for labile compounds installed in the instrument*/
            if( HcdEnergies.Count > 0 && HcdEnergies[0] < 10 )
            {
                requiredFeatures.Add( "LabileCompounds" );
            }
        }
    }


    partial class FsAifFragmentation : DeukalionAction
    {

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
        /// Only an FsAifFullscan can be the parent; null and every other action are rejected.
        /// </summary>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }
            if (parentCandidate is FsAifFullscan)
            {
                return true;
            }
            return false;
        }

        public override bool Accepts(INode orphan)
        {
            return false;
        }

        /// <summary>Gets or sets the node which is considered the compound master for this building block, that is the node where this building block's MS selctor settings are inherited from.</summary>
        public override ICompoundMaster CompoundMaster
        {
            get { return base.CompoundMaster; }
            // Detaches from the old master before replacing it, so that master's later changes no
            // longer overwrite this step. It then attaches to the new master and syncs at once
            // instead of waiting for its first change.
            set
            {
                if(CompoundMaster != null)
                {
                    CompoundMaster.ContentChanged -= CompoundMaster_ContentChanged;
                }
                base.CompoundMaster = value;
                if(CompoundMaster != null)
                {
                    CompoundMaster.ContentChanged += CompoundMaster_ContentChanged;
                    CompoundMaster_ContentChanged();
                }
            }
        }

        /// <summary>
        /// Adapts the event signature to the parameterless sync.
        /// </summary>
        private void CompoundMaster_ContentChanged(object sender, EventArgs e)
        {
            CompoundMaster_ContentChanged();
        }

        /// <summary>
        /// Inside a delayed update this sets one HCD energy of DefaultNce (35), an AGC target of
        /// 3e6, a scan range of 80 to 1200 with the isolation range copied from it, and charge
        /// state 1. ResetModified then makes these defaults count as unmodified.
        /// </summary>
        public override void New() {
            using(GetDelayedUpdate()) {
                base.New();
                HcdEnergies = new CollisionEnergies(InstrumentValues, new[] { DefaultNce });
                AgcTarget = 3000000;
                MassRange.Set((decimal)80,(decimal)1200);
                IsolationRange.Set(MassRange);
                DefaultChargeState = 1;
                ResetModified();
            }
        }
        
        public override string PublicName
        {
            get {
                return "Full MS / AIF AIF component";
            }
        }
    }
}
