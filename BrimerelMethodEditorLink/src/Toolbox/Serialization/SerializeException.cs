// SerializeException: a method element that cannot be read.
using System;
using System.Globalization;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
    /// <summary>
    /// Thrown when an element of a method cannot be read; the message is a format with its
    /// arguments.
    /// </summary>
    public class SerializeException : Exception
    {
        public SerializeException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
    }
}
