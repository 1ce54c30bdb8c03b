// AxisPresenterFindEventArgs: asks the listeners of a view for the presenter of one axis.
using System;

namespace Brimerel.MethodEditor.Link.Toolbox.Axis
{
    /// <summary>
    /// Carries the orientation looked for; the presenter that owns that axis puts itself into
    /// Presenter.
    /// </summary>
    public abstract class AxisPresenterFindEventArgs : EventArgs
    {
        public abstract AxisOrientation Orientation { get; }
        public abstract IAxisPresenter Presenter { get; set; }
    }
}
