using System.ComponentModel;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Drawing;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Framework.Properties;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Valves
{
	//***********************************************************************
	/// <summary>
	/// Divert Valve A
	/// </summary>
	public class ValveViewA : TimedSwitchView
	{
		/// <summary>
		/// The designer container has to exist before the property container is built, because
		/// Dispose releases both.
		/// </summary>
		public ValveViewA() : base()
		{
			InitializeComponent();

			// The view owns this property container. Cleanup disposes it, and PropertySet returns
			// null from then on.
			this.m_properties	= new ValveAPropertyContainer(this);
		}

		private TimedSwitchPropertyContainer	m_properties;
		/// <summary>
		/// The badge colour is computed once per instance and is the same for valve A and valve B.
		/// </summary>
		private Color			m_badgeColor = PaintToolbox.Gamma(Color.RoyalBlue, 1.6f);

		//*******************************************************************
		/// <summary>
		/// clean UP
		/// </summary>
		/// <param name="disposeAlsoManagedStuff">any value</param>
		private void Cleanup(bool disposeAlsoManagedStuff)
		{
			//******* managed stuff...
			if(disposeAlsoManagedStuff && this.m_properties != null)
			{
				// Setting the field to null after Dispose makes a second Dispose call skip this
				// block.
				this.m_properties.Dispose();
				this.m_properties = null;
			}
		}

		//*******************************************************************
		/// <summary>
		/// get the device name
		/// </summary>
		/// <returns>device name</returns>
		public override EditorElements Element 
		{
			// Element and Id are what tell valve A from valve B, since ClassName is the same for
			// both.
			get {return EditorElements.DivertValveA;}
		}

		//*******************************************************************
		/// <summary>
		/// get the property set
		/// </summary>
		/// <returns>properties</returns>
		internal override TimedSwitchPropertyContainer PropertySet
		{
			get {return this.m_properties;}
		}
		
		//*******************************************************************
		/// <summary>
		/// get the Window image
		/// </summary>
		/// <returns>device Window image</returns>
		protected override System.Drawing.Image WindowImage
		{
			get
			{
				// The picture follows the start position, so toggling "Start in 1-2" swaps the
				// image.
				if(this.StartInLow)
					return Resources.Valve_a1;
				return Resources.Valve_a2;
			}
		}

		//*******************************************************************
		/// <summary>
		/// get the backcolor
		/// </summary>
		/// <returns>device backcolor</returns>
		protected override Color BadgeColor
		{
			get
			{
				return	m_badgeColor;
			}
		}

		//*******************************************************************
		/// <summary>
		/// get the device id
		/// </summary>
		/// <returns>device id</returns>
		public override int Id
		{
			// Valve A is 0 and valve B is 1.
			get {return 0;}
		}


		//*******************************************************************
		/// <summary>
		/// get the device class name
		/// </summary>
		/// <returns>model class name</returns>
		public override string ClassName
		{
			// Activate appends " A" to this shared name to form the selection title.
			get {return "Divert Valve";}
		}
		
		//*******************************************************************
		/// <summary>
		/// activate the windows (selection of windows)
		/// </summary>
		protected override void Activate()
		{
			// Without a toolbox nothing is selected. An empty selection list falls back to this
			// view's own property set.
			if(this.Toolbox != null)
			{
				//******* add the default property set if no selection is possible
				if(this.SelectionList.Count == 0)
					this.SelectionList.Add(this.m_properties);

				//******* set as selected...
				this.Toolbox.SetSelectionList(this.SelectionList, this.ClassName + " A", "");
			}
		}

		//*******************************************************************
		// Clean up any resources being used.
		/// <summary>
		/// Cleanup
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			// The view's own members are released before the base class disposes.
			Cleanup(disposing);
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private System.ComponentModel.IContainer components;

		//***********************************************************************
		//***********************************************************************
		private class ValveAPropertyContainer : TimedSwitchPropertyContainer
		{
			//*******************************************************************
			internal ValveAPropertyContainer(ValveViewA view)
				: base(view)
			{
			}

			//*******************************************************************
			[System.ComponentModel.Category("General")]
			[System.ComponentModel.DisplayName("Used")]
			[System.ComponentModel.Description("Decide if the divert valve will be operated by instrument.")]
			public override bool Controlled
			{
				get
				{
					return base.Controlled;
				}
				set
				{
					// The override only attaches the grid's category, name and description, and
					// the value is kept by the base.
					base.Controlled = value;
				}
			}   

			//*******************************************************************
			[System.ComponentModel.Category("General")]
			[System.ComponentModel.DisplayName("Start in 1-2")]
			[System.ComponentModel.Description("Decide if the initial state will be \"1-2\".")]
			public override bool StartInLow
			{
				get
				{
					return base.StartInLow;
				}
				set
				{
					// "Start in 1-2" maps to StartInLow, which also picks the window image.
					base.StartInLow = value;
				}
			} 
			
		}
	}
}
