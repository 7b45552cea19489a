/*
 * Shows a searchable list of products read from JSON cached in the application properties, and
 * lets the user open a product's detail page or refresh the list from the network. OnAppearing
 * deserializes the cache and switches between the list and the empty-state label. The search bar
 * handlers pass the text to FilterNames, which swaps the list's ItemsSource for a filtered
 * sequence over the in-memory list. The refresh handler replaces that list and writes it back to
 * the cache. The click flag, set on tap and cleared in OnAppearing, keeps repeated taps from
 * pushing more than one detail page.
 */
using RennoVio.Models;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Productos : ContentPage
    {
        /// <summary>
        /// In-memory copy of the products; FilterNames and the refresh handler both read or replace
        /// it.
        /// </summary>
        List<ProductosModel> productoslista;
        ToolbarItem verinternetitem;
        ToolbarItem quitarfiltroitem;
        /// <summary>
        /// True once a tap has started navigation, until the page appears again.
        /// </summary>
        bool click;

        public Productos()
        {
            productoslista = new List<ProductosModel>();

            verinternetitem = new ToolbarItem
            {
                Text = "Quitar filtro",
                Icon = "update.png"
            };
            quitarfiltroitem = new ToolbarItem
            {
                Text = "Verificar conexión",
                Icon = "close.png"
            };

            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Atrás");
        }

        /// <summary>
        /// Reloads the list from the cached JSON in Application.Current.Properties on every
        /// appearance; the refresh stores what it fetched there, so a refreshed list is kept on
        /// return. Indexing throws if the "ProductosCompatibles" key is absent.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            productoslista = JsonConvert.DeserializeObject<List<ProductosModel>>
                    (Application.Current.Properties["ProductosCompatibles"].ToString());
           
            // The null-conditional check sends a null result (for example, cached "null") to the
            // empty-state branch instead of throwing.
            if (productoslista?.Count > 0)
            {
                ListaProductos.IsVisible = true;
                lbl_nohayinfo.IsVisible = false;
                ListaProductos.ItemsSource = productoslista;
            }
            else
            {
                ListaProductos.IsVisible = false;
                lbl_nohayinfo.IsVisible = true;
            }
            // Re-enables taps after returning from a detail page.
            click = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Both items are removed and the visibility reset, so the page comes back in its
            // list-visible state.
            ToolbarItems.Remove(quitarfiltroitem);
            ToolbarItems.Remove(verinternetitem);
            ListaProductos.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }

        public void FilterNames(string filter)
        {
            ListaProductos.BeginRefresh();

            // An empty or whitespace filter restores the full list.
            if (string.IsNullOrWhiteSpace(filter))
            {
                ListaProductos.ItemsSource = productoslista;
            }
            else
            {
                // Matching is case-insensitive on both sides: filter "ABC" becomes "abc" and
                // matches a commercial name or active ingredient containing "abc". A null list
                // leaves ItemsSource null.
                ListaProductos.ItemsSource =
                this.productoslista?.Where
                (
                    productoslista => productoslista.NombreComercial.ToLower().Contains
                    (
                        filter.ToLower()) || productoslista.IngredienteActivo.ToLower().Contains(filter.ToLower())
                );
            }

            ListaProductos.EndRefresh();
        }
        
        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            FilterNames(barraBuscar.Text);
            ListaProductos.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }

        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter runs on the loaded list, so searching works offline too.
            FilterNames(barraBuscar.Text);
            ListaProductos.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            // Only the first tap navigates; later taps are ignored until OnAppearing clears the
            // flag.
            if (!click)
            {
                click = !click;
                ProductosModel productos = (ProductosModel)e.Item;
                await Navigation.PushAsync(new DetalleProducto(productos));
            }
        }

        async void Clicked_VerInternet(object sender, EventArgs e)
        {
            var detectarinternet = await Conexion.CheckInternetConnection();

            if (detectarinternet == true)
            {
                ListaProductos.IsVisible = true;
                lbl_nohayinfo.IsVisible = false;

                // The loading dialog is disposed, and so closed, as soon as the fetch returns.
                using (UserDialogs.Instance.Loading("Actualizando"))
                {
                    productoslista = await Conexion.GetProductos();
                }
                // Only a non-null result is written to the cache and saved, so a failed fetch
                // leaves the stored list as it was.
                if (productoslista != null)
                {
                    Application.Current.Properties["ProductosCompatibles"] = JsonConvert.SerializeObject(productoslista);
                    await Application.Current.SavePropertiesAsync();
                }

                ListaProductos.ItemsSource = productoslista;
                // Clearing the text raises TextChanged, which runs FilterNames with an empty
                // filter and shows the whole new list.
                barraBuscar.Text = "";
                barraBuscar.Focus();
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
            }
        }
    }
}
