// Stand-in for Brimerel.Framework.Attributes: marks a class whose texts are to be checked for missing translations.
namespace Brimerel.Framework.Attributes
{
    using System;

    /// <summary>
    /// Asks translation tools to warn when a text of the class has no translation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class WarnOfMissingTranslationsAttribute : Attribute
    {
    }
}
