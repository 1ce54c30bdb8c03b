// IPropertyLinkHelper: a tree of property pages that lend properties to each other.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// An element of the property-link tree with its page.
    /// </summary>
    public interface IPropertyLinkHelper
    {
        IList<IPropertyLinkHelper> Children { get; }
        IPropertyLinkHelper Parent { get; }
        IParentNode PropertyContent { get; }
    }
}
