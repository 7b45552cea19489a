/*
 * Shows the email addresses of the currently selected grower and opens AgregarCorreo to add a new
 * one. Each time the page appears, OnAppearing rebuilds the grower list and the selected grower
 * from JSON held in Application.Current.Properties, finds that grower by Id and binds its Emails
 * list. On Android, adding is offered from the toolbar. Elsewhere it is offered by a tappable area
 * in the page. Both paths check the internet connection before navigating.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using RennoVio.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CorreosPG : ContentPage
    {
        /// <summary>
        /// Both fields are replaced with freshly deserialized objects on every OnAppearing.
        /// </summary>
        GrowerAbejorros agricultor = new GrowerAbejorros();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();

        public CorreosPG()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The toolbar item is added again on each appearance, so clearing first stops
            // duplicates from piling up.
            this.ToolbarItems.Clear();
            if (Device.RuntimePlatform == "Android")
            {
                ToolbarItem itembot = new ToolbarItem() { Text = "Agregar Destinatario", Icon = (FileImageSource)ImageSource.FromFile("add.png") };
                itembot.Clicked += Toolbar_Clicked;
                this.ToolbarItems.Add(itembot);

                gridsillo.Children.Remove(stacknuevo);
                // The guard means only the second of two rows is dropped, so later appearances
                // leave the grid alone.
                if (gridsillo.RowDefinitions.Count == 2)
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
            }

            // Rereading the stored JSON each time picks up any values stored while the page was
            // hidden.
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            int indice;
            // Deserialized objects are separate instances, so the grower is matched by Id rather
            // than by reference.
            indice = agricultores.FindIndex(X => X.Id == agricultor.Id);
            if (agricultores[indice].Emails == null)
            {
                agricultores[indice].Emails = new List<Email>();
            }

            // With no emails, the list and the empty-state label keep whatever visibility the XAML
            // gives them.
            if (agricultores[indice].Emails.Count > 0)
            {
                ListCorreos.IsVisible = true;
                lbl_nohayinfo.IsVisible = false;
            }

            ListCorreos.ItemsSource = agricultores[indice].Emails;
        }

        async void Handle_Tapped(object sender, EventArgs e)
        {
            // Without a connection, only an alert is shown and no navigation happens.
            if (await Conexion.CheckInternetConnection())
            {
                await Navigation.PushAsync(new AgregarCorreo());
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
            }
        }

        /// <summary>
        /// Clearing the selection lets the same row raise ItemSelected again.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; //desmarca el item
        }

        async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (await Conexion.CheckInternetConnection())
            {
                await Navigation.PushAsync(new AgregarCorreo());
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
            }
        }
    }
}
