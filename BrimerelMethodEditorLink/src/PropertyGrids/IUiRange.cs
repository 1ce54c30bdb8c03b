// IUiRange: a range as the user edits it, with the limits and names of its editor boxes.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A range as the user edits it.
    /// </summary>
    public interface IUiRange
    {
        decimal Low { get; set; }
        decimal High { get; set; }
        int FractionalDigits { get; }
        IList<IUnit> Units { get; }
        bool ShowCenterWidth { get; }
        IList<IValueReplacement> GetValueNames(RangeEditBox target);
        IList<IRangeReplacement> GetRangeNames();
        void GetMinimumMaximum(out decimal minimum, out decimal maximum, RangeEditBox target);
        void GetMinimumIncrement(out decimal? minimumIncrement, RangeEditBox target);
        void Check(ref decimal low, ref decimal high, RangeEditBox source);
        IUiRange CreateFrom(decimal low, decimal high);
        IUiRange CreateFrom(IRange range);
    }
}
