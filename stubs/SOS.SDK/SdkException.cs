// Stands in for the outside backup SDK.
using System;

namespace SOS.SDK.Exceptions
{
    public class SdkException : Exception
    {
        public SdkException(string message) : base(message) { }
    }
}
