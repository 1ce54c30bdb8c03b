using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Helper
{
  /// <summary>
  /// Provides some static methods to convert and format collision energy values.
  /// </summary>
  internal static class CollisionEnergyHelper
  {
    /// <summary>
    /// The packed value that represents an undefined collision energy.
    /// </summary>
    private const decimal CollisionEnergyNull = decimal.MinValue;

    /// <summary>
    /// Holds all format strings for the decimal.ToString method to avoid frequent string recreations.
    /// </summary>
    private static readonly string[] m_formats = new string[] { "F0", "F1", "F2", "F3" };

    /// <summary>
    /// Converts a packed number to the represented NumberWithUnit value.
    /// </summary>
    /// <param name="packedFormat">The value to convert.</param>
    /// <returns>The NumberWithUnit instance.</returns>
    internal static NumberWithUnit Convert(decimal packedFormat)
    {
      if (packedFormat == CollisionEnergyNull)
        return null;

      // A negative packed value means absolute energy; for example, a packed -36 unpacks to 35 CE.
      if (packedFormat < decimal.Zero)
        return new NumberWithUnit(-packedFormat - decimal.One, "CE");
      else
        return new NumberWithUnit(packedFormat, "NCE");
    }

    /// <summary>
    /// Converts a INumberWithUnit to the packed number.
    /// </summary>
    /// <param name="numberWithUnit">The value to convert.</param>
    /// <returns>The packed (encoded) collision energy.</returns>
    /// <exception cref="System.ArgumentException">Unit must be "CE" or "NCE".</exception>
    internal static decimal Convert(INumberWithUnit numberWithUnit)
    {
      if (numberWithUnit == null)
        return CollisionEnergyNull;

      // Unit names are compared case-sensitively here, unlike the lowercase prefixes that TryParse
      // accepts.
      if (numberWithUnit.Unit == "NCE")
        return numberWithUnit.Number;
      if (numberWithUnit.Unit == "CE")
        return -numberWithUnit.Number - decimal.One;

      throw new ArgumentException("\"" + numberWithUnit.Unit + "\" is not a valid unit in TableRowModel.CollisionEnergy.");
    }

    /// <summary>
    /// Converts a number with a mode to the packed representation.
    /// </summary>
    /// <param name="number">The optional collision energy number.</param>
    /// <param name="mode">The collision energy mode.</param>
    /// <returns>The packed number.</returns>
    internal static decimal Convert(decimal? number, CollisionEnergyMode mode)
    {
      if (number == null)
        return CollisionEnergyNull;

      switch (mode)
      {
        case CollisionEnergyMode.Normalized:
          return number.Value;
        case CollisionEnergyMode.Absolute:
          return -number.Value - decimal.One;
        default:
          throw new ArgumentException(@"""" + mode + @""" is not a valid mode to assemble a collision energy mode.");
      }
    }

    /// <summary>
    /// Formats the specified number (to string).
    /// </summary>
    /// <param name="numberWithUnit">The <see cref="T:INumberWithUnit"/> with the collision energy.</param>
    /// <returns>The string (or <c>null</c>).</returns>
    internal static string Format(INumberWithUnit numberWithUnit)
    {
      // Formatting with the default mode means the text drops the prefix only for whichever mode
      // is the enum default.
      return Format(Convert(numberWithUnit), CultureInfo.InvariantCulture, -1, default(CollisionEnergyMode));
    }

    /// <summary>
    /// Formats the specified number (to string).
    /// </summary>
    /// <param name="packedFormat">The collision energy encoded in a packed format.</param>
    /// <returns>The string (or <c>null</c>).</returns>
    internal static string Format(decimal packedFormat)
    {
      return Format(packedFormat, CultureInfo.InvariantCulture, -1, default(CollisionEnergyMode));
    }

    /// <summary>
    /// Formats the specified number (to string) with the invariant culture.
    /// </summary>
    /// <param name="numberWithUnit">The <see cref="T:INumberWithUnit"/> with the collision energy.</param>
    /// <param name="culture">The culture.</param>
    /// <param name="fractionalDigits">The fractional digits (-1 for auto).</param>
    /// <param name="defaultMode">The <see cref="CollisionEnergyMode"/> that is omitted in the text.</param>
    /// <returns>The string (or <c>null</c>).</returns>
    internal static string Format(INumberWithUnit numberWithUnit, CultureInfo culture, int fractionalDigits, CollisionEnergyMode defaultMode)
    {
      // The culture argument is not used here; the invariant culture is always passed on.
      return Format(CollisionEnergyHelper.Convert(numberWithUnit), CultureInfo.InvariantCulture, fractionalDigits, defaultMode);
    }

    /// <summary>
    /// Formats the specified number (to string).
    /// </summary>
    /// <param name="packedFormat">The collision energy encoded in a packed format.</param>
    /// <param name="culture">The culture.</param>
    /// <param name="fractionalDigits">The fractional digits (-1 for auto).</param>
    /// <param name="defaultMode">The <see cref="CollisionEnergyMode"/> that is omitted in the text.</param>
    /// <returns>The string (or <c>null</c>).</returns>
    internal static string Format(decimal packedFormat, CultureInfo culture, int fractionalDigits, CollisionEnergyMode defaultMode)
    {
      if (packedFormat == CollisionEnergyNull)
        return null;

      StringBuilder sb = new StringBuilder();
      decimal normal;

      if (packedFormat < decimal.Zero)
      {
        // The prefix is left out only for the default mode, so TryParse with the same defaultMode
        // reads the text back.
        if (defaultMode != CollisionEnergyMode.Absolute)
          sb.Append("ce:");
        normal = -packedFormat - decimal.One;
      }
      else
      {
        if (defaultMode != CollisionEnergyMode.Normalized)
          sb.Append("nce:");
        normal = packedFormat;
      }

      // A value of -1 keeps the decimal's own scale; 0 to 3 reuse the cached formats, and larger
      // values build "F" plus the digit count. For example, 2 formats 12.5 as "12.50".
      if (fractionalDigits < 0)
      {
        sb.Append(normal.ToString(culture));
      }
      else if (fractionalDigits < m_formats.Length)
      {
        sb.Append(normal.ToString(m_formats[fractionalDigits], culture));
      }
      else
      {
        string format = "F" + fractionalDigits.ToString(CultureInfo.InvariantCulture);
        sb.Append(normal.ToString(format, culture));
      }

      return sb.ToString();
    }

    /// <summary>
    /// Formats the specified number (to string).
    /// </summary>
    /// <param name="packedFormat">The packed (encoded) collision energy.</param>
    /// <param name="culture">The culture that is used for formatting.</param>
    /// <param name="mode">The mode that is represented by the text.</param>
    /// <returns>The string (or <c>null</c>).</returns>
    internal static string Format(decimal packedFormat, CultureInfo culture, out CollisionEnergyMode mode)
    {
      if (packedFormat == CollisionEnergyNull)
      {
        mode = default(CollisionEnergyMode);
        return null;
      }

      if (packedFormat < decimal.Zero)
      {
        mode = CollisionEnergyMode.Absolute;
        packedFormat = -packedFormat - decimal.One;
      }
      else
      {
        mode = CollisionEnergyMode.Normalized;
      }

      // The mode comes back through the out parameter, so the text has no prefix.
      return packedFormat.ToString(culture);
    }

    /// <summary>
    /// Formats the specified number (to string).
    /// </summary>
    /// <param name="packedFormat">The packed (encoded) collision energy.</param>
    /// <param name="mode">The mode that is represented by the text.</param>
    /// <returns>The string (or <c>null</c>).</returns>
    internal static string Format(decimal packedFormat, out CollisionEnergyMode mode)
    {
      return Format(packedFormat, CultureInfo.InvariantCulture, out mode);
    }

    /// <summary>
    /// The colon character.
    /// </summary>
    private static readonly char[] m_colon = new char[] { ':' };

    /// <summary>
    /// Tries the parse the specified text to a numeric value (without unit).
    /// </summary>
    /// <param name="numberWithUnitString">The text.</param>
    /// <param name="packedFormat">The collision energy encoded in a packed format.</param>
    /// <returns><c>true</c> on success.</returns>
    internal static bool TryParse(string numberWithUnitString, out decimal packedFormat)
    {
      // With the default mode, a number without a prefix parses only if that default is Normalized
      // or Absolute; otherwise it fails.
      return TryParse(numberWithUnitString, out packedFormat, CultureInfo.InvariantCulture, -1, default(CollisionEnergyMode));
    }

    /// <summary>
    /// Tries the parse the specified text to a numeric value (without unit).
    /// </summary>
    /// <param name="numberWithUnitString">The text.</param>
    /// <param name="packedFormat">The collision energy encoded in a packed format.</param>
    /// <param name="culture">The culture.</param>
    /// <param name="fractionalDigits">The fractional digits (-1 for auto).</param>
    /// <param name="defaultMode">The default mode that is taken without explicit specifier.</param>
    /// <returns><c>true</c> on success.</returns>
    internal static bool TryParse(string numberWithUnitString, out decimal packedFormat, CultureInfo culture, int fractionalDigits, CollisionEnergyMode defaultMode)
    {
      // Empty text parses successfully to the undefined marker, so clearing a field is not an
      // error.
      if (string.IsNullOrEmpty(numberWithUnitString))
      {
        packedFormat = CollisionEnergyNull;
        return true;
      }

      // The text is split at the first colon only, so "ce:1:2" puts "1:2" in the number part,
      // which then fails to parse.
      string[] parts = numberWithUnitString.Split(m_colon, 2);
      if (parts.Length == 1)
      {
        if (!decimal.TryParse(parts[0], NumberStyles.Float, culture, out packedFormat))
        {
          // Whitespace-only text is also treated as undefined, but text with any other characters
          // that fails to parse is rejected.
          if (string.IsNullOrEmpty(parts[0].Trim()))
          {
            packedFormat = CollisionEnergyNull;
            return true;
          }
          return false;
        }

        // The number is rounded before it is packed, so the -v-1 mapping works on the rounded
        // value. For example, "ce:12.345" with 2 digits gives 12.35 (banker's rounding) and packs
        // to -13.35.
        if (fractionalDigits >= 0)
          packedFormat = decimal.Round(packedFormat, fractionalDigits);

        switch (defaultMode)
        {
          case CollisionEnergyMode.Normalized:
            return true;
          case CollisionEnergyMode.Absolute:
            packedFormat = -packedFormat - decimal.One;
            return true;
          default:
            return false;
        }
      }
      else if(parts.Length == 2)
      {
        if (!decimal.TryParse(parts[1], NumberStyles.Float, culture, out packedFormat))
          return false;

        if (fractionalDigits >= 0)
          packedFormat = decimal.Round(packedFormat, fractionalDigits);

        // The prefix is trimmed and matched case-insensitively, so " NCE :30" is accepted.
        switch (parts[0].Trim().ToLowerInvariant())
        {
          case "nce":
            return true;
          case "ce":
            packedFormat = -packedFormat - decimal.One;
            return true;
          default:
            return false;
        }
      }
      else
      {
        packedFormat = default(decimal);
        return false;
      }
    }

    /// <summary>
    /// Tries the parse the specified text to a numeric value (without unit).
    /// </summary>
    /// <param name="number">The text.</param>
    /// <param name="mode">The collison energy mode</param>
    /// <param name="packedFormat">The collision energy packed in a unique format.</param>
    /// <returns><c>true</c> on success.</returns>
    internal static bool TryParse(string number, CollisionEnergyMode mode, out decimal packedFormat)
    {
      return TryParse(number, mode, out packedFormat, CultureInfo.InvariantCulture, -1);
    }

    /// <summary>
    /// Tries the parse the specified text to a numeric value (without unit).
    /// </summary>
    /// <param name="number">The text.</param>
    /// <param name="mode">The collison energy mode</param>
    /// <param name="packedFormat">The collision energy packed in a unique format.</param>
    /// <param name="culture">The culture.</param>
    /// <param name="fractionalDigits">The fractional digits (-1 for auto).</param>
    /// <returns><c>true</c> on success.</returns>
    internal static bool TryParse(string number, CollisionEnergyMode mode, out decimal packedFormat, CultureInfo culture, int fractionalDigits)
    {
      // Unlike the other overload, whitespace-only text is not treated as undefined here; it fails
      // the decimal parse.
      if (string.IsNullOrEmpty(number))
      {
        packedFormat = CollisionEnergyNull;
        return true;
      }

      if (!decimal.TryParse(number, NumberStyles.Float, culture, out packedFormat))
        return false;

      if (fractionalDigits >= 0)
        packedFormat = decimal.Round(packedFormat, fractionalDigits);

      switch (mode)
      {
        case CollisionEnergyMode.Normalized:
          return true;
        case CollisionEnergyMode.Absolute:
          packedFormat = -packedFormat - decimal.One;
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Determines whether the specified collision energy is null.
    /// </summary>
    /// <param name="packedFormat">The packed collision energy.</param>
    /// <returns><c>true</c> if the value is null.</returns>
    internal static bool IsNull(decimal packedFormat)
    {
      return packedFormat == CollisionEnergyNull;
    }

    /// <summary>
    /// Gets a value that represents the state for "undefined".
    /// </summary>
    /// <value>The packed <c>null</c> value..</value>
    internal static decimal Null
    {
      get { return CollisionEnergyNull; }
    }

    /// <summary>
    /// Compares two collision energies on the basis of correct sorting.
    /// </summary>
    /// <param name="x">The first packed collision energy.</param>
    /// <param name="y">The second packed collision energy.</param>
    /// <returns>The standard result value.</returns>
    internal static int Compare(decimal x, decimal y)
    {
      // Undefined sorts before every defined energy, and two undefined values are equal.
      if (x == CollisionEnergyNull)
      {
        if (y == CollisionEnergyNull)
          return 0;
        else
          return -1;
      }

      if (y == CollisionEnergyNull)
        return 1;

      // All normalized energies sort before all absolute ones; inside each group the unpacked
      // value is ascending. Negating packed absolutes keeps that order, because -(-v-1) is v+1.
      if (x >= decimal.Zero)
      {
        if (y < decimal.Zero)
          return -1;
        else
          return x.CompareTo(y);
      }
      else
      {
        if (y >= decimal.Zero)
          return 1;
        else
          return (-x).CompareTo(-y);
      }
    }
  }
}
