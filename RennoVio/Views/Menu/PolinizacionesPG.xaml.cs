/*
 * Shows the pollination samplings of one greenhouse for the current grower and opens the sampling
 * page for a new or existing entry. Each time the page appears, it reads the grower list and the
 * current grower as JSON from Application.Current.Properties. It then finds the greenhouse by Id,
 * sorts its Polinizaciones newest first and binds them to the list. A shared click flag lets only
 * one navigation start until the page appears again.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using System;

using Acr.UserDialogs;
using RennoVio.Models;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PolinizacionesPG : ContentPage
    {
        /// <summary>
        /// Set to true by whichever handler navigates first, so further taps and selections are
        /// ignored; OnAppearing resets it to false when the user returns to this page.
        /// </summary>
        bool click;

        Invernadero Invernadero = new Invernadero();

        GrowerAbejorros agricultor = new GrowerAbejorros();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();

        public PolinizacionesPG(Invernadero invernadero)
        {
            InitializeComponent();
            Invernadero = invernadero;
            this.Title = invernadero.Descripcion;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            click = false;

            ToolbarItems.Clear();

            // On Android a toolbar item replaces the in-page new-sampling area: stacknuevo is
            // removed and the grid's second row is dropped. The count check stops a later
            // appearance from removing another row.
            if (Device.RuntimePlatform == "Android")
            {
                var Toolbarnew = new ToolbarItem
                {
                    Text = "Nuevo Muestreo",
                    IconImageSource = "add.png",
                };
                Toolbarnew.Clicked += Toolbar_Clicked;
                ToolbarItems.Add(Toolbarnew);
                gridsillo.Children.Remove(stacknuevo);
                if (gridsillo.RowDefinitions.Count == 2)
                {
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
                }
            }
            Application.Current.Properties["Editar"] = false;
            await Application.Current.SavePropertiesAsync();

            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            // The greenhouse shown comes from the stored grower list, located by grower Id and
            // then greenhouse Id, not from the object passed to the constructor.
            var xi = agricultores.FindIndex(X => X.Id == agricultor.Id);

            var yi = agricultores[xi].Invernaderos.FindIndex(X => X.Id == Invernadero.Id);

            string muestreos = "0";

            if (agricultores[xi].Invernaderos[yi].Polinizaciones != null)
            {
                if (agricultores[xi].Invernaderos[yi].Polinizaciones.Count <= 0)
                {
                    lblInfo.IsVisible = true;
                    ListColmenas.IsVisible = false;
                }
                else
                {
                    lblInfo.IsVisible = false;
                    ListColmenas.IsVisible = true;
                    Ordenar(agricultores[xi].Invernaderos[yi].Polinizaciones);
                    muestreos = agricultores[xi].Invernaderos[yi].NumerosDeMuestreo;
                }
            }
            else
            {
                // A null list is replaced with an empty one so the height and ItemsSource steps
                // below always have a list; the change is kept in memory only.
                agricultores[xi].Invernaderos[yi].Polinizaciones = new List<Polinizaciones>();
                lblInfo.IsVisible = true;
                ListColmenas.IsVisible = false;
            }

            muestreoslbl.Text = "Muestreos: " + muestreos;

            if (Device.RuntimePlatform == "Android")
            {
                // Android sizes the list at 165 units per sampling, so 3 samplings give a height
                // of 495.
                ListColmenas.HeightRequest = 165 * agricultores[xi].Invernaderos[yi].Polinizaciones.Count;
            }

            ListColmenas.ItemsSource = agricultores[xi].Invernaderos[yi].Polinizaciones;
        }

        private void Ordenar(List<Polinizaciones> polinizaciones)
        {
            // Comparing b to a sorts by Fecha_Creacion in descending order, in place, so the
            // newest sampling comes first.
            polinizaciones.Sort((a, b) => b.Fecha_Creacion.CompareTo(a.Fecha_Creacion));
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!click)
            {
                click = !click;

                ((ListView)sender).SelectedItem = null;

                var item = e.SelectedItem as Polinizaciones;
                if (item != null)
                {
                    // The chosen sampling is stored as JSON under Polinizacion with Editar set to
                    // true; the new-sampling handlers below set Editar to false instead.
                    Application.Current.Properties["Editar"] = true;
                    Application.Current.Properties["Polinizacion"] = JsonConvert.SerializeObject(item);
                    Application.Current.SavePropertiesAsync();
                    Navigation.PushAsync(new NuevoMuestreo(Invernadero));
                }
                else
                {
                    // A null first selection restores click to false so the next tap still works.
                    click = !click;
                }
            }
        }

        private void NuevoMuestreo_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                Application.Current.Properties["Editar"] = false;
                Application.Current.SavePropertiesAsync();
                Navigation.PushAsync(new NuevoMuestreo(Invernadero));
            }
        }

        private void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                Application.Current.Properties["Editar"] = false;
                Application.Current.SavePropertiesAsync();
                Navigation.PushAsync(new NuevoMuestreo(Invernadero));
            }
        }
    }
}
