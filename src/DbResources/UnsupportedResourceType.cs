/*
 * Exception that DbResourceWriter raises when asked to store a value that is not a string. It
 * follows the standard exception pattern, including the serialization constructor that a
 * [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace Selrira.Globalization.Mvc.DbResources
{
    [Serializable]
    public class UnsupportedResourceType : Exception
    {
        public UnsupportedResourceType() : base() { }
        public UnsupportedResourceType(string message) : base(message) { }
        public UnsupportedResourceType(string message, Exception innerException) : base(message, innerException) { }
        protected UnsupportedResourceType(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
