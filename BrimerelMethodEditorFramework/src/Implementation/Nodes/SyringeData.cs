/*
 * Holds a syringe node's settings (the stop-at-end-of-run flag, flow rate, inner diameter and
 * syringe type) on top of the inherited timed switch data. Each field starts at its matching
 * public default constant. Every setter stores the new value unconditionally, then calls the
 * inherited OnChanged with a flag telling whether the value actually differed from the old one.
 */
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
    public class SyringeData : TimedSwitchData, ISyringeData
    {
        public const bool StopAtEndOfRunDefault = false;

        public const decimal FlowRateDefault = 3M;
        public const decimal InnerDiameterDefault = 2.303M;

        public const SyringeType SyringeTypeDefault = 
            SyringeType.Custom;

        /// <summary>
        /// Has no initializer, so it starts at false, which matches StopAtEndOfRunDefault.
        /// </summary>
        private bool m_stopAtEndOfRun;
        private decimal m_flowRate = 
            SyringeData.FlowRateDefault;
        private decimal m_innerDiameter = 
            SyringeData.InnerDiameterDefault;
        private SyringeType m_syringeType = 
            SyringeData.SyringeTypeDefault;

        /// <summary>
        /// Internal, so only code in this assembly can create instances; the parent node is handed
        /// to the base class.
        /// </summary>
        internal SyringeData(INode parent)
            : base(parent)
        {
        }

        #region Timed Switch Methods

        #region Properties

        /// <summary>
        /// Browsable(false) hides the property from designers such as a PropertyGrid that honour
        /// the attribute.
        /// </summary>
        [System.ComponentModel.Browsable(
            false)]
        public bool StopAtEndOfRun
        {
            get
            {
                return this.m_stopAtEndOfRun;
            }

            set
            {
                // The comparison must run before the assignment, because afterwards it would
                // always be equal.
                bool changed = (this.StopAtEndOfRun != value);

                this.m_stopAtEndOfRun = value;

                this.OnChanged(
                    changed);
            }
        }

        #endregion

        #endregion

        #region ISyringeData Members

        #region Properties

        [System.ComponentModel.Browsable(
            false)]
        public decimal FlowRate
        {
            get
            {
                return this.m_flowRate;
            }

            set
            {
                // The old value is kept so the check can run after the write.
                decimal flowRate =
                    this.FlowRate;

                this.m_flowRate = 
                    value;

                // For example, setting 3 while the rate is already 3 still stores it, but passes
                // false.
                this.OnChanged(
                    (flowRate != this.FlowRate));
            }
        }

        [System.ComponentModel.Browsable(
            false)]
        public decimal InnerDiameter
        {
            get
            {
                return this.m_innerDiameter;
            }

            set
            {
                decimal innerDiameter =
                    this.InnerDiameter;

                this.m_innerDiameter =
                    value;

                this.OnChanged(
                    (innerDiameter != this.InnerDiameter));
            }
        }

        [System.ComponentModel.Browsable(
            false)]
        public SyringeType SyringeType
        {
            get
            {
                return this.m_syringeType;
            }

            set
            {
                SyringeType syringeType =
                    this.SyringeType;

                this.m_syringeType = 
                    value;

                this.OnChanged(
                    (syringeType != this.SyringeType));
            }
        }

        #endregion

        #endregion
    }
}
