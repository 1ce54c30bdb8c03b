// ITemplate: the root of a template, a tree of actions stored in a file.
using System.Drawing;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A template with its description, icon, types and file.
    /// </summary>
    public interface ITemplate : IAction
    {
        string TemplateDescription { get; set; }
        Icon Icon { get; set; }
        string[] TemplateType { get; set; }
        string Filename { get; set; }
    }
}
