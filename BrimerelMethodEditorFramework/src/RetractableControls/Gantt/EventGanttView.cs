using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Gantt
{
    // a Gantt View specialized for event streams,
    // that is methods that contain a synchronous report node
    // as their first segment (sync node is ignored)
    // the time on the Gantt axis will then be the time of the report
    // -- in min and relative to the method execution start
    public class EventGanttView : GanttView
    {
        private IMethod m_method;
        private IContainer components;

        public EventGanttView()
        {
            InitializeComponent();
            
            // hold on to method for comparison upon ContentChanged
            m_method = Method;
            
            // establish dimensions on time descriptor
            Dimension = "time (min)";

            // saves a method change here for EventStreamView
            // but is essential for a derived syringe streams that also links to the FlowSegment!
            Method_ContentChanged();

            // watch over the selection of the Gantt's segmentList
            SelectedGanttItems.Changed += new SignallingListEventHandler<IGanttItem>(SelectedGanttItems_Changed);
        }

        /// <summary>
        /// clean up events link
        /// </summary>
        /// <param name="disposeAlsoManagedStuff">true when called from Dispose</param>
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                // unlink event stream in case it was linked already
                if (m_method != null)
                {
                    // The removed items are gathered but never reported, because the view is being
                    // disposed. Only the handler unhooking matters here.
                    List<IGanttItem> removed = new List<IGanttItem>();
                    UnlinkMethod(m_method, removed);
                    m_method = null;
                }

                // unhook from the selection list so that the view is not kept alive through it
                if (this.SelectedGanttItems != null)
                {
                    // Removing the handler by a new delegate instance works because delegate
                    // equality compares the target and the method.
                    this.SelectedGanttItems.Changed -= new SignallingListEventHandler<IGanttItem>(this.SelectedGanttItems_Changed);
                }
            }
        }

        protected override void OnGanttChanged(IList<IGanttItem> added, IList<IGanttItem> removed)
        {
            base.OnGanttChanged(added, removed);

            foreach (IGanttItem item in added)
            {
                // A negative TimeLock is treated as time lock off. Only then do new timed items
                // join the selection, and SelectedGanttItems_Changed passes them on to the toolbox
                // list.
                if (TimeLock < 0.0M)
                {
                    ITimedAction candidate = item as ITimedAction;
                    if (candidate != null)
                    {
                        // auto select added entries under time lock off
                        if (!SelectedGanttItems.Contains(candidate))
                        {
                            SelectedGanttItems.Add(candidate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removals are applied before additions. That way an item that shows up in both lists of
        /// one change ends up selected. The Contains checks keep entries from being duplicated in
        /// the toolbox list.
        /// </summary>
        private void SelectedGanttItems_Changed(object sender, ISignallingListEventArgs<IGanttItem> e)
        {
            // cascade selection to Toolbox CoreEventSelectionList
            List<ITimedAction> timedActions = new List<ITimedAction>();
            foreach (IGanttItem item in e.Removed)
            {
                ITimedAction removedAction = item as ITimedAction;
                if (removedAction != null)
                {
                    if (Toolbox.CoreEventSelectionList.Contains(removedAction))
                    {
                        timedActions.Add(removedAction);
                    }
                }
            }
            Toolbox.CoreEventSelectionList.RemoveRange(timedActions);

            timedActions = new List<ITimedAction>();
            foreach (IGanttItem item in e.Added)
            {
                ITimedAction addedAction = item as ITimedAction;
                if (addedAction != null)
                {
                    if (!Toolbox.CoreEventSelectionList.Contains(addedAction))
                    {
                        timedActions.Add(addedAction);
                    }
                }
            }
            Toolbox.CoreEventSelectionList.AddRange(timedActions);
        }

        // find the first segment of the method,
        // it will provide the Accepts/CanLink tests
        private ISegment WhichLinkSegment(IAction candidate)
        {
            if (Method == null)
            {
                return null;
            }

            // Only the first child that is an ISegment is used. Any further segments of the method
            // are shown in the view but never receive dropped items.
            ISegment segment = null;
            foreach (IAction action in Method.Children)
            {
                segment = action as ISegment;
                if (segment != null)
                {
                    break;
                }
            }
            if (segment == null)
            {
                return null;
            }

            // pairwise test when candidate is not a template
            if (candidate is ITimedAction && segment.Accepts(candidate) && candidate.CanLinkTo(segment))
            {
                return segment;
            }

            // element-wise test when candidate is a template
            if (candidate is ITemplate)
            {
                foreach (IAction action in candidate.Children)
                {
                    // we have to clone the children due to element-wise tests!
                    IAction candidateClone = (IAction)action.Clone();
                    // Each child is tested as a separate clone, so the test does not touch the
                    // template's own children. A single child that fails rejects the whole
                    // template, and none of its children get linked.
                    if (!segment.Accepts(candidateClone) || !candidateClone.CanLinkTo(segment))
                    {
                        segment = null;
                        break;
                    }
                }
            }
            else
            {
                segment = null;
            }
            return segment;
        }
        protected override void OnEnter(EventArgs e)
        {
            // Toolbox uses the scan event selection list
            // if either this view or the scan event tree control is focused 
            Toolbox.UseScanEventSelectionList();

            base.OnEnter(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Toolbox.UseScanEventSelectionList();
            base.OnGotFocus(e);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            // First the typed IAction format is tried, and after that the Unicode text is
            // deserialized. Any exception, including text that is missing, leaves action null.
            // WhichLinkSegment returns null for a null action, so the drop is refused.
            IAction action = null;
            try
            {
                action = drgevent.Data.GetData(typeof(IAction)) as IAction;
                if (action == null)
                {
                    // Fall back on cloning processor
                    string actionText = drgevent.Data.GetData(DataFormats.UnicodeText) as string;
                    action = OuterParent.Toolbox.SerializeToolbox.Deserialize(Encoding.UTF8.GetBytes(actionText)) as IAction;
                }
            }
            catch
            {
            }
            ISegment segment = WhichLinkSegment(action);
            if (segment != null)
            {
                // Only the copy effect is offered. If the source does not allow copying, the
                // masked result is None and the cursor shows no drop.
                drgevent.Effect = drgevent.AllowedEffect & DragDropEffects.Copy;
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            IAction action = null;
            try
            {
                action = drgevent.Data.GetData(typeof(IAction)) as IAction;
                if (action == null)
                {
                    // Fall back on cloning processor
                    string actionText = drgevent.Data.GetData(DataFormats.UnicodeText) as string;
                    action = OuterParent.Toolbox.SerializeToolbox.Deserialize(Encoding.UTF8.GetBytes(actionText)) as IAction;
                }
            }
            catch
            {
            }
            ISegment segment = WhichLinkSegment(action);
            if (segment == null)
            {
                return;
            }
            Brimerel.MethodEditor.Framework.Implementation.Toolbox toolbox = OuterParent.Toolbox;

            // pass on template as array of templates
            if (action is ITimedAction)
            {
                if (TimeLock < 0.0M)
                {
                    // only deselect events on non template - template insert otherwise defeats a multiple selection 
                    toolbox.DeselectAllScanEvents();
                }
                // A clone is linked, so the dragged source object stays unchanged and can be
                // dropped again.
                toolbox.EstablishLink(segment, (IAction)action.Clone(), false);
            } 
            else if (action is ITemplate)
            {
                if (TimeLock < 0.0M)
                {
                    // only deselect events on non template - template insert otherwise defeats a multiple selection 
                    toolbox.DeselectAllScanEvents();
                }
                // Templates are never linked themselves. Each child is cloned and linked on its
                // own, the same children that WhichLinkSegment checked.
                foreach (IAction action2 in action.Children)
                {
                    toolbox.EstablishLink(segment, (IAction)action2.Clone(), false);
                }
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+A is handled both here and in ProcessDialogKey, so it selects every item
            // whichever key path reaches the control first. Returning true stops the base from
            // handling the key.
            if ((keyData == (Keys.Control | Keys.A)) && (Items != null))
            {
                // Select all children
                foreach (IGanttItem child in Items)
                {
                    if (!SelectedGanttItems.Contains(child))
                    {
                        SelectedGanttItems.Add(child);
                    }
                }
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.A))
            {
                if (Items != null)
                {
                    // Select all children
                    foreach (IGanttItem child in Items)
                    {
                        if (!SelectedGanttItems.Contains(child))
                        {
                            SelectedGanttItems.Add(child);
                        }
                    }
                }
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// The handler is removed before the items are gathered. The caller then reports the
        /// gathered items as removed through OnGanttChanged, and the segment no longer sends
        /// updates to this view.
        /// </summary>
        protected void UnlinkSegment(ISegment segment, IList<IGanttItem> removed)
        {
            if (segment != null)
            {
                // a synchronize command is the first child of the method, segment second
                // ignore synchronize command!
                if (segment.Children != null)
                {
                    segment.Children.Changed -= new SignallingListEventHandler<IAction>(SegmentChildren_Changed);
                    foreach (IAction action in segment.Children)
                    {
                        ITimedAction candidate = action as ITimedAction;

                        if (candidate != null)
                        {
                            removed.Add(candidate);
                        }
                    }
                }
            }
        }

        protected void LinkSegment(ISegment segment, IList<IGanttItem> added)
        {
            if (segment != null)
            {
                // when this method segment is disposed, no gantt update should occur (this may happen during breakdown)
                if (!segment.Disposed)
                {
                    // a synchronize command is the first child of the method, segment second
                    // ignore synchronize command!
                    segment.Children.Changed += new SignallingListEventHandler<IAction>(SegmentChildren_Changed);

                    foreach (IAction action in segment.Children)
                    {
                        ITimedAction candidate = action as ITimedAction;

                        // ensure only not disposed events are added to view
                        if ((candidate != null) && !candidate.Disposed)
                        {
                            added.Add(candidate);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This raises a single batched OnGanttChanged per list change. Disposed items are skipped
        /// only on add. Removals are passed on regardless, so the view can drop items that were
        /// disposed in the meantime.
        /// </summary>
        protected void SegmentChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
        {
            List<IGanttItem> added = new List<IGanttItem>();
            List<IGanttItem> removed = new List<IGanttItem>();

            foreach (IAction action in e.Removed)
            {
                ITimedAction candidate = action as ITimedAction;

                if (candidate != null)
                {
                    removed.Add(candidate);
                }
            }

            foreach (IAction action in e.Added)
            {
                ITimedAction candidate = action as ITimedAction;

                // ensure only not disposed events are added to view
                if ((candidate != null) && !candidate.Disposed)
                {
                    added.Add(candidate);
                }
            }
            OnGanttChanged(added, removed);
        }

        protected void UnlinkMethod(IMethod method, IList<IGanttItem> removed)
        {
            if (method != null)
            {
                if (method.Children != null)
                {
                    // Unhooking the method list before its segments means a segment change that
                    // happens during teardown cannot re-enter MethodChildren_Changed.
                    method.Children.Changed -= new SignallingListEventHandler<IAction>(MethodChildren_Changed);

                    foreach (IAction action in method.Children)
                    {
                        UnlinkSegment(action as ISegment, removed);
                    }
                }
            }
        }

        protected void LinkMethod(IMethod method, IList<IGanttItem> added)
        {
            if (method != null)
            {
                // The subscription happens before enumeration. LinkMethod expects a method whose
                // Children is not null, unlike UnlinkMethod, which checks for it.
                method.Children.Changed += new SignallingListEventHandler<IAction>(MethodChildren_Changed);

                foreach (IAction action in method.Children)
                {
                    LinkSegment(action as ISegment, added);
                }
            }
        }

        /// <summary>
        /// Segments that are added to or removed from the method bring their timed items into the
        /// view or take them out of it. Children that are not segments reach LinkSegment or
        /// UnlinkSegment as null and are ignored.
        /// </summary>
        protected void MethodChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
        {
            List<IGanttItem> added = new List<IGanttItem>();
            List<IGanttItem> removed = new List<IGanttItem>();

            foreach (IAction action in e.Removed)
            {
                UnlinkSegment(action as ISegment, removed);
            }

            foreach (IAction action in e.Added)
            {
                LinkSegment(action as ISegment, added);
            }

            OnGanttChanged(added, removed);
        }

        /// <summary>
        /// Re-linking runs only when the Method reference differs from the one held in m_method, so
        /// edits inside the same method object are picked up by the segment and child list handlers
        /// instead. When the toolbox exists but its UI is not available, m_method stays null. A
        /// later call then sees a difference again and links at that point.
        /// </summary>
        protected override void Method_ContentChanged()
        {
            // Only take action if the Method instance has changed
            if (!object.ReferenceEquals(Method, m_method))
            {
                List<IGanttItem> added = new List<IGanttItem>();
                List<IGanttItem> removed = new List<IGanttItem>();

                // Always unlink (as we may have been cleaned up in base class or by breaking down latterly)
                UnlinkMethod(m_method, removed);
                m_method = null;

                // When the Gantt is NOT ACTIVE then must simply wait until the Gantt is active, when it will be linked and CE list updated 
                if (Toolbox == null || Toolbox.UiAvailable)
                {
                    m_method = Method;

                    LinkMethod(m_method, added);
                }

                OnGanttChanged(added, removed);
            }

            base.Method_ContentChanged();
        }
        protected override void Dispose(bool disposing)
        {
            Cleanup(disposing);

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AllowDrop = true;
            this.ResumeLayout(false);
        }
    }
}
