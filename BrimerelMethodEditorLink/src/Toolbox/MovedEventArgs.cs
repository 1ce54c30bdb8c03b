using System;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Tells how far an area moved.
    /// </summary>
    public abstract class MovedEventArgs : EventArgs
    {
        public abstract decimal ShiftX { get; }
        public abstract decimal ShiftY { get; }
    }
}
