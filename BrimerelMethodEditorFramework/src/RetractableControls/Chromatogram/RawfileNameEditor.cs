using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using System.ComponentModel;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists;
using Brimerel.MethodEditor.Framework.PropertyGrids;
namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
  /// <summary>
  /// Opens a browse dialog to select a raw file from the file system. The selected file
  /// must be loadable, otherwise the dialog stays open. Press OK to accept the selection.
  /// Press Cancel on the browse dialog to cancel the data entry.
  /// </summary>
  /// <nsreg defaultNamespace="RawfileNameEditor" recommendedtagname="uieditor" />
  internal class RawfileNameEditor : UITypeEditor, ICancelableUiTypeEditor
  {
    PropertyDescriptor m_descriptor;
    internal RawfileNameEditor(PropertyDescriptor descriptor)
    {
      m_descriptor = descriptor;
    }
    #region ICancelableUiTypeEditor Members

    /// <summary>
    /// Tells if the editor canceled the operation
    /// </summary>
    public bool Canceled
    {
      get;
      private set;
    }

    #endregion
    #region IUITypeEditor Members

    /// <summary>
    /// Implementation of the interface <see cref="System.Drawing.Design.UITypeEditor.GetEditStyle"/>
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that supplies the caller's context.</param>
    /// <returns>A UITypeEditorEditStyle value that indicates the requested editing style. If the UITypeEditor does
    /// not support this method, GetEditStyle will always return UITypeEditorEditStyle.None.</returns>
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    /// <summary>
    /// Implementation of the interface <see cref="System.Drawing.Design.UITypeEditor.GetPaintValueSupported"/>
    /// This editor does not paint a representation of the value.
    /// </summary>
    /// <param name="context">An object that indicates the context in which the method is called</param>
    /// <returns>Returns always false</returns>
    public override bool GetPaintValueSupported(ITypeDescriptorContext context)
    {
      return false;
    }

    /// <summary>
    /// Specifies that dropdown UI used to edit the property value is resizable.
    /// </summary>
    public override bool IsDropDownResizable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Implementation of the interface <see cref="System.Drawing.Design.UITypeEditor.EditValue"/>
    /// The method shows an <see cref="OpenFileDialog"/> owned by the window found behind the provider.
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that indicates the context in which the method is called</param>
    /// <param name="provider">An IServiceProvider to get the owner window and the toolbox.</param>
    /// <param name="value">The value of the object to edit.</param>
    /// <returns>The new value of the object. If the value of the object hasn't changed, this method should return the same
    /// object it was passed.</returns>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
    {
      // Canceled stays true unless the dialog ends with OK, so a null provider or a dismissed
      // dialog both report cancellation to the caller.
      Canceled = true;
      if (provider != null)
      {
        IWin32Window parent = provider.GetService(typeof(IWin32Window)) as IWin32Window;
        // The grid may not register an owner window directly; the editor service is tried as a
        // fallback, and parent can still end up null, which leaves the dialog and message box
        // without an owner.
        if (parent == null)
        {
          IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)
            provider.GetService(typeof(IWindowsFormsEditorService));
          parent = editorService as IWin32Window;
        }
        const string EXT = "RAW";
        OpenFileDialog ofd=new OpenFileDialog();
        ofd.DefaultExt=EXT;
        string v = value == null ? "" : value.ToString();
        string dir="";
        // GetDirectoryName throws on paths with invalid characters; the old value is then passed
        // whole as the file name and the initial directory stays empty.
        try
        {
          string tmpdir = System.IO.Path.GetDirectoryName(v);
          v = System.IO.Path.GetFileName(v);
          // dir is assigned only after both calls succeed, so a failure never leaves a half-split
          // path.
          dir = tmpdir;
        }
        catch { }
        ofd.FileName = v;
        ofd.InitialDirectory = dir;
        // RestoreDirectory puts the process current directory back after the dialog, so browsing
        // does not move it for the rest of the application.
        ofd.RestoreDirectory = true;
        ofd.Title = "select a tune file for this time range";
        ofd.Filter = "Brimerel RAW files (*." + EXT
         + ")|*." + EXT;
        ofd.CheckFileExists = true;
        var toolbox = provider.GetService(typeof(Implementation.Toolbox)) as Implementation.Toolbox;
        // Setting e.Cancel keeps the dialog open, so only a file that passes the load check can
        // ever produce OK.
        ofd.FileOk += (sender, e) =>
          {
            // Without a toolbox a fresh InstanceData is used, so the load check still runs with
            // default instance settings.
            e.Cancel = !RawfileLoader.IsLoadable(ofd.FileName,
              toolbox == null
                ? new Framework.Editor.Helper.InstanceData()
                : toolbox.InstanceData);
            if (e.Cancel)
            {
              MessageBox.Show(parent,
                "The rawfile " + ofd.FileName + " is empty or damaged", "Loading chromatogram file");
            }
          };
        if (ofd.ShowDialog(parent) == DialogResult.OK)
        {
          Canceled = false;
          // The full path from the dialog replaces the value, while the directory split above only
          // seeded the dialog.
          value = ofd.FileName;
        }
      }
      return value;
    }


    #endregion
  }
}
