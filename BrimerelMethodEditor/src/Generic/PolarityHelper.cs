/*
 * Extension methods that convert among three polarity enums: PolarityState, PolaritySwitching and
 * InstrumentPolarity. PositiveMaster and NegativeSlave both count as Switching, and each keeps its
 * sign when mapped to InstrumentPolarity. Mapping Switching to a single state or polarity throws
 * NotSupportedException, since no one side is chosen. Any value not listed in a switch, such as an
 * undefined integer cast to the enum, falls through to an ArgumentException.
 */
using System;

using Brimerel.Prometheus.Data;

namespace Brimerel.MethodEditor.Generic
{
    public static class PolarityHelper
    {
        public static PolaritySwitching AsSwitching(this PolarityState state)
        {
            switch (state)
            {
                case PolarityState.Positive:
                    return PolaritySwitching.Positive;
                case PolarityState.Negative:
                    return PolaritySwitching.Negative;
                // Example: PositiveMaster and NegativeSlave both give Switching, so this mapping
                // cannot be reversed by AsState.
                case PolarityState.PositiveMaster:
                case PolarityState.NegativeSlave:
                    return PolaritySwitching.Switching;
            }
            throw new ArgumentException("Unhandled polarity state detected.");
        }

        public static InstrumentPolarity AsPolarity(this PolarityState state)
        {
            switch (state)
            {
                case PolarityState.Positive:
                    return InstrumentPolarity.Positive;
                case PolarityState.Negative:
                    return InstrumentPolarity.Negative;
                // Master and slave keep their sign: PositiveMaster gives Positive and
                // NegativeSlave gives Negative.
                case PolarityState.PositiveMaster:
                    return InstrumentPolarity.Positive;
                case PolarityState.NegativeSlave:
                    return InstrumentPolarity.Negative;
            }
            throw new ArgumentException("Unhandled polarity state detected.");
        }

        public static PolarityState AsState(this PolaritySwitching state)
        {
            switch (state)
            {
                case PolaritySwitching.Positive:
                    return PolarityState.Positive;
                case PolaritySwitching.Negative:
                    return PolarityState.Negative;
                case PolaritySwitching.Switching:
                    // NotSupportedException marks a known value with no mapping; the
                    // ArgumentException after the switch covers values the switch does not list.
                    throw new NotSupportedException("Don't know on which state to map a 'switching'");
            }
            throw new ArgumentException("Unhandled polarity switching value detected.");
        }

        public static InstrumentPolarity AsPolarity(this PolaritySwitching state)
        {
            switch (state)
            {
                case PolaritySwitching.Positive:
                    return InstrumentPolarity.Positive;
                case PolaritySwitching.Negative:
                    return InstrumentPolarity.Negative;
                case PolaritySwitching.Switching:
                    throw new NotSupportedException("Don't know on which state to map a 'switching'");
            }
            throw new ArgumentException("Unhandled polarity switching value detected.");
        }

        /// <summary>
        /// Only plain Positive or Negative states come back, so PositiveMaster through AsPolarity
        /// and then AsState ends as Positive, losing the switching role.
        /// </summary>
        public static PolarityState AsState(this InstrumentPolarity state)
        {
            switch (state)
            {
                case InstrumentPolarity.Positive:
                    return PolarityState.Positive;
                case InstrumentPolarity.Negative:
                    return PolarityState.Negative;
            }
            throw new ArgumentException("Unhandled instrument polarity value detected.");
        }

        /// <summary>
        /// Never returns Switching, because an InstrumentPolarity holds a single sign.
        /// </summary>
        public static PolaritySwitching AsSwitching(this InstrumentPolarity state)
        {
            switch (state)
            {
                case InstrumentPolarity.Positive:
                    return PolaritySwitching.Positive;
                case InstrumentPolarity.Negative:
                    return PolaritySwitching.Negative;
            }
            throw new ArgumentException("Unhandled instrument polarity value detected.");
        }
    }
}
