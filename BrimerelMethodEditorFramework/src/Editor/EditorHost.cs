using System;
using System.Windows;
using Brimerel.MethodEditor.Link;


namespace Brimerel.MethodEditor.Framework.Editor {

	#region EditorHost class

	/// <summary> This class provides an instance of the MethodEditor for the given instrument values.
	/// </summary>
	internal class EditorHost : EditorHostBase, IMethodEditor, IMethodEditorBase, IDisposable {
		#region Constructors
		/// <summary> Initializes a new instance of the EditorHost class.
		/// </summary>
	    internal EditorHost(IInstrumentValues instrumentValues)
            : base(instrumentValues)
		{ }
	
		#endregion Constructors

		#region Methods
		/// <summary> Instantiates the method editor.
		/// </summary>
		/// <param name="preparationDelegate">Callback to call before instantiation.</param>
        public void Instantiate(SetupPreparationDelegate preparationDelegate)
		{
            // A second call is refused here because Editor is already set, so an editor is created
            // at most once per host and the preparation callback is not run again.
            if(Editor != null)
            {
                throw new System.InvalidOperationException("The method editor is already instantiated.");
            }

            // Passes IntPtr.Zero and false to the base overload; that overload's handling of these
            // arguments is not shown here.
            Instantiate(preparationDelegate, IntPtr.Zero, false);
		}
		#endregion Methods
	}

	#endregion EditorHost class
}
