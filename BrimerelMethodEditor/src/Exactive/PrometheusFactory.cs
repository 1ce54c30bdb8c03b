/*
 * Builds the list of method-editor nodes offered for this instrument. The plain full scan is
 * always offered; the AIF, full scan/AIF and TopN experiments are added only when the instrument
 * properties report HCD. Each experiment class is registered as a hidden tool, and the offered
 * ones are also wrapped as "General" templates. GetNodes casts Toolbox.InstrumentValues to
 * PrometheusValues, so the Toolbox setter must run first; it also hands the toolbox to those
 * values.
 */
using System.Collections.Generic;
using Brimerel.MethodEditor.Exactive.AIF;
using Brimerel.MethodEditor.Exactive.FS;
using Brimerel.MethodEditor.Exactive.FS_AIF;
using Brimerel.MethodEditor.Exactive.TopN;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Exactive
{
	internal class PrometheusFactory : IFactory
	{
		private IToolbox m_toolbox;

		public string Name
		{
			get
			{
				return "Exactive";
			}
		}

		public IList<INodeInfo> GetNodes()
		{
			// Throws if Toolbox is null or its InstrumentValues is not a PrometheusValues
			// instance.
			PrometheusValues prometheusValues = (PrometheusValues)Toolbox.InstrumentValues;
			List<INodeInfo> list = new List<INodeInfo>();
			list.Add(new HiddenTool(new PlainFullscan1(Toolbox, prometheusValues)));
			list.Add(new HiddenTool(new PlainFullscan(Toolbox, prometheusValues)));
			list.Add(new ToolTemplate(new PlainFullscan(Toolbox, prometheusValues), "General"));
			// Without HCD the list holds just the three full-scan nodes.
			if (prometheusValues.InstrumentProperties.HasHcd)
			{
				list.Add(new HiddenTool(new PlainAif1(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new PlainAif(Toolbox, prometheusValues)));
				list.Add(new ToolTemplate(new PlainAif(Toolbox, prometheusValues), "General"));
				list.Add(new HiddenTool(new FsAifFullscan1(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new FsAifFragmentation1(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new FsAifFullscan(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new FsAifFragmentation(Toolbox, prometheusValues)));
				// The template gets its own instances, separate from the hidden ones, so that the
				// link made below belongs only to the templated pair.
				FsAifFullscan fsAifFullscan = new FsAifFullscan(Toolbox, prometheusValues);
				FsAifFragmentation fsAifFragmentation = new FsAifFragmentation(Toolbox, prometheusValues);
				// The MS/MS step is linked under its full scan before wrapping, so the template
				// carries both steps together.
				Toolbox.EstablishLink(fsAifFullscan, fsAifFragmentation);
				list.Add(new ToolTemplate(fsAifFullscan, "General"));
				list.Add(new HiddenTool(new TopN_Fullscan2(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new TopN_MsMs2(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new TopN_Fullscan1(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new TopN_MsMs1(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new TopN_Fullscan(Toolbox, prometheusValues)));
				list.Add(new HiddenTool(new TopN_MsMs(Toolbox, prometheusValues)));
				TopN_Fullscan topN_Fullscan = new TopN_Fullscan(Toolbox, prometheusValues);
				TopN_MsMs toMs = new TopN_MsMs(Toolbox, prometheusValues);
				Toolbox.EstablishLink(topN_Fullscan, toMs);
				list.Add(new ToolTemplate(topN_Fullscan, "General"));
			}
			return list;
		}

		public virtual IToolbox Toolbox
		{
			get
			{
				return m_toolbox;
			}
			set
			{
				m_toolbox = value;
				// A null toolbox skips the hand-off; a non-null one whose values are not
				// PrometheusValues makes the cast throw.
				if (Toolbox != null)
				{
					((PrometheusValues)Toolbox.InstrumentValues).Toolbox = Toolbox;
				}
			}
		}
	}
}
