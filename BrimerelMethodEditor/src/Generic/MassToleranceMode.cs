namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// Encapsulates mass tolerance units ("unit" field) with their mode ("mode" field).
    /// </summary>
    struct MassToleranceMode
    {
        /// <summary>
        /// Mass tolerance mode display name ("mode" field).
        /// </summary>
        public string Name { get { return m_name; } }
        /// <summary>
        /// Readonly fields make the struct immutable, so copies taken from a mapping table cannot
        /// be altered by the receiver.
        /// </summary>
        private readonly string m_name;
        /// <summary>
        /// Unit display text ("unit field").
        /// </summary>
        /// <value>The unit.</value>
        public string Unit { get { return m_unit; } }
        private readonly string m_unit;
        /// <summary>
        /// When set, the mode implies its value and the serializer writes only the mode; when null,
        /// the number is written as a separate element.
        /// </summary>
        public decimal? DefaultValue { get { return m_defaultValue; } }
        private readonly decimal? m_defaultValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="MassToleranceMode"/> struct.
        /// </summary>
        /// <param name="name">The mode display name.</param>
        /// <param name="unit">The unit display text.</param>
        /// <param name="defaultValue">The default value to use. If <see langword="null"/>, it is assumed that it
        /// will be written separately.</param>
        public MassToleranceMode(string name, string unit, decimal? defaultValue)
        {
            m_name = name;
            m_unit = unit;
            m_defaultValue = defaultValue;
        }
    }
}
