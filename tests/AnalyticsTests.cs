/*
 * Checks the analytics interop by reading back the tab-separated log written to the file named by
 * ANALYTICS_LOG. Each test points that variable and XDG_CONFIG_HOME at its temp folder, runs
 * sessions through Analytics instances, and parses the log with Lines and Field once the instances
 * are disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppAnalytics.Interop;
using Xunit;

namespace Tests
{
    // Sessions and events of 005 through the analytics_shared stand-in, as MusicStudio starts them with its value store.
    public class AnalyticsTests : TempFolderTests
    {
        private const string StoreUri = "registry:HKEY_CURRENT_USER/Software/Pelmerel/AnalyticsTests";
        private readonly string log;

        public AnalyticsTests()
        {
            log = Path.Combine(folder, "analytics.log");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Environment.SetEnvironmentVariable("ANALYTICS_LOG", log);
        }

        private List<string[]> Lines()
        {
            // A missing log gives an empty list, so a test that logged nothing fails on its
            // asserts rather than on a missing file; the second field of each line is the record
            // kind.
            return File.Exists(log) ? File.ReadAllLines(log).Select(l => l.Split('\t')).ToList() : new List<string[]>();
        }

        private static string Field(string[] line, string name)
        {
            // Later fields are name=value pairs: for version=2130 and name version, Substring(8)
            // gives 2130; an absent field gives null and a repeated one makes SingleOrDefault
            // throw.
            return line.Where(f => f.StartsWith(name + "=")).Select(f => f.Substring(name.Length + 1)).SingleOrDefault();
        }

        [Fact]
        public void SessionEventsReachTheLogWithTheirParameters()
        {
            using (Peru.ValueStore store = Peru.ValueStore.CreateValueStore(new Peru.Uri(StoreUri), Peru.ValueStore.Access.FULL_ACCESS))
            using (Analytics analytics = Analytics.createInstance(IntPtr.Zero))
            {
                Assert.True(analytics.startSession("PelmerelMusicStudio2023_1.10.0", "2130", store));
                Assert.True(analytics.recordScreenView("MainMenu"));
                Assert.True(analytics.recordEvent("startProject.Cut", "Editor", new Dictionary<string, string> { { "format", "wav" } }, 2, 1.5));
                Assert.True(analytics.endSession());
            }

            List<string[]> lines = Lines();
            Assert.Equal(new[] { "session-start", "screen", "event", "session-end" }, lines.Select(l => l[1]));
            // Every record, session-start and session-end included, must carry the key and version
            // given to startSession.
            Assert.All(lines, l => Assert.Equal("PelmerelMusicStudio2023_1.10.0", Field(l, "key")));
            Assert.All(lines, l => Assert.Equal("2130", Field(l, "version")));
            Assert.Equal("MainMenu", Field(lines[1], "name"));
            string[] e = lines[2];
            // Event parameters appear under a PARAM_ prefix, and count and amount are written as 2
            // and 1.5.
            Assert.Equal(new[] { "startProject.Cut", "Editor", "2", "1.5", "wav" },
                new[] { Field(e, "name"), Field(e, "screen"), Field(e, "count"), Field(e, "amount"), Field(e, "PARAM_format") });
        }

        [Fact]
        public void NoSessionNoEvents()
        {
            using (Analytics analytics = Analytics.createInstance(IntPtr.Zero))
            {
                Assert.False(analytics.recordEvent("startProject.Cut"));
                // The cast picks the ValueStore overload for null, since startSession also takes a
                // Peru.Uri; even without a store, session start and end must be logged.
                analytics.startSession("PelmerelMusicStudio2023_1.10.0", "2130", (Peru.ValueStore)null);
                analytics.endSession();
                Assert.False(analytics.isSessionRunning());
                Assert.False(analytics.recordScreenView("MainMenu"));
            }

            Assert.Equal(new[] { "session-start", "session-end" }, Lines().Select(l => l[1]));
        }

        // The first session keeps its id in the program's store; the second opens the same store by its URI.
        [Fact]
        public void DeviceIdPersistsAcrossTwoSessions()
        {
            using (Peru.ValueStore store = Peru.ValueStore.CreateValueStore(new Peru.Uri(StoreUri), Peru.ValueStore.Access.FULL_ACCESS))
            using (Analytics analytics = Analytics.createInstance(IntPtr.Zero))
            {
                analytics.startSession("PelmerelMusicStudio2023_1.10.0", "2130", store);
            }
            using (Analytics analytics = Analytics.createInstance(IntPtr.Zero))
            {
                analytics.startSession("PelmerelMusicStudio2023_1.10.0", "2130", new Peru.Uri(StoreUri));
            }

            // Neither session is ended, so only the two session-start lines are compared; the
            // first id must be non-empty and equal to the second.
            string[] ids = Lines().Where(l => l[1] == "session-start").Select(l => Field(l, "device")).ToArray();
            Assert.Equal(2, ids.Length);
            Assert.NotEmpty(ids[0]);
            Assert.Equal(ids[0], ids[1]);
        }
    }
}
