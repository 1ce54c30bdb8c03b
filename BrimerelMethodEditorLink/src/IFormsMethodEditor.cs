// IFormsMethodEditor: the Windows Forms method editor that IFramework creates.
using System;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The Windows Forms version of the method editor: instantiated, it hands the host its control.
    /// </summary>
    public interface IFormsMethodEditor : IMethodEditorBase, IDisposable
    {
        Control Instantiate(SetupPreparationDelegate preparationDelegate);
    }
}
