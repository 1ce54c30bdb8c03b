using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus.Data;

namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// Class for calculating the cycle time of the Root Experiment
    /// </summary>
    public class CycleTimeCalculator
    {
        /// <summary>
        /// Information for cycle time calculation
        /// </summary>
        public class CycleTimeInfo
        {
            /// <summary>
            /// Create a new instance of <see cref="CycleTimeInfo"/>
            /// </summary>
            /// <param name="data">Data source to use for values</param>
            internal CycleTimeInfo(ITuneDataInformation data)
            {
                // Values are copied once from the tune data, so later edits to that source do not
                // reach this instance.
                ResolutionSettingCoefficient = data.ResolutionSettingCoefficient;
                OverheadPerScan = data.PerScanOverhead;
                OverheadPerInjection = data.PerInjectionOverhead;
                AgcPreScanOverhead = data.AgcPrescanOverhead;
                AgcPreScanTargetLimit = data.AgcPrescanTargetLimit;
                PolaritySwitchingTime = data.PolaritySwitchingTime;
            }

            /// <summary>
            /// The minimum resolution setting defined in the instrument properties (tune file).
            /// </summary>
            public decimal ResolutionSettingCoefficient { get; private set; }

            /// <summary>
            /// The per scan overhead defined in the instrument properties (tune file)
            /// </summary>
            public decimal OverheadPerScan { get; private set; }
          
            /// <summary>
            /// The per injection overhead defined in the instrument properties (tune file)
            /// </summary>
            public decimal OverheadPerInjection { get; private set; }

            /// <summary>
            /// The time for an AGC Prescan 
            /// </summary>
            public decimal AgcPreScanOverhead { get; private set; }

            /// <summary>
            /// The time one AGC prescan full injection will take
            /// </summary>
            public decimal AgcPreScanTargetLimit { get; private set; }

            ///<inheritdoc cref="ITuneData.PolaritySwitchingTime"/>
            public decimal PolaritySwitchingTime { get; private set; }

        }

        private ITimedSwitchTunefiles m_timedSwitchTunefile;
        private ITableInclusion m_tableInclusion;
        private ISegment m_segment;
        private PrometheusAction m_experiment;
        private bool m_inRecursion;
        private int m_disposed;
        private IToolbox m_toolbox;
        private decimal m_cycleTime;
        private decimal m_referenceRT;

        /// <summary>
        /// Notification methods that cached values have been changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Creates an instance of <see cref="CycleTimeCalculator">CycleTimeCalculator</see>
        /// Syncs its content when an one of the nodes related to cycle time calculation was changed.
        /// </summary>
        /// <param name="toolbox">the toolbox</param>
        /// <param name="experiment">the experiment</param>
        public CycleTimeCalculator (IToolbox toolbox, PrometheusAction experiment)
        {
            m_toolbox = toolbox;
            m_experiment = experiment;            
            // Only the first child of the method is watched as the segment; every leaf that is a
            // timed tunefile switch or an inclusion table is subscribed, and the last one of each
            // kind wins the field.
            if (toolbox.GetMethod() is IMethod method)
            {
                if (method.Children.Count > 0)
                {
                    m_segment = method.Children[0] as ISegment;
                    if (m_segment != null)
                    {
                        m_segment.ContentChanged += ContentChanged;
                    }
                }
                foreach (INode action in ((IActivityNode)method).Leaves)
                {
                    if (action is ITimedSwitchTunefiles)
                    {
                        m_timedSwitchTunefile = action as ITimedSwitchTunefiles;
                        m_timedSwitchTunefile.ContentChanged += ContentChanged;
                    }
                    if (action is ITableInclusion)
                    {
                        m_tableInclusion = action as ITableInclusion;
                        m_tableInclusion.ContentChanged += ContentChanged;
                    }
                }
            }
            // The experiment is subscribed after the method nodes, and the first Update runs only
            // once every handler is attached.
            m_experiment.ContentChanged += ContentChanged;
            Update();
        }

        /// <summary>
        /// Deregister from the events we subscribed to and delete the given references.
        /// </summary>
        public void Dispose ()
        {
            // Interlocked.Exchange lets only the first caller go on, so repeated or concurrent
            // Dispose calls unsubscribe only once.
            if (System.Threading.Interlocked.Exchange(ref m_disposed, 1) != 0)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The destructor.
        /// </summary>
        ~CycleTimeCalculator ()
        {
            // The finalizer marks the instance disposed but passes false, so events are not
            // touched from the finalizer thread.
            m_disposed = 1;
            Dispose(false);
        }

        /// <summary>
        /// Deregister from the events we subscribed to and delete the given references.
        /// </summary>
        /// <param name="disposeManaged">Is passed through to the base class.</param>
        protected virtual void Dispose (bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Each unsubscribe is wrapped on its own, so a throwing node does not stop the
                // others from being released.
                if (m_timedSwitchTunefile != null) try { m_timedSwitchTunefile.ContentChanged -= ContentChanged; } catch { }
                if (m_tableInclusion != null) try { m_tableInclusion.ContentChanged -= ContentChanged; } catch { }
                if (m_segment != null) try { m_segment.ContentChanged -= ContentChanged; } catch { }
                if (m_experiment != null) try { m_experiment.ContentChanged -= ContentChanged; } catch { }

                this.CurrentCycleTimeInfo = null;
                this.PolarityOrder = null;
                this.MaxNumIncEntries = null;
                m_experiment = null;
                m_segment = null;
                m_tableInclusion = null;
                m_timedSwitchTunefile = null;
                m_toolbox = null;
            }
        }


        /************************************ PROPERTIES ************************************/
        /// <summary>
        /// Cycle time of the method, calculated by <see cref="Update"/>
        /// </summary>
        public decimal CycleTime
        {
            get 
            {
                return m_cycleTime;
            }
            private set
            {   
                // Changed fires only on a real change, so writing the same value again raises no
                // event.
                if(m_cycleTime != value)
                {
                    m_cycleTime = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reference RT for cycle time calculation
        /// </summary>
        public decimal ReferenceRT 
        {
            get
            {
                return m_referenceRT;
            }
            private set
            {
                if(m_referenceRT != value)
                {
                    m_referenceRT = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the cycle rate I am the root <see cref="PrometheusAction">experiment</see> of.
        /// </summary>
        public decimal CycleRate
        {
            get
            {
                // CycleTime is in milliseconds, so the rate is per second; 250 ms gives 4, and
                // zero or negative time gives 0 instead of dividing by zero.
                return (CycleTime > 0) ? 1000 / CycleTime : 0;
            }
        }
        
        void ContentChanged(object sender, EventArgs e)
        {
            Update();
        }
        /// <summary>
        /// The expected LC Peak Width.
        /// </summary>
        /// <value>The expected lc peak width.</value>
        public decimal ExpectedLcPeakWidth
        {
            get
            {
                // ChromPeakWidth is scaled by 1000 so it is in the same milliseconds as the cycle
                // time; 0.2 becomes 200.
                return m_experiment.ChromPeakWidth * 1000;
            }
        }

        /// <summary>
        /// The Number of Switching points to support the give polarity pattern if this number is >= 0.
        /// The Count - 1 if the last pattern start is 0, etc.
        /// </summary>
        public int NumSwitchingPoints (List<InstrumentPolarity> polOrder)
        {
            int SwithingPoints = 0;
            if (polOrder == null || polOrder.Count == 0)
            {
                return SwithingPoints;
            }
            // Starting from the last entry counts the wrap-around switch of a repeating pattern:
            // Positive, Negative gives 2, Positive, Positive gives 0.
            InstrumentPolarity last = polOrder[polOrder.Count - 1];
            foreach(InstrumentPolarity current in polOrder)
            {
                if(current != last)
                {
                    SwithingPoints++;
                    last = current;
                }
            }
            return SwithingPoints;
        }


        /// <summary>
        /// Returns the current <see cref="MethodEditor.Generic.CycleTimeCalculator.CycleTimeInfo"/>
        /// Needed for ranking in order to compare tune setting parameters of a given PrometheusAction.
        /// and see if there is a change
        /// </summary>
        public CycleTimeInfo CurrentCycleTimeInfo { get; private set; }

        /// <summary>
        /// The total order of polarity within the method during one segment;
        /// </summary>
        public List<InstrumentPolarity> PolarityOrder { get; private set; }

        /// <summary>
        /// Maximum number of active inclusion entries at any point in the method
        /// </summary>
        public int[] MaxNumIncEntries { get; private set; }

        /// <summary>
        /// Total number of entries of both polarities at the most entries time.
        /// </summary>
        public int TotalEntriesAtMax { get; private set; }

        /// <summary>
        /// The polarity of the most found entries.
        /// </summary>
        public InstrumentPolarity PolarityOfMaxEntries { get; private set; }

        /// <summary>
        /// The polarity of the least found entries.
        /// </summary>
        public InstrumentPolarity PolarityOfMinEntries { get; private set; }

        /// <summary>
        /// The duration predicted between periodic polarity switching AGC PrevScans
        /// </summary>
        public decimal AgcPeriodicPSCylceTime { get; private set; }

        #region Public Methods to Calculate A Cycle Time
        // Called by the Experiment Action to generate the root of its default cycle time tree.
        public decimal DefaultSummedCycleTime (PrometheusAction action)
        {
            // The action's own time comes first, then compound children, then plain children;
            // children that are not PrometheusAction add nothing.
            decimal Ret_Val = action.CycleTime(this);
            PrometheusAction current = null;
            foreach ( IAction experiment in action.CompoundChildren)
            {
                current = experiment as PrometheusAction;
                if (current != null)
                {
                    Ret_Val += current.SummedCycleTime(this);
                }
            }
            foreach(IAction experiment in action.Children)
            {
                current = experiment as PrometheusAction;
                if(current != null)
                {
                    Ret_Val += current.SummedCycleTime(this);
                }
            }
            return Ret_Val;
        }
        #endregion

        /// <summary>
        /// Updates the target.
        /// </summary>
        private void Update()
        {
            try
            {
                // m_inRecursion is set before the resets because setting ReferenceRT and CycleTime
                // can raise Changed.
                m_inRecursion = true;

                //Reset cycle time and ReferenceRT
                ReferenceRT = 0;
                CycleTime = 0;

                try
                {
                    // Only the first switch's tune file is used, and only when it has a file name.
                    if (m_timedSwitchTunefile != null && m_timedSwitchTunefile.Switches.Count > 0 && m_timedSwitchTunefile.Switches[0].Reference != null
                        && !string.IsNullOrEmpty(m_timedSwitchTunefile.Switches[0].Reference.Filename))
                    {
                        ITuneDataInformation tuneData = m_timedSwitchTunefile.Switches[0].Reference as ITuneDataInformation;
                        if (tuneData == null)
                        {
                            // When the reference carries no tune information, the file named by it
                            // is read instead.
                            tuneData = new TuneFileData(m_timedSwitchTunefile.Switches[0].Reference == null ? null : m_timedSwitchTunefile.Switches[0].Reference.Filename);
                        }
                        // Without a mass device in the tune data nothing is calculated and the
                        // zeros stay.
                        if ((tuneData.Present & Prometheus.TuneDataPresence.Mass) == Prometheus.TuneDataPresence.Mass)
                        {
                            //Update the CurrentCycleTimeInfo for Ranking
                            CurrentCycleTimeInfo = new CycleTimeCalculator.CycleTimeInfo(tuneData);

                            // An experiment without a parent keeps cycle time 0.
                            if(m_experiment.Parent != null)
                            {
                                //Calculate a reasonable intervall for calculation polarity switching scans during a periodic polarity switching test.
                                AgcPeriodicPSCylceTime = Math.Max(300, Math.Min(ExpectedLcPeakWidth / 7, 2000));

                                int[] MaxNumEntries;
                                decimal MaxNumEntriesTime;
                                List<InstrumentPolarity> PolOrder;
                                CalculateInclusionEntries(out MaxNumEntries, out MaxNumEntriesTime, out PolOrder);
                                this.MaxNumIncEntries = MaxNumEntries;
                                // Index 0 is positive and 1 negative; a tie counts as positive.
                                this.PolarityOfMaxEntries = MaxNumEntries[0] >= MaxNumEntries[1] ? InstrumentPolarity.Positive : InstrumentPolarity.Negative;
                                this.PolarityOfMinEntries = (this.PolarityOfMaxEntries == InstrumentPolarity.Positive) ? InstrumentPolarity.Negative : InstrumentPolarity.Positive;
                                this.TotalEntriesAtMax = MaxNumEntries[0] + MaxNumEntries[1];
                                this.PolarityOrder = PolOrder;

                                ReferenceRT = MaxNumEntriesTime;

                                // SummedCycleTime runs while the scratch state set above is
                                // filled, since it reads that state through this calculator.
                                CycleTime = m_experiment.SummedCycleTime(this);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // The scratch state is cleared after every run, so it is only readable during the
                // calculation, and DefaultCycleTime needs CurrentCycleTimeInfo to be set.
                this.MaxNumIncEntries = null;
                this.CurrentCycleTimeInfo = null;
                this.PolarityOrder = null;
                this.PolarityOfMaxEntries = InstrumentPolarity.Positive;
                this.PolarityOfMinEntries = InstrumentPolarity.Positive;
                this.TotalEntriesAtMax = 0;

                m_inRecursion = false;
            }
        }

        /// <summary>
        /// The minimum cycle time we methods can have.
        /// </summary>
        /// <returns></returns>
        public decimal DefaultCycleTime (PrometheusAction action)
        {
            // On the actual action
            decimal IndividualCycleTime;
            // Resolution times the coefficient is the lower bound on scan time, whatever the
            // injection time.
            decimal DefaultCycleTime = IndividualCycleTime =
                (decimal)action.Resolution * this.CurrentCycleTimeInfo.ResolutionSettingCoefficient;

            if (action.MaxInjectTime > 0)
            {
                decimal OneScan = action.MaxInjectTime;
                int MSXCount = 1;
                // MsxCount of -1 means the suggestion is used; the per-injection overhead is added
                // only for multiplexed scans, once per injection.
                if(action.MsxCount > 0 || (action.MsxCount == -1 && action.MsxCountSuggestion > 0))
                {
                    MSXCount = action.MsxCount >= 0 ? action.MsxCount : action.MsxCountSuggestion;
                    OneScan += this.CurrentCycleTimeInfo.OverheadPerInjection;
                    // For example, 50 ms injection, 2 ms overhead and 3 injections give (50 + 2) *
                    // 3 = 156 ms.
                    OneScan *= MSXCount;
                }
                // The longer of injection time and resolution-based time wins, as the two can
                // overlap.
                DefaultCycleTime = Math.Max(OneScan, IndividualCycleTime);
            }
            DefaultCycleTime += this.CurrentCycleTimeInfo.OverheadPerScan;
            // The per-scan overhead is added before multiplying, so each microscan pays it.
            DefaultCycleTime *= action.Microscans;

            return DefaultCycleTime;
        }

        /// <summary>
        /// Notification method.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnChanged (EventArgs e)
        {
            // Taking a local copy is skipped here, so a handler removed on another thread between
            // check and call is not guarded.
            if(Changed != null)
            {
                Changed.Invoke(this, e);
            }
        }

        /// <summary>
        /// In order to find the point where the most inclusion entries are active, we compare the start and end times of the entries
        /// ordered by length of the time.
        /// </summary>
        /// <returns>
        /// Maximum number of active entries;
        /// </returns>
        private void CalculateInclusionEntries (out int[] maxNumIncEntries, out decimal maxNumIncEntrTime, out List<InstrumentPolarity> polarityOrder)
        {
            maxNumIncEntries = new int[2];
            maxNumIncEntrTime = (decimal)0;
            polarityOrder = new List<InstrumentPolarity>();

            if (m_tableInclusion != null)
            {
                IList<IRowData> rowData = m_tableInclusion.GetData();
                decimal rowStartTime = (decimal)0;
                decimal rowEndTime = (decimal)0;

                decimal segStartTime = (decimal)0;
                // Without a segment, rows are bounded by the method's maximum time.
                decimal segEndTime = m_toolbox.InstrumentValues.MethodTimeMaximum;
                if (m_segment != null)
                {
                    segEndTime = m_segment.Duration;
                }

                // A list where (a) we stored all the Polarity in the order of their start time.
                // Storing the same start time again resets the polarity order.
                // Therefore (b) we additionally keep the result without ignoring a potential assignment with the same start time.
                SortedDictionary<decimal, List<InstrumentPolarity>> startTimeArray = new SortedDictionary<decimal, List<InstrumentPolarity>>();
                List<InstrumentPolarity> clearStartTimeArray = new List<InstrumentPolarity>();
                List<IRange> rawStartTimeArray = new List<IRange>();

                foreach (IRowData row in rowData)
                {
                    ICellData cell;
                    rowStartTime = segStartTime;
                    rowEndTime = segEndTime;
                    InstrumentPolarity pol = InstrumentPolarity.Positive;

                    // Get Polarity
                    if (row.ColumnData.TryGetValue(TableField.Field_PolText, out cell))
                    {
                        // A row whose polarity, time or window holds an unexpected type is skipped
                        // entirely; a missing cell keeps the default of positive and the full
                        // segment.
                        if (!(cell.Data is Polarity))
                        {
                            continue;
                        }
                        pol = (((Polarity)(cell.Data) == Polarity.Positive) ? InstrumentPolarity.Positive : InstrumentPolarity.Negative);
                    }

                    // Get the starting time
                    if (row.ColumnData.TryGetValue(TableField.Field_Time, out cell))
                    {
                        if (cell.Data == null)
                        {
                            rowStartTime = segStartTime;
                        }
                        else
                        {
                            if (!(cell.Data is decimal))
                            {
                                continue;
                            }
                            rowStartTime = (decimal)(cell.Data);
                        }                        
                    }

                    // Get the ending time
                    if (row.ColumnData.TryGetValue(TableField.Field_TimeWin, out cell))
                    {
                        if (cell.Data == null)
                        {
                            rowEndTime = segEndTime;
                        }
                        else
                        {
                            if (!(cell.Data is decimal))
                            {
                                continue;
                            }
                            rowEndTime = (decimal)(cell.Data);
                            // Ends are clipped to the segment end.
                            if(rowEndTime > segEndTime)
                            {
                                rowEndTime = segEndTime;
                            }
                        }
                    }

                    // For now the order is only ordered by the times for which polarities are active
                    // and not those where the polarities become active.
                    if(rowStartTime <= segEndTime)
                    {
                        // Each start time is a candidate instant; a repeated start time replaces
                        // its list, so rows sharing a start time count once as a key.
                        startTimeArray[rowStartTime] = new List<InstrumentPolarity>();
                    }
                    // If the row, only takes the minimal time of the segment, all currently active is irrelevant.
                    if(rowStartTime < segEndTime)
                    {
                        rawStartTimeArray.Add(m_toolbox.CreateRange(rowStartTime, rowEndTime));
                        clearStartTimeArray.Add(pol);
                    }
                    
                }
                int maxNum = 0;
                foreach (decimal startTime in startTimeArray.Keys)
                {
                    int tmp = 0;
                    int[] rcdNumEntries = new int[2];
                    for( int i = 0; i < rawStartTimeArray.Count; i++)
                    {
                        if (rawStartTimeArray[i].Contains(startTime))
                        {
                            // The cast to int relies on Positive being 0 and Negative 1.
                            rcdNumEntries[(int)(clearStartTimeArray[i])] ++;
                            startTimeArray[startTime].Add(clearStartTimeArray[i]);                           
                        }
                    }
                    tmp = rcdNumEntries[0] + rcdNumEntries[1];
                    // With >=, the latest start time with the highest count wins a tie.
                    if (tmp >= maxNum)
                    {
                        maxNumIncEntries = rcdNumEntries;
                        maxNumIncEntrTime = startTime;
                        polarityOrder = startTimeArray[startTime];
                        maxNum = tmp;
                    }
                }
            }
        }
    }
}
