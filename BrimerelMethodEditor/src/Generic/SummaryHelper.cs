using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// Class to generate summary, CFR21 and Chromeleon output for structures of a Tune Plus instrument
    /// </summary>
    public class SummaryHelper
    {
        private CultureInfo m_culture;
        private IToolbox m_toolbox;
        private IChromeleonToolbox m_cm;
        private StringBuilder m_builder;

        /// <summary>
        /// ctor if no Chromeleon emitting is needed
        /// </summary>
        /// <param name="culture">culture for formatting strings</param>
        /// <param name="toolbox">UI toolbox</param>
        public SummaryHelper(CultureInfo culture, IToolbox toolbox)
        {
            m_culture = culture;
            m_toolbox = toolbox;
            m_cm = m_toolbox.Chromeleon;
        }

        /// <summary>
        /// ctor if Chromeleon emitting is needed
        /// </summary>
        /// <param name="culture">culture for formatting strings</param>
        /// <param name="toolbox">UI toolbox</param>
        /// <param name="builder">StringBuilder for emitting</param>
        public SummaryHelper(CultureInfo culture, IToolbox toolbox, StringBuilder builder)
            : this(culture, toolbox)
        {
            m_builder = builder;
        }

        // stores NumberFormatter instances for proper reusing
        private static Dictionary<string, NumberFormatter> m_numberFormatter = new Dictionary<string, NumberFormatter>();
        // stores EnumFormatter instances for proper reusing
        private static Dictionary<string, EnumFormatter> m_enumFormatter = new Dictionary<string, EnumFormatter>();
        // stores ConverterFormatter instances for proper reusing
        private static Dictionary<string, ConverterFormatter> m_converterFormatter = new Dictionary<string, ConverterFormatter>();

        // wrapper for enum summary text
        private string GetEnumSummaryText(object selection, Type formattingContainer, string propertyName)
        {
            EnumFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            // Invalid formatters are not cached, so they are rebuilt through reflection on every
            // call.
            if (!m_enumFormatter.TryGetValue(key, out f))
            {
                f = new EnumFormatter(formattingContainer, propertyName);
                if (!f.IsValid)
                    return "";
                m_enumFormatter[key] = f;
            }

            return f.GetSummaryText(selection);
        }

        // wrapper for number summary text
        private string GetDecimalSummaryText(decimal? number, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum)
        {
            NumberFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_numberFormatter.TryGetValue(key, out f))
            {
                f = new NumberFormatter(formattingContainer, propertyName, m_toolbox);
                if (!f.IsValid)
                    return "";

                if (!f.IsNumeric && !f.IsNumericSelection)
                    return "";

                m_numberFormatter[key] = f;
            }

            // An explicit range replaces the default limits only for plain numbers. Selections
            // ignore it.
            if (!f.IsNumericSelection && minimum.HasValue && maximum.HasValue)
                return f.GetSummaryText(number, m_culture, minimum.Value, maximum.Value);

            return f.GetSummaryText(number, m_culture);
        }

        // wrapper for IValueConverter summary text
        private string GetConverterSummaryText(object obj, Type formattingContainer, string propertyName)
        {
            ConverterFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_converterFormatter.TryGetValue(key, out f))
            {
                f = new ConverterFormatter(formattingContainer, propertyName);
                if (!f.IsValid)
                    return "";
                m_converterFormatter[key] = f;
            }

            return f.GetSummaryText(obj, m_culture);
        }

        // helper for determining a type converter
        private static TypeConverter GetTypeConverter(PropertyInfo info)
        {
            try
            {
                // An EditorAttribute whose base type is TypeConverter names the converter to use.
                // This explicit choice wins over the converter registered for the type.
                var typeConverterName = typeof(TypeConverter).AssemblyQualifiedName;
                var typeConverterAttribute =
                    info.GetCustomAttributes(typeof(EditorAttribute), false)
                    .OfType<EditorAttribute>()
                    .FirstOrDefault(n => n.EditorBaseTypeName == typeConverterName);

                if (typeConverterAttribute != null)
                    return Activator.CreateInstance(Type.GetType(typeConverterAttribute.EditorTypeName)) as TypeConverter;

                // Primitive and decimal properties, including their nullable forms, get no
                // converter so they are handled as numbers. ReferenceConverter is rejected because
                // it gives no useful text for a value.
                if (!info.PropertyType.IsPrimitive && info.PropertyType != typeof(decimal))
                {
                    var type = Nullable.GetUnderlyingType(info.PropertyType);
                    if (type == null)
                    {
                        var converter = TypeDescriptor.GetConverter(info.PropertyType);
                        if (converter.GetType() != typeof(ReferenceConverter))
                            return converter;
                    }
                    else
                    {
                        if (!type.IsPrimitive && type != typeof(decimal))
                        {
                            var converter = TypeDescriptor.GetConverter(info.PropertyType);
                            if (converter.GetType() != typeof(ReferenceConverter))
                                return converter;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        // helper for determining a type converter
        private static TypeConverter GetTypeConverter(Type formattingContainer, string propertyName)
        {
            try
            {
                return GetTypeConverter(formattingContainer.GetProperty(propertyName));
            }
            catch
            {
            }
            return null;
        }

        // kind of formatter used for a property
        private enum FormattingType { Unknown, Enum, Converter, Number };


        // determine type of formatter to use
        private FormattingType DetermineFormatter(object item, Type formattingContainer, string propertyName)
        {
            // A formatter already cached under this key decides the kind. The key is the
            // container's full name plus the property, so the same property always keeps the kind
            // first chosen.
            string key = formattingContainer.FullName + '.' + propertyName;
            NumberFormatter number;
            if (m_numberFormatter.TryGetValue(key, out number))
                return FormattingType.Number;

            EnumFormatter enu;
            if (m_enumFormatter.TryGetValue(key, out enu))
                return FormattingType.Enum;

            ConverterFormatter converter;
            if (m_converterFormatter.TryGetValue(key, out converter))
                return FormattingType.Converter;

            try
            {
                var info = formattingContainer.GetProperty(propertyName);
                if (info != null)
                {
                    var typeConverter = GetTypeConverter(info);
                    if (typeConverter != null)
                        return (typeConverter is EnumConverter) ? FormattingType.Enum : FormattingType.Converter;
                    else
                    {
                        if (info.PropertyType.IsEnum)
                            return FormattingType.Enum;
                        else
                            return FormattingType.Number;
                    }
                }
            }
            catch
            {
            }

            // When the kind cannot be found, number formatting is the fallback. Its formatter then
            // returns "" or "??" for non-numeric properties.
            return FormattingType.Number;
        }

        // helper for summary text
        private string GetSummaryText(object item, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum, FormattingType kind)
        {
            switch (kind)
            {
            case FormattingType.Enum:
                return GetEnumSummaryText(item, formattingContainer, propertyName);

            case FormattingType.Number:
                // A list of decimals is formatted by its first element, and an empty list is
                // treated as null. Any other non-decimal object makes the cast throw.
                IList<decimal> list = item as IList<decimal>;
                if (list != null)
                    return GetDecimalSummaryText(list.Count > 0 ? (decimal?) list[0] : null, formattingContainer, propertyName, minimum, maximum);
                else
                    return GetDecimalSummaryText((decimal?) item, formattingContainer, propertyName, minimum, maximum);

            case FormattingType.Converter:
                return GetConverterSummaryText(item, formattingContainer, propertyName);

            default:
                kind = DetermineFormatter(item, formattingContainer, propertyName);
                if (kind == FormattingType.Enum)
                    goto case FormattingType.Enum;
                else if (kind == FormattingType.Converter)
                    goto case FormattingType.Converter;
                else
                    goto case FormattingType.Number;
            }
        }

        /// <summary>
        /// get summary text for numeric parameter
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string GetSummaryText(decimal? number, Type formattingContainer, string propertyName)
        {
            return GetSummaryText(number, formattingContainer, propertyName, null, null, FormattingType.Number);
        }

        /// <summary>
        /// get summary text for enum or converter parameter
        /// </summary>
        /// <param name="item">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string GetSummaryText(object item, Type formattingContainer, string propertyName)
        {
            return GetSummaryText(item, formattingContainer, propertyName, null, null, FormattingType.Unknown);
        }

        /// <summary>
        /// get summary text for numeric parameter whose value is inside an explicitely given range
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="minimum">range minimum</param>
        /// <param name="maximum">range maximum</param>
        public string GetSummaryText(decimal? number, Type formattingContainer, string propertyName, decimal minimum, decimal maximum)
        {
            return GetSummaryText(number, formattingContainer, propertyName, minimum, maximum, FormattingType.Number);
        }

        // wrapper for enum summary text
        private string GetEnumCfr21Text(object selection, Type formattingContainer, string propertyName, out string displayName)
        {
            EnumFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_enumFormatter.TryGetValue(key, out f))
            {
                f = new EnumFormatter(formattingContainer, propertyName);
                if (!f.IsValid)
                {
                    displayName = "";
                    return "";
                }
                m_enumFormatter[key] = f;
            }

            displayName = f.Name;
            return f.GetCfr21Text(selection);
        }

        // wrapper for enum Chromeleon components
        private string[] GetEnumChromeleonComponents(object selection, Type formattingContainer, string propertyName)
        {
            EnumFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_enumFormatter.TryGetValue(key, out f))
            {
                f = new EnumFormatter(formattingContainer, propertyName);
                if (!f.IsValid)
                    return new string[] { "??", "", null };
                m_enumFormatter[key] = f;
            }

            return f.GetChromeleonElements(selection);
        }

        // wrapper for number summary text
        private string GetDecimalCfr21Text(decimal? number, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum, out string displayName)
        {
            NumberFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_numberFormatter.TryGetValue(key, out f))
            {
                f = new NumberFormatter(formattingContainer, propertyName, m_toolbox);
                if (!f.IsValid)
                {
                    displayName = "";
                    return "";
                }

                if (!f.IsNumeric && !f.IsNumericSelection)
                {
                    displayName = "";
                    return "";
                }

                m_numberFormatter[key] = f;
            }

            displayName = f.Name;
            if (!f.IsNumericSelection && minimum.HasValue && maximum.HasValue)
                return f.GetCfr21Text(number, m_culture, minimum.Value, maximum.Value);

            return f.GetCfr21Text(number, m_culture);
        }

        // wrapper for number Chromeleon Components
        private string[] GetDecimalChromeleonComponents(decimal? number, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum)
        {
            NumberFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_numberFormatter.TryGetValue(key, out f))
            {
                f = new NumberFormatter(formattingContainer, propertyName, m_toolbox);
                if (!f.IsValid)
                    return new string[] { "??", "", null };

                if (!f.IsNumeric && !f.IsNumericSelection)
                    return new string[] { "??", "", null };

                m_numberFormatter[key] = f;
            }

            if (!f.IsNumericSelection && minimum.HasValue && maximum.HasValue)
                return f.GetChromeleonElements(number, m_culture, minimum.Value, maximum.Value);

            return f.GetChromeleonElements(number, m_culture);
        }

        // wrapper for IValueConverter summary text
        private string GetConverterCfr21Text(object obj, Type formattingContainer, string propertyName, out string displayName)
        {
            ConverterFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_converterFormatter.TryGetValue(key, out f))
            {
                f = new ConverterFormatter(formattingContainer, propertyName);
                if (!f.IsValid)
                {
                    displayName = "";
                    return "";
                }
                m_converterFormatter[key] = f;
            }

            displayName = f.Name;
            return f.GetCfr21Text(obj, m_culture);
        }

        // wrapper for IValueConverter Chromeleon components
        private string[] GetConverterChromeleonComponents(object obj, Type formattingContainer, string propertyName)
        {
            ConverterFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_converterFormatter.TryGetValue(key, out f))
            {
                f = new ConverterFormatter(formattingContainer, propertyName);
                if (!f.IsValid)
                    return new string[] { "??", "", null };
                m_converterFormatter[key] = f;
            }

            return f.GetChromeleonElements(obj, m_culture);
        }

        // helper for CFR21 text
        private string GetCfr21Text(object item, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum, out string displayName, FormattingType kind)
        {
            switch (kind)
            {
            case FormattingType.Enum:
                return GetEnumCfr21Text(item, formattingContainer, propertyName, out displayName);

            case FormattingType.Number:
                IList<decimal> list = item as IList<decimal>;
                if (list != null)
                    return GetDecimalCfr21Text(list.Count > 0 ? (decimal?) list[0] : null, formattingContainer, propertyName, minimum, maximum, out displayName);
                else
                    return GetDecimalCfr21Text((decimal?) item, formattingContainer, propertyName, minimum, maximum, out displayName);

            case FormattingType.Converter:
                return GetConverterCfr21Text(item, formattingContainer, propertyName, out displayName);

            default:
                kind = DetermineFormatter(item, formattingContainer, propertyName);
                if (kind == FormattingType.Enum)
                    goto case FormattingType.Enum;
                else if (kind == FormattingType.Converter)
                    goto case FormattingType.Converter;
                else
                    goto case FormattingType.Number;
            }
        }

        /// <summary>
        /// get CFR21 text for numeric parameter
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="displayName">returns the display name</param>
        public string GetCfr21Text(decimal? number, Type formattingContainer, string propertyName, out string displayName)
        {
            return GetCfr21Text(number, formattingContainer, propertyName, null, null, out displayName, FormattingType.Number);
        }

        /// <summary>
        /// get CFR21 text for enum or converter parameter
        /// </summary>
        /// <param name="item">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="displayName">returns the display name</param>
        public string GetCfr21Text(object item, Type formattingContainer, string propertyName, out string displayName)
        {
            return GetCfr21Text(item, formattingContainer, propertyName, null, null, out displayName, FormattingType.Unknown);
        }

        /// <summary>
        /// get CFR21 for numeric parameter whose value is inside an explicitely given range
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="minimum">range minimum</param>
        /// <param name="maximum">range maximum</param>
        /// <param name="displayName">returns the display name</param>
        public string GetCfr21Text(decimal? number, Type formattingContainer, string propertyName, decimal minimum, decimal maximum, out string displayName)
        {
            return GetCfr21Text(number, formattingContainer, propertyName, minimum, maximum, out displayName, FormattingType.Number);
        }

        // helper for Chromeleon components
        private string[] GetChromeleonComponents(object item, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum, FormattingType kind)
        {
            switch (kind)
            {
            case FormattingType.Enum:
                return GetEnumChromeleonComponents(item, formattingContainer, propertyName);

            case FormattingType.Number:
                IList<decimal> list = item as IList<decimal>;
                if (list != null)
                    return GetDecimalChromeleonComponents(list.Count > 0 ? (decimal?) list[0] : null, formattingContainer, propertyName, minimum, maximum);
                else
                    return GetDecimalChromeleonComponents((decimal?) item, formattingContainer, propertyName, minimum, maximum);

            case FormattingType.Converter:
                return GetConverterChromeleonComponents(item, formattingContainer, propertyName);

            default:
                kind = DetermineFormatter(item, formattingContainer, propertyName);
                if (kind == FormattingType.Enum)
                    goto case FormattingType.Enum;
                else if (kind == FormattingType.Converter)
                    goto case FormattingType.Converter;
                else
                    goto case FormattingType.Number;
            }
        }

        /// <summary>
        /// get Chromeleon components for numeric parameter
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string[] GetChromeleonComponents(decimal? number, Type formattingContainer, string propertyName)
        {
            return GetChromeleonComponents(number, formattingContainer, propertyName, null, null, FormattingType.Number);
        }

        /// <summary>
        /// get Chromeleon components for enum or converter parameter
        /// </summary>
        /// <param name="item">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string[] GetChromeleonComponents(object item, Type formattingContainer, string propertyName)
        {
            return GetChromeleonComponents(item, formattingContainer, propertyName, null, null, FormattingType.Unknown);
        }

        /// <summary>
        /// get Chromeleon components for numeric parameter whose value is inside an explicitely given range
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="minimum">range minimum</param>
        /// <param name="maximum">range maximum</param>
        public string[] GetChromeleonComponents(decimal? number, Type formattingContainer, string propertyName, decimal minimum, decimal maximum)
        {
            return GetChromeleonComponents(number, formattingContainer, propertyName, minimum, maximum, FormattingType.Number);
        }

        // helper for emitting Chromeleon components
        private void EmitChromeleonComponents(object item, Type formattingContainer, string propertyName, decimal? minimum, decimal? maximum, FormattingType kind, int indentionLevel)
        {
            var components = GetChromeleonComponents(item, formattingContainer, propertyName, minimum, maximum, kind);
            // Emitting requires the constructor that takes a builder. With the other constructor
            // m_builder is null.
            m_cm.Property(m_culture, m_builder, components[0], components[1], components[2], null, propertyName, null, indentionLevel);
        }

        /// <summary>
        /// get Chromeleon components for numeric parameter
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="indentionLevel">indention within Chromeleon PEX content</param>
        public void EmitChromeleonComponents(decimal? number, Type formattingContainer, string propertyName, int indentionLevel)
        {
            EmitChromeleonComponents(number, formattingContainer, propertyName, null, null, FormattingType.Number, indentionLevel);
        }

        /// <summary>
        /// get Chromeleon components for enum or converter parameter
        /// </summary>
        /// <param name="item">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="indentionLevel">indention within Chromeleon PEX content</param>
        public void EmitChromeleonComponents(object item, Type formattingContainer, string propertyName, int indentionLevel)
        {
            EmitChromeleonComponents(item, formattingContainer, propertyName, null, null, FormattingType.Unknown, indentionLevel);
        }

        /// <summary>
        /// get Chromeleon components for numeric parameter whose value is inside an explicitely given range
        /// </summary>
        /// <param name="number">parameter value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="minimum">range minimum</param>
        /// <param name="maximum">range maximum</param>
        /// <param name="indentionLevel">indention within Chromeleon PEX content</param>
        public void EmitChromeleonComponents(decimal? number, Type formattingContainer, string propertyName, decimal minimum, decimal maximum, int indentionLevel)
        {
            EmitChromeleonComponents(number, formattingContainer, propertyName, minimum, maximum, FormattingType.Number, indentionLevel);
        }

        /// <summary>
        /// get summary, cfr21 and Chromeleon output for ranges
        /// </summary>
        /// <param name="range">the value</param>
        /// <param name="value">returns the formatted value</param>
        /// <param name="unit">returns the unit</param>
        private void GetTextComponents(IUiRange range, out string value, out string unit)
        {
            IList<IRangeReplacement> list = range.GetRangeNames();
            if (list != null)
            {
                foreach (var item in list)
                {
                    // A name matched by distance applies to any range with the same width, for
                    // example any range 100 units wide. Other names need exact low and high. The
                    // first match in list order wins.
                    if (item.MatchDistance)
                    {
                        if (range.High - range.Low != item.End - item.Start)
                            continue;

                        value = item.Name;
                        unit = "";
                        return;
                    }
                    else if (item.Start == range.Low && item.End == range.High)
                    {
                        value = item.Name;
                        unit = "";
                        return;
                    }
                }
            }

            StringBuilder builder = new StringBuilder();
            bool clear;
            // Each end may have its own special name. Otherwise the number is printed with up to
            // 29 decimals and no trailing zeros, for example 1.50 becomes "1.5".
            string text = TextUtils.Get(range.GetValueNames(RangeEditBox.LowEditBox), range.Low, out clear);
            if (text != null)
            {
                builder.Append(text);
            }
            else
            {
                builder.AppendFormat(m_culture, "{0:0.#############################}", range.Low);
            }
            builder.Append(" to ");
            text = TextUtils.Get(range.GetValueNames(RangeEditBox.HighEditBox), range.High, out clear);
            if (text != null)
            {
                builder.Append(text);
            }
            else
            {
                builder.AppendFormat(m_culture, "{0:0.#############################}", range.High);
            }

            value = builder.ToString();

            // Only the first unit of the range is shown, with its name trimmed.
            if (range.Units != null && range.Units.Count > 0)
                unit = range.Units[0].Name.Trim();
            else
                unit = "";
        }

        /// <summary>
        /// get summary, cfr21 and Chromeleon output for ranges
        /// </summary>
        /// <param name="range">the value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string GetSummaryText(IUiRange range, Type formattingContainer, string propertyName)
        {
            string value, unit;
            GetTextComponents(range, out value, out unit);
            StringBuilder builder = new StringBuilder(80);
            builder.Append(GetName(formattingContainer, propertyName));
            builder.Append('\t');
            builder.Append(value);
            builder.Append('\t');
            builder.Append(unit);
            return builder.ToString();
        }

        /// <summary>
        /// get CFR21 text for ranges
        /// </summary>
        /// <param name="actualValue">the actual value of the parameter</param>
        /// <param name="range">the actual ui representation of the parameter</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="displayName">returns the display name</param>
        public string GetCfr21Text(IRange actualValue, IUiRange range, Type formattingContainer, string propertyName, out string displayName)
        {
            // make the actualValue the actual value of the range library
            range = range.CreateFrom(actualValue);

            // get string representations
            string value, unit;
            GetTextComponents(range, out value, out unit);
            displayName = GetName(formattingContainer, propertyName);
            // The audit text joins value and unit with no separator.
            return value + unit;
        }

        /// <summary>
        /// get Chromeleon components for ranges
        /// </summary>
        /// <param name="actualValue">the actual value of the parameter</param>
        /// <param name="range">the actual ui representation of the parameter</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string[] GetChromeleonComponents(IRange actualValue, IUiRange range, Type formattingContainer, string propertyName)
        {
            // make the actualValue the actual value of the range library
            range = range.CreateFrom(actualValue);

            // get string representations
            string value, unit;
            GetTextComponents(range, out value, out unit);
            return new string[] { GetName(formattingContainer, propertyName), value, unit };
        }

        /// <summary>
        /// get Chromeleon components for ranges
        /// </summary>
        /// <param name="range">the actual ui representation of the parameter</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="indentionLevel">indention within Chromeleon PEX content</param>
        public void EmitChromeleonComponents(IUiRange range, Type formattingContainer, string propertyName, int indentionLevel)
        {
            string value, unit;
            GetTextComponents(range, out value, out unit);
            m_cm.Property(m_culture, m_builder, GetName(formattingContainer, propertyName), value, unit, null, propertyName, null, indentionLevel);
        }

        /// <summary>
        /// get summary, cfr21 and Chromeleon output for numbers with unit
        /// </summary>
        /// <param name="numberWithUnit">the value</param>
        /// <param name="value">returns the formatted value</param>
        /// <param name="unit">returns the unit</param>
        private void GetTextComponents(IUiNumberWithUnit numberWithUnit, out string value, out string unit)
        {
            decimal number = numberWithUnit.Number;
            unit = numberWithUnit.Unit;

            // A unit not in the preferred list is translated into the first unit definition that
            // accepts it, and the number is converted along with it.
            if (!numberWithUnit.PreferredUnits.Contains(unit))
            {
                foreach (var def in numberWithUnit.UnitDefinitions)
                {
                    if (numberWithUnit.TryTranslate(ref number, def.Name, unit))
                    {
                        unit = def.Name;
                        break;
                    }
                }
            }

            IUiNumberWithUnitDefinition numberWithUnitDefinition;
            // The definition is looked up by the original unit, not the translated one. When it is
            // missing, the untranslated number and unit are printed.
            if (!numberWithUnit.TryGetUnitDefinition(numberWithUnit.Unit, out numberWithUnitDefinition))
            {
                unit = numberWithUnit.Unit;
                value = numberWithUnit.Number.ToString("0.#############################", m_culture);
                return;
            }

            bool clear;
            // Substitutes are matched against the original number. The clear flag also drops the
            // unit.
            string text = TextUtils.Get(numberWithUnitDefinition.Substitutes, numberWithUnit.Number, out clear);
            if (text != null)
            {
                value = text;
                unit = clear ? "" : unit;
                return;
            }

            // Only this path uses the translated number, with the format of the original unit's
            // definition.
            value = number.ToString(TextUtils.GetFormat(numberWithUnitDefinition.Format, numberWithUnitDefinition.FractionalDigits), m_culture);
        }

        /// <summary>
        /// get summary text for numbers with unit
        /// </summary>
        /// <param name="numberWithUnit">the value</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string GetSummaryText(IUiNumberWithUnit numberWithUnit, Type formattingContainer, string propertyName)
        {
            string value, unit;
            GetTextComponents(numberWithUnit, out value, out unit);
            StringBuilder builder = new StringBuilder(80);
            builder.Append(GetName(formattingContainer, propertyName));
            builder.Append('\t');
            builder.Append(value);
            builder.Append('\t');
            builder.Append(unit);
            return builder.ToString();
        }

        /// <summary>
        /// get CFR21 text for numbers with unit
        /// </summary>
        /// <param name="actualValue">the actual value of the parameter</param>
        /// <param name="numberWithUnit">the actual ui representation of the parameter</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="displayName">returns the formatted property name</param>
        public string GetCfr21Text(INumberWithUnit actualValue, IUiNumberWithUnit numberWithUnit, Type formattingContainer, string propertyName, out string displayName)
        {
            // make the actualValue the actual value of the numberWithUnit library
            numberWithUnit = numberWithUnit.CreateFrom(actualValue);

            // get string representations
            string value, unit;
            GetTextComponents(numberWithUnit, out value, out unit);
            displayName = GetName(formattingContainer, propertyName);
            return value + unit;
        }

        /// <summary>
        /// get Chromeleon components for numbers with unit
        /// </summary>
        /// <param name="actualValue">the actual value of the parameter</param>
        /// <param name="numberWithUnit">the actual ui representation of the parameter</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        public string[] GetChromeleonComponents(INumberWithUnit actualValue, IUiNumberWithUnit numberWithUnit, Type formattingContainer, string propertyName)
        {
            // make the actualValue the actual value of the numberWithUnit library
            numberWithUnit = numberWithUnit.CreateFrom(actualValue);

            // get string representations
            string value, unit;
            GetTextComponents(numberWithUnit, out value, out unit);
            return new string[] { GetName(formattingContainer, propertyName), value, unit };
        }

        /// <summary>
        /// get Chromeleon components for numbers with unit
        /// </summary>
        /// <param name="numberWithUnit">the actual ui representation of the parameter</param>
        /// <param name="formattingContainer">type of container like IMsnScan</param>
        /// <param name="propertyName">name of property in container type</param>
        /// <param name="indentionLevel">indention within Chromeleon PEX content</param>
        public void EmitChromeleonComponents(IUiNumberWithUnit numberWithUnit, Type formattingContainer, string propertyName, int indentionLevel)
        {
            string value, unit;
            GetTextComponents(numberWithUnit, out value, out unit);
            m_cm.Property(m_culture, m_builder, GetName(formattingContainer, propertyName), value, unit, null, propertyName, null, indentionLevel);
        }

        /// <summary>
        /// get display name of number parameter
        /// </summary>
        public string GetName(Type formattingContainer, string propertyName)
        {
            NumberFormatter f;
            string key = formattingContainer.FullName + '.' + propertyName;
            if (!m_numberFormatter.TryGetValue(key, out f))
            {
                f = new NumberFormatter(formattingContainer, propertyName, m_toolbox);
                if (!f.IsValid)
                    return "";
                if (f.IsNumeric || f.IsNumericSelection)
                    m_numberFormatter[key] = f;
            }

            // This uses the number formatter cache, so an enum or converter property without
            // exactly one DisplayName gives "" here.
            return f.Name;
        }

        private class NumberFormatter
        {
            private string m_name;
            private NumericSelectionAttribute[] m_selections;
            private NumericCheckAttribute m_check;
            private string m_formatString;
            private string m_unit;
            private List<IValueReplacement> m_replacementList;
            private IList<IValueReplacement> m_minima;
            private IList<IValueReplacement> m_maxima;
            private decimal m_minimum;
            private decimal m_maximum;

            internal NumberFormatter(Type formattingContainer, string propertyName, IToolbox toolbox)
            {
                PropertyInfo info = formattingContainer.GetProperty(propertyName);
                if (info == null)
                    return;

                DisplayNameAttribute[] displayNames = info.GetCustomAttributes(typeof(DisplayNameAttribute), false) as DisplayNameAttribute[];
                // Without exactly one DisplayName the formatter stays invalid. Callers then return
                // "" or "??" rather than showing an unnamed number.
                if (displayNames != null && displayNames.Length == 1)
                    m_name = displayNames[0].DisplayName;
                else
                    return;    // not showable

                NumericCheckAttribute[] checkAttributes = info.GetCustomAttributes(typeof(NumericCheckAttribute), false) as NumericCheckAttribute[];
                if (checkAttributes != null && checkAttributes.Length == 1)
                {
                    m_check = checkAttributes[0];
                    // Exponential formats are built as a custom pattern so the exponent always
                    // shows. For example, FractionalDigits 2 with format "E" gives "0.00E0" and
                    // formats 12345 as "1.23E4". Other formats become a standard specifier plus
                    // digit count, for example "F" with 3 gives "F3".
                    if (char.ToLowerInvariant(m_check.Format[0]) == 'e')
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append("0");
                        if (m_check.FractionalDigits > 0)
                        {
                            builder.Append('.');
                            builder.Append('0', m_check.FractionalDigits);
                        }
                        builder.Append(m_check.Format[0]);
                        builder.Append('0');
                        m_formatString = builder.ToString();
                    }
                    else
                    {
                        m_formatString = m_check.Format + m_check.FractionalDigits.ToString(NumberFormatInfo.InvariantInfo);
                    }

                    m_unit = "";
                    if (m_check.Units != null)
                    {
                        IList<IUnit> units = toolbox.CreateUnitList(m_check.Units);
                        if (units.Count > 0)
                            m_unit = units[0].Name;
                    }

                    // A missing or unparsable limit becomes decimal.MinValue or decimal.MaxValue.
                    // Values then never reach it, so no minimum or maximum name is used unless a
                    // caller passes an explicit range.
                    if (!decimal.TryParse(m_check.Minimum, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out m_minimum))
                        m_minimum = decimal.MinValue;
                    if (!decimal.TryParse(m_check.Maximum, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out m_maximum))
                        m_maximum = decimal.MaxValue;

                    m_replacementList = new List<IValueReplacement>();
                    if (m_check.Substitutes != null)
                    {
                        // Substitutes are "name=value" pairs separated by ';' and parsed in
                        // invariant culture, for example "Off=0;Auto=-1". A pair without '=' or
                        // with an unparsable number throws from the constructor.
                        foreach (var replacement in m_check.Substitutes.Split(';'))
                        {
                            var components = replacement.Split(new char[] { '=' }, 2);
                            decimal value = decimal.Parse(components[1], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo);
                            m_replacementList.Add(new ValueReplacement(components[0].Trim(), value));
                        }
                    }

                    if (m_check.LowerInfinity)
                    {
                        IList<IValueReplacement> dummy;
                        // With lower infinity the minimum names come from the toolbox, and only
                        // its lower list is kept. The upper infinity branch likewise keeps only
                        // the upper list.
                        toolbox.GetInfinityLists(m_maximum, null, m_minimum, null, out dummy, out m_minima);
                    }
                    else
                    {
                        m_minima = new List<IValueReplacement>();
                        if (m_check.MinimumSubstitutes != null)
                        {
                            foreach (var replacement in m_check.MinimumSubstitutes.Split(';'))
                            {
                                // Every minimum substitute name is bound to the parsed minimum.
                                // Only the first one is ever shown.
                                m_minima.Add(new ValueReplacement(replacement.Trim(), m_minimum));
                            }
                        }
                    }
                    if (m_check.UpperInfinity)
                    {
                        IList<IValueReplacement> dummy;
                        toolbox.GetInfinityLists(m_maximum, null, m_minimum, null, out m_maxima, out dummy);
                    }
                    else
                    {
                        m_maxima = new List<IValueReplacement>();
                        if (m_check.MaximumSubstitutes != null)
                        {
                            foreach (var replacement in m_check.MaximumSubstitutes.Split(';'))
                            {
                                m_maxima.Add(new ValueReplacement(replacement.Trim(), m_maximum));
                            }
                        }
                    }

                    // A NumericCheck attribute makes the property plain numeric, and any
                    // NumericSelection attributes are then ignored.
                    return;
                }

                // NumericSelection is read only when NumericCheck is absent. An empty attribute
                // array is reset to null so IsNumericSelection stays false.
                m_selections = info.GetCustomAttributes(typeof(NumericSelectionAttribute), false) as NumericSelectionAttribute[];
                if (m_selections != null && m_selections.Length > 0)
                    return;
                m_selections = null;
            }

            internal bool IsValid { get { return m_name != null; } }
            internal bool IsNumeric { get { return m_check != null; } }
            internal bool IsNumericSelection { get { return m_selections != null; } }

            internal string Name { get { return m_name; } }

            // helper for NumericSelection support: find interval
            private int Find(NumericSelectionAttribute[] list, decimal? value)
            {
                if (list.Length == 0)
                    return -1;

                int upIdx, downIdx;
                decimal down, up, number;
                decimal? bound;

                // An exact match wins first, including a null value matching an entry whose Value
                // is null.
                for (int i = 0; i < list.Length; ++i)
                {
                    if (list[i].Value == value)
                        return i;
                }

                // A null value with no null entry falls back to the first entry.
                if (!value.HasValue)
                    return 0;

                // Only entries with a value take part, in declared order, and the scan stops at
                // the first value above the number. The entries are therefore expected in
                // ascending order, or the interval found is not the nearest one.
                downIdx = -1;
                upIdx = -1;
                for (int i = 0; i < list.Length; ++i)
                {
                    if (list[i].Value.HasValue)
                    {
                        if (value.Value < list[i].Value.Value)
                        {
                            upIdx = i;
                            break;
                        }

                        downIdx = i;
                    }
                }

                // Below every value the first larger entry is used. With no valued entries at all,
                // index 0 is used.
                if (downIdx == -1)
                {
                    if (upIdx == -1)
                        return 0;
                    else
                        return upIdx;
                }

                // Above every value the last entry not greater than the number is used.
                if (upIdx == -1)
                    return downIdx;

                // Between two neighbouring selection values the choice falls at the midpoint
                // unless the lower entry's Bound names a point inside [down, up]. Example: entries
                // 10 and 20 with no Bound give a split at 15, so 15 maps to 10 and 15.1 maps to
                // 20.
                down = list[downIdx].Value.Value;
                up = list[upIdx].Value.Value;
                number = value.Value;
                bound = null;
                decimal boundVal;
                if (list[downIdx].Bound != null && decimal.TryParse(list[downIdx].Bound, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out boundVal))
                {
                    // A Bound equal to the lower value sends everything above it to the upper
                    // entry, and one equal to the upper value keeps everything up to it on the
                    // lower entry. A Bound outside [down, up] is ignored and the midpoint is used.
                    if (boundVal == down)
                        return upIdx;
                    if (boundVal == up)
                        return downIdx;

                    if (boundVal >= down && boundVal <= up)
                        bound = boundVal;
                }

                if (!bound.HasValue)
                    bound = (up + down) / 2m;

                if (number <= bound.Value)
                    return downIdx;
                return upIdx;
            }

            private void GetTextComponentsBySelection(decimal? number, out string value, out string unit)
            {
                // Find returns -1 only for an empty array. The constructor keeps m_selections only
                // when it has entries, so the index is never -1 here.
                int index = Find(m_selections, number);

                value = m_selections[index].Text;
                unit = m_selections[index].Unit ?? "";
                // Selection texts may already contain their unit. It is cut off so the unit is not
                // written twice. For example, "5 ms" with unit "ms" becomes "5".
                if ((unit.Length > 0) && value.EndsWith(unit))
                    value = value.Substring(0, value.Length - unit.Length).TrimEnd();
            }

            // helper for CFR21 and summary text
            private void GetTextComponents(decimal? number, CultureInfo culture, out string value, out string unit, decimal minimum, decimal maximum)
            {
                if (m_selections != null)
                {
                    GetTextComponentsBySelection(number, out value, out unit);
                    return;
                }

                // Without a selection list, a null number gives empty value and unit rather than a
                // placeholder.
                if (!number.HasValue)
                {
                    value = "";
                    unit = "";
                    return;
                }

                bool absoluteValue = false;
                value = null;
                // The order of precedence is exact substitute value, then the minimum name, then
                // the maximum name, then the formatted number. A substitute therefore wins even
                // when it equals a limit.
                if (m_replacementList != null)
                {
                    foreach (var replacement in m_replacementList)
                    {
                        if (replacement.Value == number.Value)
                        {
                            absoluteValue = replacement.IsAbsoluteValue;
                            value = replacement.Name;
                            break;
                        }
                    }
                }

                // At or below the minimum the first minimum name is shown, for example an infinity
                // name. The limits used are either the explicit range or the defaults parsed from
                // NumericCheck.
                if ((value == null) && (m_minima.Count > 0) && (number.Value <= minimum))
                {
                    value = m_minima[0].Name;
                    absoluteValue = m_minima[0].IsAbsoluteValue;
                }
                if ((value == null) && (m_maxima.Count > 0) && (number.Value >= maximum))
                {
                    value = m_maxima[0].Name;
                    absoluteValue = m_maxima[0].IsAbsoluteValue;
                }

                if (value == null)
                {
                    value = number.Value.ToString(m_formatString, culture);
                    absoluteValue = false;
                }
                // Names marked as absolute values carry no unit. Formatted numbers always get the
                // parameter unit.
                unit = absoluteValue ? "" : m_unit;
            }

            /// <summary>
            /// get summary text
            /// </summary>
            /// <param name="number">the value</param>
            /// <param name="culture">culture for text formatting</param>
            public string GetSummaryText(decimal? number, CultureInfo culture, decimal minimum, decimal maximum)
            {
                string value, unit;
                GetTextComponents(number, culture, out value, out unit, minimum, maximum);

                StringBuilder builder = new StringBuilder(50);
                builder.Append(m_name);
                builder.Append('\t');
                builder.Append(value);
                builder.Append('\t');
                builder.Append(unit);
                return builder.ToString();
            }

            /// <summary>
            /// get summary text
            /// </summary>
            /// <param name="number">the value</param>
            /// <param name="culture">culture for text formatting</param>
            public string GetSummaryText(decimal? number, CultureInfo culture)
            {
                return GetSummaryText(number, culture, m_minimum, m_maximum);
            }

            /// <summary>
            /// get CFR21 text
            /// </summary>
            /// <param name="number">the value</param>
            /// <param name="culture">culture for text formatting</param>
            public string GetCfr21Text(decimal? number, CultureInfo culture, decimal minimum, decimal maximum)
            {
                string value, unit;
                GetTextComponents(number, culture, out value, out unit, minimum, maximum);
                return value + unit;
            }

            /// <summary>
            /// get CFR21 text
            /// </summary>
            /// <param name="number">the value</param>
            /// <param name="culture">culture for text formatting</param>
            public string GetCfr21Text(decimal? number, CultureInfo culture)
            {
                return GetCfr21Text(number, culture, m_minimum, m_maximum);
            }

            /// <summary>
            /// get Chromeleon components
            /// </summary>
            /// <param name="number">the value</param>
            /// <param name="culture">culture for text formatting</param>
            /// <returns>an array containing exactly three values: name, value and unit, respectively</returns>
            public string[] GetChromeleonElements(decimal? number, CultureInfo culture, decimal minimum, decimal maximum)
            {
                string value, unit;
                GetTextComponents(number, culture, out value, out unit, minimum, maximum);
                return new string[] { m_name, value, unit };
            }

            /// <summary>
            /// get Chromeleon components
            /// </summary>
            /// <param name="number">the value</param>
            /// <param name="culture">culture for text formatting</param>
            /// <returns>an array containing exactly three values: name, value and unit, respectively</returns>
            public string[] GetChromeleonElements(decimal? number, CultureInfo culture)
            {
                return GetChromeleonElements(number, culture, m_minimum, m_maximum);
            }
        }

        private class EnumFormatter
        {
            private string m_name;
            private struct Item
            {
                public object RawValue;
                public object Value;
                public string DefaultName;
                public string Description;
                public string PropertyDescription;
            }
            private List<Item> m_items = new List<Item>();
            private Type m_hostedType;

            internal EnumFormatter(Type formattingContainer, string propertyName)
            {
                PropertyInfo info = formattingContainer.GetProperty(propertyName);
                if (info == null)
                    return;

                // Only properties of an enum type give a valid formatter. A nullable enum is not
                // accepted here.
                m_hostedType = info.PropertyType;
                if (!m_hostedType.IsEnum)
                    return;

                DisplayNameAttribute[] displayNames = info.GetCustomAttributes(typeof(DisplayNameAttribute), false) as DisplayNameAttribute[];
                if (displayNames != null && displayNames.Length == 1)
                    m_name = displayNames[0].DisplayName;
                else
                    m_name = propertyName;

                foreach (var field in m_hostedType.GetFields())
                {
                    // Enum types expose the special-name instance field holding the value.
                    // Skipping it leaves only the declared members.
                    if (field.IsSpecialName)
                        continue;

                    Item item = new Item();
                    try
                    {
                        item.RawValue = field.GetRawConstantValue();
                    }
                    catch
                    {
                    }

                    try
                    {
                        item.Value = field.GetValue(null);
                        item.DefaultName = item.Value.ToString();
                    }
                    catch
                    {
                    }

                    foreach (object attribute in field.GetCustomAttributes(true))
                    {
                        DescriptionAttribute desc = attribute as DescriptionAttribute;
                        if (desc != null)
                            item.Description = desc.Description;

                        PropertyDescriptionAttribute propdesc = attribute as PropertyDescriptionAttribute;
                        if (propdesc != null)
                            item.PropertyDescription = propdesc.PropertyDescription;
                    }

                    m_items.Add(item);
                }
            }

            internal string Name { get { return m_name; } }

            internal bool IsValid { get { return m_name != null; } }

            private string GetText(object selection)
            {
                // Null and DBNull are shown as empty text. A value of another type than the
                // property's enum throws instead of being guessed.
                if (selection == null || selection is DBNull)
                    return "";

                Type type = selection.GetType();
                if (type != m_hostedType)
                    throw new NotSupportedException("cannot convert from " + type.Name + " to " + m_hostedType.Name);

                // The first pass matches typed enum values and the second matches the underlying
                // raw constant, so a boxed integer can also find its name. The label precedence is
                // PropertyDescription, then Description, then the field name. A value with no
                // declared field, such as a flags combination, uses ToString.
                foreach (var item in m_items)
                {
                    if (item.Value.Equals(selection))
                        return item.PropertyDescription ?? item.Description ?? item.DefaultName;
                }

                foreach (var item in m_items)
                {
                    if (item.RawValue.Equals(selection))
                        return item.PropertyDescription ?? item.Description ?? item.DefaultName;
                }

                return selection.ToString();
            }

            /// <summary>
            /// get summary text
            /// </summary>
            /// <param name="selection">the value</param>
            public string GetSummaryText(object selection)
            {
                string value = GetText(selection);
                StringBuilder builder = new StringBuilder(50);
                builder.Append(m_name);
                builder.Append('\t');
                builder.Append(value);
                builder.Append('\t');
                return builder.ToString();
            }

            /// <summary>
            /// get CFR21 text
            /// </summary>
            /// <param name="selection">the value</param>
            public string GetCfr21Text(object selection)
            {
                return GetText(selection);
            }

            /// <summary>
            /// get Chromeleon components
            /// </summary>
            /// <param name="selection">the value</param>
            /// <returns>an array containing exactly three values: name, value and unit, respectively</returns>
            public string[] GetChromeleonElements(object selection)
            {
                return new string[] { m_name, GetText(selection), null };
            }
        }

        private class ConverterFormatter
        {
            private string m_name;
            private TypeConverter m_converter;

            internal ConverterFormatter(Type formattingContainer, string propertyName)
            {
                PropertyInfo info = formattingContainer.GetProperty(propertyName);
                if (info == null)
                    return;

                // Without a usable converter the formatter stays invalid even if the property has
                // a display name.
                m_converter = GetTypeConverter(info);
                if (m_converter == null)
                    return;

                DisplayNameAttribute[] displayNames = info.GetCustomAttributes(typeof(DisplayNameAttribute), false) as DisplayNameAttribute[];
                if (displayNames != null && displayNames.Length == 1)
                    m_name = displayNames[0].DisplayName;
                else
                    m_name = propertyName;
            }

            internal string Name { get { return m_name; } }

            internal bool IsValid { get { return m_name != null; } }

            private string GetText(object obj, CultureInfo culture)
            {
                // The type descriptor context is null, so converters that need a context cannot
                // use it here.
                return m_converter.ConvertToString(null, culture, obj);
            }

            /// <summary>
            /// get summary text
            /// </summary>
            /// <param name="selection">the value</param>
            public string GetSummaryText(object selection, CultureInfo culture)
            {
                string value = GetText(selection, culture);
                StringBuilder builder = new StringBuilder(50);
                builder.Append(m_name);
                builder.Append('\t');
                builder.Append(value);
                builder.Append('\t');
                return builder.ToString();
            }

            /// <summary>
            /// get CFR21 text
            /// </summary>
            /// <param name="selection">the value</param>
            public string GetCfr21Text(object selection, CultureInfo culture)
            {
                return GetText(selection, culture);
            }

            /// <summary>
            /// get Chromeleon components
            /// </summary>
            /// <param name="selection">the value</param>
            /// <returns>an array containing exactly three values: name, value and unit, respectively</returns>
            public string[] GetChromeleonElements(object selection, CultureInfo culture)
            {
                return new string[] { m_name, GetText(selection, culture), null };
            }
        }
    }
}
