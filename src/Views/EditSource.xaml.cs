/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML that is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Behaviors;
using LineMinderPhoneApp;
using LineMinderPhoneApp.ViewModels;

namespace LineMinderPhoneApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditSource : ContentPage
	{
		public EditSource()
		{
			// Builds the controls declared in the XAML; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
