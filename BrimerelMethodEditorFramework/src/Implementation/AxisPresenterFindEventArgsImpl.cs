/*
 * Carries an axis orientation fixed at construction and a settable presenter slot, which
 * AxisPresenter's seeking handler fills when its view and orientation match.
 */
using Brimerel.MethodEditor.Link.Toolbox.Axis;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	public class AxisPresenterFindEventArgsImpl : AxisPresenterFindEventArgs
	{
		private AxisOrientation m_orientation;

		private IAxisPresenter m_presenter;

		internal AxisPresenterFindEventArgsImpl(AxisOrientation orientation)
		{
			m_orientation = orientation;
		}

		public override AxisOrientation Orientation
		{
			get { return m_orientation; }
		}

		public override IAxisPresenter Presenter
		{
			get { return m_presenter; }
			set { m_presenter = value; }
		}
	}
}
