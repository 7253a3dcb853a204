/*
 * Transport failure raised by HttpRequests when a response has status 407 (proxy authentication
 * required). It adds no data, only its type, so callers can catch it apart from other transport
 * errors.
 */
using System;
using System.Runtime.Serialization;

namespace Updater.Helpers.Exceptions
{
    [Serializable]
    public class ProxyException : TransportException
    {
        public ProxyException()
        {
        }

        public ProxyException(string message) : base(message)
        {
        }

        public ProxyException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, needed for [Serializable] exception types.
        /// </summary>
        protected ProxyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
