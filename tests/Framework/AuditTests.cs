/*
 * Checks that the CFR 21 audit entries from GetStorageState name an experiment by its verbose
 * description, once as added and once as deleted.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using MethodEditor.Tests.Exactive;
using MethodEditor.Tests.Host;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class AuditTests
    {
        /// <summary>
        /// The audit since the last save point names an experiment that was added, and one that was deleted.
        /// </summary>
        [Fact]
        public void TheAuditNamesTheAddedAndTheDeletedExperiment()
        {
            Editor editor = HostTests.NewHost("Exactive").Editor;
            var items = new List<Cfr21Entry>();
            // The entries from this call are discarded at the Clear below, so each later call's
            // list holds only what follows.
            editor.Method.GetStorageState(Cfr21Entry.Type.Changed, items, Cfr21Entry.Type.Changed);
            IAction experiment = ExactiveTests.Add(editor, editor.Templates[0]);
            string name = experiment.Get(DescriptionType.Verbose);

            items.Clear();
            editor.Method.GetStorageState(Cfr21Entry.Type.Changed, items, Cfr21Entry.Type.Changed);
            // Single demands exactly one Added entry.
            Assert.Equal(name, items.Single(i => i.Message == Cfr21Entry.CauseAdded).Value);
            editor.Toolbox.Destroy(experiment);
            items.Clear();
            editor.Method.GetStorageState(Cfr21Entry.Type.Changed, items, Cfr21Entry.Type.Changed);
            // The deleted entry carries the name taken before deletion.
            Assert.Equal(name, items.Single(i => i.Message == Cfr21Entry.CauseDeleted).Value);
        }
    }
}
