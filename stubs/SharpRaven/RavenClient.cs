// Stand-in for the SharpRaven error-tracking client, which the package registry does not serve.
// It sends nothing over the network: Capture writes one line for the event to standard error.
using System;
using System.Linq;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        /// <summary>
        /// The DSN names the error-tracking project; this stand-in sends nothing to it.
        /// </summary>
        public RavenClient(string dsn)
        {
        }

        public string Release { get; set; }

        /// <summary>
        /// Writes the release, the tags and the exception's type and message to standard error.
        /// </summary>
        /// <returns>the new event's id</returns>
        public string Capture(SentryEvent sentryEvent)
        {
            var id = Guid.NewGuid().ToString("N");
            var tags = string.Join(",", sentryEvent.Tags.Select(tag => tag.Key + "=" + tag.Value));
            Console.Error.WriteLine($"Event {id}: release {Release}, tags [{tags}], {sentryEvent.Exception.GetType()}: {sentryEvent.Exception.Message}");
            return id;
        }
    }
}
