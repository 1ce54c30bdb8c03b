// EditorHostBase: what the method editor hosts share: they own the Editor and instantiate it.
using System;
using Brimerel.MethodEditor.Link;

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
		/// the parent window.
		/// </summary>
		internal void Instantiate(SetupPreparationDelegate preparationDelegate, IntPtr parentHandle, bool withUi)
		{
			Editor = new Editor(m_instrumentValues, preparationDelegate, withUi);
			if (withUi)
			{
				Editor.CreateUi(parentHandle);
			}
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
