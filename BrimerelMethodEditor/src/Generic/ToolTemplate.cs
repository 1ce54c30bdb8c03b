/*
 * Builds a toolbox node around a new template made from an action. The constructor splits the
 * template names, creates the template, sets its user name and tooltip description, and links it
 * to the action. For canned experiments, when a UI is available, it also renders the action's
 * image into a 48×48 icon.
 */
using System;
using System.Drawing;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// <para> This is a tool template. </para>
    /// </summary>
    public class ToolTemplate : NodeInfo
    {
        public ToolTemplate(PrometheusAction action, string name, string templates)
            : base(action, null, null, null, templates.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries), true)
        {
            var template = action.Toolbox.CreateTemplate();
            template.UserName = name;
            template.TemplateDescription = action.Get(DescriptionType.Tooltip);
            action.Toolbox.EstablishLink(template, action);

            var uiAvailable = action.Toolbox.UiAvailable;
            Node = template;

            var a = action as ICannedExperiment;
            // An icon is built only when the UI is available and the action is an
            // ICannedExperiment; otherwise Icon is left untouched.
            if (a != null && uiAvailable)
            {
                var bitmap = new Bitmap(48, 48);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    // The image is scaled to fill the whole 48×48 bitmap, whatever its aspect
                    // ratio.
                    g.DrawImage(a.Image, new Rectangle(Point.Empty, bitmap.Size));
                }
                var icon = Icon.FromHandle(bitmap.GetHicon());
                Icon = icon;
            }
        }

        /// <summary>
        /// Uses the action's PublicName as the template's user name.
        /// </summary>
        public ToolTemplate(PrometheusAction action, string templates)
            : this(action, action.PublicName, templates)
        { }
    }
}
