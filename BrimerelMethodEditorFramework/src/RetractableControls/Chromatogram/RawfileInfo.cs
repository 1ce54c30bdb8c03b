/*
 * Pairs a validity flag with a write time; both are set by the constructor and have no other
 * setter in the class.
 */
using System;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
    internal class RawfileInfo
    {
        internal RawfileInfo(bool valid, DateTime writeTime)
        {
            Valid = valid;
            WriteTime = writeTime;
        }

        internal DateTime WriteTime { get; private set; }

        internal bool Valid { get; private set; }
    }
}
