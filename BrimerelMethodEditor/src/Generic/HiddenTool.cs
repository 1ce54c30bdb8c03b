/*
 * Wraps an action in a NodeInfo whose other constructor arguments are null or false.
 */
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Generic
{
    public class HiddenTool : NodeInfo
    {
        public HiddenTool(IAction action)
            : base(action, null, null, null, null, false)
        { }
    }
}
