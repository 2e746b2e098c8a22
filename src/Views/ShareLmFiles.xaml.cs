/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds the controls declared in its
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LineMinderPhoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareLmFiles : ContentPage
    {
        public ShareLmFiles()
        {
            InitializeComponent();
        }
    }
}
