using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// The framework's services, handed to the plug-ins.
    /// </summary>
    public interface IToolbox
    {
        /// <summary>
        /// Raised when SelectionList is replaced by another list.
        /// </summary>
        event EventHandler SelectionListChanged;

        IInstrumentValues InstrumentValues { get; }
        bool UiAvailable { get; }

        /// <summary>
        /// An example node of each type that can be deserialized, by its full internal name.
        /// </summary>
        Dictionary<string, INode> KnownTypes { get; }
        ISerializeToolbox SerializeToolbox { get; }
        IChromeleonToolbox Chromeleon { get; }
        IPaintToolboxForms PaintToolbox { get; }

        /// <summary>
        /// The size of one node in the sketch; each call returns a new copy.
        /// </summary>
        ISpan ItemSize { get; }

        /// <summary>
        /// The selection whose properties the editor shows, with the formats of its caption:
        /// {0} is the first item's text, {1} the count and {2} the first node's public name.
        /// </summary>
        ISignallingList<object> SelectionList { get; }
        string SingleSelectionDescription { get; }
        string MultipleSelectionDescription { get; }

        IMethod GetMethod();

        /// <summary>
        /// The node itself or the nearest node above it, through parents and compound masters,
        /// that is a T; the default of T when there is none.
        /// </summary>
        T FindUp<T>(INode node);

        /// <summary>
        /// Links child below parent: as a compound child when compound is true, as a child or leaf
        /// when it is false, and as a compound child if the parent takes it so when it is null.
        /// Returns false when the parent does not accept the child.
        /// </summary>
        bool EstablishLink(IActivityNode parent, INode child, bool? compound = null);

        /// <summary>
        /// Unlinks the node from its parent and disposes it.
        /// </summary>
        void Destroy(INode node);

        /// <summary>
        /// Tells the editor that the selected objects or what they show changed.
        /// </summary>
        void SelectionUpdated(bool layoutChanged);

        INodeVisualState CreateVisualState(IActivityNode node);
        IDelayedUpdateAdapter CreateDelayedUpdateAdapter(object owner);
        ISignallingList<T> CreateList<T>();
        IArea CreateArea();
        IArea CreateArea(IPosition start, IPosition end);
        IArea CreateArea(IPosition start, ISpan span);
        IRange CreateRange(IRange reference);
        IRange CreateRange(decimal start, decimal end);
        IImageManager CreateImageManager();
        ITemplate CreateTemplate();
        INumberWithUnit CreateNumberWithUnit(decimal number, string unit);
        IUnit CreateUnit(string name, decimal value, StringComparison nameComparer);

        /// <summary>
        /// The units of a ';'-separated list of names, each with an optional "=factor", e.g.
        /// "s;ms=0.001;min=60"; a unit without a factor has the factor 1.
        /// </summary>
        IList<IUnit> CreateUnitList(string units);

        /// <summary>
        /// A presenter of time ranges in the base unit "min", "h" or "s". never and always are
        /// ';'-separated names of the empty and the whole range; null adds none.
        /// </summary>
        IUiRange CreateTimeRangePresenter(decimal minimum, decimal maximum, int displayDigits, decimal minimumDistance, bool supportCenterWidth = false,
                                          string baseUnit = "min", string never = null, string always = null);

        /// <summary>
        /// A presenter of ranges with the given units and names of values; never and always are
        /// ';'-separated names of the empty and the whole range; null adds none.
        /// </summary>
        IUiRange CreateRangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance, bool supportCenterWidth,
                                      IList<IUnit> units, IList<IValueReplacement> minimumReplacements, IList<IValueReplacement> maximumReplacements,
                                      string never = null, string always = null);

        IUiNumberWithUnitDefinition CreateNumberWithUnitDefinition(string name, decimal increment, decimal minimumIncrement, int fractionalDigits,
                                                                   decimal minimum, decimal maximum, IEnumerable<IValueReplacement> substitutes,
                                                                   IEnumerable<IFactor> translations, string format);

        /// <summary>
        /// A number with unit in the given units, which shows the others translated into the
        /// preferred ones.
        /// </summary>
        IUiNumberWithUnit CreateNumberWithUnitPresenter(IEnumerable<IUiNumberWithUnitDefinition> unitDefinitions, IEnumerable<string> preferredUnits);
        IAxisModel CreateAxisModel(IRange guiVisible, IRange guiAccess, IRange dataVisible, IRange dataTotal);
        IRowData CreateRow();

        /// <summary>
        /// The area with its position and size multiplied by scale.
        /// </summary>
        IArea Scale(IArea area, decimal scale);

        /// <summary>
        /// Lays the nodes out next to each other, starting at the core bounds, grows the core
        /// bounds along the arrangement and returns the bounds of all nodes.
        /// </summary>
        IArea Layout<T>(IEnumerable<T> nodes, ref IArea coreBounds, ISpan gap, ISpan itemSize, Orientation orientation, Arrangement arrangement) where T : IActivityNode;

        /// <summary>
        /// The node of the subtree whose core bounds contain the position, or null.
        /// </summary>
        IActivityNode HitTest(IActivityNode node, IPosition position);

        /// <summary>
        /// Draws the standard link line from parent to child inside the region.
        /// </summary>
        void PaintStandardLink(Graphics g, IActivityNode parent, IActivityNode child, Orientation orientation, Region region, decimal scale);

        /// <summary>
        /// The method's visible and total time ranges that all time views share.
        /// </summary>
        void GetMethodTimeCoreRanges(out IRange timeVisible, out IRange timeTotal);

        /// <summary>
        /// The replacements that stand for an unbounded maximum and an unbounded minimum: the
        /// given names, then the standard names of infinity, each for the given value.
        /// </summary>
        void GetInfinityLists(decimal maximum, string[] maximumNames, decimal minimum, string[] minimumNames, out IList<IValueReplacement> maxima, out IList<IValueReplacement> minima);

        void SetPrimaryWindowContent(ICloseRequestControl presenter, string title);
    }
}
