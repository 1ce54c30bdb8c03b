// SingleInstanceExperimentAttribute: marks a Deukalion experiment that must stand alone under its segment.
using System;

namespace Brimerel.MethodEditor.Deukalion
{
    /// <summary>
    /// Checked by DeukalionAction.CanLinkTo, so that a marked experiment never shares its parent with
    /// another child. Only its presence is tested.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SingleInstanceExperimentAttribute : Attribute
    {
    }
}
