// EditorProperties: switches of the editor that an instrument turns on.
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Flags of IInstrumentValues.Properties. AllowChromatogramRealRange makes the chromatogram's
    /// mass ranges be parsed and checked; ToolStripMask lets template groups be dropped onto the
    /// templates; TemplateFolder (bit 8) shows the template folder box when a template is added;
    /// AbsoluteCollisionEnergy lets collision energies be given in eV as well. SimpleMode is the
    /// editor with none of them.
    /// </summary>
    [Flags]
    public enum EditorProperties
    {
        None = 0,
        SimpleMode = None,
        AllowChromatogramRealRange = 0x01,
        ToolStripMask = 0x02,
        AbsoluteCollisionEnergy = 0x04,
        TemplateFolder = 0x08
    }
}
