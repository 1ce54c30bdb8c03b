// The start program: plays the part of the instrument set-up program, which loads the method editor of one
// instrument through the framework's EditorProvider and shows it in a window.
using System;
using System.Windows.Forms;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Exactive;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.MindTheGap;
using Brimerel.Prometheus.Data;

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
            IInstrumentValues values = args.Length == 1 ? Prepare(args[0], out factories) : Prepare(null, out factories);
            if (values == null)
            {
                Console.Error.WriteLine("Usage: Host Exactive|Deukalion|ExactiveGC");
                return 2;
            }

            Application.EnableVisualStyles();
            IFramework framework = new EditorProvider();
            using (IFormsMethodEditor editor = framework.CreateFormsEditor(values))
            using (Form window = new Form())
            {
                window.Text = "Method editor - " + args[0];
                window.Size = new System.Drawing.Size(1200, 800);
                Control control = editor.Instantiate(factories);
                control.Dock = DockStyle.Fill;
                window.Controls.Add(control);
                Application.Run(window);
            }
            return 0;
        }
    }
}
