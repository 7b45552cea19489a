/*
 * Shows the greenhouses of one grower in a list and opens the pages for editing one or adding a
 * new one. OnAppearing rebuilds the grower, producer and list from JSON held in
 * Application.Current.Properties, so anything changed on the pushed pages shows up when this page
 * reappears. The shared click flag lets only one navigation start at a time. It is reset in
 * OnAppearing, or right away when the tap fails.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvernaderosVista : ContentPage {
        private GrowerAbejorros growerabejorrosactual = new GrowerAbejorros();
        private Productor productor = new Productor();
        /// <summary>
        /// Set on the first tap so repeated taps are ignored. It stays true after a successful push
        /// and is cleared again in OnAppearing.
        /// </summary>
        private bool click = false;

        public InvernaderosVista() {
            InitializeComponent();
        }

        public InvernaderosVista(GrowerAbejorros growerabejorros) {
            InitializeComponent();
            // On Android the add action lives in a toolbar item. So the in-page stacknuevo block
            // is removed, and the grid's last row is dropped when there are exactly two rows.
            // Other platforms keep the XAML toolbar items and stacknuevo.
            ToolbarItems.Clear();
            if (Device.RuntimePlatform == "Android") {
                var toolbarItem = new ToolbarItem {
                    Text = "Agregar Invernadero",
                    Icon = "add.png"
                };

                toolbarItem.Clicked += Toolbar_Clicked;

                ToolbarItems.Add(toolbarItem);
                gridsillo.Children.Remove(stacknuevo);
                if (gridsillo.RowDefinitions.Count == 2) {
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
                }
            }


            // This value is replaced by the stored "GROWER" entry in OnAppearing.
            growerabejorrosactual = growerabejorros;
            Title = "Invernaderos " + growerabejorros.Nombre;
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            click = false;
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());

            var growers = JsonConvert.DeserializeObject<System.Collections.Generic.List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());

            growerabejorrosactual = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            // Prefers the matching entry (same Id) from the "GROWERS" list, which carries the
            // Invernaderos. If no Id matches, the deserialized "GROWER" is kept.
            for (int i = 0; i < growers.Count; i++) {
                if (growers[i].Id == growerabejorrosactual.Id) {
                    growerabejorrosactual = growers[i];
                    break;
                }
            }

            // When Invernaderos is null, neither visibility is changed and ItemsSource becomes
            // null.
            if (growerabejorrosactual.Invernaderos != null) {
                if (growerabejorrosactual.Invernaderos.Count > 0) {
                    lbl_nohayinfo.IsVisible = false;
                    ListInvernaderos.IsVisible = true;
                }
                else {
                    lbl_nohayinfo.IsVisible = true;
                }
            }

            ListInvernaderos.ItemsSource = growerabejorrosactual.Invernaderos;
        }

        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (!click) {
                click = !click;
                ((ListView)sender).SelectedItem = null;
                if (e.SelectedItem is Invernadero invernadero) {

                    if (await Conexion.CheckInternetConnection()) {
                        // On success click stays true, which blocks further taps until OnAppearing
                        // runs again.
                        await Navigation.PushAsync(new EditarInvernadero(invernadero, growerabejorrosactual.Id, productor.Id));
                    }
                    else {
                        await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
                        click = !click;
                    }
                }
                else {
                    click = !click;
                }

            }
        }

        private async void AddInvernadero_Tapped(object sender, EventArgs e) {
            if (!click) {
                click = !click;

                if (await Conexion.CheckInternetConnection()) {
                    // The third argument is passed unchanged to AgregarInvernadero.
                    await Navigation.PushModalAsync(new NavigationPage(new AgregarInvernadero(growerabejorrosactual.Id, productor.Id, "VieneDeInvernaderoInfo")));
                }
                else {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
                    click = !click;
                }
            }
        }

        private async void Productos_Tapped(object sender, EventArgs e) {
            // This handler, like Toolbar_Clicked2, does not check the click flag or the
            // connection.
            await Navigation.PushAsync(new ProductosPG());
        }

        private async void Toolbar_Clicked(object sender, EventArgs e) {
            if (!click) {
                click = !click;
                if (await Conexion.CheckInternetConnection()) {
                    await Navigation.PushModalAsync(new NavigationPage(new AgregarInvernadero(growerabejorrosactual.Id, productor.Id, "VieneDeInvernaderoInfo")));
                }
                else {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
                    click = !click;
                }
            }
        }

        private async void Toolbar_Clicked2(object sender, EventArgs e) {
            await Navigation.PushAsync(new ProductosPG());
        }
    }
}
