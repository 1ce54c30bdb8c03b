/*
 * Turns text such as "2.5 km" into a number with a unit for a property grid, formats such values
 * back to text, and offers a drop-down editor for them. NumberUnitConverter builds two character
 * tries per culture from a UiNumberWithUnitPresenter's unit definitions and translations: one is
 * walked from the start of the input for prefix units, the other from the end, over reversed text,
 * for suffix units. Parsing checks whole-input substitutes first, then the tries, then a default
 * or surrounding unit, and finally parses the remaining text as a decimal that is scaled by the
 * matched factor, clamped and rounded. Both directions move the value to a preferred unit through
 * the shared static Normalize. NumberUnitEditor shows a NumberUnitEditorUi in a drop-down,
 * normalizes the confirmed result the same way and returns it in the shape of the incoming value.
 */
namespace Brimerel.MethodEditor.Framework.PropertyGrids {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms.Design;
    using Framework.Implementation;
    using Helper;
    using Link.PropertyGrids;
    using Link.Toolbox;
    using Link.Toolbox.Serialization;


    /// <summary>
    /// Converts between strings and number-with-unit values for one presenter, which is set by the
    /// constructors. The per-culture parser cache is built lazily from that presenter and emptied
    /// whenever SetPresenter runs.
    /// </summary>
    internal class NumberUnitConverter : TypeConverter, INormalizeValue, ITestValue {
        /// <summary>
        /// When true, parsed strings become a plain NumberWithUnit instead of an object created by
        /// the presenter; only the three-argument constructor sets it.
        /// </summary>
        private bool m_editSimpleValue;
        /// <summary>
        /// Unit name that ConvertTo tries to show values in, when the value's definition has a
        /// translation of that name; null keeps the normalized unit.
        /// </summary>
        private string m_preferredDisplayUnit;
        /// <summary>
        /// Parser tables keyed by culture, because the case-insensitive entries are built with
        /// culture-specific ToLower and ToUpper. Filled on first use by TryConvertFrom.
        /// </summary>
        private Dictionary<System.Globalization.CultureInfo, ParserInfo> m_parserInfo = new Dictionary<System.Globalization.CultureInfo, ParserInfo>();


        /// <summary>
        /// Trie node. Next maps one character to a child, and a non-null Definition marks the end
        /// of a unit text. Factor is set when that text is a translation name rather than the
        /// definition's own name. A terminal node may still have children, so "m" and "mm" can
        /// share one path.
        /// </summary>
        private class Node {
            internal readonly IFactor Factor;
            internal readonly UiNumberWithUnitDefinition Definition;
            internal readonly Dictionary<char, Node> Next;

            internal Node() {
                this.Factor = null;
                this.Definition = null;
                this.Next = new Dictionary<char, Node>();
            }

            private Node(IFactor factor, UiNumberWithUnitDefinition definition) {
                this.Factor = factor;
                this.Definition = definition;
                this.Next = new Dictionary<char, Node>();
            }

            /// <summary>
            /// Puts a terminal node for c under parent. An existing intermediate node is replaced
            /// but keeps its children, and an existing terminal with the same definition and factor
            /// is left alone. A terminal for something else either stays in place with null
            /// returned (allowNodeInUse) or causes an exception.
            /// </summary>
            private static Node AddReplace(Node parent, char c, IFactor factor, UiNumberWithUnitDefinition definition, bool allowNodeInUse) {
                Node oldNode;
                var newNode = new Node(factor, definition);
                if (parent.Next.TryGetValue(c, out oldNode)) {
                    // Node exists.
                    if (oldNode.Definition == null) {
                        // Old node is not end of string, replace.
                        foreach (var subNode in oldNode.Next) {
                            newNode.Next.Add(subNode.Key, subNode.Value);
                        }
                        parent.Next[c] = newNode;
                    } else if (oldNode.Definition != definition || oldNode.Factor != factor) {
                        // Old node is also end of string, but something impossible happend, prevent it.
                        if (allowNodeInUse) {
                            return null;
                        }
                        throw new InvalidOperationException("Lookup target is already defined.");
                    }
                } else {
                    // Node doesn't exist.
                    parent.Next[c] = newNode;
                }
                return newNode;
            }

            /// <summary>
            /// Inserts unit from index onward below parent, one character per recursion level,
            /// creating intermediate nodes as needed and marking the last character as terminal.
            /// With variableCase, the path forks into lower- and upper-case branches at every
            /// character, so "km" yields km, kM, Km and KM.
            /// </summary>
            private static void CreateNode(System.Globalization.CultureInfo culture, Node parent, string unit, int index, bool variableCase, IFactor factor, UiNumberWithUnitDefinition definition) {
                if (index >= unit.Length) {
                    throw new ArgumentOutOfRangeException("index", "index must be less than unit.Length");
                }
                var c = unit[index];
                index++;

                // Only the exact spelling of a definition's own name (no factor) is added with
                // allowNodeInUse false, so two definitions with the same name throw. Case variants
                // and translation names silently yield to whatever already ends on that node.
                if (index == unit.Length) {
                    // Last character:
                    if (variableCase) {
                        // If lower and upper case are the same character, the second call meets
                        // its own terminal with the same definition and factor and changes
                        // nothing.
                        AddReplace(parent, char.ToLower(c, culture), factor, definition, true);
                        AddReplace(parent, char.ToUpper(c, culture), factor, definition, true);
                    } else if(factor != null) {
                        AddReplace(parent, c, factor, definition, true);
                    } else {
                        AddReplace(parent, c, factor, definition, false);
                    }
                } else {
                    // Going into sub-nodes:
                    Node child;
                    if (variableCase) {
                        char l = char.ToLower(c, culture);
                        // lower-case test:
                        if (!parent.Next.TryGetValue(l, out child)) {
                            child = new Node();
                            parent.Next[l] = child;
                        }
                        CreateNode(culture, child, unit, index, variableCase, factor, definition);
                        // upper-case test:
                        char h = char.ToUpper(c, culture);
                        // A character without case, such as a digit, gives h == l, and skipping it
                        // avoids building the same branch twice.
                        if (h != l) {
                            if (!parent.Next.TryGetValue(h, out child)) {
                                child = new Node();
                                parent.Next[h] = child;
                            }
                            CreateNode(culture, child, unit, index, variableCase, factor, definition);
                        }
                    } else {
                        // exact test:
                        if (!parent.Next.TryGetValue(c, out child)) {
                            child = new Node();
                            parent.Next[c] = child;
                        }
                        CreateNode(culture, child, unit, index, variableCase, factor, definition);
                    }
                }
            }

            /// <summary>
            /// Fills both tries in two rounds: first the definitions' own names, then their
            /// translation names, each round doing all exact spellings before any case variants.
            /// Because later conflicting entries are dropped in AddReplace, the first to end on a
            /// node keeps it. The order is own names exactly, their case variants, translation
            /// names exactly, then their case variants.
            /// </summary>
            internal static void CreateNodes(System.Globalization.CultureInfo culture, UiNumberWithUnitPresenter definitions, out Node rootUnitAtStart, out Node rootUnitAtEnd, out IFactor emptyFactor, out UiNumberWithUnitDefinition emptyDefinition) {
                rootUnitAtEnd = new Node();
                rootUnitAtStart = new Node();
                emptyFactor = null;
                emptyDefinition = null;
                for (int variation = 0; variation < 2; variation++) {
                    bool variableCase = variation > 0;
                    foreach (var unitDefinition in definitions.UnitDefinitions) {
                        // Create target nodes.
                        if (string.IsNullOrEmpty(unitDefinition.Name)) {
                            if (emptyDefinition != null) {
                                // We allready have a default unit.
                                if (variableCase) {
                                    continue;
                                }
                                throw new InvalidOperationException("The empty definition is already assigned.");
                            }
                            // Default unit.
                            emptyDefinition = unitDefinition;
                        } else if (unitDefinition.IsUnitPrefix) {
                            // Prefix unit text is name then delimiter, for example "$" plus " "
                            // trimmed to "$", matched from the start of the input.
                            CreateNode(culture, rootUnitAtStart, (unitDefinition.Name + unitDefinition.Delimiter).Trim(), 0, variableCase, null, unitDefinition);
                        } else {
                            // Suffix unit text is delimiter then name, reversed so the end trie
                            // can be walked backwards from the last input character. With
                            // delimiter " " and name "km", " km" becomes "mk " and then "mk".
                            // Trimming drops whitespace delimiters, which the trimmed input and
                            // decimal parsing don't need.
                            var chars = (unitDefinition.Delimiter + unitDefinition.Name).ToCharArray();
                            Array.Reverse(chars);
                            CreateNode(culture, rootUnitAtEnd, new string(chars).Trim(), 0, variableCase, null, unitDefinition);
                        }
                    }
                }

                for (int variation = 0; variation < 2; variation++) {
                    bool variableCase = variation > 0;
                    foreach (var unitDefinition in definitions.UnitDefinitions) {
                        foreach (IFactor factor in unitDefinition.Translations) {
                            // An unnamed translation supplies the default unit, with its factor,
                            // only if no unnamed definition or earlier unnamed translation has
                            // claimed it.
                            if (string.IsNullOrEmpty(factor.Name)) {
                                if (emptyDefinition == null) {
                                    emptyFactor = factor;
                                    emptyDefinition = unitDefinition;
                                }
                                continue;
                            }
                            if (unitDefinition.IsUnitPrefix) {
                                CreateNode(culture, rootUnitAtStart, (factor.Name + unitDefinition.Delimiter).Trim(), 0, variableCase, factor, unitDefinition);
                            } else {
                                var chars = (unitDefinition.Delimiter + factor.Name).ToCharArray();
                                Array.Reverse(chars);
                                CreateNode(culture, rootUnitAtEnd, new string(chars).Trim(), 0, variableCase, factor, unitDefinition);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parsing tables for one culture and presenter, built once in the constructor and only
        /// read afterwards.
        /// </summary>
        private class ParserInfo {
            internal readonly Node RootUnitAtStart;
            internal readonly Node RootUnitAtEnd;
            internal readonly IFactor EmptyFactor;
            internal readonly UiNumberWithUnitDefinition EmptyDefinition;

            internal ParserInfo(System.Globalization.CultureInfo culture, UiNumberWithUnitPresenter presenter) {
                Node.CreateNodes(culture, presenter, out this.RootUnitAtStart, out this.RootUnitAtEnd, out this.EmptyFactor, out this.EmptyDefinition);
            }

            /// <summary>
            /// Splits input into number text and unit by walking the start trie, then the end trie,
            /// and finally falling back to the default unit. Each walk is greedy: it follows
            /// matching characters as far as they go and accepts only if it stops on a terminal
            /// node, with no return to a shorter unit. With suffix units "m" and "mm" and no
            /// delimiter, "5mm" walks m, m and stops at '5' on the "mm" terminal, giving number
            /// text "5"; "5m" stops on the "m" terminal.
            /// </summary>
            internal bool TryParse(string input, out string numberText, out IFactor factor, out UiNumberWithUnitDefinition definition) {
                int i;
                Node node = RootUnitAtStart, next;
                if (node.Next.Count > 0) {
                    // If every character matches, the loop ends without a decision, so input that
                    // is only a prefix unit falls through to the end trie and the default.
                    for (i = 0; i < input.Length; i++) {
                        if (!node.Next.TryGetValue(input[i], out next)) {
                            if (node.Definition != null) {
                                definition = node.Definition;
                                factor = node.Factor;
                                // The number text is everything after the unit, possibly starting
                                // with whitespace, which decimal parsing allows.
                                numberText = input.Substring(i);
                                return true;
                            }
                            break;
                        }
                        node = next;
                    }
                }

                node = RootUnitAtEnd;
                if (node.Next.Count > 0) {
                    for (i = input.Length - 1; i >= 0; i--) {
                        if (!node.Next.TryGetValue(input[i], out next)) {
                            if (node.Definition != null) {
                                definition = node.Definition;
                                factor = node.Factor;
                                // i is the last character not belonging to the unit, so the number
                                // text runs from the start through i.
                                numberText = input.Substring(0, i + 1);
                                return true;
                            }
                            break;
                        }
                        node = next;
                    }
                }

                // Neither trie matched, so the whole input is read as a number in the default
                // unit, if one exists.
                if (EmptyDefinition != null) {
                    definition = EmptyDefinition;
                    factor = EmptyFactor;
                    numberText = input;
                    return true;
                }
                // Outputs are cleared so the caller can fall back to the context's unit; factor
                // stays null on that path.
                definition = null;
                factor = null;
                numberText = null;
                return false;
            }
        }

        /// <summary>
        /// Takes the presenter from the descriptor's current value; descriptors not flagged as
        /// number-with-unit are rejected.
        /// </summary>
        internal NumberUnitConverter(StandardPropertyDescriptor descriptor) {
            if (!descriptor.IsNumberUnit) {
                throw new NotSupportedException("NumberUnitConverter need number-with-unit data");
            }
            this.SetPresenter(descriptor.Value as IUiNumberWithUnit);
        }

        internal NumberUnitConverter(IUiNumberWithUnit numberWithUnit, bool editSimpleValue, string preferredDisplayUnit) {
            this.m_editSimpleValue = editSimpleValue;
            this.m_preferredDisplayUnit = preferredDisplayUnit;
            this.SetPresenter(numberWithUnit);
        }

        internal NumberUnitConverter(IUiNumberWithUnit numberWithUnit) {
            this.SetPresenter(numberWithUnit);
        }

        /// <summary>
        /// Uses an existing presenter as is and wraps any other value in a new one.
        /// </summary>
        private void SetPresenter(IUiNumberWithUnit numberWithUnit) {
            var presenter = numberWithUnit as UiNumberWithUnitPresenter;
            if (presenter != null) {
                this.NumberWithUnit = presenter;
            } else {
                this.NumberWithUnit = new UiNumberWithUnitPresenter(numberWithUnit);
            }

            // Cached tries were built from the previous presenter's definitions and must not be
            // reused.
            this.m_parserInfo.Clear();
        }

        internal UiNumberWithUnitPresenter NumberWithUnit {
            get;
            private set;
        }

        /// <summary>
        /// Snaps a value to what the converter reads back from its own output. ConvertTo formats it
        /// with the invariant culture and it is parsed again, so it ends up in a preferred unit,
        /// clamped and rounded.
        /// </summary>
        public object Normalize(object value, bool nullable) {
            return this.ConvertFromInvariantString(ConvertToInvariantString(value));
        }

        /// <summary>
        /// Only strings are accepted as a source, matching the string-only check in TryConvertFrom.
        /// </summary>
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType) {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType) {
            return destinationType == typeof(string);
        }

        /// <summary>
        /// Moves number and unit to the first preferred unit of the presenter for which
        /// TryTranslate succeeds, passing number by ref so the translation can rescale it. A unit
        /// that is already preferred, or that no preferred unit accepts, is left as it is.
        /// </summary>
        internal static void Normalize(UiNumberWithUnitPresenter presenter, ref decimal number, ref string unit) {
            if (!presenter.IsPreferredUnit(unit)) {
                foreach (string preferred in presenter.PreferredUnits) {
                    if (presenter.TryTranslate(ref number, preferred, unit)) {
                        unit = preferred;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same normalization in place to an INumberWithUnit, writing both parts back
        /// with one Set call.
        /// </summary>
        internal static void Normalize(UiNumberWithUnitPresenter presenter, INumberWithUnit value) {
            decimal number = value.Number;
            string unit = value.Unit;
            Normalize(presenter, ref number, ref unit);
            value.Set(number, unit);
        }

        /// <summary>
        /// Parses trimmed input into a number and the name of its unit definition, returning any
        /// error as an exception object instead of throwing; null means success. The order is
        /// absolute substitutes against the whole input, the unit tries, the fallback unit,
        /// substitutes for the number part, then decimal parsing with scaling, clamping and
        /// rounding.
        /// </summary>
        private Exception TryConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, string input, out decimal number, out string unitName) {
            input = input.Trim();

            #region preemptive search
            // Absolute substitutes stand for the whole input, unit included, so they are checked
            // across every definition before any unit is split off; the first match found wins.
            foreach (var definition in NumberWithUnit.InternalUnitDefinitions.Values) {
                foreach (IValueReplacement substitute in definition.Substitutes) {
                    if (!substitute.IsAbsoluteValue) {
                        continue;
                    }
                    // The CurrentCulture comparers are applied with the culture passed in rather
                    // than the thread's culture; any other comparer is used directly with
                    // string.Equals.
                    switch (substitute.NameComparer) {
                        case StringComparison.CurrentCulture:
                            if (string.Compare(substitute.Name, input, false, culture) == 0) {
                                number = substitute.Value;
                                unitName = definition.Name;
                                return null;
                            }
                            break;
                        case StringComparison.CurrentCultureIgnoreCase:
                            if (string.Compare(substitute.Name, input, true, culture) == 0) {
                                number = substitute.Value;
                                unitName = definition.Name;
                                return null;
                            }
                            break;
                        default:
                            if (substitute.Name.Equals(input, substitute.NameComparer)) {
                                number = substitute.Value;
                                unitName = definition.Name;
                                return null;
                            }
                            break;
                    }
                }
            }
            #endregion

            // The tries depend on culture through case folding, so they are cached per culture and
            // built on first use.
            ParserInfo info;
            if (!this.m_parserInfo.TryGetValue(culture, out info)) {
                info = new ParserInfo(culture, this.NumberWithUnit);
                this.m_parserInfo[culture] = info;
            }

            string numberText;
            IFactor factor;
            UiNumberWithUnitDefinition definition2;
            // No unit was found and there is no default unit, so the whole input is the number.
            // Its unit is the presenter's unit, or the unit of the value the grid property
            // currently holds when the context provides one.
            if (!info.TryParse(input, out numberText, out factor, out definition2)) {
                numberText = input;
                var unitRead = NumberWithUnit.Unit;
                // Make the default behaviour: Reading a value without a unit, resolves in the same unit as the main control.
                if (context != null && context.PropertyDescriptor != null) {
                    var parent = context.PropertyDescriptor.GetValue(context.Instance) as IUiNumberWithUnit;
                    if (parent != null) {
                        unitRead = parent.Unit;
                    }
                }
                // A fallback unit without a definition ends parsing with an error.
                if (!NumberWithUnit.InternalUnitDefinitions.TryGetValue(unitRead, out definition2)) {
                    number = default(decimal);
                    unitName = null;
                    return new Exception("Cannot determine the unit of the value. It may be wrong or missing.");
                }
            }

            // Non-absolute substitutes are words for a number in the definition's own unit. They
            // are only tried when the text wasn't given in a translated unit whose factor differs
            // from 1.
            if (factor == null || factor.Value == 1m) {
                // Verify if there is a substitute.
                numberText = numberText.Trim();
                foreach (IValueReplacement substitute in definition2.Substitutes) {
                    if (substitute.IsAbsoluteValue) {
                        continue;
                    }
                    switch (substitute.NameComparer) {
                        case StringComparison.CurrentCulture:
                            if (string.Compare(substitute.Name, numberText, false, culture) == 0) {
                                number = substitute.Value;
                                unitName = definition2.Name;
                                return null;
                            }
                            break;
                        case StringComparison.CurrentCultureIgnoreCase:
                            if (string.Compare(substitute.Name, numberText, true, culture) == 0) {
                                number = substitute.Value;
                                unitName = definition2.Name;
                                return null;
                            }
                            break;
                        default:
                            if (substitute.Name.Equals(numberText, substitute.NameComparer)) {
                                number = substitute.Value;
                                unitName = definition2.Name;
                                return null;
                            }
                            break;
                    }
                }
            }

            // Accepts signs, a decimal point, group separators and exponents in the given culture,
            // for example "1.5e3" with the invariant culture.
            if (decimal.TryParse(numberText, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent, culture, out number)) {
                // Decimal multiplication throws OverflowException when the product is out of
                // range, so this step can throw instead of returning an error object.
                if (factor != null) {
                    // The typed value is in the translated unit, and multiplying gives the
                    // definition's unit. For example, with factor 1000, "2.5" gives 2500.
                    number = number * factor.Value;
                }
                unitName = definition2.Name;
                // Clamping comes after scaling, so the limits are in the definition's unit: with
                // Minimum 0 and Maximum 100, "250" gives 100. Rounding to FractionalDigits then
                // follows, so 2 digits turn 3.14159 into 3.14.
                number = Math.Max(definition2.Minimum, Math.Min(definition2.Maximum, number));
                number = Math.Round(number, definition2.FractionalDigits);
                return null;
            }

            number = default(decimal);
            unitName = null;
            return new ArgumentException("Cannot determine the value. The unit may be wrong or missing.");
        }

        /// <summary>
        /// Accepts only a non-null value whose runtime type is exactly string. The parsed value is
        /// normalized to a preferred unit before it is wrapped.
        /// </summary>
        public Exception TryConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, out object outcome) {
            var asString = value.GetType() == typeof(string);
            if (asString) {
                decimal number;
                string unitName;
                var error = this.TryConvertFrom(context, culture, value.ToString(), out number, out unitName);
                if (error != null) {
                    outcome = null;
                    return error;
                }

                Normalize(this.NumberWithUnit, ref number, ref unitName);
                // m_editSimpleValue chooses between a plain NumberWithUnit and an object built by
                // the presenter through CreateFrom.
                if (this.m_editSimpleValue) {
                    outcome = new NumberWithUnit(number, unitName);
                } else {
                    outcome = this.NumberWithUnit.CreateFrom(number, unitName);
                }
                return null;
            }

            // Non-string input yields an ArgumentException without a message.
            outcome = null;
            return new ArgumentException();
        }

        /// <summary>
        /// Throwing form of TryConvertFrom: the returned error object is thrown as is.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
            object result;
            var error = this.TryConvertFrom(context, culture, value, out result);
            if (error != null) {
                throw error;
            }
            return result;
        }

        /// <summary>
        /// Formats a value as number text plus unit text for the given culture. A plain
        /// INumberWithUnit is first turned into a presenter-created object. Any other value, or a
        /// unit that has no definition after normalization, gives null.
        /// </summary>
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
            if (destinationType == typeof(System.String)) {
                var number = value as IUiNumberWithUnit;
                if (number == null) {
                    var n = value as INumberWithUnit;
                    if (n != null) {
                        number = this.NumberWithUnit.CreateFrom(n); ;
                    } else {
                        return null;
                    }
                }
                // A presenter is needed for preferred units and unit definitions, so values that
                // aren't presenters are wrapped.
                var presenter = number as UiNumberWithUnitPresenter ?? new UiNumberWithUnitPresenter(number);
                decimal decimalValue = presenter.Number;
                string unitStringValue = presenter.Unit;
                Normalize(presenter, ref decimalValue, ref unitStringValue);

                UiNumberWithUnitDefinition unitValue;
                if (!presenter.TryGetUnitDefinition(unitStringValue, out unitValue)) {
                    return null;
                }

                var result = new System.Text.StringBuilder();

                bool absolute;
                // A substitute label may stand for the current value. An absolute label is the
                // whole output, with no unit or delimiter; any other label replaces only the
                // number text, and the unit is still added.
                string label = ValueReplacement.Get(unitValue.Substitutes, decimalValue, out absolute);
                if (absolute) {
                    return label;
                } else if (label != null) {
                    result.Append(label);
                } else {
                    IFactor factor;
                    // Converts to the preferred display unit only when the definition has a
                    // translation of that name. Dividing undoes the factor used in parsing, so
                    // with factor 1000 the value 2500 is shown as 2.5. The result is then clamped
                    // to the definition's limits and rounded.
                    if (this.m_preferredDisplayUnit != null && unitStringValue != this.m_preferredDisplayUnit && unitValue.InternalTranslations.TryGetValue(this.m_preferredDisplayUnit, out factor)) {
                        unitStringValue = m_preferredDisplayUnit;
                        decimalValue = Math.Round(Math.Max(Math.Min(decimalValue / factor.Value, unitValue.Maximum), unitValue.Minimum), unitValue.FractionalDigits);
                    }
                    result.Append(decimalValue.ToString(unitValue.ResolvedFormat, culture));
                }

                // The delimiter goes between number and unit only when there is both a unit and
                // number text. For prefix units it is inserted before the number, because the unit
                // itself is inserted in front of it afterwards.
                if (!string.IsNullOrEmpty(unitStringValue) && result.Length > 0) {
                    if (unitValue.IsUnitPrefix) {
                        result.Insert(0, unitValue.Delimiter);
                    } else {
                        result.Append(unitValue.Delimiter);
                    }
                }

                // UppercaseUnit forces the case of the displayed unit; null keeps the unit as
                // stored.
                if (unitValue.UppercaseUnit.HasValue) {
                    if (unitValue.UppercaseUnit.Value) {
                        unitStringValue = unitStringValue.ToUpper(culture);
                    } else {
                        unitStringValue = unitStringValue.ToLower(culture);
                    }
                }

                // With a suffix unit "km" and delimiter " ", "2.5" becomes "2.5 " and then "2.5
                // km". With a prefix unit "$" and delimiter " ", "12" becomes " 12" and then "$
                // 12".
                if (unitValue.IsUnitPrefix) {
                    result.Insert(0, unitStringValue);
                } else {
                    result.Append(unitStringValue);
                }
                return result.ToString();
            }
            return null;
        }

        /// <summary>
        /// This and the next three overrides declare no instance creation, no sub-properties and no
        /// standard-values list, so the converter offers only string conversion.
        /// </summary>
        public override bool GetCreateInstanceSupported(System.ComponentModel.ITypeDescriptorContext context) {
            return false;
        }

        public override bool GetPropertiesSupported(System.ComponentModel.ITypeDescriptorContext context) {
            return false;
        }

        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) {
            return false;
        }

        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) {
            return false;
        }
    }
}

namespace Brimerel.MethodEditor.Framework.PropertyGrids {
    using System;
    using System.Drawing.Design;
    using System.Windows.Forms.Design;
    using Framework.Implementation;
    using Link.PropertyGrids;
    using Link.Toolbox;

    /// <summary>
    /// Provides a functionality to edit numbers with units.
    /// </summary>
    public class NumberUnitEditor : UITypeEditor, ICancelableUiTypeEditor {
        /// <summary>
        /// Template value that supplies unit definitions and CreateFrom for values that are not
        /// already IUiNumberWithUnit.
        /// </summary>
        private IUiNumberWithUnit m_numberWithUnit;
        /// <summary>
        /// When true, a value that was neither IUiNumberWithUnit nor INumberWithUnit comes back as
        /// a plain NumberWithUnit.
        /// </summary>
        private bool m_editSimpleValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberUnitEditor"/> class.
        /// </summary>
        /// <param name="parameter">IPropertyDescriptor is a number-with-unit type.</param>
        /// <exception cref="NotSupportedException"></exception>
        /// <returns>If parameter is not a number-with-unit type, a NotSupportedException is thrown.</returns>
        public NumberUnitEditor(StandardPropertyDescriptor parameter) {
            // Only descriptors flagged as number-with-unit are accepted, and the descriptor's
            // current value becomes the template.
            if (!parameter.IsNumberUnit) {
                throw new NotSupportedException("The NumberUnitEditor needs to be used with a number-with-unit argument.");
            }
            
            this.m_numberWithUnit = parameter.Value as IUiNumberWithUnit;
            this.Converter = null;
        }

        /// <summary>
        /// Used when the number is edited directly with a given template rather than through a
        /// descriptor.
        /// </summary>
        internal NumberUnitEditor(IUiNumberWithUnit numberWithUnit, bool editSimpleValue) {
            this.m_numberWithUnit = numberWithUnit;
            this.m_editSimpleValue = editSimpleValue;
        }

        internal NumberUnitConverter Converter {
            get;
            set;
        }

		/// <summary>
		/// Get Edit style of the attached edit control
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
            // The value is edited in a drop-down below the grid row, which EditValue shows.
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Indicates wether editor supports painting value
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext context) {
            return false;
        }

		/// <summary>
			/// Confirms, whether drop down is resizable. 
			/// </summary>
			public override bool IsDropDownResizable {
            get {
                return true;
            }
        }

        /// <summary>
        /// Indicates if the operation was canceled by user.
        /// </summary>
        public bool Canceled {
            get;
            private set;
        }

        /// <summary>
        /// Writes the preferred-unit form back into the given object, setting Unit before Number; a
        /// null object is ignored.
        /// </summary>
        private void Normalize(IUiNumberWithUnit numberWithUnit) {
            if (numberWithUnit == null) {
                return;
            }
            // The static normalization needs a presenter for preferred units, so a non-presenter
            // is wrapped, but the results are still written to the original object.
            var presenter = numberWithUnit as UiNumberWithUnitPresenter ?? new UiNumberWithUnitPresenter(numberWithUnit);
            decimal number = numberWithUnit.Number;
            string unit = numberWithUnit.Unit;
            NumberUnitConverter.Normalize(presenter, ref number, ref unit);
            numberWithUnit.Unit = unit;
            numberWithUnit.Number = number;
        }

        /// <summary>
		/// Showing of edit box
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="value"></param>
		/// <returns></returns>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
            // Starts as canceled so that every path that doesn't confirm an edit, including a
            // missing provider or editor service, reports Canceled.
            this.Canceled = true;

            if (provider != null) {
                var service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (service != null) {
                    // The drop-down control is disposed when the edit ends, whether or not it was
                    // confirmed.
                    using (var editor = new NumberUnitEditorUi()) {

                        // The object to edit depends on the incoming value. It is a presenter over
                        // an IUiNumberWithUnit, a template-created object for an INumberWithUnit,
                        // or a presenter over the template for anything else, such as null.
                        IUiNumberWithUnit numberWithUnit;
                        if (value is IUiNumberWithUnit) {
                            numberWithUnit = new UiNumberWithUnitPresenter((IUiNumberWithUnit)value);
                        } else if (value is INumberWithUnit) {
                            numberWithUnit = this.m_numberWithUnit.CreateFrom((INumberWithUnit)value);
                        } else {
                            numberWithUnit = new UiNumberWithUnitPresenter(this.m_numberWithUnit);
                        }

                        editor.Data = numberWithUnit;
                        // Returns when the drop-down closes, and the control's Canceled flag then
                        // tells whether the edit is kept.
                        service.DropDownControl(editor);
                        if (!editor.Canceled) {
                            this.Normalize(numberWithUnit);

                            // Set value depending on value original type.
                            if (value is IUiNumberWithUnit) {
                                // The result keeps the caller's shape. An IUiNumberWithUnit is
                                // replaced by the edited object, an INumberWithUnit is updated in
                                // place through Set and returned as the same reference, and any
                                // other value becomes the edited object.
                                value = numberWithUnit;
                            } else if (value is INumberWithUnit) {
                                ((INumberWithUnit)value).Set(numberWithUnit);
                            } else {
                                if (this.m_editSimpleValue) {
                                    value = new NumberWithUnit(numberWithUnit);
                                } else {
                                    value = numberWithUnit;
                                }
                            }

                            this.Canceled = false;
                        }
                    } // using
                } // if
            } // if
            // After a cancel, the incoming value is returned unchanged.
            return value;
        }

    }
}
