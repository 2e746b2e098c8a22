// Stand-in for the phone: does what a Xamarin.Forms platform head does (sets up the platform
// services, loads `new App()` and starts it), realizes the Shell's current page, answers alerts,
// loads the WebView's URL for real, and shows the current page as text. Typed commands tap a
// button, type into an entry, pick a date and pull to refresh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using LineMinderPhoneApp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Handset
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly MainThread mainThread = new MainThread();
        readonly Dictionary<WebView, string> webViews = new Dictionary<WebView, string>();
        readonly List<Element> controls = new List<Element>();
        Shell shell;

        /// <summary>
        /// Sets the key=value arguments as preferences, then loads and starts the app, writing its
        /// alerts to output.
        /// </summary>
        public Handset(TextWriter output, params string[] preferences)
        {
            foreach (var preference in preferences.Select(p => p.Split('=', 2)))
            {
                Preferences.Set(preference[0], preference[1]);
            }
            mainThread.Invoke(() =>
            {
                var services = new PlatformServices(mainThread);
                Device.PlatformServices = services;
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
                var app = new App();
                Application.Current = app;
                shell = (Shell)app.MainPage;
                shell.IsPlatformEnabled = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
                {
                    output.WriteLine("Alert: " + alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]");
                    alert.SetResult(true);
                }, shell);
                shell.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == Shell.CurrentStateProperty.PropertyName)
                    {
                        Realize();
                    }
                };
                app.SendStart();
                shell.SendAppearing();
                Realize();
                return app;
            });
        }

        /// <summary>
        /// The page on screen now.
        /// </summary>
        public Page Page => mainThread.Invoke(() => shell.CurrentPage);

        /// <summary>
        /// Creates the current ShellContent's page as a platform does when it shows it.
        /// </summary>
        void Realize()
        {
            var page = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
            page.IsPlatformEnabled = true;
            foreach (var webView in page.Descendants().OfType<WebView>().Where(w => !webViews.ContainsKey(w)))
            {
                webViews[webView] = "";
                webView.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    {
                        Load(webView);
                    }
                };
                ((IWebViewController)webView).ReloadRequested += (sender, e) => Load(webView);
                Load(webView);
            }
        }

        /// <summary>
        /// The WebView's renderer: Navigating, a real fetch of the URL, then Navigated.
        /// </summary>
        async void Load(WebView webView)
        {
            if (!(webView.Source is UrlWebViewSource source))
            {
                return;
            }
            var controller = (IWebViewController)webView;
            controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, source.Url));
            var result = WebNavigationResult.Success;
            try
            {
                var html = await http.GetStringAsync(source.Url);
                webViews[webView] = source.Url + " shows \"" + Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value + "\"";
            }
            catch (Exception e)
            {
                result = WebNavigationResult.Failure;
                webViews[webView] = source.Url + " failed: " + e.Message;
            }
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, source.Url, result));
        }

        /// <summary>
        /// The current page as text: its visible labels and numbered controls.
        /// </summary>
        public string Screen() => mainThread.Invoke(() =>
        {
            var text = new StringBuilder("=== " + shell.CurrentState.Location + "\n");
            controls.Clear();
            foreach (var element in shell.CurrentPage.Descendants().Where(e => e is VisualElement v && v.IsVisible && v.Parent is VisualElement parent && parent.IsVisible))
            {
                switch (element)
                {
                    case Label label:
                        text.AppendLine(label.Text);
                        break;
                    case ProgressBar progressBar:
                        text.AppendLine("progress " + progressBar.Progress.ToString("0.##"));
                        break;
                    case ActivityIndicator indicator when indicator.IsRunning:
                        text.AppendLine("(loading)");
                        break;
                    case WebView webView:
                        text.AppendLine("web view: " + webViews[webView]);
                        break;
                    case Button button:
                        controls.Add(button);
                        text.AppendLine("[" + controls.Count + "] button " + (button.Text ?? (button.ImageSource as FileImageSource)?.File) + (button.IsEnabled ? "" : " (disabled)"));
                        break;
                    case Entry entry:
                        controls.Add(entry);
                        text.AppendLine("[" + controls.Count + "] entry: " + entry.Text);
                        break;
                    case DatePicker datePicker:
                        controls.Add(datePicker);
                        text.AppendLine("[" + controls.Count + "] date: " + datePicker.Date.ToString("yyyy-MM-dd"));
                        break;
                }
            }
            return text.ToString();
        });

        /// <summary>
        /// Runs a typed command: tap N, type N TEXT, date N yyyy-MM-dd or refresh; controls are
        /// numbered as the last Screen showed them. Returns what went wrong, or null.
        /// </summary>
        public string Do(string command) => mainThread.Invoke(() =>
        {
            var words = command.Split(' ', 3);
            var control = words.Length > 1 && int.TryParse(words[1], out var number) && number >= 1 && number <= controls.Count ? controls[number - 1] : null;
            switch (words[0])
            {
                case "tap" when control is Button button:
                    if (!button.IsEnabled)
                    {
                        return "button " + words[1] + " is disabled";
                    }
                    button.SendClicked();
                    return null;
                case "type" when control is Entry entry && words.Length == 3:
                    entry.Text = words[2];
                    return null;
                case "date" when control is DatePicker datePicker && words.Length == 3 && DateTime.TryParseExact(words[2], "yyyy-MM-dd", null, DateTimeStyles.None, out var date):
                    datePicker.Date = date;
                    return null;
                case "refresh" when shell.CurrentPage.Descendants().OfType<RefreshView>().FirstOrDefault() is RefreshView refreshView:
                    refreshView.IsRefreshing = true;
                    return null;
                case "":
                    return null;
                default:
                    return "unknown command; use: tap N, type N TEXT, date N yyyy-MM-dd, refresh, quit";
            }
        });

        static void Main(string[] args)
        {
            var phone = new Handset(Console.Out, args);
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var error = phone.Do(line.Trim());
                if (error != null)
                {
                    Console.WriteLine(error);
                }
                System.Threading.Thread.Sleep(300);
                Console.Write(phone.Screen());
            }
            // Quitting ends the app's threads too, the connection polling among them.
            Environment.Exit(0);
        }
    }
}
