using System;
using System.IO;
using System.Linq;
using System.Threading;
using LineMinderPhoneApp.ViewModels;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LineMinderPhoneApp.Tests
{
    /// <summary>
    /// The jobs, typed into the phone stand-in against the device stand-in that .ci/run starts over
    /// $DEVICE_ROOT. The mails go to an outbox of the tests' own.
    /// </summary>
    public class PhoneTests
    {
        static PhoneTests()
        {
            // Set once before any test, so Email.ComposeAsync writes into a new temp folder and
            // Mails counts only mails from this run.
            Environment.SetEnvironmentVariable("OUTBOX", Directory.CreateTempSubdirectory().FullName);
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so each test sees only its own alerts. The
        /// writer is wrapped as synchronized below because the main thread writes to it while the
        /// test thread reads it.
        /// </summary>
        readonly StringWriter alerts = new StringWriter();

        Handset Start(string url = "http://127.0.0.1")
        {
            var phone = new Handset(TextWriter.Synchronized(alerts), "lm_url=" + url);
            // Waits until the first connection status has landed: an enabled download button
            // (control 3) when reachable, "Not Connected" otherwise.
            WaitFor(phone, url == "http://127.0.0.1" ? "[3] button file_download.png\n" : "Not Connected");
            return phone;
        }

        /// <summary>
        /// Waits until the screen shows the text, and returns the screen.
        /// </summary>
        static string WaitFor(Handset phone, string text) => WaitFor(phone, screen => screen.Contains(text), text);

        /// <summary>
        /// Polls every 100 ms and fails after 200 tries, about 20 seconds, showing the last screen.
        /// </summary>
        static string WaitFor(Handset phone, Func<string, bool> shown, string what)
        {
            var screen = phone.Screen();
            for (var tries = 0; !shown(screen); tries++)
            {
                Assert.True(tries < 200, "not shown: " + what + "\n" + screen);
                Thread.Sleep(100);
                screen = phone.Screen();
            }
            return screen;
        }

        static void Do(Handset phone, string command)
        {
            // Do resolves control numbers against the most recent Screen, so this call numbers the
            // current page's controls first.
            phone.Screen();
            Assert.Null(phone.Do(command));
        }

        [Fact]
        public void OpensOnHomeAndTheSideButtonsGoToEachPage()
        {
            var phone = Start();
            Assert.StartsWith("=== //tabbar/tab/home\n", phone.Screen());
            // The side buttons are numbered 1 home, 2 settings, 3 share and 4 about on every page.
            Do(phone, "tap 2");
            // The download icon is already enabled on the newly shown page, because
            // PageAppearingCommand reads CanReach.
            Assert.Contains("[3] button file_download.png\n", WaitFor(phone, "=== //tabbar/tab/edit\nSettings"));
            Do(phone, "tap 3");
            WaitFor(phone, "=== //tabbar/tab/share\nData Management");
            Do(phone, "tap 4");
            WaitFor(phone, "=== //tabbar/tab/about\nAbout");
            Do(phone, "tap 1");
            WaitFor(phone, "=== //tabbar/tab/home\n");
        }

        [Fact]
        public void ConnectionStatusEnablesOrDisablesHomeAndDownload()
        {
            var screen = Start().Screen();
            Assert.DoesNotContain("Not Connected", screen);
            Assert.Contains("[1] button mainmenuiconhome.png\n", screen);

            var phone = Start("http://127.0.0.2");
            // Both the home and download buttons turn disabled, so tapping home returns an error
            // instead of navigating.
            screen = WaitFor(phone, "[3] button file_downloaddisabled.png (disabled)");
            Assert.Contains("Status : Not Connected", screen);
            Assert.Contains("[1] button mainmenuiconhomedisabled.png (disabled)", screen);
            Assert.Equal("button 1 is disabled", phone.Do("tap 1"));
        }

        [Fact]
        public void SettingsStoreTheUrlThatHomeThenLoads()
        {
            var phone = Start();
            Do(phone, "tap 2");
            // The settings entry is control 5 and shows the stored preference.
            WaitFor(phone, "[5] entry: http://127.0.0.1\n");
            Do(phone, "type 5 http://localhost");
            // The SourceWebView setter stores the text as soon as it is typed.
            Assert.Equal("http://localhost", Preferences.Get("lm_url", null));
            Do(phone, "tap 1");
            // The home page was built at start; it shows the new URL because of the URLUpdated
            // message.
            WaitFor(phone, "web view: http://localhost shows \"Line monitor");
        }

        [Fact]
        public void HomeShowsTheDevicePageAndReloadsItOnRefresh()
        {
            var phone = Start();
            var page = WaitFor(phone, "web view: http://127.0.0.1 shows \"Line monitor: page ").Split('\n').Single(line => line.StartsWith("web view"));
            var activity = "";
            ((MainPageViewModel)phone.Page.BindingContext).PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MainPageViewModel.ActivityWebView))
                {
                    activity += ((MainPageViewModel)sender).ActivityWebView + " ";
                }
            };
            // This sets IsRefreshing on the RefreshView, which runs RefreshCommand. One reload
            // should switch ActivityWebView true and then false exactly once.
            Do(phone, "refresh");
            WaitFor(phone, screen => !screen.Contains(page), "another page than " + page);
            Assert.Equal("True False ", activity);
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            var phone = Start();
            Do(phone, "tap 4");
            // Without this guard, a null version would make the awaited text just "Version \n".
            Assert.False(string.IsNullOrEmpty(AppInfo.VersionString));
            WaitFor(phone, "Version " + AppInfo.VersionString + "\n");
        }

        /// <summary>
        /// Puts log files of the given sizes on the device under the day's folder, the last one in a
        /// subfolder, and opens the data management page on that day.
        /// </summary>
        Handset OpenDataManagementOn(string day, params int[] sizes)
        {
            // For example, "2025-01-02" gives the folder sdcard/LogFiles/20250102 under
            // DEVICE_ROOT.
            var folder = Path.Combine(Environment.GetEnvironmentVariable("DEVICE_ROOT"), "sdcard", "LogFiles", day.Replace("-", ""));
            for (var i = 0; i < sizes.Length; i++)
            {
                // With sizes {1000, 70000}, log0.txt goes in the day folder and log1.txt in sub;
                // both are filled with zero bytes. With no sizes, no folder is made.
                var file = Path.Combine(folder, i == sizes.Length - 1 ? "sub" : "", "log" + i + ".txt");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, new byte[sizes[i]]);
            }
            var phone = Start();
            Do(phone, "tap 3");
            // The Cancel button (control 7) shows that the page is built. The date picker is
            // control 5 and Download is control 6.
            WaitFor(phone, "[7] button Cancel");
            Do(phone, "date 5 " + day);
            return phone;
        }

        static string[] Mails(string subject) => Directory.GetDirectories(Environment.GetEnvironmentVariable("OUTBOX"))
            .Where(mail => File.ReadAllText(Path.Combine(mail, "mail.txt")).StartsWith(subject)).ToArray();

        /// <summary>
        /// The download's local copies go in a folder under MyDocuments named like 20250102.
        /// </summary>
        static string LocalFolder(string day) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), day.Replace("-", ""));

        [Fact]
        public void DownloadMailsEveryFileOfTheDayAndDeletesTheLocalCopies()
        {
            var phone = OpenDataManagementOn("2025-01-02", 1000, 70000);
            Do(phone, "tap 6");
            WaitFor(phone, "progress 1\n100% Complete\n");
            WaitFor(phone, "[6] button Download\n");
            // The subject spells the day as yyyy-MMM-dd, for example 2025-Jan-02.
            var mail = Assert.Single(Mails("LineMinder files from 2025-Jan-02"));
            // The file from the subfolder is attached by its name alone, next to the day folder's
            // file.
            Assert.Equal(new[] { "log0.txt", "log1.txt", "mail.txt" }, Directory.GetFiles(mail).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Contains("recording files from 2025-Jan-02", File.ReadAllText(Path.Combine(mail, "mail.txt")));
            Assert.False(Directory.Exists(LocalFolder("2025-01-02")));
        }

        [Fact]
        public void DownloadPressedAgainAfterLeavingThePageStillMailsOnce()
        {
            var phone = OpenDataManagementOn("2025-01-05", 1000, 70000);
            // The view model is taken directly so that all three commands can run in one turn of
            // the main thread.
            var page = (ShareLmFilesViewModel)phone.Page.BindingContext;
            // Download, leave the page and come back, Download again: in one turn of the main
            // thread, so the first download is still running when the second starts.
            Device.BeginInvokeOnMainThread(() =>
            {
                page.DownloadCommand.Execute(null);
                page.PageDisappearingCommand.Execute(null);
                page.DownloadCommand.Execute(null);
            });
            WaitFor(phone, "progress 1\n100% Complete\n");
            WaitFor(phone, screen => !Directory.Exists(LocalFolder("2025-01-05")), "the local copies deleted");
            Assert.Single(Mails("LineMinder files from 2025-Jan-05"));
            // No alert may mention "disposed".
            Assert.DoesNotContain("disposed", alerts.ToString());
        }

        [Fact]
        public void DownloadOfADayWithoutFilesSaysSo()
        {
            // No sizes, so the day has no folder on the device at all.
            var phone = OpenDataManagementOn("2025-01-03");
            Do(phone, "tap 6");
            WaitFor(phone, "[6] button Download\n");
            Assert.Contains("Alert: Alert: No Log Files found for the selected Date [OK]", alerts.ToString());
        }

        [Fact]
        public void CancelStopsTheDownload()
        {
            // Two 1 MB files make the download last long enough to cancel it partway.
            var phone = OpenDataManagementOn("2025-01-04", 1000000, 1000000);
            Do(phone, "tap 6");
            // Waits for the progress to leave 0 before tapping Cancel (control 7).
            WaitFor(phone, screen => !screen.Contains("progress 0\n"), "progress");
            Do(phone, "tap 7");
            // After a cancel, the progress is back to 0 and the Download button is back.
            Assert.Contains("progress 0\n", WaitFor(phone, "[6] button Download\n"));
            Assert.Empty(Mails("LineMinder files from 2025-Jan-04"));
            // The cancelled download leaves its local folder behind; it is removed here so it does
            // not carry over into later runs.
            Directory.Delete(LocalFolder("2025-01-04"), true);
        }
    }
}
