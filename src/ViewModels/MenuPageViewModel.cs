/*
 * Base for every side-menu page. Four commands navigate by absolute Shell routes. Connection
 * status arrives in two ways: from Connectivity's ConnectionStatus messages, and by reading
 * Connectivity.Instance.CanReach when a page appears. Both paths go through UpdateEnabledControls,
 * which sets NotConnected and switches the home and download icons between their enabled and
 * disabled file names.
 */
using MvvmHelpers;
using Xamarin.Forms;

namespace LineMinderPhoneApp.ViewModels
{
    /// <summary>
    /// What every page with the side menu binds: the four navigation commands and the connection
    /// status that enables the home and download buttons, as ShareLmFilesViewModel does it.
    /// </summary>
    public class MenuPageViewModel : BaseViewModel
    {
        private bool notConnected;
        private string homeImage;
        private string downloadImage;

        public MenuPageViewModel()
        {
            HomeCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/home"));
            EditSourceCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/edit"));
            ShareLmFilesCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/share"));
            AboutPageCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/about"));
            // Until the first status arrives, both icons show as disabled while NotConnected is
            // still false.
            DownloadImage = "file_downloaddisabled.png";
            HomeImage = "mainmenuiconhomedisabled.png";
            // A page created after the last ConnectionStatus message would keep the disabled icons
            // until the next message; reading CanReach when the page appears fixes that.
            PageAppearingCommand = new Command(() => UpdateEnabledControls(Connectivity.Instance.CanReach));

            // Each view model instance subscribes with itself, so every page that exists updates
            // on each status change.
            MessagingCenter.Subscribe<Connectivity, bool>(this, "ConnectionStatus", (sender, connected) =>
            {
                UpdateEnabledControls(connected);
            });
        }

        public Command HomeCommand { get; }
        public Command EditSourceCommand { get; }
        public Command ShareLmFilesCommand { get; }
        public Command AboutPageCommand { get; }
        public Command PageAppearingCommand { get; }

        public bool NotConnected {
            get => notConnected;
            set => SetProperty(ref notConnected, value);
        }

        public string HomeImage {
            get => homeImage;
            set => SetProperty(ref homeImage, value);
        }

        public string DownloadImage {
            get => downloadImage;
            set => SetProperty(ref downloadImage, value);
        }

        /// <summary>
        /// For example, connected = false gives NotConnected true, file_downloaddisabled.png and
        /// mainmenuiconhomedisabled.png.
        /// </summary>
        private void UpdateEnabledControls(bool connected)
        {
            NotConnected = !connected;
            DownloadImage = connected ? "file_download.png" : "file_downloaddisabled.png";
            HomeImage = connected ? "mainmenuiconhome.png" : "mainmenuiconhomedisabled.png";
        }
    }
}
