// Stand-in for the SharpRaven error-tracking client, which the package registry does not serve.
// An event holds the exception and the tags that RavenClient.Capture writes out.
using System;
using System.Collections.Generic;

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
        }

        internal Exception Exception { get; }

        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }
}
