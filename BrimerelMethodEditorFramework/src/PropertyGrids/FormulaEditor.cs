using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using System.ComponentModel;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views;
using Brimerel.MethodEditor.Framework.Helper;
namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
  /// <summary>
  /// provides a context menu for formulas in lct method editor. This implements
  /// the UITypeEditor that shows up just before editing the property formula.
  /// the UI is a modal user control from the formula editor.
  /// </summary>
  /// <nsreg defaultNamespace="FormulaEditorEditor" recommendedtagname="uieditor" />
  public class FormulaEditor : UITypeEditor, ICancelableUiTypeEditor
  {
    TableField m_preferredField;
    internal FormulaEditor(TableField preferredField)
    {
      m_preferredField = preferredField;
    }
    #region IUITypeEditor Members

    /// <summary>
    /// Implementation of the interface <see cref="System.Drawing.Design.UITypeEditor.GetEditStyle"/>
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that supplies the caller's context.</param>
    /// <returns>A UITypeEditorEditStyle value that indicates the requested editing style. If the UITypeEditor does
    /// not support this method, GetEditStyle will always return UITypeEditorEditStyle.None.</returns>
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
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
    /// Tells if the editor canceled the operation
    /// </summary>
    public bool Canceled
    {
      get;
      private set;
    }

    /// <summary>
    /// Implementation of the interface <see cref="System.Drawing.Design.UITypeEditor.EditValue"/>
    /// The method uses the <see cref="IWindowsFormsEditorService"/> behind the provider
    /// to show the formula calculator control as a drop down.
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that indicates the context in which the method is called</param>
    /// <param name="provider">An IServiceProvider to get System.Drawing.Design.IWindowsFormsEditorService (<see cref="IWindowsFormsEditorService"/>)
    /// to show the user control.</param>
    /// <param name="value">The value of the object to edit.</param>
    /// <returns>The new value of the object. If the value of the object hasn't changed, this method should return the same
    /// object it was passed.</returns>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
    {
      var lv = (RetractableControls.GlobalLists.Views.ListView) provider.GetService(typeof (RetractableControls.GlobalLists.Views.ListView));
      if (lv != null && lv.Toolbox != null)
        using (var dstore = new ExtendedFormulaData(lv))
        {
          // The inner overload fills dstore.ColumnData on OK and clears it on cancel, so the
          // import below runs only for accepted edits.
          value = EditValue(dstore, provider, value);
          var rowController = dstore.Data as IRowDataAcceptor;
          if (rowController != null && dstore.ColumnData != null)
            rowController.Import(dstore.Row, dstore, true);
        }
      // The value is returned unchanged when no list view or toolbox is available.
      return value;
    }
    internal object EditValue(ExtendedFormulaData dataStore, IServiceProvider provider, Object value)
    {
      // assume canceled until a value is accepted
      Canceled = true;
      if (provider != null)
      {
        IWindowsFormsEditorService editService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
        if (editService != null)
        {
          var changeable = Brimerel.MassCalculator.Changeable.All;
          // do not allow edititing elemental values in method tab, if these column is not there
          if (dataStore != null)
          {
            // The as cast gives null when Data is not a TablePresenter, and the next line then
            // throws on presenter.Model.
            TablePresenter presenter = dataStore.Data as TablePresenter;
            // Each flag missing from the model's Essential mask removes that part from the
            // calculator, e.g. no ElementsAllowed leaves All without Elements.
            if ((presenter.Model.Essential & ModelFlags.ElementsAllowed) == 0)
              changeable &= (~Brimerel.MassCalculator.Changeable.Elements);
            if ((presenter.Model.Essential & ModelFlags.ChargeAllowed) == 0)
              changeable &= (~Brimerel.MassCalculator.Changeable.Charge);
          }
          // dataStore is dereferenced here even when the check above skipped it, so this method
          // needs a non-null data store.
          Brimerel.MassCalculator.IWindowAccess ipwnd = dataStore.Calculator.CreateControl(changeable,
                      new System.Drawing.Rectangle(0, 0, 100, 100), true, System.Drawing.SystemColors.Control);
          ipwnd.PreviewDialogKey += (sender, ke) =>
          {
            // Return closes the drop down while leaving ipwnd.Canceled unchanged, which the code
            // below treats as acceptance.
            if (ke.KeyData == Keys.Return)
              editService.CloseDropDown();
            if (ke.KeyData == Keys.Escape)
            {
              // Canceled is set before closing because DropDownControl returns as soon as the drop
              // down closes and the flag is read right after.
              ipwnd.Canceled = true;
              editService.CloseDropDown();
            }
          };
          // modal call
          editService.DropDownControl(Control.FromHandle(ipwnd.Handle));
          // propagate that to outside
          if (ipwnd.Canceled)
          {
            // Clearing ColumnData is what stops the caller from importing the row after a cancel.
            dataStore.ColumnData = null;
          }
          else
          {
            Canceled = false;
            // return the value of the preferred field
            ICellData cell;
            // When the preferred field is missing from the result, the old value is returned while
            // Canceled is still reported as false.
            if (dataStore.ColumnData.TryGetValue(m_preferredField, out cell))
            {
              value=cell==null?null:cell.Data;
            }
          }
        }
      }
      return value;
    }


    #endregion
  }
}
