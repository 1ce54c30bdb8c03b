using System;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
  /// <summary>
  /// Reader for version 1 of the step. It reuses the version 2 reading, including the HCD energy
  /// conversion and handing back a current QuanQualMsMs.
  /// </summary>
  internal class QuanQualMsMs1 : QuanQualMsMs2
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="QuanQualMsMs1"/> class.
    /// </summary>
    /// <param name="toolbox">The toolbox.</param>
    /// <param name="instrumentValues">The instrument values.</param>
    internal QuanQualMsMs1(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
      // Parent ion activation is not relevant for version 1 content. Only that bit is cleared;
      // every other flag set by the base constructors stays.
      this.Relevant &= ~PrometheusElements.None;
    }

    #endregion Constructor

    #region Object Creation

    /// <summary>
    /// Factory method to create a new instance of the receiver (minus its children)
    /// </summary>
    protected override PrometheusAction CreateNewInstance()
    {
      // The copy is built as version 1 so it keeps this element name and the cleared flag.
      return new QuanQualMsMs1(this.Toolbox, this.InstrumentValues);
    }

    #endregion Object Creation

    #region Persistency

    /// <summary>Gets the xml node / element name</summary>
    /// <value>
    /// The name of the XML.
    /// </value>
    protected override string XmlName
    {
      get { return @"QuanQualMsMs.1"; }
    }

    #endregion Persistency
  }
}
