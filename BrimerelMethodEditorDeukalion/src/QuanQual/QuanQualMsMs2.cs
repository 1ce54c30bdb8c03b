using System;
using System.Xml;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
  /// <summary>
  /// Reader for version 2 of the step. Each deserialized node is handed back as the current
  /// QuanQualMsMs type, not as this class.
  /// </summary>
  internal class QuanQualMsMs2 : QuanQualMsMs3
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="QuanQualMsMs2"/> class.
    /// </summary>
    /// <param name="toolbox">The toolbox.</param>
    /// <param name="instrumentValues">The instrument values.</param>
    internal QuanQualMsMs2(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    #endregion Constructor

    #region Persistency

    /// <summary>
    /// Deserializes the specified XML node.
    /// </summary>
    /// <param name="node">The node.</param>
    public override INode Deserialize(XmlNode node)
    {
      // The base reading must finish before the step is wrapped, so the new object copies fully
      // read values.
      base.Deserialize(node);
      FinishDeserialization();
      // The caller receives a new current-form step built from this one, and this reader is not
      // returned.
      return new QuanQualMsMs(this);
    }

    /// <summary>
    /// Deserializes the values.
    /// </summary>
    /// <param name="values">The values.</param>
    protected override void DeserializeValues(ISerializationDictionary values)
    {
      // The base call fills HcdEnergies, so the conversion below must come after it.
      base.DeserializeValues(values);
      // If no energies were read, HcdEnergies stays null.
      if (this.HcdEnergies != null)
      {
        // Existing energies are marked as the HCD energy type.
        this.HcdEnergies = new CollisionEnergies(this.HcdEnergies, CollisionEnergies.EnergyType.Nce);
      }
    }

    #endregion Persistency

    #region Object Creation

    /// <summary>
    /// Factory method to create a new instance of the receiver (minus its children)
    /// </summary>
    protected override PrometheusAction CreateNewInstance()
    {
      return new QuanQualMsMs2(this.Toolbox, this.InstrumentValues);
    }

    #endregion Object Creation

    #region Persistency

    /// <summary>Gets the xml node / element name</summary>
    /// <value>
    /// The name of the XML.
    /// </value>
    protected override string XmlName
    {
      get { return @"QuanQualMsMs.2"; }
    }

    #endregion Persistency
  }
}
