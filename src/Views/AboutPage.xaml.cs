/*
 * Defines the about page, whose layout comes entirely from its compiled XAML markup.
 */
using LineMinderPhoneApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace LineMinderPhoneApp.Views
{
    /// <summary>
    /// About page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AboutPage()
        {
            // Builds the controls declared in the XAML, which must happen before any named element
            // is used.
            InitializeComponent();
        }
    }
}
