using System;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
    /// <summary>
    /// One named, typed value of a serialized element, with its attributes.
    /// </summary>
    public interface ISerializationObject
    {
        string Name { get; }
        string Text { get; set; }
        object Value { get; }
        ISerializationAttributes Attributes { get; }
        Type Type { get; }
        void Serialize(System.Xml.XmlNode parent);
    }
}
