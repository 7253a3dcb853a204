/*
 * Exception for an HTTP response whose status is not a success. It carries the status code and the
 * raw response body. It derives from TransportException, so code catching that type also catches
 * this one. For serialization, StatusCode is stored under its property name and restored by the
 * protected constructor.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Updater.Helpers.Exceptions
{
    [Serializable]
    public class HttpException : TransportException
    {
        public HttpException()
        {
        }

        public HttpException(string message) : base(message)
        {
        }

        public HttpException(string message, Exception inner) : base(message, inner)
        {
        }

        protected HttpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the name GetObjectData writes, otherwise GetValue throws on
            // deserialization.
            StatusCode = (HttpStatusCode)info.GetValue(nameof(StatusCode), typeof(HttpStatusCode));
        }

        /// <summary>
        /// The message embeds the enum name and the body, e.g. status 404 with body "x" gives
        /// "Received exception with HTTP status code: NotFound. Server answer = x".
        /// </summary>
        public HttpException(HttpStatusCode statusCode, string serverAnswer, Exception inner) : base(
            $"Received exception with HTTP status code: {statusCode}. Server answer = {serverAnswer}", inner)
        {
            StatusCode = statusCode;
            ServerAnswer = serverAnswer;
        }

        public HttpException(HttpStatusCode statusCode, string serverAnswer) : base(
            $"Received exception with HTTP status code: {statusCode}. Server answer = {serverAnswer}")
        {
            StatusCode = statusCode;
            ServerAnswer = serverAnswer;
        }

        public HttpStatusCode StatusCode { get; }
        public string ServerAnswer { get; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            // Written before the base call adds the standard Exception fields to the same info.
            info.AddValue(nameof(StatusCode), StatusCode);
            base.GetObjectData(info, context);
        }
    }
}
