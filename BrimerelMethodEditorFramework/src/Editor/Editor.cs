// Editor: one run of the method editor, from the instrument values to the user interface.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.View;
using Brimerel.MethodEditor.Link.Views;

namespace Brimerel.MethodEditor.Framework.Editor
{
	/// <summary>
	/// Builds the toolbox and the method with its segment, timed switches and global lists, takes the
	/// tools and templates of the plug-ins' factories and, when asked for, the user interface.
	/// </summary>
	internal class Editor : IDisposable
	{
		private Toolbox m_toolbox;
		private Method m_method;
		private Dictionary<EditorElements, IFrameworkElement> m_elements = new Dictionary<EditorElements, IFrameworkElement>();
		private List<INodeInfo> m_templates = new List<INodeInfo>();
		private List<INodeInfo> m_tools = new List<INodeInfo>();
		private IEditorImplementation m_ui;

		/// <summary>
		/// The segment is linked before the toolbox takes the method as its own, so that it pushes no settings
		/// into instrument values that have no toolbox yet; then the factories get the toolbox, so that the
		/// plug-ins' instrument values follow the segment's experiments and all that is linked after it.
		/// </summary>
		internal Editor(IInstrumentValues instrumentValues, SetupPreparationDelegate preparationDelegate, bool uiAvailable)
		{
			m_toolbox = new Toolbox(instrumentValues, uiAvailable);
			m_method = new Method(m_toolbox);
			Segment segment = new Segment(m_toolbox);
			Register(segment);
			m_toolbox.EstablishLink(m_method, segment);
			m_toolbox.SetMethod(m_method);
			Register(m_method);
			List<IFactory> factories = new List<IFactory>();
			IList<IFactoryProvider> providers = preparationDelegate == null ? null : preparationDelegate();
			if (providers != null)
			{
				foreach (IFactoryProvider provider in providers)
				{
					foreach (IFactory factory in provider.MethodEditorFactories)
					{
						factory.Toolbox = m_toolbox;
						factories.Add(factory);
					}
				}
			}

			// A timed switch whose device the instrument doesn't name gets no presenter, and its view stays hidden.
			InstanceData data = m_toolbox.InstanceData;
			EditorElements visible = instrumentValues.Visible;
			Add(EditorElements.EventTunFile, new FrameworkElement<TimedSwitchTunefiles, ITunefilesView>((visible & EditorElements.Tunefile) == 0 ? null : new TimedSwitchTunefiles(m_toolbox), null));
			Add(EditorElements.EventSyringe, new FrameworkElement<TimedSwitchSyringePump, ISyringeView>((visible & EditorElements.SyringePump) == 0 ? null : new TimedSwitchSyringePump(m_toolbox), null));
			Add(EditorElements.EventSwitchCloser, new FrameworkElement<TimedSwitchContactClosure, ITimedSwitchView>((visible & EditorElements.ContactClosure) == 0 ? null : new TimedSwitchContactClosure(m_toolbox), null));
			Add(EditorElements.EventCustom, new FrameworkElement<TimedSwitchValve, ITimedSwitchView>((visible & EditorElements.TimedSwitchValve) == 0 ? null : new TimedSwitchValve(m_toolbox, 0), null));
			Add(EditorElements.EventCustomB, new FrameworkElement<TimedSwitchValve, ITimedSwitchView>((visible & EditorElements.TimedSwitchValve2) == 0 ? null : new TimedSwitchValve(m_toolbox, 1), null));
			Add(EditorElements.LockMassesList, new FrameworkElement<LockMassPresenter, ITableView>(new LockMassPresenter(m_toolbox, data), null));
			Add(EditorElements.InclusionList, new FrameworkElement<InclusionListPresenter, ITableView>(new InclusionListPresenter(m_toolbox, data), null));
			Add(EditorElements.ExclusionList, new FrameworkElement<ExclusionListPresenter, ITableView>(new ExclusionListPresenter(m_toolbox, data), null));
			Add(EditorElements.NeutralLoss, new FrameworkElement<NeutralLossListPresenter, ITableView>(new NeutralLossListPresenter(m_toolbox, data), null));
			Add(EditorElements.TagMasses, new FrameworkElement<TagsListPresenter, ITableView>(new TagsListPresenter(m_toolbox, data), null));

			// The factories' nodes are sorted into templates and the tools that are visible; every node,
			// a hidden one too, becomes a type that the serializer knows.
			foreach (IFactory factory in factories)
			{
				foreach (INodeInfo info in factory.GetNodes())
				{
					Register(info.Node);
					if (info.Node is ITemplate)
					{
						m_templates.Add(info);
					}
					else if (info.Visible)
					{
						m_tools.Add(info);
					}
				}
			}
		}

		internal Toolbox Toolbox
		{
			get { return m_toolbox; }
		}

		internal IMethod Method
		{
			get { return m_method; }
		}

		internal List<INodeInfo> Templates
		{
			get { return m_templates; }
		}

		internal List<INodeInfo> Tools
		{
			get { return m_tools; }
		}

		/// <summary>
		/// The user interface, null when the editor runs without one.
		/// </summary>
		internal System.Windows.Forms.Control Ui
		{
			get { return m_ui as System.Windows.Forms.Control; }
		}

		/// <summary>
		/// Creates the user interface, places it under the native parent and sets it up with the
		/// method's elements, templates and tools.
		/// </summary>
		internal void CreateUi(IntPtr parentHandle)
		{
			EditorUi ui = new EditorUi(m_toolbox, this);
			m_ui = ui;
			m_toolbox.SetEditorUi(ui);
			// The switches were built before the user interface: they now take its time ranges, which
			// the Gantt and the chromatogram share.
			IRange visible, total;
			m_toolbox.GetMethodTimeCoreRanges(out visible, out total);
			foreach (IAxisPresenter axis in m_method.Leaves.OfType<IAxisPresenter>())
				axis.Model = m_toolbox.CreateAxisModel(new Range(0M, 0M), new Range(0M, 0M), visible, total);
			ui.SetParent(parentHandle);
			ui.SetupInitialize(m_elements);
			ui.SetupFinished(m_templates, m_tools);
		}

		private void Add(EditorElements element, IFrameworkElement frameworkElement)
		{
			m_elements[element] = frameworkElement;
			if (frameworkElement.Presenter != null)
			{
				Register(frameworkElement.Presenter);
				m_toolbox.EstablishLink(m_method, frameworkElement.Presenter);
			}
		}

		private void Register(INode node)
		{
			if (node != null)
			{
				m_toolbox.KnownTypes[node.FullInternalName] = node;
			}
		}

		public void Dispose()
		{
			IDisposable ui = m_ui as IDisposable;
			m_ui = null;
			if (ui != null)
			{
				ui.Dispose();
			}
			if (m_method != null)
			{
				m_method.Dispose();
				m_method = null;
			}
			if (m_toolbox != null)
			{
				m_toolbox.Dispose();
				m_toolbox = null;
			}
		}
	}
}
