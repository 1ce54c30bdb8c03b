/*
 * Captures a font's family name, point size and style, and makes equality and hashing depend only
 * on those three values, so instances can act as keys in hash-based collections.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views
{
    internal class FontInfoCacheElement : IEquatable<FontInfoCacheElement>
    {
        internal FontInfoCacheElement(string fontFamilyName, float sizeInPoints, FontStyle style)
        {
            this.FontFamilyName = fontFamilyName;
            this.SizeInPoints = sizeInPoints;
            this.Style = style;
        }

        /// <summary>
        /// Only the three values are copied; the Font object itself is not kept.
        /// </summary>
        internal FontInfoCacheElement(Font font) : this(font.FontFamily.Name, font.SizeInPoints, font.Style) { }

        internal string FontFamilyName { get; private set; }

        internal float SizeInPoints { get; private set; }

        internal FontStyle Style { get; private set; }

        public bool Equals(FontInfoCacheElement other)
        {
            if (other == null)
            {
                return false;
            }

            // Sizes compare as exact floats, so 9.75 and 9.76 points differ.
            return this.FontFamilyName == other.FontFamilyName && this.SizeInPoints == other.SizeInPoints && this.Style == other.Style;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FontInfoCacheElement);
        }

        public override int GetHashCode()
        {
            // Uses the same three values as Equals, so equal elements hash alike.
            return this.FontFamilyName.GetHashCode() ^ this.SizeInPoints.GetHashCode() ^ this.Style.GetHashCode();
        }
    }
}
