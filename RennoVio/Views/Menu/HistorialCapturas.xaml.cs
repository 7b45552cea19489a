/*
 * Shows stored pollination history records, newest first, reading them as a JSON list from the
 * application's Properties dictionary each time the page appears. The deserialized list kept in
 * historialistobject backs the ListView, and search bar events filter it into a new sequence
 * without changing it. Selecting or tapping a row clears the selection and pushes a
 * DetalleHistorial page for that record. Other taps open an InfoHistorial popup or a
 * SolicitudMuestreo page.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RennoVio.Views.Menu
{
    public partial class HistorialCapturas : ContentPage
    {
        /// <summary>
        /// Full, unfiltered history that FilterNames falls back to when the search text is blank.
        /// </summary>
        List<HistorialPolinizacion> historialistobject = new List<HistorialPolinizacion>();

        public HistorialCapturas()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The key must already exist in Properties. A null, empty or "[]" value means no
            // records, so the empty-state label is shown instead of the list.
            if(Application.Current.Properties["HistorialPolinizaciones"] == null || Application.Current.Properties["HistorialPolinizaciones"].ToString() == "" || Application.Current.Properties["HistorialPolinizaciones"].ToString() == "[]")
            {
                HistorialList.IsVisible = false;
                lbl_nohayinfo.IsVisible = true;
                
            }
            else
            {
                historialistobject = JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());
                // Comparing b to a gives descending order, so the record with the latest
                // Fecha_Creacion comes first.
                historialistobject.Sort((a,b) => b.Fecha_Creacion.CompareTo(a.Fecha_Creacion));
                HistorialList.ItemsSource = historialistobject;
                HistorialList.IsVisible = true;
                lbl_nohayinfo.IsVisible = false;
            }
            
        }

        #region LISTVIEW
        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = sender as ListView;
            // Clearing the selection raises ItemSelected again with a null item, which the null
            // check below ignores.
            item.SelectedItem = null;
            var itemseleccionado = e.SelectedItem as HistorialPolinizacion;
            if (itemseleccionado != null)
            {
                await Navigation.PushAsync(new DetalleHistorial(itemseleccionado));
            }
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            var itemSeleccionado = (HistorialPolinizacion)e.Item;
            var item = sender as ListView;
            item.SelectedItem = null;
            await Navigation.PushAsync(new DetalleHistorial(itemSeleccionado));
        }
        #endregion
        #region SEARCHBAR

        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            FilterNames(this.barraBuscar.Text);
        }


        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterNames(this.barraBuscar.Text);


        }

        /// <summary>
        /// Called on every keystroke and on search submit. It swaps ItemsSource between
        /// BeginRefresh and EndRefresh.
        /// </summary>
        public void FilterNames(string filter)
        {
            HistorialList.BeginRefresh();

            if (string.IsNullOrWhiteSpace(filter))
            {
                HistorialList.ItemsSource = historialistobject;
            }
            else
            {
                // A record matches if any listed field contains the text; Contains here is
                // case-sensitive, so "abc" does not match "ABC". Matches are re-sorted newest
                // first.
                HistorialList.ItemsSource = historialistobject
                    .Where(historialistobject => historialistobject.Nombre_Empresa.Contains(filter) || historialistobject.Contacto.Contains(filter) || historialistobject.Telefono.Contains(filter) || historialistobject.Descripcion.Contains(filter) || historialistobject.Producto.Contains(filter) ||
                            historialistobject.Porcentaje.ToString().Contains(filter) || historialistobject.Fecha_Creacion_String.Contains(filter) || historialistobject.TipoPolinizacion.Contains(filter)).OrderByDescending(historialistobject => historialistobject.Fecha_Creacion);
            }
            HistorialList.EndRefresh();
        }


        #endregion

        async void Handle_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new InfoHistorial(), true);
        }



        void Handle_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SolicitudMuestreo());
        }
    }
}
