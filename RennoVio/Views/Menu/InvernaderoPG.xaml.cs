/*
 * Shows one greenhouse of the current grower and links to its hive and pollination pages. On each
 * appearance it reloads the grower list and the current grower from JSON in the application
 * properties, binds the matching greenhouse, shows its hives per hectare and resets both menu
 * tiles. Tapping a tile highlights it and pushes the matching page, and the click flag blocks
 * further taps until the page appears again.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvernaderoPG : ContentPage
    {
        /// <summary>
        /// Replaced by the constructor argument; only its Id is used to find the freshly loaded
        /// copy, and it is what the child pages receive.
        /// </summary>
        Invernadero Invernadero = new Invernadero();
        GrowerAbejorros agricultor = new GrowerAbejorros();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        /// <summary>
        /// Set by the first tap and cleared in OnAppearing, so one tap pushes at most one page.
        /// </summary>
        bool click;
        public InvernaderoPG(Invernadero invernadero)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            Invernadero = invernadero;
        }
        void DefaultColor(Frame f, Label lbl, Image img)
        {
            f.BackgroundColor = Color.FromHex("#f2f2f2");
            f.BorderColor = Color.FromHex("#f2f2f2");
            lbl.TextColor = Color.FromHex("#4c4c4c");
            img.Source = "next_page2.png";
        }
        void ChangeColor(Frame f, Label lbl, Image img)
        {
            f.BackgroundColor = Color.FromHex("#71B830");
            f.BorderColor = Color.FromHex("#71B830");
            lbl.TextColor = Color.White;
            img.Source = "next_page2_select.png";
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            // The grower used from here on is the list's entry with the same Id.
            agricultor = agricultores.Find(X => X.Id == agricultor.Id);
            // If no greenhouse has this Id, i is -1 and the indexing below throws.
            int i = agricultor.Invernaderos.FindIndex(X => X.Id == Invernadero.Id);

            if (agricultor.Invernaderos[i] == null)
            {
                agricultor.Invernaderos[i] = new Invernadero();
            }

            this.Title = agricultor.Invernaderos[i].Descripcion;
            BindingContext = agricultor.Invernaderos[i];
            int colmenas = int.Parse(agricultor.Invernaderos[i].NumeroDeColmenas);
            double a = agricultor.Invernaderos[i].Metros;
            // Turns square metres into hectares: 5 hives on 25000 gives 2.5, shown as "2.00".
            a /= 10000d;
            var colmenaHectarea = colmenas / a;
            colmenasPorHectarea.Text = "Colmenas/Ha: " + colmenaHectarea.ToString("0.00");
            // Undoes the highlight left by a tile tapped before navigating away.
            DefaultColor(frame1, lbl1, img1);
            DefaultColor(frame2, lbl2, img2);
        }

        async void Colmenas_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                ChangeColor(frame1, lbl1, img1);

                await Navigation.PushAsync(new ColmenasPG(Invernadero));
            }
        }
        async void Polinizacion_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                ChangeColor(frame2, lbl2, img2);

                await Navigation.PushAsync(new PolinizacionesPG(Invernadero));
            }
        }
    }
}
