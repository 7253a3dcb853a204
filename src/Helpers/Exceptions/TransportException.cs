/*
 * Base exception for request failures. HttpException and ProxyException derive from it, and
 * HttpRequests.GetRequest wraps every other error in it.
 */
using System;
using System.Runtime.Serialization;

namespace Updater.Helpers.Exceptions
{
    [Serializable]
    public class TransportException : Exception
    {
        public TransportException()
        {
        }

        public TransportException(string message) : base(message)
        {
        }

        public TransportException(string message, Exception inner) : base(message, inner)
        {
        }

        protected TransportException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The message is built from the inner exception's runtime type and message, so inner must
        /// not be null here or building the message throws.
        /// </summary>
        public TransportException(Exception inner) : base(
            $"Transport. Received exception. Type: {inner.GetType()}, Message: {inner.Message}", inner)
        {
        }
    }
}
