/*
 * Keeps the URL for the home web view, a loading flag and a refresh command. The URL is read from
 * the lm_url preference at construction and read again whenever EditSourceViewModel sends
 * URLUpdated. The navigation commands set and clear the loading flag.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LineMinderPhoneApp.ViewModels
{
    /// <summary>
    /// View model for the home tab: the device's web page at the stored URL.
    /// </summary>
    public class MainPageViewModel : MenuPageViewModel
    {
        private string sourceWebView;
        private bool activityWebView;
        private bool isRefreshing;

        public MainPageViewModel()
        {
            // The default must match the one in EditSourceViewModel's getter, so both pages show
            // the same URL before any value is stored.
            SourceWebView = Preferences.Get("lm_url", "http://192.168.0.10");
            NavigatingCommand = new Command(() => ActivityWebView = true);
            NavigatedCommand = new Command(() => ActivityWebView = false);
            // The command gets the WebView itself as its parameter. It clears IsRefreshing
            // straight after asking for the reload, so the pull spinner stops at once, while
            // ActivityWebView tracks the load itself.
            RefreshCommand = new Command<WebView>(webView =>
            {
                webView.Reload();
                IsRefreshing = false;
            });

            // This instance is the subscriber. The preference is read again here because the
            // message carries no URL.
            MessagingCenter.Subscribe<EditSourceViewModel>(this, "URLUpdated", (sender) =>
            {
                SourceWebView = Preferences.Get("lm_url", "http://192.168.0.10");
            });
        }

        public Command NavigatingCommand { get; }
        public Command NavigatedCommand { get; }
        public Command RefreshCommand { get; }

        public string SourceWebView {
            get => sourceWebView;
            set => SetProperty(ref sourceWebView, value);
        }

        public bool ActivityWebView {
            get => activityWebView;
            set => SetProperty(ref activityWebView, value);
        }

        public bool IsRefreshing {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }
    }
}
