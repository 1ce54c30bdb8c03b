using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
  /// <summary>
  /// Reader for version 3 of the step. Only the element name differs here. Reading and behaviour
  /// come unchanged from QuanQualMsMs.
  /// </summary>
  internal class QuanQualMsMs3 : QuanQualMsMs
  {

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="QuanQualMsMs3"/> class.
    /// </summary>
    /// <param name="toolbox">The toolbox.</param>
    /// <param name="instrumentValues">The instrument values.</param>
    internal QuanQualMsMs3(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    #endregion Constructor

    #region Persistency

    /// <summary>Gets the xml node / element name</summary>
    /// <value>
    /// The name of the XML.
    /// </value>
    protected override string XmlName
    {
      // Saved elements with this name are read by this class.
      get { return @"QuanQualMsMs.3"; }
    }

    #endregion Persistency
  }
}
