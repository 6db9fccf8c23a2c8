// Stand-in for the Bugsnag notifier's WPF client (Bugsnag.Clients.WPFClient; the Bugsnag package
// served by the registry here, 3.1.0, no longer has it): an error-reporting service that sends
// uncaught exceptions to bugsnag.com. No reporting service is reached from here, so this client
// reports nothing.
namespace Bugsnag.Clients
{
    public static class WPFClient
    {
        /// <summary>
        /// The real client hooks the application's unhandled-exception events and sends them to the
        /// service. This stand-in hooks nothing, so exceptions keep the application's own handling.
        /// </summary>
        public static void Start()
        {
        }
    }
}
