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
        bool RetrieveBool(String name, out ISerializationAttributes attributes);
        bool? OptRetrieveBool(String name, out ISerializationAttributes attributes);
        int RetrieveInt(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        int? OptRetrieveInt(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        decimal RetrieveDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        decimal? OptRetrieveDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        bool? RetrieveOptBool(String name, out ISerializationAttributes attributes);
        bool? OptRetrieveOptBool(String name, out ISerializationAttributes attributes);
        int? RetrieveOptInt(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        int? OptRetrieveOptInt(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        decimal? RetrieveOptDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        decimal? OptRetrieveOptDecimal(String name, out ISerializationAttributes attributes, IList<IUnit> units);
        String OptRetrieveString(String name, out ISerializationAttributes attributes, out bool found);
        String RetrieveString(String name, out ISerializationAttributes attributes);
        String OptRetrieveString(String name, out ISerializationAttributes attributes);
        String RetrieveObjectString(String name, String type, out ISerializationAttributes attributes);
        String OptRetrieveObjectString(String name, String type, out ISerializationAttributes attributes);
    }
}
