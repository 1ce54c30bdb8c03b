// UiNumberWithUnitPresenter: a number with unit together with the units it may be given in.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Holds a number with its unit, the definitions of the units it may be given in, the units
    /// it is preferably shown in, and the last value chosen per unit. Copies made from it share
    /// the definitions, the preferred units and the defaults.
    /// </summary>
    internal class UiNumberWithUnitPresenter : IUiNumberWithUnit
    {
        #region Fields

        private readonly List<UiNumberWithUnitDefinition> m_unitDefinitions;
        private readonly Dictionary<string, UiNumberWithUnitDefinition> m_internalUnitDefinitions;
        private readonly List<string> m_preferredUnits;
        private readonly List<INumberWithUnit> m_defaults;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance from unit definitions, in the order they are offered, and
        /// the preferred units. The value starts at the first unit's minimum.
        /// </summary>
        internal UiNumberWithUnitPresenter(IEnumerable<IUiNumberWithUnitDefinition> unitDefinitions, IEnumerable<string> preferredUnits)
        {
            m_unitDefinitions = new List<UiNumberWithUnitDefinition>();
            m_internalUnitDefinitions = new Dictionary<string, UiNumberWithUnitDefinition>();
            foreach (var definition in unitDefinitions)
            {
                // Definitions of this class are shared, so that a later change of their
                // Description shows in every copy.
                var own = definition as UiNumberWithUnitDefinition ?? new UiNumberWithUnitDefinition(definition);
                m_internalUnitDefinitions.Add(own.Name, own);
                m_unitDefinitions.Add(own);
            }
            m_preferredUnits = new List<string>(preferredUnits);
            m_defaults = new List<INumberWithUnit>();
            if (m_unitDefinitions.Count > 0)
            {
                Unit = m_unitDefinitions[0].Name;
                Number = m_unitDefinitions[0].Minimum;
            }
        }

        /// <summary>
        /// Initializes a copy of another presenter with the same value.
        /// </summary>
        internal UiNumberWithUnitPresenter(IUiNumberWithUnit reference)
            : this((UiNumberWithUnitPresenter)reference, reference.Number, reference.Unit)
        {
        }

        private UiNumberWithUnitPresenter(UiNumberWithUnitPresenter reference, decimal number, string unit)
        {
            m_unitDefinitions = reference.m_unitDefinitions;
            m_internalUnitDefinitions = reference.m_internalUnitDefinitions;
            m_preferredUnits = reference.m_preferredUnits;
            m_defaults = reference.m_defaults;
            Number = number;
            Unit = unit;
        }

        #endregion

        #region Properties

        public decimal Number { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Gets the unit definitions in the order they are offered.
        /// </summary>
        internal IList<UiNumberWithUnitDefinition> UnitDefinitions
        {
            get { return m_unitDefinitions; }
        }

        /// <summary>
        /// Gets the unit definitions by their exact name.
        /// </summary>
        internal Dictionary<string, UiNumberWithUnitDefinition> InternalUnitDefinitions
        {
            get { return m_internalUnitDefinitions; }
        }

        /// <summary>
        /// Gets the units into which other units are translated, first choice first.
        /// </summary>
        internal IList<string> PreferredUnits
        {
            get { return m_preferredUnits; }
        }

        /// <summary>
        /// Gets the last chosen value per unit, newest first; an editor offers them when the unit
        /// changes.
        /// </summary>
        internal IList<INumberWithUnit> Defaults
        {
            get { return m_defaults; }
        }

        #endregion

        #region Methods

        public IUiNumberWithUnit CreateFrom(INumberWithUnit value)
        {
            return new UiNumberWithUnitPresenter(this, value.Number, value.Unit);
        }

        internal UiNumberWithUnitPresenter CreateFrom(decimal number, string unit)
        {
            return new UiNumberWithUnitPresenter(this, number, unit);
        }

        IEnumerable<IUiNumberWithUnitDefinition> IUiNumberWithUnit.UnitDefinitions
        {
            get { return m_unitDefinitions; }
        }

        IList<string> IUiNumberWithUnit.PreferredUnits
        {
            get { return m_preferredUnits; }
        }

        IList<INumberWithUnit> IUiNumberWithUnit.Defaults
        {
            get { return m_defaults; }
        }

        bool IUiNumberWithUnit.TryGetUnitDefinition(string unit, out IUiNumberWithUnitDefinition definition)
        {
            UiNumberWithUnitDefinition own;
            bool found = TryGetUnitDefinition(unit, out own);
            definition = own;
            return found;
        }

        bool IUiNumberWithUnit.TryTranslate(ref decimal number, string target, string unit)
        {
            return TryTranslate(ref number, target, unit);
        }

        internal bool IsPreferredUnit(string unit)
        {
            return m_preferredUnits.Contains(unit);
        }

        internal bool TryGetUnitDefinition(string unit, out UiNumberWithUnitDefinition definition)
        {
            if (unit == null)
            {
                definition = null;
                return false;
            }
            return m_internalUnitDefinitions.TryGetValue(unit, out definition);
        }

        /// <summary>
        /// Translates number from unit into target when target is unit or target's definition
        /// has a translation named unit; a value in the translation is its factor times as much in
        /// target (1 Da is 1000 mmu for the factor 1000).
        /// </summary>
        internal bool TryTranslate(ref decimal number, string target, string unit)
        {
            if (target == unit)
            {
                return true;
            }
            UiNumberWithUnitDefinition definition;
            Link.Toolbox.Serialization.IFactor factor;
            if (unit == null || !TryGetUnitDefinition(target, out definition) || !definition.InternalTranslations.TryGetValue(unit, out factor))
            {
                return false;
            }
            number = number * factor.Value;
            return true;
        }

        #endregion
    }
}
