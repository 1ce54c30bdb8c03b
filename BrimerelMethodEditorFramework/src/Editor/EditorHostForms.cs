// EditorHostForms: the method editor for a Windows Forms host, which places the editor's control itself.
using System;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Editor
{
	/// <summary>
	/// Instantiates the method editor with its user interface and hands the host that control.
	/// </summary>
	internal class EditorHostForms : EditorHostBase, IFormsMethodEditor
	{
		internal EditorHostForms(IInstrumentValues instrumentValues)
			: base(instrumentValues)
		{
		}

		public Control Instantiate(SetupPreparationDelegate preparationDelegate)
		{
			if (Editor != null)
			{
				throw new InvalidOperationException("The method editor is already instantiated.");
			}
			Instantiate(preparationDelegate, IntPtr.Zero, true);
			return Editor.Ui;
		}
	}
}
