/*
 * Each time the page appears, it rebuilds the producer and the grower list from JSON kept in the
 * application properties and binds the growers to the list. When there is no connection, every
 * grower's image URL is blanked first. Tapping a grower opens the greenhouse view for that grower,
 * and the add button opens the add page only when online.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Models;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace RennoVio.Views.Menu
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class Agricultores : ContentPage
    {
        Productor productor = new Productor();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        public Agricultores()
        {
            InitializeComponent ();
        }
        protected override async void OnAppearing ()
        {
            base.OnAppearing ();
            // Both property keys must already be stored, or the indexer throws before anything is
            // bound.
            productor = Productor.FromJson ( Application.Current.Properties [ "Productor" ].ToString ( ) );
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>> ( Application.Current.Properties [ "GROWERS" ].ToString ( ) );

            // Offline, each UrlImg is set to empty, so the list binds no image address.
            if(!await Conexion.CheckInternetConnection ( ))
            {
                for ( int i = 0 ; i < agricultores.Count ; i++ )
                    agricultores [ i ].UrlImg = "";
            }

            ListProductoras.ItemsSource = agricultores;
        }
        async void Handle_ItemSelected ( object sender, Xamarin.Forms.SelectedItemChangedEventArgs e )
        {
            (sender as ListView).SelectedItem = null;
            var seleccionado = e.SelectedItem as GrowerAbejorros;
            if ( seleccionado != null )
            {
                await Navigation.PushAsync ( new InvernaderosVista ( seleccionado ) );
            }
        }
        async void Handle_Clicked ( object sender, System.EventArgs e )
        {
            if ( await Conexion.CheckInternetConnection ( ) )
                await Navigation.PushModalAsync ( new NavigationPage ( new AgregarAgricultor ( ) ) );
            else
                await DisplayAlert ( "Advertencia" , "No tienes conexión a internet." , "Aceptar" );
        }
    }
}
