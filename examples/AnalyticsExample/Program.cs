using System;
using System.Collections.Generic;
using AppAnalytics.Interop;

namespace AnalyticsExample {
  /// <summary>
  /// Starts an analytics session with the device id kept in a value store, records a screen view and an event, and
  /// ends the session. The stand-in writes the lines to the file named by ANALYTICS_LOG.
  /// </summary>
  static class Program {
    static int Main(string[] args) {
      using (Analytics analytics = Analytics.createInstance(IntPtr.Zero))
      using (Peru.Uri storeUri = new Peru.Uri("registry:HKEY_CURRENT_USER/Software/Pelmerel/AnalyticsExample")) {
        if (!analytics.startSession("AnalyticsExample_1.0.0", "1", storeUri)) {
          Console.Error.WriteLine("The session did not start.");
          return 1;
        }
        analytics.recordScreenView("MainMenu");
        analytics.recordEvent("startProject.Example", "MainMenu", new Dictionary<string, string> { { "source", "example" } });
        analytics.endSession();
      }
      Console.WriteLine("Session recorded in " + (Environment.GetEnvironmentVariable("ANALYTICS_LOG") ?? "(ANALYTICS_LOG is not set)"));
      return 0;
    }
  }
}
