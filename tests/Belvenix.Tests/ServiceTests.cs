using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belvenix.Models;
using Belvenix.Properties;
using Belvenix.Services;
using Belvenix.Singleton;
using Xunit;

namespace Belvenix.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        readonly ServiceFixture fixture;
        public ServiceTests(ServiceFixture fixture) { this.fixture = fixture; }

        [Fact]
        public async Task UpdateIsOfferedOnlyForAHigherVersion()
        {
            // The app version must have at least three dotted integer parts.
            var v = ProjectUtils.AppVersion.Split('.').Select(int.Parse).ToArray();
            var offered = new Dictionary<string, bool>();
            foreach (var version in new[] { $"{v[0]}.{v[1]}.{v[2] + 1}-f", $"{v[0]}.{v[1] + 1}.0", $"{v[0] + 1}.0.0", ProjectUtils.AppVersion, $"{v[0]}.{v[1]}.{v[2]}.9" })
            {
                fixture.Service.LatestVersion = version;
                offered[version] = await SingletonUpdater.Instance.CheckUpdateExist();
            }
            // Reset so later tests see a fixed latest version instead of the last candidate.
            fixture.Service.LatestVersion = "1.0.0";
            Assert.Equal(new[] { true, true, true, false, false }, offered.Values);
        }

        [Fact]
        public async Task ClockFollowsTheServerTime()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // German formatting differs from the invariant pattern parsed below, so sync must
            // still produce that exact text under a non-English culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SafeTimeProvider.StartSyncWithServer(1);
                // Until polls at most 100 times, 100 ms apart, which gives the sync about ten
                // seconds before the assert runs.
                await ServiceFixture.Until(() => SafeTimeProvider.IsSynchronized);
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = culture ?? CultureInfo.InvariantCulture; }
            var now = DateTime.ParseExact(SafeTimeProvider.UtcNowString, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((now - DateTime.UtcNow).TotalSeconds, -5, 5);
        }

        [Fact]
        public void CollectingLogsKeepsEarlierArchivesAndGivesEachLogItsOwn()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // With these two values set, the reporter is expected to use the log subfolder created
            // below.
            Settings.Default.logLocalAddress = "\\log\\";
            var logs = Directory.CreateDirectory(Path.Combine(folder, "log")).FullName;
            File.WriteAllText(Path.Combine(logs, "earlier.gz"), "kept");
            File.WriteAllText(Path.Combine(logs, "20261224.txt"), "one");
            File.WriteAllText(Path.Combine(logs, "20261225.txt"), "two");
            BelvenixAddin.LogErrorAddress = folder;
            try
            {
                // After zipping, the earlier .gz is untouched, both .txt files are gone, and three
                // files remain: the old archive plus one archive per log.
                Assert.True(ServiceAddInReporter.Instance.zipFiles(""));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(logs, "earlier.gz")));
                Assert.Equal(3, Directory.GetFiles(logs).Length);
                Assert.Empty(Directory.GetFiles(logs, "*.txt"));
            }
            finally { BelvenixAddin.LogErrorAddress = ""; Directory.Delete(folder, true); }
        }

        [Fact]
        public async Task NotificationIsNewUntilItsIdIsStored()
        {
            fixture.Service.AddNotification("تازه", "متن");
            var notifs = await NotificationUtils.FetchNotifications();
            Assert.Equal("تازه", Assert.Single(notifs).title);
            // With an empty stored setting, a fetched notification counts as new. Storing "0,<id>"
            // marks it seen, and an empty list never has anything new.
            Settings.Default.Notification = "";
            Assert.True(NotificationUtils.HasNewNotif(notifs));
            Settings.Default.Notification = "0," + notifs[0].id;
            Assert.False(NotificationUtils.HasNewNotif(notifs));
            Assert.False(NotificationUtils.HasNewNotif(new List<NotificationUtils.NotifData>()));
        }

        [Fact]
        public async Task LogsAndChosenSuggestionsReachTheService()
        {
            await fixture.SignIn("reporter");
            // With the send flag off, only the forced log is posted. Together with the suggestion
            // that makes exactly two posts, and the delay lets a late quiet post show up before
            // counting.
            BelvenixAddin.FlagIsOnSendLog = false;
            ServiceAddInReporter.Instance.makeLog("Tests:quiet");
            ServiceAddInReporter.Instance.makeLog("Tests:forced", forceLog: true);
            await UserReaction.LogFavoriteSuggestion("كتاب", " ", new List<string> { "را" }, new List<string> { "این" }, "NVS1", "Nevise");
            await ServiceFixture.Until(() => fixture.Service.PostsOf("reporter").Count >= 2);
            await Task.Delay(300);
            var posts = fixture.Service.PostsOf("reporter");
            Assert.Equal(2, posts.Count);
            // The forced log arrives at DEBUG level, with its text between the ---LO--- and
            // ---Version--- markers.
            var log = posts.Single(p => (string)p["path"] == "/logs/logs/")["body"]["logs"][0];
            Assert.Equal("DEBUG", (string)log["level"]);
            Assert.Contains("---LO---Tests:forced ---Version---", (string)log["extra_fields"]["info"]);
            var choice = posts.Single(p => (string)p["path"] == "/api/favorite-suggestions/")["body"];
            // A lone space selection is sent as "Space", and the preceding tokens are sent in the
            // order given.
            Assert.Equal("Space", (string)choice["selection"]);
            Assert.Equal("این", (string)choice["pre_tokens"][0]);
        }
    }
}
