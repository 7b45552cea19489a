/*
 * Shows the current grower's hive requests and opens the request form for a chosen or new request.
 * Each time the page appears, it reads the grower list and the current grower as JSON from
 * application properties. It then finds that grower's entry by Id, gives it an empty Pedidos list
 * if needed, and binds it to the page. Every navigation to SolicitarColmenaPG first checks for an
 * internet connection.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RennoVio.Views.Menu
{
    public partial class ColmenasSolicitadasPG : ContentPage
    {
        public ColmenasSolicitadasPG()
        {
            InitializeComponent();

            // An empty title shows only the back arrow on pages pushed from here.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing first stops repeated appearances from stacking duplicate toolbar items.
            ToolbarItems.Clear();

            List<GrowerAbejorros> lista;
            int position;

            if (Device.RuntimePlatform == "Android")
            {
                var toolbarItem = new ToolbarItem
                {
                    Text = "Solicitar Colmena",
                    Icon = "add.png"
                };

                toolbarItem.Clicked += Toolbar_Clicked;
                ToolbarItems.Add(toolbarItem);

                // On Android the toolbar item replaces the in-layout add area, so that area and
                // its row are removed. The row count check keeps later appearances from removing
                // the remaining row.
                gridsillo.Children.Remove(stacknuevo);
                if (gridsillo.RowDefinitions.Count == 2)
                {
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
                }
            }

            lista = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            GrowerAbejorros agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            // The current grower must be present in GROWERS; otherwise position is -1 and the
            // indexer below throws.
            position = lista.FindIndex(X => X.Id == agricultor.Id);

            // The label and list visibility change only when there are orders; otherwise the XAML
            // defaults stay.
            if (lista[position].Pedidos != null)
            {
                if (lista[position].Pedidos.Count > 0)
                {
                    lblInfo.IsVisible = false;
                    ListColmenas.IsVisible = true;
                }
            }
            else
            {
                // The empty list exists only on this deserialized copy and is not written back to
                // Properties.
                lista[position].Pedidos = new List<PedidosModel>();
            }

            BindingContext = lista[position];
        }

        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            // Clearing the selection lets the same row be tapped again. It also raises this
            // handler once more with a null item, which the check below skips.
            listView.SelectedItem = null;

            PedidosModel pedido = e.SelectedItem as PedidosModel;

            if (pedido != null)
            {
                if (await Conexion.CheckInternetConnection())
                {
                    await Navigation.PushAsync(new SolicitarColmenaPG(pedido));
                }
                else
                {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                }
            }
        }

        private async void Solicitar_Tapped(object sender, EventArgs e)
        {
            if (await Conexion.CheckInternetConnection())
            {
                // Passing null opens the form for a new request rather than an existing one.
                await Navigation.PushAsync(new SolicitarColmenaPG(null));
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
            }
        }

        private async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (await Conexion.CheckInternetConnection())
            {
                await Navigation.PushAsync(new SolicitarColmenaPG(null));
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
            }
        }
    }
}
