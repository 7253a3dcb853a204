/*
 * Reports exceptions to Sentry through SharpRaven. Each call wraps the exception in an event,
 * creates a new client for a fixed endpoint, sets the release from the executing assembly's
 * version and sends the event. The two overloads differ only in their input and in the optional
 * Unhandled tag.
 */
using System;
using System.Reflection;
using System.Windows.Threading;
using SharpRaven;
using SharpRaven.Data;

namespace Updater.Helpers
{
    public static class LogManager
    {
        public static void SendError(DispatcherUnhandledExceptionEventArgs e, bool unhandled = false)
        {
            var sentryEvent = new SentryEvent(e.Exception);
            if (unhandled)
            {
                sentryEvent.Tags.Add("Unhandled", "True");
            }

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var ravenClient =
                new RavenClient(
                    "https://00000000000000000000000000000000@sentry.example/0");
            ravenClient.Release = $"{version.Major}.{version.Minor}.{version.Build}";
            ravenClient.Capture(sentryEvent);
        }

        public static void SendError(Exception e)
        {
            var sentryEvent = new SentryEvent(e);

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var ravenClient =
                new RavenClient(
                    "https://00000000000000000000000000000000@sentry.example/0");
            ravenClient.Release = $"{version.Major}.{version.Minor}.{version.Build}";
            ravenClient.Capture(sentryEvent);
        }
    }
}
