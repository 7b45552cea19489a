/*
 * Shows one greenhouse's hive introductions, newest first, and opens the NuevaColmena page to edit
 * one or add one. Each time the page appears, OnAppearing reads the grower list and the current
 * grower from JSON strings in Application.Current.Properties and finds this greenhouse in them.
 * The click flag is shared by all three tap handlers, so only one navigation starts until the page
 * appears again.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColmenasPG : ContentPage
    {
        private Invernadero Invernadero = new Invernadero();
        private Models.GrowerAbejorros agricultor = new Models.GrowerAbejorros();
        private List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        /// <summary>
        /// Set by whichever handler navigates first and cleared in OnAppearing, so repeated taps
        /// push NuevaColmena only once.
        /// </summary>
        private bool click;
        public ColmenasPG(Invernadero invernadero)
        {
            InitializeComponent();
            Invernadero = invernadero;
            Title = invernadero.Descripcion;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            // Cleared on every appearance so the Android button is not added again each time the
            // page returns.
            ToolbarItems.Clear();
            if (Device.RuntimePlatform == "Android")
            {
                var btn_nuevo = new ToolbarItem
                {
                    Text = "Nueva Introducción",
                    Icon = "add.png"
                };
                btn_nuevo.Clicked += Toolbar_Clicked;
                ToolbarItems.Add(btn_nuevo);
                // On Android the toolbar button takes the place of the in-page add row; the last
                // row definition is removed only while two remain, so later appearances leave the
                // grid as it is.
                gridsillo.Children.Remove(stacknuevo);
                if (gridsillo.RowDefinitions.Count == 2)
                {
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
                }
            }
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            // Expects the stored grower, and this greenhouse within it, to be present in the list.
            int posAgricultor = agricultores.FindIndex(X => X.Id == agricultor.Id);
            int posInvernadero = agricultores[posAgricultor].Invernaderos.FindIndex(X => X.Id == Invernadero.Id);
            string ncolmenas = "0";
            if (agricultores[posAgricultor].Invernaderos[posInvernadero].Introducciones != null)
            {
                if (agricultores[posAgricultor].Invernaderos[posInvernadero].Introducciones.Count <= 0)
                {
                    lblInfo.IsVisible = true;
                    ListColmenas.IsVisible = false;
                }
                else
                {
                    lblInfo.IsVisible = false;
                    ListColmenas.IsVisible = true;
                    Ordenar(agricultores[posAgricultor].Invernaderos[posInvernadero].Introducciones);
                    ncolmenas = agricultores[posAgricultor].Invernaderos[posInvernadero].NumeroDeColmenas;
                }
            }
            else
            {
                // An empty list takes the place of a missing one, so the Count and ItemsSource
                // calls below have a list to read.
                agricultores[posAgricultor].Invernaderos[posInvernadero].Introducciones = new List<IntroduccionModel>();
                lblInfo.IsVisible = true;
                ListColmenas.IsVisible = false;
            }
            NumeroDeColmenas.Text = "Colmenas: " + ncolmenas;
            if (Device.RuntimePlatform == "Android")
            {
                // The list gets 100 units of height for each introduction, so three introductions
                // request 300.
                ListColmenas.HeightRequest = 100 * agricultores[posAgricultor].Invernaderos[posInvernadero].Introducciones.Count;
            }
            ListColmenas.ItemsSource = agricultores[posAgricultor].Invernaderos[posInvernadero].Introducciones;
        }
        private void Ordenar(List<IntroduccionModel> introducciones)
        {
            // Sorts the list in place, newest first, because b is compared with a.
            introducciones.Sort((a, b) => {
                return b.FechaIntroduccion.CompareTo(a.FechaIntroduccion);
            });
        }
        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!click)
            {
                click = !click;
                ((ListView)sender).SelectedItem = null;
                var colmena = e.SelectedItem as IntroduccionModel;
                if (colmena != null)
                {
                    await Navigation.PushAsync(new NuevaColmena(Invernadero, colmena));
                }
                else
                {
                    // A null item leaves the page where it is, so the flag is reset to allow the
                    // next tap.
                    click = !click;
                }
            }
        }
        private async void NuevaIntroduccion_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // Passing null instead of an introduction asks NuevaColmena for a new entry.
                await Navigation.PushAsync(new NuevaColmena(Invernadero, null));
            }
        }

        private async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                await Navigation.PushAsync(new NuevaColmena(Invernadero, null));
            }
        }
    }
}
