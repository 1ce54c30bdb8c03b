/*
 * Records audit-trail entries for changed settings into a list supplied by the caller, instead of
 * producing text. String values are compared here, and an entry is added only when they differ.
 * Typed values (object, decimal, range, number with unit) are passed to Action.Compare together
 * with the list and the dotted group path, and Action.Compare decides what to append. The group
 * path is read from the base Reporter's Groups stack at the time of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic.Reporter
{
    public class Cfr21Reporter : Generic.Reporter.Reporter
    {
        public Cfr21Reporter(IList<Cfr21Entry> cfrList, PrometheusAction action)
            : base(action)
        {
            CfrList = cfrList;
        }

        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                // Only the reference is released; the caller's list keeps every entry added so
                // far.
                CfrList = null;
            }
            base.Dispose(disposeEvenManagedStuff);
        }

        public override bool IsCfr21Reporter
        {
            get { return true; }
        }

        public IList<Cfr21Entry> CfrList
        {
            get;
            private set;
        }

        public override void AddValue(string propertyName, string[] uiValues, string current, string previous)
        {
            // Unchanged values are skipped: both null, or equal strings. A null current with a
            // non-null previous still counts as a change and is recorded.
            if (current == null && previous == null)
                return;
            if (current != null && current.Equals(previous))
                return;
            // A single group is used as is, and several are joined with dots; Groups
            // ["Pump","Flow"] gives "Pump.Flow", and an empty stack gives "".
            var group = Groups.Count == 1 ? Groups[0] : string.Join(".", Groups.ToArray());
            // The entry's label is the verbose action description, the group path and the first UI
            // value, dot-separated, so uiValues must hold at least one element.
            CfrList.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, Action.Get(DescriptionType.Verbose) + "." + group + "." + uiValues[0], current, previous));
        }

        public override void AddValue(IPrometheusActionView view, string propertyName, object current, object previous)
        {
            var type = view.GetType();
            var groupName = Groups.Count == 1 ? Groups[0] : string.Join(".", Groups.ToArray());

            // The action gets the list itself, so any entry for this property is appended directly
            // to CfrList.
            Action.Compare(groupName, CfrList, current, previous, type, propertyName);
        }

        public override void AddValue(IPrometheusActionView view, string propertyName, decimal? current, decimal? previous)
        {
            var type = view.GetType();
            var groupName = Groups.Count == 1 ? Groups[0] : string.Join(".", Groups.ToArray());

            Action.Compare(groupName, CfrList, current, previous, type, propertyName);
        }

        public override void AddValue(IPrometheusActionView view, string propertyName, decimal? current, decimal? previous, decimal min, decimal max)
        {
            var type = view.GetType();
            var groupName = Groups.Count == 1 ? Groups[0] : string.Join(".", Groups.ToArray());

            Action.Compare(groupName, CfrList, current, previous, type, propertyName, min, max);
        }

        public override void AddValue(IPrometheusActionView view, string propertyName, IRange current, IRange previous)
        {
            var type = view.GetType();
            var property = type.GetProperty(propertyName);
            // The live range object is read from the view by reflection and passed along with the
            // reported values; if the property's value is not an IUiRange, null is passed.
            var range = property.GetValue(view, null) as IUiRange;
            var groupName = Groups.Count == 1 ? Groups[0] : string.Join(".", Groups.ToArray());

            Action.Compare(groupName, CfrList, current, previous, range, type, propertyName);
        }

        public override void AddValue(IPrometheusActionView view, string propertyName, INumberWithUnit current, INumberWithUnit previous)
        {
            var type = view.GetType();
            var property = type.GetProperty(propertyName);
            // As for ranges, the live number-with-unit object is read from the view and passed on,
            // or null if the value has another type.
            var numberWithUnit = property.GetValue(view, null) as IUiNumberWithUnit;
            var groupName = Groups.Count == 1 ? Groups[0] : string.Join(".", Groups.ToArray());

            Action.Compare(groupName, CfrList, current, previous, numberWithUnit, type, propertyName);
        }
    }
}
