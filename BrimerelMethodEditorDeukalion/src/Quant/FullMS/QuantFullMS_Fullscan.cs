/*
 * Defines a "Full MS" quantification experiment that can carry three kinds of dependants: an MS/MS
 * confirmation child, extra scan-range components held as compound children, and a polarity copy,
 * which is a child of the same type. A polarity copy links to its parent through LinkCloneSource,
 * which subscribes to the parent's ContentChanged and Disposing events. On each parent change the
 * copy takes the parent's relevant settings, component count and confirmation state, with the
 * opposite polarity, and it destroys itself when the parent is disposed. The experiment head and
 * its dependants share one view and a lazily created CycleTimeCalculator, whose updates refresh
 * NominalCycleTime. SummedCycleTime estimates the whole cycle from the head, its components, its
 * polarity switching and its children.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.Quant.FullMS
{
    [SingleInstanceExperiment()]
    internal class QuantFullMS_Fullscan: CannedExperiment, IGanttItem
    {
        /// <summary>
        /// Returned as PublicName and used as the first words of the Get descriptions.
        /// </summary>
        internal const string ExperimentName="Full MS";
        internal const string Templates="Quantification";

        /// <summary>
        /// Created once in the constructor; CoreView hands it out only for the head, or for a
        /// component or polarity copy of a head.
        /// </summary>
        private QuantFullMS_FullscanView m_view= null;

        internal QuantFullMS_Fullscan
        (
            Brimerel.MethodEditor.Link.Toolbox.IToolbox toolbox,
            Brimerel.MethodEditor.Generic.InstrumentValues instrumentValues
        )
        :base
        (
            toolbox,
            instrumentValues,
            null
        )
        {
            // Mask of settings that CopyRelevantData passes to new components and to the polarity
            // copy; Check reports the same mask without MasterId and HcdEnergy.
            Relevant=
                PrometheusElements.MasterId|
                PrometheusElements.Runtime|
                PrometheusElements.MassRange|
                PrometheusElements.IsolationRange|
                PrometheusElements.Resolution|
                PrometheusElements.AgcTarget|
                PrometheusElements.HcdEnergy|
                PrometheusElements.SourceEnergy|
                PrometheusElements.Polarity|
                PrometheusElements.MaxInjectTime|
                PrometheusElements.Microscans|
                PrometheusElements.SpectrumDataType
                ;

            // Stays null until LinkCloneSource finds a parent of this type.
            CloneSource= null;
            m_view= new QuantFullMS_FullscanView(this);

            // Keeps IsolationRange equal to MassRange after every change; Dispose removes this
            // handler.
            MassRange.Changed+= MassRange_Changed;
        }

        /// <summary>
        /// Each managed cleanup step has its own try/catch, so a failure in one step does not skip
        /// the later steps or the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if(disposeEvenManagedStuff)
            {
                try{ MassRange.Changed-= MassRange_Changed; }catch{}

                // The calculator exists only if CoreView was read for a head-related instance.
                if(m_cycleTimeCalculator != null)
                {
                    try
                    {
                        m_cycleTimeCalculator.Changed-= CycleTimeCalculator_Changed;
                        m_cycleTimeCalculator.Dispose();
                    }
                    catch{}
                }

                // Removes this instance's handlers from the parent's Disposing and ContentChanged
                // events, and cascades to the MS/MS child and the components.
                UnlinkCloneSource();

                Image previousStandardImage;
                try
                {
                    // The field is cleared before Dispose is called on the old image, so the field
                    // never refers to a disposed image.
                    previousStandardImage= m_standardImage;
                    m_standardImage= null;
                    if(previousStandardImage != null)
                        previousStandardImage.Dispose();
                }
                catch{}

                Image previousConfirmationImage;
                try
                {
                    previousConfirmationImage= m_confirmationImage;
                    m_confirmationImage= null;
                    if(previousConfirmationImage != null)
                        previousConfirmationImage.Dispose();
                }
                catch{}
            }

            base.Dispose(disposeEvenManagedStuff);
        }


        public override object Clone()
        {
            // After the base copy, LinkCloneSource is run on this instance, not on the returned
            // clone.
            object r= base.Clone();
            LinkCloneSource();
            return r;
        }

		/// <summary>
		/// The parent experiment whose settings this instance mirrors as a polarity copy; null for
		/// a head.
		/// </summary>
		protected QuantFullMS_Fullscan CloneSource
		{
			get;
			set;
		}

        /// <summary>
        /// Unlinks the dependants first (the MS/MS child, then each compound child cast to
        /// QuantFullMS_FullscanComponent) and then this instance's own subscriptions; errors are
        /// swallowed so unlinking continues.
        /// </summary>
        protected virtual void UnlinkCloneSource()
        {
            QuantFullMS_MsMs msMs= MsMs;
            if(msMs != null)
            {
                try{ msMs.UnlinkCloneSource(); }catch{}
            }

            if(CompoundChildren != null)
            {
                foreach(IAction compoundChild in CompoundChildren)
                {
                    try{ ((QuantFullMS_FullscanComponent)compoundChild).UnlinkCloneSource(); }catch{}
                }
            }

            if(CloneSource != null)
            {
                // A local copy is taken so the handlers can be removed after the property is
                // already null.
                QuantFullMS_Fullscan previousCloneSource= CloneSource;
                CloneSource= null;
                if(previousCloneSource != null)
                {
                    try
                    {
                        previousCloneSource.Disposing-= CloneSource_Disposing;
                        previousCloneSource.ContentChanged-= CloneSource_ContentChanged;
                    }
                    catch{}
                }
            }
        }

        /// <summary>
        /// Unlinks first, so repeated calls never subscribe the same handlers twice.
        /// </summary>
        protected virtual void LinkCloneSource()
        {
            UnlinkCloneSource();

            QuantFullMS_Fullscan parentAsFullscan= Parent as QuantFullMS_Fullscan;
            // During deserialization no link is made; FinishDeserialization calls this method
            // again once loading is complete.
            if(parentAsFullscan != null && ! InDeserialization)
            {
                parentAsFullscan.Disposing+= CloneSource_Disposing;
                parentAsFullscan.ContentChanged+= CloneSource_ContentChanged;
                CloneSource= parentAsFullscan;

                QuantFullMS_MsMs msMs= MsMs;
                if(msMs != null)
                    msMs.LinkCloneSource();

                // Synchronises once at link time, so the copy matches the parent without waiting
                // for the next change.
                CloneSource_ContentChanged(parentAsFullscan);
            }

            // Components are relinked whether or not this instance has a parent of this type.
            if(CompoundChildren != null)
            {
                foreach(IAction compoundChild in CompoundChildren)
                {
                    ((QuantFullMS_FullscanComponent)compoundChild).LinkCloneSource();
                }
            }
        }


        /// <summary>
        /// When the master is disposed, the copy unlinks and removes itself, so a polarity copy
        /// never outlives its master.
        /// </summary>
        private void CloneSource_Disposing(object sender, EventArgs e)
        {
            UnlinkCloneSource();
            Toolbox.Destroy(this);
        }

        private void CloneSource_ContentChanged(QuantFullMS_Fullscan master)
        {
            // A sender that is no longer the parent, or is not of this type, is a stale
            // subscription, so the else branch unlinks.
            if(master != null && master == Parent)
            {
                    // MasterId is excluded so the polarity copy keeps its own identity while
                    // taking all other relevant settings from the master.
                    master.CopyRelevantData(this, Relevant &~ PrometheusElements.MasterId);
                    // Adds or removes components until the copy has as many scan ranges as the
                    // master.
                    SetCompoundChildren(master.CompoundChildren.Count);
                    // The setter creates or destroys the copy's MS/MS child to match the master.
                    MsMsConfirmation= master.MsMsConfirmation;
                    // The polarity is inverted: a Positive master gives a Negative copy, and any
                    // other master polarity gives Positive.
                    Polarity= (master.Polarity == InstrumentPolarity.Positive)?InstrumentPolarity.Negative:InstrumentPolarity.Positive;
            }
            else
            {
                UnlinkCloneSource();
            }
        }

        private void CloneSource_ContentChanged(object sender, EventArgs e)
        {
            // A sender that is not of this type becomes null and leads to unlinking.
            CloneSource_ContentChanged(sender as QuantFullMS_Fullscan);
        }

		private void MassRange_Changed(object sender, EventArgs e)
		{
			// For example, a mass range of 120–1000 gives an isolation range of 120–1000.
			IsolationRange.Set(MassRange);
		}

        /// <summary>
        /// Overridable factory used by SetCompoundChildren for each new scan-range component.
        /// </summary>
        protected virtual QuantFullMS_FullscanComponent CreateComponent()
        {
            return new QuantFullMS_FullscanComponent(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// Resizes the compound children to count, and clamps negative values to zero. For example,
        /// going from 3 to 1 destroys indices 2 then 1, and going from 1 to 3 adds two new
        /// components.
        /// </summary>
        internal void SetCompoundChildren(int count)
        {
            count= Math.Max(count, 0);
            int initialCount= CompoundChildren.Count;

            if(count != initialCount)
            {
                // Works downward from the last index, so the lower indices still to be visited are
                // not shifted.
                for(int ii= initialCount -1; ii >= count; ii--)
                {
                    Toolbox.Destroy(CompoundChildren[ii]);
                }

                bool selectionChanged= false;
                for(int ii= initialCount; ii < count; ii++)
                {
                    selectionChanged= true;
                    QuantFullMS_FullscanComponent newComponent= CreateComponent();
                    // A new component starts with this experiment's current relevant settings
                    // before it is linked.
                    CopyRelevantData(newComponent);
                    Toolbox.EstablishLink(this, newComponent, true);
                }

                // Fires only when the count actually changed; SelectionUpdated gets true only when
                // components were added.
                FireContentChanged();
                Toolbox.SelectionUpdated(selectionChanged);
            }
        }

        /// <summary>
        /// Returns the first child that can be cast to T, so a child of a derived type also
        /// matches; returns null when there is no such child or Children is null.
        /// </summary>
        private T GetChild<T>()
        where T : class, IAction
        {
            if(Children != null)
            {
                foreach(IAction child in Children)
                {
                    T t= child as T;
                    if(t != null)
                        return t;
                }
            }

            return default(T);
        }

        internal QuantFullMS_MsMs MsMs
        {
            get
            {
                return GetChild<QuantFullMS_MsMs>();
            }
        }

        internal QuantFullMS_Fullscan PolarityCopy
        {
            get
            {
                return GetChild<QuantFullMS_Fullscan>();
            }
        }

        /// <summary>
        /// True only for an instance of exactly this class (not a subclass) whose parent is not of
        /// this type; components and polarity copies are therefore never heads.
        /// </summary>
        internal bool IsExperimentHead
        {
            get
            {
                if(GetType() != typeof(QuantFullMS_Fullscan))
                    return false;

                if(Parent is QuantFullMS_Fullscan)
                    return false;

                return true;
            }
        }

        protected virtual QuantFullMS_MsMs CreateMsMs()
        {
            return new QuantFullMS_MsMs(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// Reports 1 when an MS/MS child exists and 0 otherwise.
        /// </summary>
        internal int MsMsConfirmation
        {
            get
            {
                if(MsMs != null)
                    return 1;
                else
                    return 0;
            }
            set
            {
                // Batches the child changes under one delayed update.
                using(GetDelayedUpdate())
                {
                    if(MsMsConfirmation != value)
                    {
                        // Zero destroys the MS/MS child; any other value creates and links a new
                        // one.
                        if(value == 0)
                        {
                            Toolbox.Destroy(MsMs);
                        }
                        else
                        {
                            QuantFullMS_MsMs newMsMs= CreateMsMs();
                            Toolbox.EstablishLink(this, newMsMs, false);

                            // When a polarity copy exists, the children are rearranged so that the
                            // copy comes after the new MS/MS child.
                            QuantFullMS_Fullscan polarityCopy= PolarityCopy;
                            if(polarityCopy != null)
                            {
                                int index= this.Children.IndexOf(polarityCopy);
                                if(index >= 0)
                                {
                                    // Lists every old index except the copy's, in order, and then
                                    // the copy's index; for example, three children with the copy
                                    // at index 1 give [0,2,1].
                                    int[] permutationToMove=new int[this.Children.Count];
                                    permutationToMove[permutationToMove.Length-1]= index;

                                    int jj=0;
                                    for(int ii=0; ii< permutationToMove.Length-1; ii++)
                                    {
                                        if(jj == index)
                                            jj++;
                                        permutationToMove[ii]= jj;
                                        jj++;
                                    }

                                    this.Children.Rearrange(permutationToMove);
                                }
                            }
                        }

                        Toolbox.SelectionUpdated(true);
                    }
                }
            }
        }

        /// <summary>
        /// Same 0/1 test as MsMsConfirmation, but run over ChildrenBackup instead of the live
        /// children.
        /// </summary>
        internal int MsMsConfirmationBackup
        {
            get
            {
                foreach(IAction child in ChildrenBackup)
                {
                    if(child is QuantFullMS_MsMs)
                        return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Applied by New as the initial AGC target.
        /// </summary>
        internal int DefaultAgcTarget
        {
            get
            {
                return 1000000;
            }
        }

        public override decimal MaxInjectTimeMinimum
        {
            get
            {
                // The instrument epsilon is subtracted from the instrument minimum; for example, a
                // minimum of 1 and an epsilon of 0.01 give 0.99.
                return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon;
            }
        }

        public override decimal MaxInjectTime
        {
            get
            {
                // Reads and writes go through MaxInjectTimeAuto.
                return MaxInjectTimeAuto;
            }
            set
            {
                MaxInjectTimeAuto= value;
            }
        }

        private void CycleTimeCalculator_Changed(object sender, System.EventArgs e)
        {
            CycleTimeCalculator_Changed();
        }

        private void CycleTimeCalculator_Changed()
        {
            // A zero cycle time is shown as a dash, not as a zero rate.
            if(m_cycleTimeCalculator.CycleTime == 0m)
            {
                NominalCycleTime= "―";
            }
            else
            {
                // For example, CycleTime 250, CycleRate 4 and ReferenceRT 1.5 give "250ms(4.0Hz) @
                // 1.50min", using the current culture's number format.
                NominalCycleTime= String.Format(NumberFormatInfo.CurrentInfo, "{0:F0}ms({1:F1}Hz) @ {2:F2}min",
                    m_cycleTimeCalculator.CycleTime,
                    m_cycleTimeCalculator.CycleRate,
                    m_cycleTimeCalculator.ReferenceRT);
            }

            // Called with false, so the displayed cycle time is refreshed for the current
            // selection.
            Toolbox.SelectionUpdated(false);
        }

        public string NominalCycleTime
        {
            get;
            private set;
        }
        /// <summary>
        /// Created lazily by CoreView, which subscribes to its Changed event; Dispose unsubscribes
        /// and disposes it.
        /// </summary>
        internal CycleTimeCalculator m_cycleTimeCalculator;

        /// <summary>
        /// Checks in order: a child of this type is NegativeSlave, an owner of a polarity copy is
        /// PositiveMaster, and a compound component takes its master's state; anything else falls
        /// back to the base state.
        /// </summary>
        public override PolarityState PolarityState
        {
            get
            {
                QuantFullMS_Fullscan parentAsFullscan= Parent as QuantFullMS_Fullscan;
                if(parentAsFullscan != null)
                {
                    return PolarityState.NegativeSlave;
                }

                if(PolarityCopy != null)
                {
                    return PolarityState.PositiveMaster;
                }

                parentAsFullscan= CompoundMaster as QuantFullMS_Fullscan;
                if(CompoundMaster != null)
                {
                    return parentAsFullscan.PolarityState;
                }

                return base.PolarityState;
            }
            set
            {
                // Ignored on polarity copies, whose state follows their parent.
                if(! (Parent is QuantFullMS_Fullscan))
                {
                    if(value == PolarityState)
                        return;
                    switch(value)
                    {
                        case PolarityState.Positive:
                        case PolarityState.Negative:
                            // A switch between plain Positive and Negative only changes the base
                            // state; a switch away from PositiveMaster falls through to the code
                            // that removes the copy.
                            PolarityState currentState= PolarityState;

                            if(currentState == PolarityState.Positive || currentState == PolarityState.Negative)
                            {
                                base.PolarityState= value;
                                return;
                            }
                            break;
                        case PolarityState.NegativeSlave:
                            return;
                    }
                    if(PolarityState == PolarityState.NegativeSlave)
                        return;
                    // Switching off destroys the copy and applies the value. Switching on sets
                    // this instance Positive and links a new copy, and that copy's first sync
                    // makes it Negative.
                    using(GetDelayedUpdate())
                    {
                        if(PolarityCopy != null)
                        {
                            Toolbox.Destroy(PolarityCopy);
                            base.PolarityState= value;
                        }
                        else
                        {
                            base.PolarityState= PolarityState.Positive;
                            PrometheusAction polarityCopy= CreateNewInstance();
                            Toolbox.EstablishLink(this, polarityCopy, false);
                        }
                    }
                }
            }
        }

        public override PolaritySwitching PolaritySwitching
        {
			get
			{
				return PolarityHelper.AsSwitching(PolarityState);
			}
			set
			{
                // Only the experiment head maps switching modes onto PolarityState; any other
                // instance ignores the assignment.
                if(IsExperimentHead)
				{
	                switch(value)
	                {
	                    case PolaritySwitching.Positive:
	                        PolarityState= PolarityState.Positive;
	                        break;
	                    case PolaritySwitching.Negative:
	                        PolarityState= PolarityState.Negative;
	                        break;
	                    case PolaritySwitching.Switching:
	                        PolarityState= PolarityState.PositiveMaster;
	                        break;
	                }
				}
			}
        }

        /// <summary>
        /// Same priority as the PolarityState getter, but based on ChildrenBackup and
        /// PolarityBackup.
        /// </summary>
        public override PolaritySwitching PolaritySwitchingBackup
        {
            get
            {
                QuantFullMS_Fullscan parentAsFullscan= Parent as QuantFullMS_Fullscan;
                if(parentAsFullscan != null)
                {
                    return PolaritySwitching.Switching;
                }

                foreach(IAction child in ChildrenBackup)
                {
                    if(child is QuantFullMS_Fullscan)
                        return PolaritySwitching.Switching;
                }

                parentAsFullscan= CompoundMaster as QuantFullMS_Fullscan;
                if(CompoundMaster != null)
                {
                    return parentAsFullscan.PolaritySwitchingBackup;
                }

                return PolarityHelper.AsSwitching(PolarityBackup);
            }
        }

        /// <summary>
        /// Each image is loaded once on first use, then cached; the MS/MS child decides which of
        /// the two is returned.
        /// </summary>
        private Image m_standardImage= null;
        private Image m_confirmationImage= null;
        public override Image Image
        {
            get
            {
                if(MsMs != null)
                {
                    if(m_confirmationImage == null)
                    {
                        m_confirmationImage= Brimerel.Prometheus.Resources.MethodQuanFullMsConfirmation;
                    }

                    return m_confirmationImage;
                }
                else
                {
                    if(m_standardImage == null)
                    {
                        m_standardImage= Brimerel.Prometheus.Resources.MethodQuanFullMs;
                    }
                    return m_standardImage;
                }
            }
        }

        /// <summary>
        /// Any change to the children updates layout and fires ContentChanged, which also updates a
        /// linked polarity copy.
        /// </summary>
        protected override void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
        {
            FireLayoutNeeded();
            FireContentChanged();
        }

        protected override void CompoundChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
        {
            FireLayoutNeeded();
            FireContentChanged();
        }



    /*
    // XML
    */
        protected override string XmlName
        {
            get
            {
                return "Quant.FullMS.Fullscan.1";
            }
        }

    /*
    // views
    */
        public override global::Brimerel.MethodEditor.Generic.IPrometheusActionView CoreView
        {
            get
            {
                // The view is given to the head and to any component or polarity copy of a head;
                // every other instance gets null.
                if
                (
					IsExperimentHead
					||
						(
							CompoundMaster is QuantFullMS_Fullscan && ((QuantFullMS_Fullscan)CompoundMaster).IsExperimentHead
							||
							Parent is QuantFullMS_Fullscan && ((QuantFullMS_Fullscan)Parent).IsExperimentHead
						)
				)
                {
                    // The calculator is made once and filled at once, so NominalCycleTime is set
                    // before the view first shows it.
                    if(m_cycleTimeCalculator == null)
                    {
                        m_cycleTimeCalculator= new CycleTimeCalculator(Toolbox, this);
                        m_cycleTimeCalculator.Changed+= CycleTimeCalculator_Changed;
                        CycleTimeCalculator_Changed();
                    }

                    return m_view;
                }
                else
                {
                    return null;
                }
            }
        }

    /*
    // cloning
    */
        protected override bool InheritParentsMasterId
        {
            get
            {
                // A polarity copy keeps its own master id; CloneSource_ContentChanged leaves
                // MasterId out of the copy as well.
                return false;
            }
        }

    /*
    // power management
    */
        public override PrometheusElements Check
        {
            get
            {
                // MasterId and HcdEnergy are left out of the checked elements.
                return Relevant &~(PrometheusElements.MasterId|PrometheusElements.HcdEnergy);
            }
        }

    /*
    // object management
    */
        protected override PrometheusAction CreateNewInstance()
        {
            // Also used to create the polarity copy when switching is turned on.
            return new QuantFullMS_Fullscan(Toolbox, InstrumentValues);
        }

    /*
    // validation
    */
        public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
        {
            if((desired & Cfr21Entry.Type.Warning) != 0)
            {
                // A warning is added only when an MS/MS child exists and the method's inclusion
                // table has no data rows.
                ITableInclusion includeList= NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
                if(includeList != null && MsMs != null &&  includeList.DataRows < 1)
                {
                    // The entry name is the CFR name, ".General." and the name of the view's
                    // MsMsConfirmation item.
                    string name= Get(DescriptionType.CfrName) + ".General." + this.SummaryHelperInvariant.GetName(typeof(QuantFullMS_FullscanView), "MsMsConfirmation");
                    items.Add(new Cfr21Entry(Cfr21Entry.Type.Warning, "Inclusion list is empty", name));
                }
            }

            base.GetStorageState(desired, items, reset);
        }

        public override decimal SummedCycleTime(CycleTimeCalculator ctc)
        {
            // Starts from this scan's own cycle time; estimatedMaxEntries is the number of such
            // cycles in one expected peak width, for example ceil(6000 / 256) = 24.
            decimal result= ctc.DefaultCycleTime(this);

            int estimatedMaxEntries= Convert.ToInt32(Math.Ceiling(ctc.ExpectedLcPeakWidth / result));

            // The AGC pre-scan threshold is a tenth of the peak width, capped at 1000; for
            // example, a peak width of 6000 gives 600. The overhead is added when the AGC target
            // is above the limit or the scan time is above this threshold.
            decimal agcPreScanThreshold= Math.Min(ctc.ExpectedLcPeakWidth / 10m, 1000m);
            if(AgcTarget > ctc.CurrentCycleTimeInfo.AgcPreScanTargetLimit || result > agcPreScanThreshold)
            {
                result+= ctc.CurrentCycleTimeInfo.AgcPreScanOverhead;
            }

            // Each scan-range component adds its own cycle time.
            foreach(IAction compoundComponent in CompoundChildren)
            {
                PrometheusAction compoundComponentPrometheusAction= compoundComponent as PrometheusAction;
                result+= ctc.DefaultCycleTime(compoundComponentPrometheusAction);
            }
            // With switching on, the polarity switching time is added once and the sum is doubled
            // to cover both polarities.
            if(PolarityState == PolarityState.PositiveMaster)
            {
                result+= ctc.CurrentCycleTimeInfo.PolaritySwitchingTime;
                result*= 2;
            }

            int entryFrequency= 1;
            foreach(IAction child in Children)
            {
                PrometheusAction prometheusChild= child as PrometheusAction;
                // A NegativeSlave adds nothing for its children; for other states, each
                // PrometheusAction child, the polarity copy included, is weighted by its inclusion
                // entry limit.
                if(prometheusChild != null && PolarityState != PolarityState.NegativeSlave)
                {
                    int entriesAtMax= 0;
                    switch(PolarityState)
                    {
                        case PolarityState.Positive:
                            entriesAtMax= ctc.MaxNumIncEntries[0];
                            break;
                        case PolarityState.Negative:
                            entriesAtMax= ctc.MaxNumIncEntries[1];
                            break;
                        case PolarityState.PositiveMaster:
                            entriesAtMax= ctc.TotalEntriesAtMax;
                            break;
                    }

                    decimal childResult= ctc.DefaultCycleTime(prometheusChild);

                    // With zero dynamic exclusion the frequency is the entry limit, capped by the
                    // cycles per peak; with positive exclusion it is floor(peak width / 1000 /
                    // exclusion), at least 1; with negative exclusion it keeps its previous value,
                    // which starts at 1.
                    if(prometheusChild.DynamicExclusion == 0m)
                    {
                        entryFrequency= Math.Min(entriesAtMax, estimatedMaxEntries);
                    }
                    else if(prometheusChild.DynamicExclusion > 0m)
                    {
                        entryFrequency= Math.Max(1,
                            Convert.ToInt32(Math.Floor(ctc.ExpectedLcPeakWidth / 1000m / prometheusChild.DynamicExclusion))
                        );
                    }

                    // For example, 10 entries at max, no exclusion, a child time of 100 and 24
                    // cycles give 10 * 10 * 100 / 24 ≈ 416.67.
                    result+= entryFrequency * entriesAtMax * childResult / estimatedMaxEntries;
                }
            }
            return result;
        }

        public override bool CanCollapse()
        {
            return true;
        }

        public override bool CanExpand()
        {
            // unexpandable
            return false;
        }

	    public override bool AcceptsInCompound(IAction orphan)
		{
		    if(orphan == null)
		    {
				return false;
			}
			else
			{
	    		// Only an instance of exactly the component type can join the compound.
	    		if(orphan.GetType() == typeof(QuantFullMS_FullscanComponent))
	    		{
	           		return true; // this.Compound >--> orphan
	    		}
	    		else
	    		{
	           		return false; // fail safe do not link
	    		}
			}
		}



        public override IAction Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                // Assigning the same parent does nothing. For non-component instances the old
                // clone link is dropped before the change and rebuilt after it, so the event
                // subscriptions follow the new parent.
                if(Parent != value)
                {
                    if(GetType() == typeof(QuantFullMS_FullscanComponent))
                    {
                        base.Parent= value; // this -> parent or parent > this
                    }
                    else
                    {
                        UnlinkCloneSource();
                        base.Parent= value; // this -> parent or parent > this
                        LinkCloneSource();
                    }
                }
            }
        }

        public override bool CanLinkTo(IAction parentCandidate)
        {
            QuantFullMS_Fullscan parentAsFullscan= parentCandidate as QuantFullMS_Fullscan;
            if(parentAsFullscan != null)
            {
                // An instance may become the child of an experiment of this type only if that
                // experiment is a head with no polarity copy yet, so each head has at most one
                // copy and copies cannot be chained.
                return parentAsFullscan.IsExperimentHead && parentAsFullscan.PolarityCopy == null;
            }

            return base.CanLinkTo(parentCandidate);
        }

        public override bool Accepts(INode orphan)
        {
            if(orphan == null)
            {
                return false;
            }

            QuantFullMS_Fullscan asFullscan= orphan as QuantFullMS_Fullscan;
            if(asFullscan != null)
            {
                // An experiment of this type is refused when either side already has a polarity
                // copy.
                if(PolarityCopy != null || asFullscan.PolarityCopy != null)
                {
                    return false; // do not allow if polarity switching
                }
                else
                {
                    return true; // this -> orphan
                }
            }

            // An MS/MS child must be exactly the MsMs type, and at most one is allowed.
            if(orphan.GetType() == typeof(QuantFullMS_MsMs))
            {
                if(MsMs != null)
                {
                    return false; // this already has
                }
                else
                {
                    return true; // this >o--> orphan
                }
            }

            return false; // fail safe do not link
        }

        public override void New()
        {
            // Sets the defaults under one delayed update; ResetModified at the end keeps the
            // defaults from counting as user edits.
            using(GetDelayedUpdate())
            {
                base.New();

                // A single HCD collision energy of 0.
                HcdEnergies= new CollisionEnergies(InstrumentValues, new decimal[] { 0m });

                AgcTarget= DefaultAgcTarget;
                // Given as -1, which is below any minimum that MaxInjectTimeMinimum can return for
                // non-negative instrument values.
                MaxInjectTime= -1m;

                MassRange.Set(120m, 1000m);
                IsolationRange.Set(MassRange);

                // Covers the whole method time, from 0 to the instrument's maximum.
                Runtime.Set(0m, InstrumentValues.MethodTimeMaximum);

                ResetModified();
            }
        }

        public override string PublicName
        {
            get
            {
                return ExperimentName;
            }
        }

        public override string Get(DescriptionType description)
        {
            switch(description)
            {
            case DescriptionType.Diagnostics:
            case DescriptionType.GlobalOrderJob:
            case DescriptionType.DiaOrTable:
                StringBuilder sb= new StringBuilder();
                sb.Append(ExperimentName);
                if(MsMs != null)
                {
                    sb.Append(" - MS/MS Confirmation");
                }

                if(CompoundChildren.Count > 0)
                {
                    // The count includes the head's own range; for example, two components give
                    // "Full MS - MS/MS Confirmation in 3 scan ranges" when an MS/MS child exists.
                    sb.AppendFormat(" in {0} scan ranges", CompoundChildren.Count+1);
                }
                return sb.ToString();

            default:
                return base.Get( description);
            }
        }
    /*
    // de-serialization
    */
        public override bool FinishDeserialization()
        {
            base.FinishDeserialization();
            // Links here because LinkCloneSource does nothing while deserialization is in
            // progress.
            LinkCloneSource();
            return true;
        }

    // IGanttItem
		IRange IGanttItem.Runtime
		{
			get
			{
				// Converts this experiment's runtime into a range made by the toolbox for the
				// Gantt display.
				return Toolbox.CreateRange(Runtime);
			}
		}

		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			// Only the head draws links, items and icons, so components and polarity copies are
			// not drawn as separate Gantt entries.
			if(IsExperimentHead)
			{
				base.PaintLink(g, parent, child, region, scale);
			}
		}

		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			if(IsExperimentHead)
			{
				base.PaintItem(g, node, region, scale);
			}
		}

		public override void PaintIcon(Graphics g,IActivityNode node, Brimerel.MethodEditor.Link.Toolbox.IArea position, INodeVisualState state, decimal scale)
		{
			if(IsExperimentHead)
			{
				base.PaintIcon(g, node, position, state, scale);
			}
		}
	}
}
