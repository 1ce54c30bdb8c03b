/*
 * Provides the method-editor element for a contact closure, built on the timed switch view. The
 * constructor creates one property container for the view, and PropertySet exposes it. Activate
 * hands that container to the toolbox as the selection when the selection list is empty. The
 * nested container overrides Controlled and StartInLow only to relabel them for the property grid,
 * passing every read and write to the base. Dispose releases the container through Cleanup, then
 * the designer components, then the base view.
 */
using System.Drawing;

using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.RetractableControls.ContactClosure
{
    public class ContactClosureView : TimedSwitchView
    {
        /// <summary>
        /// Hides the base member of the same name and acts only on managed disposal. Setting the
        /// field to null after disposing makes a repeated call skip the Dispose.
        /// </summary>
        new private void Cleanup(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                if (m_properties != null)
                {
                    m_properties.Dispose();
                    m_properties = null;
                }
            }
        }

        public ContactClosureView()
        {
            InitializeComponent();
            // Runs after InitializeComponent and passes this view to the base container
            // constructor.
            m_properties = new ContactClosureView.ContactClosurePropertyContainer(this);
        }

        public override EditorElements Element
        {
            get 
            {
                return EditorElements.ContactClosure; 
            }
        }

        internal override TimedSwitchPropertyContainer PropertySet
        {
            get
            {
                return m_properties;
            }
        }

        private TimedSwitchPropertyContainer m_properties;
        /// <summary>
        /// The attributes on each override set the category, display name and description shown in
        /// the property grid, while the value handling stays that of the base container.
        /// </summary>
        private class ContactClosurePropertyContainer : TimedSwitchPropertyContainer
        {
            internal ContactClosurePropertyContainer(ContactClosureView view)
                : base(view)
            {
            }

            [
			System.ComponentModel.Category("General"),
			System.ComponentModel.DisplayName("Used"),
			System.ComponentModel.Description("Decide if contact closure will be changed by instrument.")
		    ]
            public override bool Controlled
            {
                get
                {
                    return base.Controlled;
                }
                set
                {
                    base.Controlled = value;
                }
            }

            [
			System.ComponentModel.Category("General"),
			System.ComponentModel.DisplayName("Start in Closed"),
			System.ComponentModel.Description("Decide if the initial state will be \"closed\".")
		    ]
            public override bool StartInLow
            {
                get
                {
                    return base.StartInLow;
                }
                set
                {
                    base.StartInLow = value;
                }
            }
        }

        #region Overriden members
        /// <summary>
        /// Picks the closed image when StartInLow is true, matching the "Start in Closed" label the
        /// container gives that property, and the other image otherwise.
        /// </summary>
        protected override Image WindowImage
        {
            get
            {
                if (!StartInLow)
                    return Properties.Resources.GL_ContactClosure6;
                else
                    return Properties.Resources.GL_ContactClosureClose;
            }
        }

        private System.ComponentModel.IContainer components;

        protected override Color BadgeColor
        {
            get
            {
                return m_badgeColor;
            }
        }

        private Color m_badgeColor = Color.DarkKhaki;

        protected override Color BadgeTextColor
        {
            get
            {
                return m_badgeTextColor;
            }
        }

        private Color m_badgeTextColor = Color.Black;

        public override int Id
        {
            get
            {
                return 0;
            }
        }

        public override string ClassName
        {
            get
            {
                return "Contact Closure";
            }
        }

        /// <summary>
        /// Does nothing without a toolbox. The container is added only when the list is empty, so
        /// repeated activations don't add it twice before the list is passed on with the class
        /// name.
        /// </summary>
        protected override void Activate()
        {
            if (this.Toolbox != null)
            {
                if (this.SelectionList.Count == 0)
                {
                    this.SelectionList.Add(m_properties);
                }

                this.Toolbox.SetSelectionList(this.SelectionList, this.ClassName, "");
            }
        }

        //<summary> 
        // Clean up any resources being used.
        //</summary>
        protected override void Dispose(bool disposing)
        {
            // Called first, so the property container is released before the designer components
            // and the base view.
            Cleanup(disposing);

            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        //<summary>
        // Required method for Designer support - do not modify 
        // the contents of this method with the code editor.
        //</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion //Overriden members
    }
}
