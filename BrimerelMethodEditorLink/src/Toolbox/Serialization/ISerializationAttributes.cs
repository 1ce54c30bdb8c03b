using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
    /// <summary>
    /// The attributes of a serialized element, by name.
    /// </summary>
    public interface ISerializationAttributes : IDictionary<string, string>
    {
    }
}
