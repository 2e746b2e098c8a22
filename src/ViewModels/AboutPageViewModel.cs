using Xamarin.Essentials;

namespace LineMinderPhoneApp.ViewModels
{
    /// <summary>
    /// View model for the about tab.
    /// </summary>
    public class AboutPageViewModel : MenuPageViewModel
    {
        public string AppVersion => "Version " + AppInfo.VersionString;
    }
}
