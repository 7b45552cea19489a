/*
 * Shows the grower list in one of two modes, sharing all state through
 * Application.Current.Properties. In the default mode a tap makes that grower current, saving it
 * under "GROWER" along with the refreshed "GROWERS" list, and goes back. In assign mode taps
 * toggle growers on and off, and the chosen ids are saved under "IdGrowers". OnAppearing rebuilds
 * the Seleccionado flags from those stored values before binding the list to ListAgricolas.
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
    public partial class CambiarAgricolaPG : ContentPage
    {
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        GrowerAbejorros agricultor = new GrowerAbejorros();
        /// <summary>
        /// True means multi-select assign mode; false means a single tap picks the current grower.
        /// </summary>
        bool asignar;
        /// <summary>
        /// Ids of the growers ticked in assign mode, rebuilt after every toggle.
        /// </summary>
        List<int> IdGrowers = new List<int>();

        public CambiarAgricolaPG()
        {
            InitializeComponent();
            asignar = false;

        }

        public CambiarAgricolaPG(bool asignar)
        {
            InitializeComponent();
            this.asignar = asignar;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Both keys must already hold JSON strings, or the indexer lookup fails before
            // anything is shown.
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            var posicion = agricultores.FindIndex(X => X.Id == agricultor.Id);

            if (!asignar)
            {
                agricultores[posicion].Seleccionado = true;
            }
            else
            {
                Title = "Asignar agricolas";
                List<int> idGrowers = new List<int>();
                // If "IdGrowers" is missing or empty, no grower starts out selected.
                if (Application.Current.Properties.ContainsKey("IdGrowers") && !String.IsNullOrEmpty(Application.Current.Properties["IdGrowers"].ToString()))
                {
                    idGrowers = JsonConvert.DeserializeObject<List<int>>(Application.Current.Properties["IdGrowers"].ToString());
                }
                // Flags saved into "GROWERS" by single-select mode are cleared, so only the stored
                // ids show as ticked.
                foreach (var item in agricultores)
                {
                    item.Seleccionado = false;
                }

                // Example: with ids [3,7] and growers 1,3,5,7, the second and fourth growers are
                // marked; ids with no matching grower are ignored.
                for (int i = 0; i < idGrowers.Count; i++)
                {
                    for (int j = 0; j < agricultores.Count; j++)
                    {
                        if (idGrowers[i] == (int)agricultores[j].Id)
                        {
                            agricultores[j].Seleccionado = true;
                            break;
                        }
                    }
                }
            }

            bool internet = await Conexion.CheckInternetConnection();

            // When offline, every UrlImg is blanked, so the bound rows have no remote image
            // address.
            if (!internet)
            {
                for (int i = 0; i < agricultores.Count; i++)
                {
                    agricultores[i].UrlImg = "";
                }
            }

            ListAgricolas.ItemsSource = agricultores;

        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var list = (ListView)sender;
            // Clearing the selection lets the same row be tapped again; the resulting event
            // carries a null item, which the check below skips.
            list.SelectedItem = null;

            var agric = e.SelectedItem as GrowerAbejorros;
            if (agric != null)
            {
                if (!asignar)
                {
                    agric.Seleccionado = true;
                    //Actualizar Lista
                    foreach (var item in agricultores)
                    {
                        // This is a reference comparison against the tapped instance from the
                        // bound list, so exactly one item ends up selected.
                        if ((object)item != agric)
                        {
                            item.Seleccionado = false;
                        }
                        else
                        {
                            item.Seleccionado = true;                            
                        }
                    }
                    //Actualizar AppProperties
                    Application.Current.Properties["GROWER"] = JsonConvert.SerializeObject(agric);
                    Application.Current.Properties["GROWERS"] = JsonConvert.SerializeObject(agricultores);
                    // Saving is not awaited before the page is popped.
                    Application.Current.SavePropertiesAsync();

                    Navigation.PopAsync();
                    return;
                }

                // In assign mode each tap flips only the tapped grower.
                agric.Seleccionado = !agric.Seleccionado;

                var posicion = agricultores.FindIndex(X => X.Id == agric.Id);
                agricultores[posicion] = agric;

                // The list is rebuilt from scratch so that untoggled ids drop out.
                IdGrowers = new List<int>();

                foreach (var item in agricultores)
                {
                    if (item.Seleccionado)
                    {
                        IdGrowers.Add((int)item.Id);
                    }
                }

                // A plain List raises no change notifications, so the source is reset to make the
                // rows redraw their flags.
                ListAgricolas.ItemsSource = null;
                ListAgricolas.ItemsSource = agricultores;

                // OnAppearing reads this JSON the next time the page opens in assign mode.
                Application.Current.Properties["IdGrowers"] = JsonConvert.SerializeObject(IdGrowers);
                Application.Current.SavePropertiesAsync();
            }
        }
        
    }
}
