/*
 * Builds the app's one Shell: a tab bar holding one tab whose four ShellContents each create their
 * page from a type, so the absolute routes //tabbar/tab/home, edit, share and about reach each
 * page. Connection polling begins only when the app starts.
 */
using System;
using LineMinderPhoneApp.Views;
using Xamarin.Forms;

namespace LineMinderPhoneApp
{
    /// <summary>
    /// The application: a Shell whose routes //tabbar/tab/home, edit, share and about are the side
    /// menu's four pages; the connection polling starts with the app.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new Shell
            {
                Items =
                {
                    new TabBar
                    {
                        // This route and the tab's route below make up the "//tabbar/tab/..."
                        // paths that MenuPageViewModel navigates to, so renaming either one breaks
                        // every side-menu button.
                        Route = "tabbar",
                        Items =
                        {
                            new Tab
                            {
                                Route = "tab",
                                Items =
                                {
                                    Content("home", typeof(MainPage)),
                                    Content("edit", typeof(EditSource)),
                                    Content("share", typeof(ShareLmFiles)),
                                    Content("about", typeof(AboutPage)),
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The DataTemplate builds the page only when the Shell first shows that content, not when
        /// the app is constructed.
        /// </summary>
        static ShellContent Content(string route, Type page) => new ShellContent { Route = route, ContentTemplate = new DataTemplate(page) };

        protected override void OnStart()
        {
            // Pages built after this point call Connectivity.Instance.CanReach when they appear,
            // so they catch up on any status they missed.
            Connectivity.Instance.StartChecking();
        }
    }
}
