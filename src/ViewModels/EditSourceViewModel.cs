using Xamarin.Essentials;
using Xamarin.Forms;

namespace LineMinderPhoneApp.ViewModels
{
    /// <summary>
    /// View model for the settings tab: the device's URL, stored as preference lm_url.
    /// </summary>
    public class EditSourceViewModel : MenuPageViewModel
    {
        /// <summary>
        /// A new value is stored and announced with URLUpdated, so polling, the home page and the
        /// download page use it.
        /// </summary>
        public string SourceWebView
        {
            get => Preferences.Get("lm_url", "http://192.168.0.10");
            set
            {
                Preferences.Set("lm_url", value);
                OnPropertyChanged();
                MessagingCenter.Send(this, "URLUpdated");
            }
        }
    }
}
