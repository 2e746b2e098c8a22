namespace LineMinderPhoneApp.Views {
    [global::System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class MainPage : global::Xamarin.Forms.ContentPage {
        public MainPage() {
            // Builds the XAML page and its view model; lmWebView is null until then.
            InitializeComponent();
        }
    }
}
