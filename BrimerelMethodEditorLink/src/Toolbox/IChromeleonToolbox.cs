// IChromeleonToolbox: writes method settings as Chromeleon-encoded text.
using System;
using System.Globalization;
using System.Text;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Writes properties and objects of a method summary in the Chromeleon encoding. Object
    /// returns a handle whose Dispose writes the end of the object.
    /// </summary>
    public interface IChromeleonToolbox
    {
        /// <summary>
        /// String-valued overloads; each shorter one drops trailing arguments from the longest,
        /// first nameAttribute and idAttribute, then description, then unit, while culture, sb,
        /// displayName and indention are always given.
        /// </summary>
        void Property(CultureInfo culture, StringBuilder sb, string displayName, string value, string unit, string description, string nameAttribute, string idAttribute, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, string value, string unit, string description, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, string value, string unit, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, string value, int indention);
        /// <summary>
        /// The same four argument lists with a decimal value, so a caller can pass a number without
        /// formatting it first.
        /// </summary>
        void Property(CultureInfo culture, StringBuilder sb, string displayName, decimal value, string unit, string description, string nameAttribute, string idAttribute, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, decimal value, string unit, string description, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, decimal value, string unit, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, decimal value, int indention);
        /// <summary>
        /// The same four lists again for an int value, making twelve Property overloads: three
        /// value types by four argument lists.
        /// </summary>
        void Property(CultureInfo culture, StringBuilder sb, string displayName, int value, string unit, string description, string nameAttribute, string idAttribute, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, int value, string unit, string description, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, int value, string unit, int indention);
        void Property(CultureInfo culture, StringBuilder sb, string displayName, int value, int indention);
        /// <summary>
        /// Object drops trailing arguments in a different order than Property: first shortName,
        /// then description, then idAttribute. Wrapping the returned handle in a using block puts
        /// the end of the object after everything written inside the block.
        /// </summary>
        IDisposable Object(CultureInfo culture, StringBuilder sb, string typeName, string displayName, string description, string shortName, string idAttribute, int indention);
        IDisposable Object(CultureInfo culture, StringBuilder sb, string typeName, string displayName, string description, string idAttribute, int indention);
        IDisposable Object(CultureInfo culture, StringBuilder sb, string typeName, string displayName, string idAttribute, int indention);
        IDisposable Object(CultureInfo culture, StringBuilder sb, string typeName, string displayName, int indention);
        /// <summary>
        /// StartObject takes the same four argument lists as Object but returns nothing, so the end
        /// of the object has to be written by a separate EndObject call.
        /// </summary>
        void StartObject(CultureInfo culture, StringBuilder sb, string typeName, string displayName, string description, string shortName, string idAttribute, int indention);
        void StartObject(CultureInfo culture, StringBuilder sb, string typeName, string displayName, string description, string idAttribute, int indention);
        void StartObject(CultureInfo culture, StringBuilder sb, string typeName, string displayName, string idAttribute, int indention);
        void StartObject(CultureInfo culture, StringBuilder sb, string typeName, string displayName, int indention);
        /// <summary>
        /// EndObject takes only the type name, optionally the id attribute, and the indention, so a
        /// caller closing an object by hand must keep those from its StartObject.
        /// </summary>
        void EndObject(CultureInfo culture, StringBuilder sb, string typeName, string idAttribute, int indention);
        void EndObject(CultureInfo culture, StringBuilder sb, string typeName, int indention);
    }
}
