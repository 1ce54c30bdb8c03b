using System;
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
    /// <summary>
    /// The serialized values of an element, by name, with typed retrieval. Retrieve* demands the
    /// value, OptRetrieve* returns null when it is absent; *Opt* reads a nullable value.
    /// </summary>
    public interface ISerializationDictionary : IDictionary<string, ISerializationObject>
    {
        void CopyTo(ISerializationDictionary o);
        decimal? OptRetrieveOptDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        int? OptRetrieveOptInt(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        int? OptRetrieveInt(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        bool RetrieveBool(String name, out ISerializationAttributes attributes);
        decimal RetrieveDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        decimal? OptRetrieveDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        String RetrieveString(String name, out ISerializationAttributes attributes);
        String OptRetrieveString(String name, out ISerializationAttributes attributes);
    }
}
