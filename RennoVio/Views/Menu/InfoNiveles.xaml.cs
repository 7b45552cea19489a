using System;
using System.Collections.Generic;
using RennoVio.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoNiveles : Rg.Plugins.Popup.Pages.PopupPage
    {
        List<DatosPolinizacion> listadatos = new List<DatosPolinizacion>();

        public InfoNiveles(List<DatosPolinizacion> listadatos)
        {
            // InitializeComponent must run first because it creates the XAML-named ListNiveles
            // control, which would be null on the next lines otherwise.
            InitializeComponent();
            this.listadatos = listadatos;
            // The list shows the caller's own list object, since assignment shares the reference
            // rather than copying it.
            ListNiveles.ItemsSource = listadatos;
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            // Closes this popup with animation; the returned task is not awaited.
            PopupNavigation.Instance.PopAsync(true);
        }

         /// <summary>
         /// Clearing the selection keeps rows from staying highlighted, so a row can be tapped
         /// again.
         /// </summary>
         private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
