/*
 * Shows the product catalog, searches it by name and opens the new-product page. Each time the
 * page appears, it reads the catalog as JSON text from the app's stored properties and keeps it as
 * the full list. It then shows either the list or an empty-message label, depending on whether any
 * products came back. Search events rebuild the list's source from that full list, and on Android
 * a toolbar item replaces the in-page add option.
 */
using RennoVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductosPG : ContentPage
    {
        /// <summary>
        /// Full unfiltered catalog; every search filters from this list, never from the shown
        /// results.
        /// </summary>
        List<ProductosInvernaderoModel> productoslista = new List<ProductosInvernaderoModel>();
        public ProductosPG()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ListaProductos.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The Properties indexer throws if the Catalogo key was never stored.
            productoslista = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProductosInvernaderoModel>>(Application.Current.Properties["Catalogo"].ToString());
            // A null result, such as from JSON "null", and an empty list both take the
            // empty-message branch.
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

            // Agrega la opcion de agregar product para Android
            ToolbarItems.Clear();
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {

                ToolbarItem toolBarProducto = new ToolbarItem
                {
                    Text = "Nuevo Producto",
                    Icon = (FileImageSource) "add.png"
                };
                toolBarProducto.Clicked += BtnNuevoProducto_Clicked;
                ToolbarItems.Add(toolBarProducto);

                //Oculta la otra opcion para agregar products
                stacknuevo.IsVisible = false;
            }
        }

        // Agrega un product de Android
        void BtnNuevoProducto_Clicked(object sender, EventArgs e)
        {
            mostrarNuevoProducto();
        }

        void mostrarNuevoProducto()
        {
            Navigation.PushAsync(new NuevoProducto());
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var listview = (ListView)sender;
            // Clearing the selection lets the same row be tapped again and removes its highlight.
            listview.SelectedItem = null;
        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            FilterNames(barraBuscar.Text);
            // The list is shown even when the filter matches nothing, so the empty-message label
            // stays hidden during searches.
            ListaProductos.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }

        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            FilterNames(barraBuscar.Text);
            ListaProductos.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }

        public void FilterNames(string filter)
        {
            ListaProductos.BeginRefresh();
            if (string.IsNullOrWhiteSpace(filter))
                ListaProductos.ItemsSource = this.productoslista;
            else
                ListaProductos.ItemsSource = this.productoslista?.Where (productoslista => productoslista.Nombre.ToLower().Contains(filter.ToLower()));
            ListaProductos.EndRefresh();
        }

        void nuevoProducto_Tapped(object sender, EventArgs e) 
        {
            mostrarNuevoProducto();
        }
    }
}
