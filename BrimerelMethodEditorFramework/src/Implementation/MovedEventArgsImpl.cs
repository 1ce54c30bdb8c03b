/*
 * Carries the horizontal and vertical offsets of a move as decimals, fixed once created, for
 * handlers of a moved event.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
    using Brimerel.MethodEditor.Link.Toolbox;

    public class MovedEventArgsImpl : MovedEventArgs
    {
        private decimal m_shiftX, m_shiftY;

        internal MovedEventArgsImpl(decimal shiftX, decimal shiftY)
        {
            m_shiftX = shiftX;
            m_shiftY = shiftY;
        }

        public override decimal ShiftX { get { return m_shiftX; } }
        public override decimal ShiftY { get { return m_shiftY; } }
    }
}
