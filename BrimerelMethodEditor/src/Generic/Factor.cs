using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// A generic way to deliver DIA bias (window offset) and DIA scale (window overlap) between experiments.
    /// </summary>
    public class Factor : IFactor
    {
        /// <summary>
        /// Creates an instance of <see cref="Factor"/>
        /// </summary>
        /// <param name="name">Name (identifier) of the factor</param>
        /// <param name="value">Value of the factor</param>
        public Factor(string name, decimal value)
        {
            Name = name;
            Value = value;
        }

        ///<inheritdoc cref="IFactor.Name"/>
        public string Name {get; private set;}

        ///<inheritdoc cref="IFactor.Value"/>
        public decimal Value {get; private set;}
    }
}
