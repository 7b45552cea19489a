/*
 * Runs the login screen, which clears the stored session whenever it appears, checks the PIN,
 * password and internet connection, and then calls Conexion.Login. A successful login stores the
 * user, marks the first grower in the stored GROWERS JSON as selected, saves the properties and
 * replaces the app's main page with a navigation page around MenuPG. The click flag makes taps
 * that arrive while an attempt is starting do nothing.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using RennoVio.Interfaces;
using RennoVio.Views;
using RennoVio.Models;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;


namespace RennoVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// True while Handle_Clicked is handling a tap. OnAppearing and every branch of
        /// Handle_Clicked set it back to false.
        /// </summary>
        bool click;

        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Setting Text here raises TextChanged again, so long input is cut one character per
            // pass until it is 10 long. For example, pasting 12 characters gives 11 and then 10.
            PinTxt.TextChanged += (sender, args) =>
            {
                string text = PinTxt.Text;
                if (text.Length > 10)
                {
                    text = text.Remove(text.Length - 1);
                    PinTxt.Text = text;
                }
            };

            if (Device.RuntimePlatform == "iOS")
            {
                stackAnim.Margin = new Thickness(0, 60, 0, 0);
                animation.Scale = 350;
            }
            else
            {
                stackAnim.Margin = new Thickness(0);
                animation.Scale = 2;
            }

            // The version string comes from the platform implementation of IAppVersion.
            lblVersion.Text = "Versión: " + DependencyService.Get<IAppVersion>().GetVersion();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Arriving at this page logs out. The session keys are reset and saved, so a later
            // launch does not find a logged-in user.
            Application.Current.Properties["ObjetoSync"] = null;
            Application.Current.Properties["User"] = null;
            Application.Current.Properties["IsLoggedIn"] = false;
            Application.Current.Properties["GROWERS"] = "";
            Application.Current.Properties["Productor"] = "";
            Application.Current.Properties["HistorialPolinizaciones"] = "";
            Application.Current.Properties["IntroduccionesSync"] = null;

            await Application.Current.SavePropertiesAsync();
            // Lets the button work again each time the page is shown.
            click = false;
        }


        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (!click)
            {
                // The flag is set and the button hidden before any await, so a second tap during
                // the awaits below is ignored.
                click = !click;
                btnLogin.IsVisible = false;
                string pin = PinTxt.Text;
                string pass = PasswordTxt.Text;

                if (!String.IsNullOrEmpty(pin))
                {
                    if (!String.IsNullOrEmpty(pass))
                    {
                        // IniciarSesion is async void and is not awaited. The flag reset below
                        // therefore runs as soon as the call starts, and the button stays hidden
                        // until IniciarSesion shows it again after a failed login.
                        if (await Conexion.CheckInternetConnection())
                            IniciarSesion(pin, pass);
                        else
                        {
                            btnLogin.IsVisible = true;
                            await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                        }
                        click = !click;
                    }

                    else
                    {
                        btnLogin.IsVisible = true;
                        await DisplayAlert("Aviso", "Ingresa tu contraseña", "OK");
                        click = !click;
                    }
                }

                else
                {
                    btnLogin.IsVisible = true;
                    await DisplayAlert("Aviso", "Ingresa tu PIN", "OK");
                    click = !click;
                }
            }
        }

        private async void IniciarSesion(string pin, string pass)
        {
            animation.IsVisible = true;
            animation.Play();
            animation.Loop = true;

            // The animation keeps playing on success, because the whole page is replaced.
            if (await Conexion.Login(pin, pass))
            {
                Application.Current.Properties["User"] = pin;
                Application.Current.Properties["IsLoggedIn"] = true;
                // Reads GROWERS, which OnAppearing set to an empty string. The code needs a
                // non-empty JSON list there by this point, because list[0] is used.
                SelectGrower();
                await Application.Current.SavePropertiesAsync();
                Application.Current.MainPage = Page();
            }
            else
            {
                animation.IsVisible = false;
                btnLogin.IsVisible = true;
                await DisplayAlert("Información errónea", "Usuario o contraseña incorrectos", "Ok");
            }
        }

        /// <summary>
        /// Builds the root page after login. Android gets a green bar with white text, and every
        /// other platform a white bar with black text.
        /// </summary>
        Page Page()
        {
            Color colorNavBar;
            Color colorTextNavBar;

            switch (Device.RuntimePlatform)
            {
                case ("Android"):
                    colorNavBar = Color.FromHex("#71b830");
                    colorTextNavBar = Color.White;
                    break;
                case ("iOS"):
                    colorNavBar = Color.White;
                    colorTextNavBar = Color.Black;
                    break;
                default:
                    colorNavBar = Color.White;
                    colorTextNavBar = Color.Black;
                    break;
            }

            return new NavigationPage(new MenuPG())
            {
                BarBackgroundColor = colorNavBar,
                BarTextColor = colorTextNavBar
            };
        }

        private void SelectGrower()
        {
            List<GrowerAbejorros> list = new List<GrowerAbejorros>();
            list = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());

            foreach (var grower in list)
            {
                // Only the first element becomes selected. For example, three growers end up as
                // true, false, false.
                if (grower != list[0])
                {
                    grower.Seleccionado = false;
                }
                else
                {
                    grower.Seleccionado = true;
                }
            }
            Application.Current.Properties["GROWERS"] = JsonConvert.SerializeObject(list);
            // GROWER holds the selected grower, the first in the list, on its own.
            Application.Current.Properties["GROWER"] = JsonConvert.SerializeObject(list[0]);
            // This save is not awaited. IniciarSesion saves the properties again right after this
            // method returns.
            Application.Current.SavePropertiesAsync();
        }

    }


}
