/*
 * Builds the list of activity nodes that the method editor toolbox offers for the Deukalion
 * instrument. GetNodes reads the DeukalionValues held by the current Toolbox. It registers every
 * node variant as a HiddenTool, and then adds visible ToolTemplate entries under the "General",
 * "Quantification" or "HMR" headings, depending on the experiment selection and the instrument's
 * capabilities. Several templates are chains of nodes that are connected through
 * Toolbox.EstablishLink before they are wrapped. The Toolbox property must be set before GetNodes
 * is called, and its setter also hands the same toolbox back to the DeukalionValues it exposes.
 */
using System.Collections.Generic;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;

using static Brimerel.Prometheus.Data.InstrumentProperties;
using Brimerel.Prometheus.Data.Experiment;

using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Deukalion.BioPharmaHmr.FS;
using Brimerel.MethodEditor.Deukalion.BioPharmaHmr.Aif;
using Brimerel.MethodEditor.Deukalion.FS;
using Brimerel.MethodEditor.Deukalion.AIF;
using Brimerel.MethodEditor.Deukalion.FS_AIF;
using Brimerel.MethodEditor.Deukalion.TopN;
using Brimerel.MethodEditor.Deukalion.TargetedSim;
using Brimerel.MethodEditor.Deukalion.TargetedHcd;
using Brimerel.MethodEditor.Deukalion.QuanQual;
using Brimerel.MethodEditor.Deukalion.NlTrigger;
using Brimerel.MethodEditor.Deukalion.Quant.FullMS;
using Brimerel.MethodEditor.Deukalion.Quant.Sim;
using Brimerel.MethodEditor.Deukalion.Quant.TargetedHcd;
using Brimerel.MethodEditor.Deukalion.DIA;
using Brimerel.MethodEditor.Deukalion.TMT;


namespace Brimerel.MethodEditor.Deukalion
{
    /// <summary>
    /// IFactory implementation whose only state is the toolbox reference; GetNodes builds fresh
    /// node instances on every call and keeps no record of them.
    /// </summary>
    class DeukalionFactory : IFactory
    {
        #region IFactory Members

        #region Name

        public string Name
        {
            get
            {
                return "Deukalion";
            }
        }
        #endregion

        #region GetNodes

        /// <summary>
        /// Query the factory for the nodes which it will provide in the ToolBox.
        /// Toollink is providing the current IToolbox of the current view. It should
        /// be used to create new IActivityNodes on demand. 
        /// Ownership is handled outside so no need to keep track of nodes created.
        /// </summary>
        /// <returns>A list of INodeInfo. Toollink depends non the INodeInfo::Icon for the size of the icon.</returns>
        public IList<INodeInfo> GetNodes()
        {
			// The cast throws InvalidCastException if the toolbox carries any other instrument
			// values type, and a null Toolbox gives a NullReferenceException here, so the Toolbox
			// setter must have run first.
			DeukalionValues instrumentValues = (DeukalionValues)Toolbox.InstrumentValues;

			// Entries are returned in insertion order, so the order of the Add calls below is the
			// order the caller receives.
			List<INodeInfo> toolsList = new List<INodeInfo>();

            // First add the Fullscan activities

			toolsList.Add(new HiddenTool(new PlainFullscanComponent1(Toolbox, instrumentValues)));
			// Each numbered and unnumbered variant gets its own new instance wrapped in
			// HiddenTool, and this happens regardless of the experiment selection; only the
			// ToolTemplate entries further down are conditional.
			toolsList.Add(new HiddenTool(new PlainFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainFullscanComponent2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainFullscanComponent3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainFullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainFullscanComponent(Toolbox, instrumentValues)));
            toolsList.Add(new HiddenTool(new PlainFullscan(Toolbox, instrumentValues)));
            // ExperimentSelection is nullable, and GetValueOrDefault maps null to Standard. For
            // example, null or Standard adds the template, while Quant skips it. The same test
            // guards every "General" template below.
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                // The template gets a separate PlainFullscan instance, not the one already wrapped
                // in HiddenTool above; the string is the heading it is listed under.
                toolsList.Add(new ToolTemplate(
                    new PlainFullscan(Toolbox, instrumentValues),
                    "General"));
            }

            // Now the AIF node
            
			toolsList.Add(new HiddenTool(new PlainAif3(Toolbox, instrumentValues)));
			// The AIF variants are registered in descending order (3, 2, 1, then the base), unlike
			// the ascending order used for the fullscan variants above.
			toolsList.Add(new HiddenTool(new PlainAif2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainAif1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new PlainAif(Toolbox, instrumentValues)));
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                toolsList.Add(new ToolTemplate(
                    new PlainAif(Toolbox, instrumentValues),
                    "General"));
            }

            // AIF using FS

			toolsList.Add(new HiddenTool(new FsAifFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFragmentation1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFragmentation2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFragmentation3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFullscan(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new FsAifFragmentation(Toolbox, instrumentValues)));
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                // The two flags come only from the instrument's mass range, and at most one of
                // them can be true, because both compare the same MassRange value.
                bool isOrbitrapFusionMimic = (instrumentValues.InstrumentProperties.MassRange == MassRangeType.Range200To4000);
                bool isQExactrapMimic = (instrumentValues.InstrumentProperties.MassRange == MassRangeType.Range150To6000);

                // Protein mode counts only when the instrument reports it and its mass range
                // matches one of the two ranges tested above.
                bool proteinModePossible = instrumentValues.HasProteinMode &&
                    (isOrbitrapFusionMimic || isQExactrapMimic);

                // High mass range needs both the HasHighMassRange capability and the
                // Range150To6000 mass range.
                bool highmassrangePossible = instrumentValues.HasHighMassRange && isQExactrapMimic;

                // The FS-AIF template is offered only when neither mode is possible. For example,
                // MassRange Range150To6000 with HasHighMassRange true makes highmassrangePossible
                // true, so no FS-AIF template is added. With Range200To4000 and HasProteinMode
                // false, both flags are false and the template is added.
                if (!proteinModePossible && !highmassrangePossible)
                {
                    
                    FsAifFullscan fs = new FsAifFullscan(Toolbox, instrumentValues);
                    FsAifFragmentation af = new FsAifFragmentation(Toolbox, instrumentValues);
                    // The fullscan is linked to the fragmentation node before wrapping.
                    // ToolTemplate receives only fs, so af takes part only through this link, and
                    // the link must exist before the template is built.
                    Toolbox.EstablishLink(fs, af);

                    toolsList.Add(new ToolTemplate(
                        fs, 
                        "General"));
                }
            }

            // Now add the TopN activities

			toolsList.Add(new HiddenTool(new TopN_Fullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_FullscanComponent1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_MsMs1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_Fullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_FullscanComponent2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_MsMs2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_Fullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_FullscanComponent3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_MsMs3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TopN_Fullscan(Toolbox, instrumentValues)));	
			toolsList.Add(new HiddenTool(new TopN_FullscanComponent(Toolbox, instrumentValues)));	
			toolsList.Add(new HiddenTool(new TopN_MsMs(Toolbox, instrumentValues)));	
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                // Same pattern as FS-AIF: a fresh fullscan and MS/MS pair is linked first, and
                // only the fullscan head is passed to the template.
                TopN_Fullscan fs = new TopN_Fullscan(Toolbox, instrumentValues);
                TopN_MsMs msms = new TopN_MsMs(Toolbox, instrumentValues);
                Toolbox.EstablishLink(fs, msms);

                toolsList.Add(new ToolTemplate(
                    fs,
                    "General"));
            }

            // Add the Targeted Sim node

			toolsList.Add(new HiddenTool(new TargetedSimFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedSimFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedSimFullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedSimFullscan(Toolbox, instrumentValues)));	
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                toolsList.Add(new ToolTemplate(
                    new TargetedSimFullscan(Toolbox, instrumentValues),
                    "General"));
            }

            // Now add the Targeted HCD activities

			toolsList.Add(new HiddenTool(new TargetedHcdFullscan5(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedHcdFullscan4(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedHcdFullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedHcdFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedHcdFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new TargetedHcdFullscan(Toolbox, instrumentValues)));	
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                toolsList.Add(new ToolTemplate(
                    new TargetedHcdFullscan(Toolbox, instrumentValues),
                    "General"));
            }


            // Add the QuanQual nodes

			toolsList.Add(new HiddenTool(new QuanQualFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuanQualMsMs1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuanQualFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuanQualMsMs2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuanQualFullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuanQualMsMs3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuanQualFullscan(Toolbox, instrumentValues)));	
			toolsList.Add(new HiddenTool(new QuanQualMsMs(Toolbox, instrumentValues)));	
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                // QuanQual template: the fullscan is linked to its MS/MS node before the head node
                // is wrapped.
                QuanQualFullscan fulls = new QuanQualFullscan(Toolbox, instrumentValues);
                QuanQualMsMs msms = new QuanQualMsMs(Toolbox, instrumentValues);
                Toolbox.EstablishLink(fulls, msms);

                toolsList.Add(new ToolTemplate(
                    fulls,
                    "General"));
            }

            // Add the Nl Trigger nodes

			toolsList.Add(new HiddenTool(new NlTriggerFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerAif1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerMsMs1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerAif2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerMsMs2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerFullscan3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerAif3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerMsMs3(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new NlTriggerFullscan(Toolbox, instrumentValues)));	
			toolsList.Add(new HiddenTool(new NlTriggerAif(Toolbox, instrumentValues)));	
			toolsList.Add(new HiddenTool(new NlTriggerMsMs(Toolbox, instrumentValues)));	
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                NlTriggerFullscan fulls = new NlTriggerFullscan(Toolbox, instrumentValues);
                NlTriggerAif aif = new NlTriggerAif(Toolbox, instrumentValues);
                // Two links start at the same fulls node. The third argument is true for the AIF
                // link and false for the MS/MS link, and the template is built only after both
                // links are established.
                Toolbox.EstablishLink(fulls, aif, true);
                NlTriggerMsMs msms = new NlTriggerMsMs(Toolbox, instrumentValues);
                Toolbox.EstablishLink(fulls, msms, false);

                toolsList.Add(new ToolTemplate(
                    fulls,
                    "General"));
            }

            // Add the Quant nodes

			toolsList.Add(new HiddenTool(new QuantSim_Fullscan(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuantSim_MsMs(Toolbox, instrumentValues)));
            // Quant templates need an explicit Selection.Quant; a null selection defaults to
            // Standard, so these templates are not offered when the selection is unset.
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Quant)
            {
                QuantSim_Fullscan quants = new QuantSim_Fullscan(Toolbox, instrumentValues);
                // Polarity switching is set only on this template instance; the HiddenTool
                // instance above keeps whatever its constructor sets.
                quants.PolaritySwitching = Brimerel.MethodEditor.Generic.PolaritySwitching.Switching;

                toolsList.Add(new ToolTemplate(
                    quants,
                    "Quantification"));
            }

			toolsList.Add(new HiddenTool(new QuantFullMS_FullscanComponent(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuantFullMS_Fullscan(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new QuantFullMS_MsMs(Toolbox, instrumentValues)));
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Quant)
            {
                // Unlike the SIM and targeted HCD quant templates, this one is added without
                // changing PolaritySwitching.
                QuantFullMS_Fullscan quantfms = new QuantFullMS_Fullscan(Toolbox, instrumentValues);

                toolsList.Add(new ToolTemplate(
                    quantfms,
                    "Quantification"));
            }

			toolsList.Add(new HiddenTool(new QuantTargetedHcd_Fullscan(Toolbox, instrumentValues)));
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Quant)
            {
                // As with the quant SIM template, switching is applied to the template copy only,
                // after construction and before wrapping.
                QuantTargetedHcd_Fullscan quanthcd = new QuantTargetedHcd_Fullscan(Toolbox, instrumentValues);
                quanthcd.PolaritySwitching = Brimerel.MethodEditor.Generic.PolaritySwitching.Switching;

                toolsList.Add(new ToolTemplate(
                    quanthcd,
                    "Quantification"));
            }

            // Add the Dia node

			toolsList.Add(new HiddenTool(new DiaFullscan2(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new DiaFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new DiaFullscan(Toolbox, instrumentValues)));
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard)
            {
                toolsList.Add(new ToolTemplate(
                    new DiaFullscan(Toolbox, instrumentValues),
                    "General"));
            }

            // Add the HMR nodes

			toolsList.Add(new HiddenTool(new HmrFullscan1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new HmrAif1(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new HmrFullscan(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new HmrAif(Toolbox, instrumentValues)));
            // HMR templates depend only on HasHighMassRange and not on ExperimentSelection, so
            // they also appear when the selection is Quant. Two independent, unlinked templates
            // are added.
            if (instrumentValues.HasHighMassRange)
            {
                toolsList.Add(new ToolTemplate(
                    new HmrFullscan(Toolbox, instrumentValues),
                    "HMR"));

                toolsList.Add(new ToolTemplate(
                    new HmrAif(Toolbox, instrumentValues),
                    "HMR"));
            }


            // Add the TMT node

			toolsList.Add(new HiddenTool(new Tmt_Fullscan(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new Tmt_FullscanComponent(Toolbox, instrumentValues)));
			toolsList.Add(new HiddenTool(new Tmt_MsMs(Toolbox, instrumentValues)));
            // TMT needs a Standard selection plus all three instrument properties. If any one of
            // them is false, only the hidden TMT nodes are registered.
            if (instrumentValues.ExperimentSelection.GetValueOrDefault(Selection.Standard) == Selection.Standard &&
                instrumentValues.InstrumentProperties.HasIsolation && 
                instrumentValues.InstrumentProperties.HasD20 &&
                instrumentValues.InstrumentProperties.HasLetterbox)
            {
                Tmt_Fullscan tmtfs = new Tmt_Fullscan(Toolbox, instrumentValues);
                Tmt_MsMs tmtmsms = new Tmt_MsMs(Toolbox, instrumentValues);
                // As with TopN, the MS/MS node enters the template only through this link from the
                // fullscan head.
                Toolbox.EstablishLink(tmtfs, tmtmsms);

                toolsList.Add(new ToolTemplate(
                    tmtfs,
                    "General"));
            }

            // Each call returns a new list of newly constructed nodes. Per the summary above, the
            // caller owns them, so this factory keeps no references.
            return toolsList;
        }

        #endregion

        /// <summary>
        /// Backing field for Toolbox; it stays null until the setter runs, and GetNodes depends on
        /// it being set.
        /// </summary>
        private IToolbox m_toolbox;
        #region Toolbox
		public IToolbox Toolbox
        {
            get { return m_toolbox; }
            // Assigning the toolbox also stores it in the DeukalionValues it exposes, so the
            // instrument values and this factory refer to the same toolbox.
            set
            {
                m_toolbox = value;
                // The getter returns m_toolbox, which was just assigned, so assigning null skips
                // the hand-back. A non-null toolbox whose InstrumentValues is not DeukalionValues
                // makes the cast below throw after the field is already set.
                if (Toolbox != null)
                { 
                    ((DeukalionValues)Toolbox.InstrumentValues).Toolbox = Toolbox;
                }
            }
        }
        #endregion

        #endregion
    }
}
