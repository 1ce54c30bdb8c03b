/*
 * Defines a canned TMT full-scan experiment node for a method tree. The constructor fixes which
 * elements are relevant, builds the view and subscribes to mass-range changes so the isolation
 * range follows the mass range. Extra scan ranges are compound children created through the
 * overridable CreateComponent and linked through the toolbox. At most one regular child is
 * accepted, and it must be a Tmt_MsMs, whose settings decide the letterbox flag and the icon.
 * Dispose removes the handler and releases the lazily cached images before the base cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TMT
{
    internal class Tmt_Fullscan : CannedExperiment
    {
        #region Class Data Items...

        /// <summary>
        /// Created once in the constructor and handed out by CoreView.
        /// </summary>
        private Tmt_FullscanView m_view;

        internal const string ExperimentName = "TMT";
        internal const string Templates = "General";

        /// <summary>
        /// Both images are loaded on first use by the Image getter and released in Dispose.
        /// </summary>
        private Image m_standardImage;
        private Image m_multipleInstancesImage;

        #endregion

        #region Construction...

        internal Tmt_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues, null)
        {
            // Check reports this same set without MasterId.
            this.Relevant = PrometheusElements.MasterId |
                PrometheusElements.Runtime |
                PrometheusElements.MassRange |
                PrometheusElements.IsolationRange |
                PrometheusElements.Resolution |
                PrometheusElements.AgcTarget |
                PrometheusElements.MaxInjectTime |
                PrometheusElements.HcdEnergy |
                PrometheusElements.SourceEnergy |
                PrometheusElements.Polarity |
                PrometheusElements.Microscans |
                PrometheusElements.SpectrumDataType |
                PrometheusElements.ChargeDetectionAlgorithm;

            m_view = new Tmt_FullscanView(this);

            // Removed again in Dispose so the mass range does not keep calling into a disposed
            // object.
            this.MassRange.Changed += MassRange_Changed;
        }

        internal Tmt_Fullscan(Tmt_Fullscan source)
            : this(source.Toolbox, source.InstrumentValues)
        {
            // Compares runtime types, so the source must differ in type from the object being
            // built; with the same type, the exception is thrown before any data is copied.
            if (source.GetType() == this.GetType())
            {
                throw new ArgumentException("Parameter must be of a derived class type.", "source");
            }

            // Data is copied first and the Guid afterwards, so the new object takes over the
            // source's identity; the source is then disposed and must not be used by the caller.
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
                    // Each cleanup step has its own try/catch so a failure in one does not skip
                    // the others or the base call.
                    this.MassRange.Changed -= MassRange_Changed;
                }
                catch
                { }

                Image image;
                try
                {
                    // The field is cleared before disposal, so a later Image read reloads the
                    // resource instead of returning a disposed image.
                    image = m_standardImage;
                    m_standardImage = null;
                    if (image != null)
                    {
                        image.Dispose();
                    }
                }
                catch
                { }

                try
                {
                    image = m_multipleInstancesImage;
                    m_multipleInstancesImage = null;
                    if (image != null)
                    {
                        image.Dispose();
                    }
                }
                catch
                { }
            }
            base.Dispose(disposeEvenManagedStuff);
        }

        /// <summary>
        /// Every mass-range change is copied onto the isolation range, replacing any separate
        /// isolation setting.
        /// </summary>
        private void MassRange_Changed(object sender, EventArgs e)
        {
            this.IsolationRange.Set(this.MassRange);
        }

        /// <summary>
        /// Override point that lets derived types add their own component type as a scan range.
        /// </summary>
        protected virtual Tmt_FullscanComponent CreateComponent()
        {
            return new Tmt_FullscanComponent(this.Toolbox, this.InstrumentValues);
        }

        #endregion

        #region Children...

        /// <summary>
        /// Negative counts clamp to zero. Surplus children are destroyed from the end downward, and
        /// the missing ones are added with this node's relevant data copied in. For example, 3
        /// existing and a count of 1 destroys indices 2 and 1 and adds none, while 1 existing and a
        /// count of 3 adds two. The content-changed event fires even when the count is unchanged.
        /// </summary>
        internal void SetCompoundChildren(int count)
        {
            count = Math.Max(count, 0);

            int existingCount = this.CompoundChildren.Count;
            for (int index = existingCount-1; index >= count; index--)
            {
                this.Toolbox.Destroy(this.CompoundChildren[index]);
            }

            bool added = false;
            for (int index = existingCount; index < count; index++)
            {
                added = true;
                Tmt_FullscanComponent component = this.CreateComponent();
                this.CopyRelevantData(component);
                this.Toolbox.EstablishLink(this, component, true);
            }

            this.FireContentChanged();
            // The flag is true only if at least one component was created.
            this.Toolbox.SelectionUpdated(added);
        }

        /// <summary>
        /// The cast would throw if a non-Tmt_MsMs child were ever present; Accepts admits only that
        /// type, and only as the single child.
        /// </summary>
        internal Tmt_MsMs MsMs
        {
            get 
            {
                if (this.Children.Count == 0)
                {
                    return null;
                }

                return (Tmt_MsMs)this.Children[0];
            }
        }

        #endregion

        #region Overridden properties and methods ...

        public override bool IsUsingLetterbox
        {
            get
            {
                Tmt_MsMs msMs = this.MsMs;
                // Any MS/MS charge-state setting other than All turns the letterbox on.
                if ((msMs != null) && (msMs.MultipleChargeStates != MultipleChargeStatesType.All))
                {
                    return true;
                }

                return base.IsUsingLetterbox;
            }
        }

        public override Image Image
        {
            get
            {
                // if there is more than 1 HCD, use the special image
                Tmt_MsMs msms = this.MsMs;
                // For example, MsxCount 2 with Loop_Count 1 gives 2 and selects the
                // multiple-instances image, while 1 by 1 keeps the standard one.
                if ((msms != null) && ((msms.MsxCount * msms.Loop_Count) > 1))
                {
                    if (m_multipleInstancesImage == null)
                    {
                        m_multipleInstancesImage = Brimerel.Prometheus.Resources.MethodTmts;
                    }
                    return m_multipleInstancesImage;
                }

                if (m_standardImage == null)
                {
                    m_standardImage = Brimerel.Prometheus.Resources.MethodTmt;
                }

                return m_standardImage;
            }
        }

        protected override string XmlName
        {
            get { return "Tmt.1"; }
        }

        public override IPrometheusActionView CoreView
        {
            get
            {
                return m_view;
            }
        }

        /// <summary>
        /// This node keeps its own master id instead of taking the parent's.
        /// </summary>
        protected override bool InheritParentsMasterId
        {
            get
            {
                return false;
            }
        }

        public override PrometheusElements Check
        {
            get
            {
                return this.Relevant & ~(
                    PrometheusElements.MasterId |
                    PrometheusElements.None);
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new Tmt_Fullscan(this.Toolbox, this.InstrumentValues);
        }

        public override bool CanCollapse()
        {
            return true;
        }

        public override bool CanExpand()
        {
            return false;
        }

        /// <summary>
        /// Only full-scan components may join this node's compound group.
        /// </summary>
        public override bool AcceptsInCompound(IAction orphan)
        {
            if (orphan == null)
            {
                return false;
            }

            if (orphan is Tmt_FullscanComponent)
            {
                return true;
            }
            
            return false;
        }

        public override bool CanLinkTo(IAction parentCandidate)
        {
            return base.CanLinkTo(parentCandidate);
        }

        public override bool Accepts(INode orphan)
        {
            if (orphan == null)
            {
                return false;
            }

            // Limits the node to a single regular child.
            if (this.Children.Count > 0)
            {
                // already have one...
                return false;
            }

            if (orphan is Tmt_MsMs)
            {
                return true;
            }

            return false;
        }

        public override void New()
        {
            // Batches the updates for all the default assignments below.
            using (this.GetDelayedUpdate())
            {
                base.New();

                // A single collision energy, left at the decimal default of zero.
                this.HcdEnergies = new CollisionEnergies(this.InstrumentValues, new decimal[1]);
                this.AgcTarget = 3000000;
                this.MaxInjectTime = 50m;
                this.MassRange.Set(350m, 1500m);
                // Set directly as well, so the isolation range matches the default mass range of
                // 350 to 1500.
                this.IsolationRange.Set(this.MassRange);
                this.ChargeDetectionAlgorithm = ChargeDetectionAlgorithmType.Classic;

                // Clears the modified state so the defaults do not count as user edits.
                this.ResetModified();
            }
        }
        #endregion

        public override string PublicName { get { return ExperimentName; } }

        #region Descriptive ...

        /// <summary>
        /// The simple and full descriptions are built the same way, and other description types go
        /// to the base class.
        /// </summary>
        public override string Get(DescriptionType description)
        {
            StringBuilder sb = new StringBuilder();

            switch (description)
            {
                case DescriptionType.Description:
                    return ExperimentName;

                case DescriptionType.SimpleDescription:
                    {
                        sb.Append(ExperimentName);

                        int count = this.CompoundChildren.Count;
                        if (count > 0)
                        {
                            // The node counts as one range itself, so two components give "TMT in
                            // 3 scan ranges", and with none only "TMT" is returned.
                            sb.AppendFormat(" in {0} scan ranges", count + 1);
                        }

                        return sb.ToString();
                    }

                case DescriptionType.FullDescription:
                    {
                        sb.Append(ExperimentName);

                        int count = this.CompoundChildren.Count;
                        if (count > 0)
                        {
                            sb.AppendFormat(" in {0} scan ranges", count + 1);
                        }

                        return sb.ToString();
                    }

                default:
                    return base.Get(description);
            }
        }

        #endregion

    }
}
