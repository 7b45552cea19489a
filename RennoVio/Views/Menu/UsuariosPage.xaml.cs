/*
 * Lists the users held by the productor stored as JSON in application properties, and opens
 * AgregarUsuarioPG to edit a tapped user or to create a new one. Both handlers check connectivity,
 * then write the "UsuarioNuevo" and "USUARIO" properties before navigating. A shared click flag
 * ignores further taps until the page appears again.
 */
using System;
using System.Collections.Generic;
using RennoVio.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsuariosPage : ContentPage
    {
        /// <summary>
        /// Set by the first tap so later taps are ignored; cleared in OnAppearing or after an
        /// offline alert.
        /// </summary>
        private bool click;
        private Productor productor = new Productor();

        public UsuariosPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    adduser.Icon = (FileImageSource)"add.png";
                    break;
                case Device.iOS:
                    adduser.Icon = (FileImageSource)"newC.png";
                    break;
            }

            // Requires the "Productor" key to exist; the dictionary indexer throws when it is
            // missing.
            productor = JsonConvert.DeserializeObject<Productor>(Application.Current.Properties["Productor"].ToString());

            if (productor.Usuarios != null)
            {
                lbl_nohayinfo.IsVisible = false;
                ListaUsuarios.IsVisible = true;
                ListaUsuarios.ItemsSource = productor.Usuarios;
            }
            // Re-enables taps when the user comes back from AgregarUsuarioPG.
            click = false;
        }

        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!click)
            {
                click = !click;
                ((ListView)sender).SelectedItem = null;
                // Clearing the selection re-raises this event with a null item; the click flag
                // makes that call do nothing.
                if (!(e.SelectedItem is Productor p)) return;
                if (await Conexion.CheckInternetConnection())
                {
                    Application.Current.Properties["UsuarioNuevo"] = false;
                    Application.Current.Properties["USUARIO"] = JsonConvert.SerializeObject(p);
                    Application.Current.SavePropertiesAsync();
                    Navigation.PushAsync(new AgregarUsuarioPG(p));
                }
                else
                {
                    DisplayAlert("Sin Conexión", "Inténtalo más tarde.", "Aceptar");
                    // Cleared so the user can tap again once the alert is dismissed.
                    click = !click;
                }
            }
        }

        private async void AgregarUsuario_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                if (await Conexion.CheckInternetConnection())
                {
                    var list = new List<int>();
                    Application.Current.Properties["UsuarioNuevo"] = true;
                    // A new user starts with an empty grower-id list, stored as "[]".
                    Application.Current.Properties["IdGrowers"] = JsonConvert.SerializeObject(list);
                    Application.Current.Properties["USUARIO"] = "";
                    await Application.Current.SavePropertiesAsync();

                    await Navigation.PushAsync(new AgregarUsuarioPG());
                }
                else
                {
                    await DisplayAlert("Sin Conexión", "Inténtalo más tarde.", "Aceptar");
                    // Cleared so the user can retry once back online.
                    click = !click;
                }
            }
        }
    }
}
