/*
 * Tests saving and loading a method through the host's storage interface, with an in-memory
 * Storage standing in for the file's substorage. CreateStream makes a fresh stream backed by a
 * MemoryStream, OpenStream rewinds it and hands it out wrapped as a COM object, and Text decodes a
 * whole stream as UTF-16. A save writes the method XML to the "Data" stream and a plain summary to
 * the "Text" stream. The tests compare XML with the guid and date attributes removed. They also
 * check that another instrument's editor refuses the file and is left untouched, and that audit
 * entries and IsModified reset on a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using MethodEditor.Tests.Exactive;
using Xunit;
using VI = Brimerel.Xcalibur.VI_1_0;

namespace MethodEditor.Tests.Host
{
    public class MethodFileTests
    {
        /// <summary>
        /// The instrument's substorage of a method file as the acquisition program hands it over, with its streams in
        /// memory. A stream is handed out as ole32 does, as a COM object (which MethodFile releases after use):
        /// Mono's COM object around the stream's COM interface.
        /// </summary>
        private class Storage : VI.IStorage
        {
            /// <summary>
            /// Streams are keyed by name. CreateStream replaces any stream of the same name, and
            /// OpenStream on a name never created throws from the dictionary lookup.
            /// </summary>
            private readonly Dictionary<string, Stream> m_streams = new Dictionary<string, Stream>();

            internal string Text(string name)
            {
                // ToArray copies the whole buffer from its start, whatever the current position.
                return Encoding.Unicode.GetString(m_streams[name].Bytes.ToArray());
            }

            public uint CreateStream(string name, int mode, int reserved1, int reserved2, out IStream stream)
            {
                m_streams[name] = new Stream();
                // Opening right after creating hands the caller the new stream at position 0,
                // ready for writing.
                return OpenStream(name, IntPtr.Zero, mode, reserved2, out stream);
            }

            public uint OpenStream(string name, IntPtr reserved1, int mode, int reserved2, out IStream stream)
            {
                // Rewinding on each open lets a later load read a stream that a save wrote, from
                // its beginning.
                m_streams[name].Bytes.Position = 0;
                // GetComInterfaceForObject exposes the managed Stream as a COM IStream pointer,
                // and GetTypedObjectForIUnknown wraps that pointer back as a __ComObject. The
                // caller therefore gets a COM object, as it would from ole32.
                IntPtr com = Marshal.GetComInterfaceForObject(m_streams[name], typeof(IStream));
                stream = (IStream)Marshal.GetTypedObjectForIUnknown(com, Type.GetType("System.__ComObject"));
                // 0 is S_OK.
                return 0;
            }

            public uint CreateStorage(string name, int mode, int reserved1, int reserved2, out VI.IStorage storage)
            {
                throw new NotSupportedException();
            }

            public uint OpenStorage(string name, VI.IStorage priority, int mode, string[] exclude, uint reserved, out VI.IStorage storage)
            {
                throw new NotSupportedException();
            }
        }

        private class Stream : IStream
        {
            internal readonly MemoryStream Bytes = new MemoryStream();

            public void Read(byte[] pv, int cb, IntPtr pcbRead) { Bytes.Read(pv, 0, cb); }
            public void Write(byte[] pv, int cb, IntPtr pcbWritten) { Bytes.Write(pv, 0, cb); }
            /// <summary>
            /// Stat fills in only cbSize, the current length of the buffer.
            /// </summary>
            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG statstg, int grfStatFlag) { statstg = new System.Runtime.InteropServices.ComTypes.STATSTG { cbSize = Bytes.Length }; }
            public void Commit(int grfCommitFlags) { }
            /// <summary>
            /// Seek and the members after it throw NotSupportedException, so any caller that uses
            /// them fails at once.
            /// </summary>
            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }
            public void SetSize(long libNewSize) { throw new NotSupportedException(); }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void Revert() { throw new NotSupportedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
        }

        private static IMethodEditor NewEditor(string instrument, out Editor editor)
        {
            EditorHost host = HostTests.NewHost(instrument);
            editor = host.Editor;
            return host;
        }

        private static string WithoutStamps(string xml)
        {
            // Strips every guid="…" and date="…" attribute with its value, so two serializations
            // that differ only in these stamps compare equal.
            return Regex.Replace(xml, "(guid|date)=\"[^\"]*\"", "");
        }

        [Fact]
        public void ASaveWritesTheMethodsXmlAndPlainTextSummaryWhichASecondEditorLoadsAndAnotherInstrumentRefuses()
        {
            Editor editor;
            IMethodEditor host = NewEditor("Deukalion", out editor);
            ExactiveTests.Add(editor, editor.Templates[0]);
            var storage = new Storage();

            host.Save(storage);

            // The "Data" stream must match the XML the editor serializes directly, stamps aside.
            Assert.Equal(WithoutStamps(ExactiveTests.Xml(editor, editor.Method)), WithoutStamps(storage.Text("Data")));
            Assert.Contains("Method of " + editor.Toolbox.InstrumentValues.InstrumentNameUi, storage.Text("Text"));
            // A backslash would begin an RTF control word, so its absence shows the "Text" stream
            // holds plain text.
            Assert.DoesNotContain("\\", storage.Text("Text"));

            Editor second;
            // A second editor of the same instrument loads the file to the same XML. Reloading it
            // into the first editor must also give the same XML.
            NewEditor("Deukalion", out second).Load(storage);
            Assert.Equal(WithoutStamps(storage.Text("Data")), WithoutStamps(ExactiveTests.Xml(second, second.Method)));
            host.Load(storage);
            Assert.Equal(WithoutStamps(storage.Text("Data")), WithoutStamps(ExactiveTests.Xml(editor, editor.Method)));

            Editor other;
            IMethodEditor otherHost = NewEditor("Exactive", out other);
            // Another instrument's editor throws with a message naming the saved instrument type.
            // Its first segment stays empty, and the failed load does not mark it modified.
            var refused = Assert.Throws<InvalidOperationException>(() => otherHost.Load(storage));
            Assert.Contains("but for the instrument type Deukalion", refused.Message);
            Assert.Empty(other.Method.Children[0].Children);
            Assert.False(otherHost.IsModified);
        }

        [Fact]
        public void TheAuditEntriesAreTheChangesSinceTheLastSavePoint()
        {
            Editor editor;
            IMethodEditor host = NewEditor("Exactive", out editor);
            ((Method)editor.Method).StartDelay = 2m;

            // Changing StartDelay from 0 to 2 gives exactly one edited entry with its location,
            // new value and previous value. After a save the list is empty, since entries count
            // from the last save point.
            Cfr21Entry entry = host.GetAuditEntries().Single();
            Assert.Equal(new[] { Cfr21Entry.CauseEdited, "Method.StartDelay", "2", "0" }, new[] { entry.Message, entry.Location, entry.Value, entry.PreviousValue });
            host.Save(new Storage());
            Assert.Empty(host.GetAuditEntries());
        }

        [Theory]
        [InlineData("Exactive")]
        [InlineData("Deukalion")]
        [InlineData("ExactiveGC")]
        public void TheMethodIsModifiedAfterAChangeOnlyNotAfterBuildingOrSaving(string instrument)
        {
            Editor editor;
            IMethodEditor host = NewEditor(instrument, out editor);
            // A freshly built editor is not modified, so building the method must not count as a
            // change; a save clears the modified state again.
            Assert.False(host.IsModified);
            ((Method)editor.Method).StartDelay = 2m;
            Assert.True(host.IsModified);
            host.Save(new Storage());
            Assert.False(host.IsModified);
        }
    }
}
