// EditorHostBase: what the method editor hosts share: they own the Editor, instantiate it, and load, save and
// audit its method for the acquisition program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Translator;
using Brimerel.MethodEditor.Framework.ViInteraction;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;

using VI = Brimerel.Xcalibur.VI_1_0;

namespace Brimerel.MethodEditor.Framework.Editor
{
	/// <summary>
	/// Owns the Editor of one instrument's method editor; it is null until instantiated.
	/// </summary>
	internal abstract class EditorHostBase : IDisposable
	{
		private IInstrumentValues m_instrumentValues;

		protected EditorHostBase(IInstrumentValues instrumentValues)
		{
			m_instrumentValues = instrumentValues;
		}

		internal Editor Editor { get; private set; }

		/// <summary>
		/// Builds the Editor, hands it the host's factories and, with a user interface, creates it under
		/// the parent window. The built method is the first save point.
		/// </summary>
		internal void Instantiate(SetupPreparationDelegate preparationDelegate, IntPtr parentHandle, bool withUi)
		{
			Editor = new Editor(m_instrumentValues, preparationDelegate, withUi);
			if (withUi)
			{
				Editor.CreateUi(parentHandle);
			}
			TakeSavePoint();
		}

		/// <summary>
		/// Replaces the method with the one that the instrument's substorage of a method file holds. The loader
		/// refuses a method of another instrument or version before the editor's method is touched.
		/// </summary>
		public void Load(object storage)
		{
			byte[] data = Encoding.Unicode.GetBytes(MethodFile.Read((VI.IStorage)storage));
			INode read = Serializer.Deserialize(data, Editor.Toolbox);
			// The segment's copy adds the read experiments to those it holds, so the editor's go first.
			foreach (IAction experiment in Editor.Method.Children[0].Children.ToArray())
			{
				Editor.Toolbox.Destroy(experiment);
			}
			read.CopyTo(Editor.Method);
			TakeSavePoint();
		}

		/// <summary>
		/// Writes the method's XML and its plain-text summary, 80 characters wide as on the summary tab, into the
		/// instrument's substorage of a method file.
		/// </summary>
		public void Save(object storage)
		{
			StringBuilder summary = new StringBuilder();
			Editor.Method.Summarize(summary, CultureInfo.CurrentCulture, SummaryMode.Normal, 0);
			PureTextSummaryTranslator translator = new PureTextSummaryTranslator();
			translator.Parse(summary, CultureInfo.CurrentCulture);
			string text;
			translator.Layout(out text, 80);
			MethodFile.Write((VI.IStorage)storage, Encoding.UTF8.GetString(Serializer.Serialize(Editor.Method, Editor.Toolbox)), text);
			TakeSavePoint();
		}

		public IList<Cfr21Entry> GetAuditEntries()
		{
			List<Cfr21Entry> entries = new List<Cfr21Entry>();
			Editor.Method.GetStorageState(Cfr21Entry.Type.Changes, entries, Cfr21Entry.Type.None);
			return entries;
		}

		public bool IsModified
		{
			get { return ((IQuickModificationDetection)Editor.Method).QuickIsModified; }
		}

		/// <summary>
		/// Makes the method as it is now the state that the audit entries and IsModified compare with.
		/// </summary>
		private void TakeSavePoint()
		{
			Editor.Method.GetStorageState(Cfr21Entry.Type.None, new List<Cfr21Entry>(), Cfr21Entry.Type.Changes);
		}

		public void Dispose()
		{
			if (Editor != null)
			{
				Editor.Dispose();
				Editor = null;
			}
		}
	}
}
