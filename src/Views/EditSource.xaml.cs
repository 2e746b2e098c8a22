using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Behaviors;
using LineMinderPhoneApp;
using LineMinderPhoneApp.ViewModels;

namespace LineMinderPhoneApp.Views
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class EditSource : global::Xamarin.Forms.ContentPage
	{
		public EditSource()
		{
			// Builds the page from XAML, which also creates its EditSourceViewModel binding
			// context.
			InitializeComponent();
		}
	}
}
