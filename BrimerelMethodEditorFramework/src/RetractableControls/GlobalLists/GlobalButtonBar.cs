/*
 * Shows a menu strip of global-list buttons and, on a click, opens the matching presenter in the
 * toolbox's primary window. Setting Toolbox resizes the button icons and shows only the buttons
 * whose elements the toolbox marks visible. PresenterToView must be filled before any button is
 * clicked, since the click handler looks up the presenter by the clicked item's Tag. Setting
 * Method moves the ContentChanged subscription to the new method and calls an overridable hook.
 * Disposal runs Cleanup, which detaches that subscription and drops the references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists
{
    public partial class GlobalButtonBar : UserControl
    {
        #region Fields (3)

        private CatalogXaml m_parent;
        private IMethod m_method;
        private IToolbox m_toolbox;
        #endregion Fields

        #region Constructors (1)

        public GlobalButtonBar()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties (4)

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IToolbox Toolbox
        {
            get { return m_toolbox; }
            set
            {
                m_toolbox = value;

                EditorElements toolboxElements = Toolbox.InstrumentValues.Visible;

                // Icons are scaled to the strip's ImageScalingSize (24x24 from the designer). Each
                // assignment resizes the current images again.
                if (value != null)
                {
                    // Fixed size
                    foreach (ToolStripItem item in MenuStripMain.Items)
                    {
                        item.Image = ImageManager.Resize(item.Image, MenuStripMain.ImageScalingSize);
                    }
                }

                // Each button's visibility follows one flag bit of the toolbox's visible elements.
                // For example, if Visible holds InclusionList but not ExclusionList, Inclusion
                // shows and Exclusion hides.
                ToolStripMenuItemLockMasses.Visible = ((toolboxElements & EditorElements.LockMassesList) != 0);
                ToolStripMenuItemInclusion.Visible = ((toolboxElements & EditorElements.InclusionList) != 0);
                ToolStripMenuItemExclusion.Visible = ((toolboxElements & EditorElements.ExclusionList) != 0);
                ToolStripMenuItemNeutralLoss.Visible = ((toolboxElements & EditorElements.NeutralLoss) != 0);
                ToolStripMenuItemTagMasses.Visible = ((toolboxElements & EditorElements.TagMasses) != 0);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public CatalogXaml OuterParent
        {
            get { return m_parent; }
            set
            {
                m_parent = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IMethod Method
        {
            get { return m_method; }
            set
            {
                // The old method is unsubscribed first, so the control never stays attached to a
                // method it no longer holds.
                if (m_method != null)
                {
                    m_method.ContentChanged -= Method_ContentChanged;
                }

                // The hook runs only when the reference changes, including to or from null.
                // Assigning the same method again re-subscribes without a refresh.
                bool globalListsChanged = m_method != value;

                m_method = value;

                if (m_method != null)
                {
                    m_method.ContentChanged += Method_ContentChanged;
                }

                if (globalListsChanged)
                {
                    Method_ContentChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        internal Dictionary<EditorElements, IFrameworkElement> PresenterToView { get; set; }
        #endregion Properties

        #region Methods (3)

        // Private Methods (1) 
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            // Cleanup is called from Dispose before the designer components are disposed. Nothing
            // is released when only unmanaged disposal is requested.
            if (disposeAlsoManagedStuff)
            {
                if (m_method != null)
                {
                    m_method.ContentChanged -= Method_ContentChanged;
                    m_method = null;
                }

                m_parent = null;
                m_toolbox = null;
            }
        }

        // Protected Methods (2) 
        protected virtual void Method_ContentChanged()
        {
        }

        /// <summary>
        /// Adapts the ContentChanged event signature to the parameterless virtual hook that
        /// subclasses override.
        /// </summary>
        protected void Method_ContentChanged(object sender, EventArgs e)
        {
            Method_ContentChanged();
        }

        #endregion Methods

        #region Event Handlers (2)

        public override Size GetPreferredSize(Size proposedSize)
        {
		    // Height comes from the strip's flow layout, and width is never below the proposed
		    // width. For example, if the strip wants 500 and 689 is proposed, the result width is
		    // 689.
		    Size result = MenuStripMain.GetPreferredSize(proposedSize);
		    result.Width = Math.Max(result.Width, proposedSize.Width);
		    return result;
	    }

        private void MenuStripMain_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // A null Tag becomes an empty string, which matches no case, so control stays null and
            // the click does nothing.
            string itemTag = e.ClickedItem.Tag != null ? e.ClickedItem.Tag.ToString() : "";

            INode control = null;
            switch (itemTag)
            {
                case "LockMasses":
                    // The dictionary indexer throws if PresenterToView lacks the key for the
                    // clicked button.
                    control = PresenterToView[EditorElements.LockMassesList].Presenter;
                    break;
                case "InclusionList":
                    control = PresenterToView[EditorElements.InclusionList].Presenter;
                    break;
                case "ExclusionList":
                    control = PresenterToView[EditorElements.ExclusionList].Presenter;
                    break;
                case "NeutralLoss":
                    control = PresenterToView[EditorElements.NeutralLoss].Presenter;
                    break;
                case "TagMasses":
                    control = PresenterToView[EditorElements.TagMasses].Presenter;
                    break;
            }

            var toolbox = Toolbox;
            // Only presenters that implement ICloseRequestControl are passed to the toolbox.
            // Others are ignored, as is a click while no toolbox is set.
            var view = control as ICloseRequestControl;
            if (toolbox != null && view != null)
            {
                toolbox.SetPrimaryWindowContent(view, null);
            }
        }
        #endregion Event Handlers
    }
}
