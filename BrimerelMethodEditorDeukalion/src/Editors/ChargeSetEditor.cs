/*
 * Two thin subclasses of the generic charge-set converter and editor; each constructor sets
 * InstrumentValues to the shared DeukalionValues.Singleton, so the inherited behaviour uses that
 * instance's values.
 */
using System.Drawing.Design;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;

namespace Brimerel.MethodEditor.Deukalion.Editors
{
    internal class ChargeSetConverter : Brimerel.MethodEditor.Generic.Editors.ChargeSetConverter
    {
        public ChargeSetConverter()
        	: base()
        {
			InstrumentValues = DeukalionValues.Singleton;
        }
    }
    
    public class ChargeSetEditor : Brimerel.MethodEditor.Generic.Editors.ChargeSetEditor
    {
        public ChargeSetEditor()
        	: base()
        {
			InstrumentValues = DeukalionValues.Singleton;
        }
    }
}
