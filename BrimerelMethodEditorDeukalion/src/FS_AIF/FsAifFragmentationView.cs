/*
 * Exposes an FsAifFragmentation's settings as property-grid rows, reading and writing the parent
 * directly. The constructor builds a mass-range presenter from this class's bound methods and a
 * runtime presenter from the parent's toolbox. Show* properties and ShowIf/NumericSelection
 * conditions decide which rows and choices appear. Several pairs of properties map to the same
 * parent value, and a condition picks the visible one.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
    partial class FsAifFragmentationView
    {
        FsAifFragmentation m_parent;
        /// <summary>
        /// The bound methods below are passed as delegates, not values, so the presenter reads
        /// bounds from them when it needs them.
        /// </summary>
        MassRangePresenterWithLowerCutOff m_massFactory;
        IUiRange m_timeFactory;

        InstrumentValues m_instrumentValues;

        internal FsAifFragmentationView(FsAifFragmentation parent)
        {
            m_parent= parent;

            m_instrumentValues = m_parent.InstrumentValues;

            // MassRangeFractionsRange also serves as the rounding digit count in MassRangeMinimum.
            m_massFactory= new MassRangePresenterWithLowerCutOff(MassRangeMinimum,MassRangeMaximum,IsolationRangeMinimumCutOff,MinimumRangeWidth,m_instrumentValues.MassRangeFractionsRange,m_instrumentValues.MassRangeRatioMaximum,true);
            // Runtime spans zero up to the instrument's method time maximum, shown in minutes.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter((decimal)0,m_instrumentValues.MethodTimeMaximum,2,m_instrumentValues.ScanEventTimeMinimumDuration,false,"min",null,null);
        }

        [Browsable(false)]
        decimal MassRangeMinimum()
        {
            var compoundMaster = m_parent.CompoundMaster as FsAifFullscan;

            if (compoundMaster != null)
            {
                // Raises the lower bound so the span to the fullscan's upper end stays within the
                // ratio. For example, an end of 1500 with a ratio of 15 gives 100. If the
                // instrument minimum is 50, the bound is 100. Math.Round uses banker's rounding by
                // default.
                return Math.Max(m_instrumentValues.MassRangeMinimum, Math.Round(compoundMaster.MassRange.End / (decimal)m_instrumentValues.MassRangeRatioMaximum, m_instrumentValues.MassRangeFractionsRange));
            }

            return m_instrumentValues.MassRangeMinimum; 
        }

        [Browsable(false)]
        decimal MassRangeMaximum()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        [Browsable(false)]
        decimal IsolationRangeMinimumCutOff()
        {
            var compoundMaster = m_parent.CompoundMaster as FsAifFullscan;

            if (compoundMaster != null)
            {
                // With a fullscan master, the cut-off follows that scan's start instead of the
                // instrument value.
                return compoundMaster.MassRange.Start;
            }

            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }

        [Browsable(false)]
        decimal MinimumRangeWidth()
        {
            // For example, a switching span of 1 and an epsilon of 0.4 give a smallest allowed
            // width of 1.4.
            return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
        }

        internal void Recheck()
        {
            var startCopy = m_parent.MassRange.Start;
            var endCopy = m_parent.MassRange.End;
            // The presenter adjusts the local copies through ref. The result is then stored with a
            // single Set call.
            m_massFactory.Recheck(ref startCopy,ref endCopy);
            m_parent.MassRange.Set(startCopy,endCopy);
        }

        #region Setup

        [Category("General")]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public IUiRange TimeRange { get { return m_timeFactory.CreateFrom(m_parent.Runtime); } set { m_parent.Runtime.Set(value); } }

        [Category("General")]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public InstrumentPolarity Polarity { get { return m_parent.Polarity; } set { m_parent.Polarity = value; } }

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // A basic user sees this row only once a non-zero energy is set. A null energy
                // reads as 0 and stays hidden.
                return SourceEnergy > 0 || (m_parent.UserRole == UserRole.Advanced);
            }
        }

        [Category("General")]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [ShowIf("ShowSourceEnergy")]
        [NumericCheck("0","100",1,Units="eV")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public decimal? SourceEnergy { get { return m_parent.SourceEnergy ?? 0; } set { m_parent.SourceEnergy = value; } }

        [Browsable(false)]
        internal bool ShowMicroscansAif
        {
            get
            {
                // Hidden for non-advanced users while the value is at most 1.
                return MicroscansAif > 1 || (m_parent.UserRole == UserRole.Advanced);
            }
        }

        [Category("AIF")]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [ShowIf("ShowMicroscansAif")]
        [NumericCheck("1","10",0)]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public int MicroscansAif { get { return m_parent.Microscans; } set { m_parent.Microscans = value; } }

        [Category("AIF")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [ShowIf("HasD20",ShowIfComparison.NotEqual,"1")]
        [NumericSelection(17500,"{0:N0}")]
        [NumericSelection(35000,"{0:N0}")]
        [NumericSelection(70000,"{0:N0}")]
        [NumericSelection(140000,"{0:N0}")]
        [NumericSelection(280000,"{0:N0}",If = "HasEnhancedResolution")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public decimal ResolutionAif { get { return m_parent.Resolution; } set { m_parent.Resolution = (int)value; } }

        [Category("AIF")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [ShowIf("HasD20",ShowIfComparison.Equal,"1")]
        [NumericSelection(7500,"{0:N0}",If = "HasLetterbox")]
        [NumericSelection(15000,"{0:N0}")]
        [NumericSelection(30000,"{0:N0}")]
        [NumericSelection(45000,"{0:N0}")]
        [NumericSelection(60000,"{0:N0}")]
        [NumericSelection(120000,"{0:N0}")]
        [NumericSelection(240000,"{0:N0}")]
        
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public decimal ResolutionD20Aif { get { return m_parent.Resolution; } set { m_parent.Resolution = (int)value; } }

        [Category("AIF")]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target")]
        [NumericSelection(20000,"{0:0e0}")]
        [NumericSelection(50000,"{0:0e0}")]
        [NumericSelection(100000,"{0:0e0}")]
        [NumericSelection(200000,"{0:0e0}")]
        [NumericSelection(500000,"{0:0e0}")]
        [NumericSelection(1000000,"{0:0e0}")]
        [NumericSelection(3000000,"{0:0e0}")]
        [NumericSelection(5000000,"{0:0e0}")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public int AgcTargetAif { get { return m_parent.AgcTarget; } set { m_parent.AgcTarget = value; } }

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum 
        { 
            get 
            { 
                // NumericCheck on MaxInjectTimeAif names this property as its upper limit.
                return m_instrumentValues.MaxInjectTimeMaximum;
            } 
        }

        [Category("AIF")]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("1","MaxInjectTimeMaximum",0,Units="ms;s=1000")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public decimal MaxInjectTimeAif { get { return m_parent.MaxInjectTime; } set { m_parent.MaxInjectTime = value; } }

        [Browsable(false)]
        internal decimal DefaultValueHcd { get { return FsAifFragmentation.DefaultNce;} }

        [Category("AIF")]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal),"DefaultValueHcd",Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor),typeof(UITypeEditor))]
        [Editor(typeof(Editors.CollisionEnergyConverter),typeof(TypeConverter))] //needs non-default converter, to cope with multiple inner values
       [ShowIf("HasLabileCompoundSupport",ShowIfComparison.NotEqual,"True")]        
        public CollisionEnergies HcdEnergyAif { get { return m_parent.HcdEnergies; } set { m_parent.HcdEnergies = value; } }

        [Category("AIF")]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal),"DefaultValueHcd",Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor),typeof(UITypeEditor))]
        [Editor(typeof(LowCollisionEnergyConverter),typeof(TypeConverter))] //needs non-default converter, to cope with multiple inner values
        [ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyAifLow { get { return m_parent.HcdEnergies; } set { m_parent.HcdEnergies = value; } }

        [Category("AIF")]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range")]
        [Lend(typeof(FsAifFullscanView),ParentCollect = true)]
        public IUiRange MassRangeAif { get { return m_massFactory.CreateFrom(m_parent.MassRange); } set { m_parent.MassRange.Set(value); } }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Non-advanced users see this row only when the value differs from the instrument
                // default.
                return m_parent.UserRole == UserRole.Advanced || SpectrumDataTypeAif != m_instrumentValues.SpectrumDataTypeDefault;
            }
        }

        [Category("AIF")]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeAif { get { return m_parent.SpectrumDataType; } set { m_parent.SpectrumDataType = value; } }

        #endregion
        
    }
}
