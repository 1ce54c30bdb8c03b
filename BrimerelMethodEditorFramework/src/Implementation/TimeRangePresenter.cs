/*
 * Presents a time range whose units come from a base-unit string. It also parses
 * semicolon-separated "never" and "always" texts into range replacements. The internal constructor
 * looks up the units, registers those replacements, then normalizes a starting range of 0 to 1
 * through Check. CreateFrom makes a new presenter with the same settings and new bounds through
 * the private constructor. A static table maps base-unit strings to unit lists and is filled on
 * first use.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    class TimeRangePresenter : RangePresenter
    {
        /// <summary>
        /// Used only by CreateFrom, so the units and the replacement lists of the existing
        /// presenter are passed on as they are.
        /// </summary>
        private TimeRangePresenter(decimal minimum, decimal maximum, int fractionalDigits,
                                             decimal minimumDistance,
                                             IList<IUnit> units,
                                             IList<Brimerel.MethodEditor.Link.PropertyGrids.IValueReplacement> maximumReplacements,
                                             IList<Brimerel.MethodEditor.Link.PropertyGrids.IRangeReplacement> rangeReplacements,
                                             decimal low, decimal high)
            : base(minimum, maximum, fractionalDigits,minimumDistance, false, units, null, maximumReplacements,
                   rangeReplacements, low, high)
        {
        }

        /// <summary>
        /// Starts with bounds 0 and decimal.MaxValue; the real low and high are set at the end of
        /// the body.
        /// </summary>
        internal TimeRangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance,
            IList<Brimerel.MethodEditor.Link.PropertyGrids.IValueReplacement> maximumReplacements, string baseUnit, string never, string always)
            : this(minimum, maximum, fractionalDigits,minimumDistance, BaseUnitToUnits(baseUnit),
                   maximumReplacements, null, 0.0m, decimal.MaxValue)
        {
            if (never != null)
            {
                // "never;off" yields "never" and "off"; a stray ";" yields an empty string, which
                // is also registered.
                string[] neverComponents = never.Split(new char[] { ';' });
                foreach (string text in neverComponents)
                {
                    // Each "never" text matches ignoring case under the current culture and covers
                    // 0 up to minimumDistance.
                    RangeReplacements.Add(new RangeReplacement(text, StringComparison.CurrentCultureIgnoreCase,
                                                               0.0m, minimumDistance, true));
                }
            }
            if (always != null)
            {
                string[] alwaysComponents = always.Split(new char[] { ';' });
                foreach (string text in alwaysComponents)
                {
                    // Each "always" text covers the whole span from Minimum to Maximum.
                    RangeReplacements.Add(new RangeReplacement(text, StringComparison.CurrentCultureIgnoreCase,
                                                               Minimum, Maximum, false));
                }
            }
            // Check may change low and high through the ref arguments, and it runs after the
            // replacements are added. LowCore and HighCore receive the adjusted values.
            decimal low = 0.0m;
            decimal high = 1.0m;
            Check(ref low, ref high, Brimerel.MethodEditor.Link.PropertyGrids.RangeEditBox.Low);
            LowCore = low;
            HighCore = high;
        }

        /// <summary>
        /// Keys are case-sensitive, so "h" gives OptionalHours while "H" gives OptionalHoursClear.
        /// Any other key throws ArgumentOutOfRangeException, and a null key makes the dictionary
        /// lookup throw ArgumentNullException.
        /// </summary>
        internal static IList<IUnit> BaseUnitToUnits(string baseUnit)
        {
            if (m_units == null)
            {
                m_units = new Dictionary<string, IList<IUnit>>();
                m_units["h"] = Unit.OptionalHours;
                m_units["H"] = Unit.OptionalHoursClear;
                m_units["min"] = Unit.OptionalMinutes;
                m_units["MIN"] = Unit.OptionalMinutesClear;
                m_units["s"] = Unit.OptionalSeconds;
                m_units["S"] = Unit.OptionalSecondsClear;
            }
            IList<IUnit> units;
            if (!m_units.TryGetValue(baseUnit, out units))
            {
                throw new ArgumentOutOfRangeException("baseUnit", "The value must be either \"min\", \"h\" or \"s\"");
            }
            return units;
        }

        /// <summary>
        /// Keeps every setting of this presenter and only replaces the low and high bounds.
        /// </summary>
        public override Brimerel.MethodEditor.Link.PropertyGrids.IUiRange CreateFrom(decimal low, decimal high)
        {
            return new TimeRangePresenter(Minimum, Maximum, FractionalDigits, MinimumDistance, Units, MaximumReplacements,
                                    RangeReplacements, low, high);
        }

        #region private fields

        /// <summary>
        /// Shared by all instances and null until the first call to BaseUnitToUnits.
        /// </summary>
        static Dictionary<string, IList<IUnit>> m_units;

        #endregion
    }
}
