/*
 * Five collision energy converter variants subclass the generic CollisionEnergyConverter and
 * differ only in the settings their constructors assign. Every variant uses one fractional digit
 * and a Maximum of 200. The variants differ in Minimum (10 or 1) and CountMinimum (1 or 0). The
 * two variants with CountMinimum 0 also set strings for missing elements.
 * LowAbsoluteCollisionEnergyConverter adds its own unit list and a different pair of energy modes.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Deukalion.Editors
{
    public class CollisionEnergyConverter : Brimerel.MethodEditor.Generic.Editors.CollisionEnergyConverter
    {
        public CollisionEnergyConverter()
            : base()
        {
			FractionalDigits = 1;
        	Minimum = 10;
        	Maximum = 200;
			CountMinimum = 1;
			CountMaximum = 3;
			DefaultEnergyType = CalculateDefaultEnergyType(CollisionEnergyMode.CidLow, CollisionEnergyMode.CidHigh);
        }
    }
    
    /// <summary>
    /// Same settings as CollisionEnergyConverter, except that CountMinimum is 0 instead of 1 and
    /// MissingElementsUiRepresentations is assigned.
    /// </summary>
    public class CollisionEnergyConverter0 : Brimerel.MethodEditor.Generic.Editors.CollisionEnergyConverter
    {
        public CollisionEnergyConverter0()
            : base()
        {
			FractionalDigits = 1;
        	Minimum = 10;
        	Maximum = 200;
			CountMinimum = 0;
			CountMaximum = 3;
			DefaultEnergyType = CalculateDefaultEnergyType(CollisionEnergyMode.CidLow, CollisionEnergyMode.CidHigh);
			// These two dash strings are assigned only in the variants whose CountMinimum is 0.
			MissingElementsUiRepresentations = new[] { "―", "-" };
        }
    }
    
    /// <summary>
    /// Same settings as CollisionEnergyConverter, except that Minimum is 1 instead of 10.
    /// </summary>
    public class LowCollisionEnergyConverter : Brimerel.MethodEditor.Generic.Editors.CollisionEnergyConverter
    {
        public LowCollisionEnergyConverter()
            : base()
        {
			FractionalDigits = 1;
        	Minimum = 1;
        	Maximum = 200;
			CountMinimum = 1;
			CountMaximum = 3;
			DefaultEnergyType = CalculateDefaultEnergyType(CollisionEnergyMode.CidLow, CollisionEnergyMode.CidHigh);
        }
    }
    
    /// <summary>
    /// Combines the lower Minimum of 1 from LowCollisionEnergyConverter with the CountMinimum of 0
    /// and dash strings of CollisionEnergyConverter0.
    /// </summary>
    public class LowCollisionEnergyConverter0 : Brimerel.MethodEditor.Generic.Editors.CollisionEnergyConverter
    {
        public LowCollisionEnergyConverter0()
            : base()
        {
			FractionalDigits = 1;
        	Minimum = 1;
        	Maximum = 200;
			CountMinimum = 0;
			CountMaximum = 3;
			DefaultEnergyType = CalculateDefaultEnergyType(CollisionEnergyMode.CidLow, CollisionEnergyMode.CidHigh);
			MissingElementsUiRepresentations = new[] { "―", "-" };
        }
    }
    
    public class LowAbsoluteCollisionEnergyConverter : Brimerel.MethodEditor.Generic.Editors.CollisionEnergyConverter
    {
        /// <summary>
        /// Parsed from ";eV" when each instance is created. The Units override below returns this
        /// list in place of the base class's units.
        /// </summary>
        private System.Collections.Generic.IList<Brimerel.MethodEditor.Link.Toolbox.Serialization.IUnit> m_units = Unit.ParseUnits(";eV");
        protected override System.Collections.Generic.IList<Brimerel.MethodEditor.Link.Toolbox.Serialization.IUnit> Units { get { return m_units; } }
        public LowAbsoluteCollisionEnergyConverter()
            : base()
        {
			FractionalDigits = 1;
        	Minimum = 1;
        	Maximum = 200;
			CountMinimum = 1;
			CountMaximum = 3;
			// This is the only variant that passes CollisionEnergyMode.Cid for both arguments; the
			// other four pass CidLow and CidHigh.
			DefaultEnergyType = CalculateDefaultEnergyType(CollisionEnergyMode.Cid, CollisionEnergyMode.Cid);
        }
    }
}
