// FontInfo: the font of a summary cell (SummaryTranslator.Cell.Font), which no translator sets or reads yet.
namespace Brimerel.MethodEditor.Framework.Translator
{
    /// <summary>
    /// Describes the font of a summary cell. The translators only declare a cell property of this
    /// type, so it has no members.
    /// </summary>
    internal class FontInfo
    {
    }
}
