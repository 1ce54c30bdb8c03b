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
        string TypeCode { get; }
        Type Type { get; }
        bool Present { get; }
        ISerializationAttributes Attributes { get; }
        void Serialize(System.Xml.XmlNode parent);
    }
}
