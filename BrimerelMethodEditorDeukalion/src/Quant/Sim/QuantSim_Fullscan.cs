/*
 * Models a targeted SIM experiment node in a method tree. It can have an optional MS/MS
 * confirmation child and an optional polarity copy child, which is another instance of this same
 * class. When the copy's Parent is set to a head experiment, it subscribes to the head's
 * ContentChanged and Disposing events. On each change it copies the head's data with the opposite
 * polarity, and it destroys itself when the head is disposed. The polarity and confirmation
 * setters build or destroy these children. SummedCycleTime estimates the cycle time from the
 * inclusion list counts held by a CycleTimeCalculator, and storage checks flag an empty or too
 * widely spread inclusion list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Deukalion.Quant.Sim
{
    [SingleInstanceExperimentAttribute]
    internal class QuantSim_Fullscan : CannedExperiment, IGanttItem
    {
        /// <summary>
        /// View shared by every call to CoreView; it is created in the constructor with this
        /// experiment as its model.
        /// </summary>
        private QuantSim_FullscanView m_view;
        internal const  string        ExperimentName = "SIM";
        internal const  string        Templates      = "Quantification";

        /// <summary>
        /// Created lazily by CoreView, only for a head or a head's direct polarity copy; Dispose
        /// unsubscribes and disposes it.
        /// </summary>
        internal CycleTimeCalculator m_cycleTimeCalculator;
        /// <summary>
        /// The head experiment this instance mirrors while it is a polarity copy; null for a head
        /// or while unlinked.
        /// </summary>
        private QuantSim_Fullscan   m_cloneSource;
        /// <summary>
        /// Image for the plain state, loaded once from resources by the Image getter and disposed
        /// in Dispose.
        /// </summary>
        private Image               m_standardImage;
        /// <summary>
        /// Image used while an MS/MS confirmation child exists; loaded and released like the
        /// standard image.
        /// </summary>
        private Image               m_confirmationImage;

        internal QuantSim_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues, null)
        {
            Relevant = (PrometheusElements)464932321279L;
            m_view               = new QuantSim_FullscanView(this);
            // The view is rechecked whenever the isolation range changes; Dispose removes this
            // handler again.
            IsolationRange.Changed += Range_Changed;
        }

        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            // Each release step has its own try/catch, so a failure in one step does not skip the
            // later steps or the base call.
            if (disposeEvenManagedStuff)
            {
                try
                {
                    IsolationRange.Changed -= Range_Changed;
                }
                catch {}
                if (m_cycleTimeCalculator != null)
                {
                    try
                    {
                        m_cycleTimeCalculator.Changed -= CycleTimeCalculator_Changed;
                        m_cycleTimeCalculator.Dispose();
                        m_cycleTimeCalculator = null;
                    }
                    catch {}
                }
                // Each image field is cleared before it is disposed, so a later Image call reloads
                // the resource instead of returning a disposed image.
                Image d;
                try
                {
                    d                = m_standardImage;
                    m_standardImage = null;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
                catch {}

                try
                {
                    d                    = m_confirmationImage;
                    m_confirmationImage = null;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
                catch {}
            }

            base.Dispose(disposeEvenManagedStuff);
        }

        private void Range_Changed(object sender, EventArgs e)
        {
            // While values are being read in, range edits from DeserializeValues must not trigger
            // view rechecks.
            if (InDeserialization)
            {
                return;
            }

            m_view.Recheck();
        }

        public override object Clone()
        {
            // After base cloning, this instance reconnects to its parent experiment if that parent
            // is a polarity source.
            var result = base.Clone();
            LinkCloneSource();
            return result;
        }

        /// <summary>
        /// Returns the first child whose type matches T, or null when Children is null or no child
        /// matches.
        /// </summary>
        private T GetChild<T>() where T : class, IAction
        {
            if (Children != null)
            {
                foreach (var action in Children)
                {
                    var result = action as T;
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        private void UnlinkCloneSource()
        {
            // propagate down the hierarchy:
            var msms = MsMs;
            if (msms != null)
            {
                msms.UnlinkCloneSource();
            }

            if (m_cloneSource != null)
            {
                // The field is cleared before the handlers are removed, so a call that re-enters
                // during unsubscription sees no source.
                var cloneSource = m_cloneSource;
                m_cloneSource = null;
                if (cloneSource != null)
                {
                    try
                    {
                        cloneSource.Disposing       -= CloneSource_Disposing;
                        cloneSource.ContentChanged -= CloneSource_ContentChanged;
                    }
                    catch { }
                }
            }
        }

        private void LinkCloneSource()
        {
            // Unlinking first keeps the handlers from ever being subscribed twice to the same
            // source.
            UnlinkCloneSource();
            var cloneSource = Parent as QuantSim_Fullscan;
            // Linking only happens when the parent is another instance of this class, which makes
            // this instance a polarity copy. During deserialization it is skipped, and
            // FinishDeserialization links later.
            if (cloneSource != null && !InDeserialization)
            {
                cloneSource.Disposing       += CloneSource_Disposing;
                cloneSource.ContentChanged += CloneSource_ContentChanged;
                m_cloneSource               = cloneSource;
                var msms = MsMs;
                // propagate down the hierarchy:
                if (msms != null)
                {
                    msms.LinkCloneSource();
                }

                // Runs one synchronisation at once, so the copy matches the head without waiting
                // for its next change.
                CloneSource_ContentChanged(cloneSource);
            }
        }

        private void CloneSource_Disposing(object         sender,
                                           EventArgs e)
        {
            // A copy cannot outlive its head: once unlinked, it removes itself from the tree
            // through the toolbox.
            UnlinkCloneSource();
            Toolbox.Destroy(this);
        }

        private void CloneSource_ContentChanged(QuantSim_Fullscan master)
        {
            // An event from an experiment that is no longer this instance's parent ends the link
            // instead of copying data.
            if (master == null || master != Parent)
            {
                UnlinkCloneSource();
                return;
            }
            // Copies the head's relevant values, minus the bits cleared by this mask, then mirrors
            // its confirmation setting. Polarity is set to the opposite of the head's: Positive
            // becomes Negative, and every other value becomes Positive.
            master.CopyRelevantData(this, Relevant & unchecked((PrometheusElements)(-1073742082L)));
            MsMsConfirmation = master.MsMsConfirmation;
            Polarity = master.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative : InstrumentPolarity.Positive;
        }

        private void CloneSource_ContentChanged(Object sender,
                                                EventArgs e)
        {
            // Adapts the ContentChanged event signature; a sender of another type arrives as null
            // and unlinks the copy.
            CloneSource_ContentChanged(sender as QuantSim_Fullscan);
        }

        /// <summary>
        /// The first QuantSim_MsMs child, found anew on each call, or null.
        /// </summary>
        internal QuantSim_MsMs MsMs { get { return GetChild<QuantSim_MsMs>(); } }
        /// <summary>
        /// The first child of this class, which is the polarity copy, or null.
        /// </summary>
        internal QuantSim_Fullscan PolarityCopy { get { return GetChild<QuantSim_Fullscan>(); } }
        /// <summary>
        /// True when the parent is not an instance of this class, including when there is no
        /// parent.
        /// </summary>
        internal Boolean IsExperimentHead { get { return !(Parent is QuantSim_Fullscan); } }
        protected virtual QuantSim_MsMs CreateMsMs()
        {
            return new QuantSim_MsMs(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// Reads 1 when an MS/MS child exists and 0 otherwise.
        /// </summary>
        internal int MsMsConfirmation
        {
            get { return MsMs != null ? 1 : 0; }
            set
            {
                // All child changes below are grouped in one delayed update.
                using (GetDelayedUpdate())
                {
                    if (MsMsConfirmation != value)
                    {
                        if (value == 0)
                        {
                            // A value of 0 destroys the existing MS/MS child.
                            Toolbox.Destroy(MsMs);
                        }
                        else
                        {
                            QuantSim_MsMs msms = CreateMsMs();
                            // A non-zero value creates a new confirmation child and links it under
                            // this experiment.
                            Toolbox.EstablishLink(this, msms, false);
                            var polarityCopy = PolarityCopy;
                            if (polarityCopy != null)
                            {
                                // If a polarity copy already exists, the children are reordered so
                                // the copy ends up last, after the new MS/MS child.
                                var actionIndex = Children.IndexOf(polarityCopy); // this is the postion of PolarityCopy in Children
                                if (actionIndex >= 0) // should ALWAYS be true, otherwise we're in deep trouble
                                {
                                    // Now we need an index vector which:
                                    //   has an entry for each child of this experiment
                                    //   will assign the polarity copy (actionIndex) to the last position
                                    //   will move all other entries one position backwards
                                    // The first step is to create such an index vector:

                                    var index      = new Int32[Children.Count];       // allocate new index vector
                                    // Example: for children [A, copy, MS/MS], actionIndex is 1 and
                                    // the vector becomes [0, 2, 1]. This lists the old positions
                                    // in their new order, with the copy's position last.
                                    index[index.Length - 1] = actionIndex;            // put copy to the last position
                                    var      newOrderIdx1 = 0;
                                    for (var newOrderIdx2 = 0; newOrderIdx2 < index.Length - 1; newOrderIdx2++) // and iterate over all other positions
                                    {
                                        // The copy's old position is skipped here because it is
                                        // already stored in the last slot.
                                        if (newOrderIdx1 == actionIndex)
                                        {
                                            newOrderIdx1++; // Copy entry is put to the last position. Entry which would
                                        }

                                        index[newOrderIdx2] = newOrderIdx1; // point to this position gets index of successor entry
                                        newOrderIdx1++;
                                    }

                                    Children.Rearrange(index);
                                }
                            }
                        }

                        // Runs only when the value actually changed.
                        Toolbox.SelectionUpdated(true);
                    }
                }
            }
        }

        internal int MsMsConfirmationBackup
        {
            get
            {
                // Same test as MsMsConfirmation, but made on the backed-up children list.
                foreach (var child in ChildrenBackup)
                {
                    if (child is QuantSim_MsMs)
                    {
                        return 1;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Used by New as the initial AGC target.
        /// </summary>
        internal int DefaultAgcTarget { get { return 50000; } }
        /// <summary>
        /// Used by New as the initial maximum inject time.
        /// </summary>
        internal int DefaultMaxInjectTime { get { return -1; } }

        /// <summary>
        /// The instrument minimum lowered by the instrument's epsilon value.
        /// </summary>
        public override decimal MaxInjectTimeMinimum { get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; } }
        /// <summary>
        /// The maximum inject time and the MSx count both read and write their automatic
        /// counterparts.
        /// </summary>
        public override decimal MaxInjectTime { get { return MaxInjectTimeAuto; } set { MaxInjectTimeAuto = value; } }

        public override int MsxCountMinimum { get { return 0; } }
        public override int MsxCount { get { return MsxCountAuto; } set { MsxCountAuto = value; } }

        private void CycleTimeCalculator_Changed(Object sender,
                                                 EventArgs e)
        {
            CycleTimeCalculator_Changed();
        }

        private void CycleTimeCalculator_Changed()
        {
            // A zero cycle time is shown as a dash instead of a formatted value.
            if (m_cycleTimeCalculator.CycleTime == 0)
            {
                NominalCycleTime = "―";
            }
            else
            {
                // Example: a cycle time of 1234.4, a rate of 0.81 and a reference RT of 3.456 give
                // "1234ms(0.8Hz) @ 3.46min", using the current culture's decimal separator.
                NominalCycleTime = String.Format(NumberFormatInfo.CurrentInfo, "{0:F0}ms({1:F1}Hz) @ {2:F2}min",
                    m_cycleTimeCalculator.CycleTime,
                    m_cycleTimeCalculator.CycleRate,
                    m_cycleTimeCalculator.ReferenceRT);
            }

            // Refreshes the selection display so the new text is shown.
            Toolbox.SelectionUpdated(false);
        }

        /// <summary>
        /// Text built from the cycle time calculator; it stays null until CoreView first creates
        /// the calculator.
        /// </summary>
        public String NominalCycleTime { get; private set; }

        public override PolarityState PolarityState
        {
            // A polarity copy always reports NegativeSlave. A head that has a copy reports PositiveMaster.
            // Otherwise the base state applies.
            get { return Parent is QuantSim_Fullscan ? PolarityState.NegativeSlave : PolarityCopy != null ? PolarityState.PositiveMaster : base.PolarityState; }
            set
            {
                // Only a head may change polarity; on a copy, the setter does nothing.
                if (!(Parent is QuantSim_Fullscan))
                {
                    if (value != PolarityState)
                    {
                        switch (value)
                        {
                            case PolarityState.Positive:
                            case PolarityState.Negative:
                            {
                                var oldPolarity = PolarityState;
                                // Changing directly between Positive and Negative needs no child.
                                // Moving away from PositiveMaster falls through, so the copy is
                                // destroyed.
                                if (oldPolarity == PolarityState.Positive || oldPolarity == PolarityState.Negative)
                                {
                                    // Switching between plain Positive and Negative only updates
                                    // the base state, because no copy needs to be added or
                                    // removed.
                                    base.PolarityState = value;
                                    return;
                                }
                                break;
                            }
                            case PolarityState.NegativeSlave:
                                // NegativeSlave belongs only to copies and cannot be assigned to a
                                // head.
                                return; // not allowed
                        }
                        if (PolarityState == PolarityState.NegativeSlave)
                        {
                            return;
                        }

                        using (GetDelayedUpdate())
                        {
                            // Leaving the switched state removes the copy and stores the requested
                            // single polarity.
                            if (PolarityCopy != null)
                            {
                                Toolbox.Destroy(PolarityCopy);
                                base.PolarityState = value;
                            }
                            else
                            {
                                // Entering the switched state makes the head Positive and adds a
                                // new instance of this class as its copy. Once the copy's Parent
                                // is this head, it follows the head and takes the opposite
                                // polarity.
                                base.PolarityState = PolarityState.Positive;
                                var child = CreateNewInstance();
                                Toolbox.EstablishLink(this, child, false);
                                FireContentChanged(); // because of not triggering the child
                            }
                        }
                    }
                }
            }
        }

        public override PolaritySwitching PolaritySwitching
        {
            get { return PolarityHelper.AsSwitching(PolarityState); }

            set
            {
                // Only a head takes a new switching mode; each mode maps to one PolarityState
                // value, and the setter then adds or removes the copy.
                if (IsExperimentHead)
                {
                    switch (value)
                    {
                        case PolaritySwitching.Positive:
                            PolarityState = PolarityState.Positive;
                            break;
                        case PolaritySwitching.Negative:
                            PolarityState = PolarityState.Negative;
                            break;
                        case PolaritySwitching.Switching:
                            PolarityState = PolarityState.PositiveMaster;
                            break;
                    }
                }
            }
        }

        public override PolaritySwitching PolaritySwitchingBackup
        {
            get
            {
                if (Parent is QuantSim_Fullscan)
                {
                    // A copy always counts as switched, which matches the live PolarityState
                    // getter that reports NegativeSlave for copies.
                    return PolaritySwitching.Switching; // this child of a polarity switched experiment switches itself
                }
                // A head whose backed-up children include an instance of this class counts as
                // switched.
                foreach (var child in ChildrenBackup)
                {
                    if (child is QuantSim_Fullscan)
                    {
                        return PolaritySwitching.Switching; // child is a polarity switched experiment, thus we should return this as polarity state
                    }
                }
                // Without such a relation, the backed-up polarity decides the result.
                return PolarityHelper.AsSwitching(PolarityBackup); // no childs, no parent, return it
            }
        }

        public override Image Image
        {
            get
            {
                // The icon depends on whether an MS/MS confirmation child is present right now.
                if (MsMs != null)
                {
                    return m_confirmationImage ?? (m_confirmationImage = Resources.MethodQuanSimConfirmation);
                }
                return m_standardImage ?? (m_standardImage = Resources.MethodQuanSim);
            }
        }

        protected override void Children_Changed(Object                                              sender,
                                                 ISignallingListEventArgs<IAction> e)
        {
            // Any change in the children can change both the layout and the content, so both
            // events are raised.
            FireLayoutNeeded();
            FireContentChanged();
        }

        protected override void CompoundChildren_Changed(Object                                              sender,
                                                         ISignallingListEventArgs<IAction> e)
        {
            // compound children get added from within tool module to support switched action
            // These childs need not to trigger anything...
            FireLayoutNeeded();
            FireContentChanged(); // nevertheless add this to made changed event is fired
        }

        protected override String XmlName
        {
            // Name used for this experiment type when it is serialized.
            get { return "Quant.Sim.Fullscan.1"; }
        }

        public override IPrometheusActionView CoreView
        {
            get
            {
                // The calculator is built for a head or for a copy whose parent is a head.
                if (IsExperimentHead || (Parent is QuantSim_Fullscan && ((QuantSim_Fullscan)Parent).IsExperimentHead))
                {
                    if (m_cycleTimeCalculator == null)
                    {
                        m_cycleTimeCalculator = new CycleTimeCalculator(Toolbox, this);
                        m_cycleTimeCalculator.Changed += CycleTimeCalculator_Changed;
                        // An initial call fills NominalCycleTime before the view shows it.
                        CycleTimeCalculator_Changed();
                    }
                }
                return m_view;
            }
        }

        /// <summary>
        /// A copy does not take over its parent's master id.
        /// </summary>
        protected override Boolean InheritParentsMasterId { get { return false; } }
        /// <summary>
        /// Checks are limited to the relevant elements, with the bits cleared by this mask removed.
        /// </summary>
        public override PrometheusElements Check { get { return Relevant & unchecked((PrometheusElements)(-1073745986L)); } }

        protected override PrometheusAction CreateNewInstance()
        {
            // Used by the PolarityState setter to create a polarity copy of the same type.
            return new QuantSim_Fullscan(Toolbox, InstrumentValues);
        }

        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);
            // The range start always uses the instrument's fixed value; only the end is read from
            // the stored "Isolation_high" entry, in m/z units.
            IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
            ISerializationAttributes attributes;
            IsolationRange.End   = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);
        }

        public override void GetStorageState(Cfr21Entry.Type       desired,
                                             IList<Cfr21Entry> items,
                                             Cfr21Entry.Type       reset)
        {
            // The inclusion list checks only run when the requested type includes one of these two
            // mask groups; the base checks run in every case.
            if ((desired & (Cfr21Entry.Type.HistoricRequirementsRulemodMask | Cfr21Entry.Type.HistoricRequirementsConfigMask)) != 0)
            {
                // Looks for an inclusion table below the method that encloses this experiment.
                var method = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
                if (method != null)
                {
                    if (method.DataRows < 1)
                    {
                        // An empty list adds an Approved entry. Its parameter path is built from
                        // the short name and the confirmation tag.
                        var parameter = Get(DescriptionType.Short) + ".General." + SummaryHelperInvariant.GetName(typeof(QuantSim_FullscanView), TagQuantConfirmation);
                        items.Add(new Cfr21Entry(Cfr21Entry.Type.Approved, "Inclusion list is empty", parameter));
                    }
                    else
                    {
                        // These constructor arguments give decimal.MaxValue and decimal.MinValue,
                        // so the first non-null mass sets both the minimum and the maximum.
                        decimal minimum = new decimal(-1, -1, -1, false, 0);
                        decimal maximum = new decimal(-1, -1, -1, true, 0);

                        String str = null;
                        for (int rows = 0; rows < method.DataRows; rows++)
                        {
                            // Rows with no mass value are skipped and do not affect the span.
                            decimal? value = (decimal?)method.CellValueNeeded(rows, TableField.InclusionMass, out str);
                            if (value != null)
                            {
                                minimum = Math.Min(minimum, (decimal)value);
                                maximum = Math.Max(maximum, (decimal)value);
                            }
                        }

                        // factor between maximum and minimum inclusion list mass is very high
                        decimal factor = (decimal)InstrumentValues.MassRangeRatioMaximum;
                        // With no non-null masses, the minimum stays above the maximum and this
                        // test fails. Example: with a factor of 20, a minimum of 100 and a maximum
                        // of 2500, 100 × 20 = 2000 is less than 2500, so an entry is added.
                        if (minimum < maximum && minimum * factor < maximum)
                        {
                            String msg = String.Format(NumberFormatInfo.CurrentInfo, "Inclusion masses span exceeds factor {0}", factor);
                            items.Add(new Cfr21Entry(Cfr21Entry.Type.InterpretationImpossible, msg, Get(DescriptionType.Long)));
                        }
                    }
                }
            }

            base.GetStorageState(desired, items, reset);
        }

        public override decimal SummedCycleTime(CycleTimeCalculator ctc)
        {
            // The local msxCount holds the number of MS/MS scan groups, while the MsxCount
            // property holds the user's MSx setting.
            var  ctMsxCount_MsMs  = 0;
            decimal summedCycleTime;
            summedCycleTime = default(decimal);

            decimal summedCycleTime_MsMs;
            summedCycleTime_MsMs = default(decimal);
            var msxCnt               = 0;
            var msxCount           = 1;

            var saveCurrentIndex = 0;
            // With the element not relevant, or no inclusion entries for the polarity with the
            // most entries, the method returns 0.
            if (IsRelevant((PrometheusElements)8192L) && ctc.MaxNumIncEntries[(int)ctc.PolarityOfMaxEntries] > 0)
            {
                // Both totals start from one default cycle of this experiment.
                summedCycleTime = summedCycleTime_MsMs = ctc.DefaultCycleTime(this);
                var cPeakBoundDivider  = new decimal(6); // ARBITRARY VALUE 6 - use max cycle time equal peak width / divider
                if (MsxCount >= 1)
                {
                    if (MsxCount > 1)
                    {
                        // Example: 10 entries and an MsxCount of 3 give ceil(10/3) = 4 multiplexed
                        // scans.
                        msxCnt = (Int32)Math.Ceiling((Double)ctc.MaxNumIncEntries[(int)ctc.PolarityOfMaxEntries] / MsxCount);
                        msxCount = msxCnt;
                    }
                    else
                    {
                        // With an MsxCount of 1, each entry gets its own scan, and the switch
                        // count comes from the calculator's switching points.
                        msxCnt = ctc.TotalEntriesAtMax;
                        msxCount = ctc.NumSwitchingPoints(ctc.PolarityOrder);
                    }

                    summedCycleTime_MsMs *= msxCnt;
                    if (ctc.MaxNumIncEntries[(int)ctc.PolarityOfMinEntries] > 0)
                    {
                        // Polarity switching time is added only when the polarity with fewer
                        // entries has at least one entry.
                        summedCycleTime_MsMs += msxCount * ctc.CurrentCycleTimeInfo.PolaritySwitchingTime;
                        if (MsxCount > 1)
                        {
                            summedCycleTime_MsMs *= 2; // twice as much switching
                        }
                    }

                    if (summedCycleTime_MsMs * 3 > ctc.AgcPeriodicPSCylceTime) // "3" is staic addition for logic, please keep it for a reason
                    {
                        // We have to add the number of entries which will be scanned with max inject time
                        var staticCorrection = new decimal(200); // static correction for overhead of multiple scans (this value is not verified)
                        // Example: a total of 1000, an AGC period of 800 and a default time of 100
                        // give 2 periodic switches and 10 insertions, so the smaller count, 2, is
                        // used. With a maximum inject time of 50 and an MsxCount of 2, the cost is
                        // min(2 × 200, 60 × 2) = 120, which adds 240.
                        var numberOfPeriodicPSs       = Math.Ceiling(summedCycleTime_MsMs / ctc.AgcPeriodicPSCylceTime);
                        var numberOfMaxitInsertions   = Math.Floor(summedCycleTime_MsMs / summedCycleTime);
                        // A maximum inject time of 0 or less uses the default cycle time instead.
                        var cycleTimeAtMaxInjectTime    = MaxInjectTime > 0 ? (MaxInjectTime + 10) * MsxCount : summedCycleTime;
                        var cycleTimeAtPeriodicPS = Math.Min(MsxCount * staticCorrection, cycleTimeAtMaxInjectTime);
                        summedCycleTime_MsMs += Math.Min(numberOfPeriodicPSs, numberOfMaxitInsertions) * cycleTimeAtPeriodicPS;
                    }
                }
                else if (MsxCount == -1) // -> we have to find the minimum MSx count to keep the full scan rate as high as possible
                {
                    // we have one measurement per MSx
                    decimal computedValue;
                    computedValue = default(decimal);
                    // The loop tries MSx counts from 1 upward, computing the same totals as the
                    // branch above for each count.
                    for (msxCnt = 1; msxCnt < MsxCountMaximum; msxCnt++)
                    {
                        if (msxCnt > 1)
                        {
                            msxCount = (Int32)Math.Ceiling((Double)ctc.MaxNumIncEntries[(int)ctc.PolarityOfMaxEntries] / msxCnt);
                            ctMsxCount_MsMs = msxCount;
                        }
                        else
                        {
                            msxCount = ctc.TotalEntriesAtMax;
                            ctMsxCount_MsMs = ctc.NumSwitchingPoints(ctc.PolarityOrder);
                        }

                        summedCycleTime_MsMs = summedCycleTime * msxCount;
                        if (ctc.MaxNumIncEntries[(int)ctc.PolarityOfMinEntries] > 0)
                        {
                            summedCycleTime_MsMs += ctMsxCount_MsMs * ctc.CurrentCycleTimeInfo.PolaritySwitchingTime;
                            if (msxCnt > 1)
                            {
                                summedCycleTime_MsMs *= 2; // was not doubled, twice as much switching, thus twice the summedCycleTime
                            }
                        }

                        // Records the last count tried; it is saved as the suggestion even if the
                        // loop ends without a break.
                        saveCurrentIndex = msxCnt;
                        computedValue = summedCycleTime_MsMs;
                        if (computedValue * 3 > ctc.AgcPeriodicPSCylceTime) // "3" is staic addition for logic, please keep it for a reason
                        {
                            var staticCorrection = new decimal(200); // static correction for overhead of multiple scans (this value is not verified)
                            var numberOfPeriodicPSs       = Math.Ceiling(summedCycleTime_MsMs / ctc.AgcPeriodicPSCylceTime);
                            var numberOfMaxitInsertions   = Math.Floor(summedCycleTime_MsMs / summedCycleTime);
                            var cycleTimeAtMaxInjectTime    = MaxInjectTime > 0 ? (MaxInjectTime + 10) * msxCnt : summedCycleTime; // timing in ms
                            var cycleTimeAtPeriodicPS = Math.Min(msxCnt * staticCorrection, cycleTimeAtMaxInjectTime); // summed timing for max inject time plus timing for periodic polarity switches
                            computedValue += Math.Min(numberOfPeriodicPSs, numberOfMaxitInsertions) * cycleTimeAtPeriodicPS; // add timing for max inject time and periodic polarity switches to value
                        }

                        // The loop stops at the first count whose time fits in a sixth of the
                        // expected LC peak width, or once one scan group is enough.
                        if (computedValue <= ctc.ExpectedLcPeakWidth / cPeakBoundDivider || msxCount == 1)
                        {
                            break;
                        }
                    }

                    // Saves the chosen count and uses its time as the MS/MS total.
                    MsxCountSuggestion = saveCurrentIndex;
                    summedCycleTime_MsMs = computedValue;
                }
                // Example: a peak width of 6000 and a total of 700 give ceil(8.57) = 9 cycles per
                // peak.
                var cyclesPerPeak = Convert.ToInt32(Math.Ceiling(ctc.ExpectedLcPeakWidth / summedCycleTime_MsMs));
                var scansPerPeak = 1;
                foreach (var child in Children)
                {
                    var iMaxScans = 0;
                    // The polarity state picks which inclusion count each child's scans cover; in
                    // any other state, the count stays 0 and adds nothing.
                    switch (PolarityState)
                    {
                        case PolarityState.Positive:
                            iMaxScans = ctc.MaxNumIncEntries[0]; // calc only positive scans
                            break;
                        case PolarityState.Negative:
                            iMaxScans = ctc.MaxNumIncEntries[1]; // calc only negative scans
                            break;
                        case PolarityState.PositiveMaster:
                            iMaxScans = ctc.TotalEntriesAtMax; // calc both scans
                            break;
                    }

                    var spm = child as PrometheusAction;
                    // Polarity copies report NegativeSlave and are skipped, so their time is not counted
                    // twice here.
                    if (spm != null && spm.PolarityState != PolarityState.NegativeSlave)
                    {
                        var child_cycleTime = ctc.DefaultCycleTime(spm);
                        if (spm.DynamicExclusion == 0)
                        {
                            // With no dynamic exclusion, a child scans once per cycle, limited to
                            // the total number of entries.
                            scansPerPeak = Math.Min(ctc.TotalEntriesAtMax, cyclesPerPeak); // Max is 100% of complete SIM window
                        }
                        else if (spm.DynamicExclusion > 0)
                        {
                            // Example: a peak width of 30000 and a dynamic exclusion of 10 give
                            // floor(30000 / 1000 / 10) = 3 scans per peak, and never fewer than 1.
                            scansPerPeak = Math.Max(1, Convert.ToInt32(Math.Floor(ctc.ExpectedLcPeakWidth / 1000 / spm.DynamicExclusion)));
                        }

                        // The child's time is spread over the cycles in one peak and added to the
                        // total.
                        summedCycleTime_MsMs += scansPerPeak * iMaxScans * child_cycleTime / cyclesPerPeak;
                    }
                }
            }

            return (summedCycleTime_MsMs);
        }

        public override Boolean CanCollapse()
        {
            return true; // for all experiments true
        }

        public override Boolean CanExpand()
        {
            return false; // explicit collapsed
        }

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
            set
            {
                // Assigning the same parent again does nothing; a real change moves the source
                // link to the new parent.
                if (Parent != value)
                {
                    UnlinkCloneSource();
                    base.Parent = value;
                    LinkCloneSource();
                }
            }
        }

        public override Boolean CanLinkTo(IAction parentCandidate)
        {
            var experiment = parentCandidate as QuantSim_Fullscan;
            if (experiment != null)
            {
                // An experiment can only become the copy of a head that has no copy yet, so copies
                // are never nested.
                return experiment.IsExperimentHead && experiment.PolarityCopy == null;
            }
            return base.CanLinkTo(parentCandidate);
        }

        public override Boolean Accepts(INode orphan)
        {
            if (orphan == null)
            {
                return false;
            }
            var experiment = orphan as QuantSim_Fullscan;
            if (experiment != null)
            {
                // Another experiment is accepted only when neither side already has a copy.
                if (PolarityCopy != null || experiment.PolarityCopy != null)
                {
                    return false;
                }
                return true;
            }
            // Exact type match; only one MS/MS child is allowed.
            if (orphan.GetType() == typeof (QuantSim_MsMs))
            {
                if (MsMs != null)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void New()
        {
            using (GetDelayedUpdate())
            {
                // All defaults are set in one delayed update, and ResetModified marks them as
                // unchanged.
                base.New();
                MassRange.Set(120.0m,                    1000.0m);
                // The default resolution depends on the HasD20 flag.
                Resolution                          = HasD20 ? 60000 : 35000;
                AgcTarget                          = DefaultAgcTarget;
                Loop_Count                     = 1;
                Inclusion                   = 1;
                MaxInjectTime                     = DefaultMaxInjectTime;
                // Setting 0 removes any MS/MS child left from before.
                MsMsConfirmation = 0;
                DdMasterId                = 0;
                HcdEnergies      = new CollisionEnergies(InstrumentValues, new decimal[] { 0m });
                IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
                IsolationRange.End   = InstrumentValues.QuantIsolationWidthDefault;
                Runtime.Set(0m, InstrumentValues.MethodTimeMaximum);
                TargetSorting = 0;
                ResetModified();
            }
        }

        public override String PublicName { get { return ExperimentName; } }

        public override String Get(DescriptionType description)
        {
            switch (description)
            {
                // Texts not to be translated
                case DescriptionType.Full:
                case DescriptionType.Tooltip:
                {
                    // The full text and the tooltip share this fixed description.
                    return
                        "Targeted Single Ion Monitoring with optional HCD requires an inclusion list";
                }
                case DescriptionType.Short:
                    return "Targeted SIM";

                case DescriptionType.Long:
                default:
                    return base.Get(description);
            }
        }

        public override Boolean FinishDeserialization()
        {
            base.FinishDeserialization();
            // Linking was skipped while deserializing, so it happens here once all values and the
            // tree are in place.
            LinkCloneSource();
            return true;
        }

        /// <summary>
        /// Exposes the runtime to the Gantt interface as a range created by the toolbox.
        /// </summary>
        IRange IGanttItem.Runtime { get { return Toolbox.CreateRange(Runtime); } }

        #region IGanttItem implementation

        public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
        {
            // Only a head paints its link, item and icon, so a copy is not drawn on its own.
            if (IsExperimentHead)
            {
                base.PaintLink(g, parent, child, region, scale);
            }
        }

        public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
        {
            if (IsExperimentHead)
            {
                base.PaintItem(g, node, region, scale);
            }
        }

        public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
        {
            if (IsExperimentHead)
            {
                base.PaintIcon(g, node, position, state, scale);
            }
        }
        #endregion IGanttItem implementation
    }
}
