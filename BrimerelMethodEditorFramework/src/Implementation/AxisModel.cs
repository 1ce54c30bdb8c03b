/*
 * Groups the four ranges of one axis: a visible and an accessible range on the GUI side, and a
 * visible and a total range on the data side. It exposes the stored instances directly and
 * re-raises their Changed events as its own. Only the two data ranges are watched, so a change in
 * either GUI range raises nothing here.
 */
using System;

using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;


namespace Brimerel.MethodEditor.Framework.Implementation
{
	/// <summary>
	/// Класс-реализация интерфейса <see cref="IAxisModel"/>
	/// </summary>
	internal class AxisModel: IAxisModel, IChanged
	{
		IRange m_guiVisible		= new Range( 0.0M, 0.0M );
		IRange m_guiAccess		= new Range( 0.0M, 0.0M );
		IRange m_dataVisible	= new Range( 0.0M, 0.0M );
		IRange m_dataTotal		= new Range( 0.0M, 0.0M );

		internal AxisModel()
		{
			// Subscribes to the default zero-length ranges so that the Changed forwarding also
			// works for a model built without arguments.
			LinkEvents();
		}

		internal AxisModel( IRange guiVisible, IRange guiAccess, IRange dataVisible, IRange dataTotal )
		{
			m_guiVisible	= guiVisible;
			m_guiAccess		= guiAccess;
			m_dataVisible	= dataVisible;
			m_dataTotal		= dataTotal;
			LinkEvents();
		}

		private void LinkEvents()
		{
			((IChanged)m_dataVisible).Changed += new EventHandler( SetOfRanges_Changed );
			((IChanged)m_dataTotal).Changed += new EventHandler( SetOfRanges_Changed );
		}

		private void SetOfRanges_Changed( object sender, EventArgs e )
		{
			// The original sender is dropped and the model itself is reported as the sender, so
			// subscribers cannot tell which data range changed.
			if ( Changed != null )
				Changed.Invoke( this, EventArgs.Empty );
		}

		#region IAxisModel Members

		public event EventHandler	Changed;

		public IRange GuiVisible
		{
			get
			{
				return m_guiVisible;	
			}
		}

		public IRange GuiAccess
		{
			get
			{
				return m_guiAccess;
			}
		}

		public IRange DataVisible
		{
			get
			{
				return m_dataVisible;
			}
		}

		public IRange DataTotal
		{
			get
			{
				return m_dataTotal;
			}
		}
		#endregion
	}
}
