/*
 * Chooses the app's first page by platform and sets global JSON defaults before any page is built.
 * Android always opens a splash view inside a plain navigation page. iOS reads a stored login flag
 * and opens either the menu page or the login page, each wrapped by Page with platform bar colors.
 * On any other platform the constructor sets no main page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Views;

namespace RennoVio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Payloads travel in HTTP headers, which take ASCII only.
            Newtonsoft.Json.JsonConvert.DefaultSettings = () => new Newtonsoft.Json.JsonSerializerSettings { StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeNonAscii };
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    MainPage = new NavigationPage(new SplashView());
                    break;
                case Device.iOS:
                    // A missing key or a null value both count as logged out; the cast on the
                    // stored value expects a bool.
                    bool isLoggedIn =false;

                    if (Application.Current.Properties.ContainsKey("IsLoggedIn") && Application.Current.Properties["IsLoggedIn"] != null)
                    {
                        isLoggedIn = (bool)Application.Current.Properties["IsLoggedIn"];
                    }
                    else
                    {
                        isLoggedIn = false;
                    }


                    if (isLoggedIn)
                    {
                        Application.Current.MainPage = Page(new Views.MenuPG());
                    }
                    else
                    {
                        Application.Current.MainPage = Page(new LoginPage());
                    }

                    break;
            }
        }

        /// <summary>
        /// Wraps the given page in a navigation page whose bar is green with white text on Android,
        /// and white with black text on iOS and every other platform.
        /// </summary>
        Page Page(Page page)
        {
            Color Back;
            Color Letter;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    Back = Color.FromHex("#71b830");
                    Letter = Color.White;
                    break;

                case Device.iOS:
                    Back = Color.White;
                    Letter = Color.Black;
                    break;

                default:
                    Back = Color.White;
                    Letter = Color.Black;
                    break;
            }

            return new NavigationPage(page)
            {
                BarBackgroundColor = Back,
                BarTextColor = Letter
            };
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
