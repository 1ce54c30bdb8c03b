/*
 * A property-grid parent node that also reports its values through Inform.
 */
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Generic
{
	using Reporter;

	public interface IPrometheusActionView:IParentNode
	{
		void Inform(Reporter.Reporter reporter);
	}
}
