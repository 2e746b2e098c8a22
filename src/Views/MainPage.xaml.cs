/*
 * Defines a Xamarin.Forms page that builds itself from its XAML markup.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace LineMinderPhoneApp.Views {
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage {
        public MainPage() {
            InitializeComponent();
        }
    }
}
