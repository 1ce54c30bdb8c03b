// IAxisModel: the ranges of an axis, on screen and in data units.
using System;

namespace Brimerel.MethodEditor.Link.Toolbox.Axis
{
    /// <summary>
    /// The visible and accessible screen ranges of an axis and its visible and total data ranges.
    /// Changed fires when a data range changes.
    /// </summary>
    public interface IAxisModel
    {
        event EventHandler Changed;
        IRange GuiVisible { get; }
        IRange GuiAccess { get; }
        IRange DataVisible { get; }
        IRange DataTotal { get; }
    }
}
