/*
 * Shows a caller-supplied list of greenhouses. The list is bound to the list view each time the
 * page appears, tapped rows are deselected at once, and the button handler closes the page as a
 * modal.
 */
using RennoVio.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvernaderosAgregadosPG : ContentPage
    {
        List<Invernadero> Invernaderos = new List<Invernadero>(); 
        public InvernaderosAgregadosPG(List<Invernadero> invernaderos)
        {
            InitializeComponent();
            Invernaderos = invernaderos;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            listinvernaderos.ItemsSource = Invernaderos;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void Handle_Clicked_1(object sender, EventArgs e)
        {
            // Assumes this page was shown with PushModalAsync.
            Navigation.PopModalAsync();
        }
    }
}
