// The start program: plays the part of the instrument set-up program, which loads the method editor of one
// instrument through the framework's EditorProvider and shows it in a window, with the instrument's part of a
// method file when one is named.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Exactive;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.ViInteraction;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.MindTheGap;
using Brimerel.Prometheus.Data;

using VI = Brimerel.Xcalibur.VI_1_0;

namespace Brimerel.MethodEditor.Host
{
    public static class Program
    {
        /// <summary>
        /// The instrument values of the named instrument, built from the device's settings, and the providers
        /// of its plug-in's factories; null for an unknown name.
        /// </summary>
        public static IInstrumentValues Prepare(string instrument, out SetupPreparationDelegate factories)
        {
            switch (instrument)
            {
                case "Exactive":
                    factories = Brimerel.MethodEditor.Exactive.Factories.Get;
                    return new PrometheusValues(null, Device(instrument));
                case "Deukalion":
                    factories = Brimerel.MethodEditor.Deukalion.Factories.Get;
                    return new DeukalionValues(null, Device(instrument));
                case "ExactiveGC":
                    factories = Brimerel.MethodEditor.MindTheGap.Factories.Get;
                    return new MindTheGapValues(null, Device(instrument));
                default:
                    factories = null;
                    return null;
            }
        }

        private static InstrumentProperties Device(string instrument)
        {
            InstrumentProperties.Singleton = new InstrumentProperties(instrument);
            return InstrumentProperties.Singleton;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            SetupPreparationDelegate factories;
            IInstrumentValues values = args.Length == 1 || args.Length == 2 ? Prepare(args[0], out factories) : Prepare(null, out factories);
            if (values == null)
            {
                Console.Error.WriteLine("Usage: Host Exactive|Deukalion|ExactiveGC [method file]");
                return 2;
            }

            // A method file is opened as the acquisition program opens it for the editor: the instrument's substorage
            // of it, whose method is loaded before the window shows and saved back, if modified, when it closes.
            VI.IStorage file = null;
            VI.IStorage storage = null;
            if (args.Length == 2)
            {
                const int mode = (int)(VI.STGM.STGM_READWRITE | VI.STGM.STGM_SHARE_EXCLUSIVE);
                StorageAccess.StgOpenStorage(args[1], null, mode, IntPtr.Zero, 0, out file);
                uint hResult = file.OpenStorage(args[0], null, mode, null, 0, out storage);
                if (hResult != 0)
                {
                    throw new COMException("Can't open the substorage " + args[0] + " of " + args[1], (int)hResult);
                }
            }

            Application.EnableVisualStyles();
            IFramework framework = new EditorProvider();
            using (IFormsMethodEditor editor = framework.CreateFormsEditor(values))
            using (Form window = new Form())
            {
                window.Text = "Method editor - " + args[0];
                window.Size = new System.Drawing.Size(1200, 800);
                Control control = editor.Instantiate(factories);
                if (storage != null)
                {
                    editor.Load(storage);
                }
                control.Dock = DockStyle.Fill;
                window.Controls.Add(control);
                Application.Run(window);
                if (storage != null && editor.IsModified)
                {
                    editor.Save(storage);
                }
            }
            if (storage != null)
            {
                Marshal.ReleaseComObject(storage);
                Marshal.ReleaseComObject(file);
            }
            return 0;
        }
    }
}
