using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Models;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramasVistaPG : ContentPage
    {
        List<ProgramaTentativo> programas = new List<ProgramaTentativo>();
        GrowerAbejorros agricultor = new GrowerAbejorros();
        private bool click;

        /// <summary>
        /// One week's plans, as grouped by ProgramaTentativoPG. The list is handed on to
        /// AgregarProgramaPG, whose edit mode looks the plan up in it; a save or delete there
        /// returns straight to ProgramaTentativoPG, so this page never has to refresh.
        /// </summary>
        public ProgramasVistaPG(List<ProgramaTentativo> programas, int numSemana)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            this.programas = programas;
            Title = "Semana " + numSemana;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            ToolbarItems.Clear();
            if (Device.RuntimePlatform == "Android")
            {
                ToolbarItem tool = new ToolbarItem { Text = "Agregar", Icon = "add.png" };
                tool.Clicked += Toolbar_Clicked;
                ToolbarItems.Add(tool);

                // Same as ProgramaTentativoPG: the toolbar item replaces the bottom add panel and
                // its 80-high row; the count check keeps a second appearance from removing the list row.
                gridsillo.Children.Remove(stacknuevo);
                if (gridsillo.RowDefinitions.Count == 2)
                {
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
                }
            }

            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            ListProgramas.ItemsSource = programas;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!click)
            {
                click = !click;
                var lista = (ListView)sender;
                // Clearing the selection fires ItemSelected again with a null item, which only
                // flips click back.
                lista.SelectedItem = null;
                var item = e.SelectedItem as ProgramaTentativo;
                if (item != null)
                {
                    Navigation.PushAsync(new AgregarProgramaPG(programas, item));
                }
                else { click = !click; }
            }
        }

        async void Agregar_Tapped(object sender, EventArgs e)
        {
            await NuevoPrograma();
        }

        async void Toolbar_Clicked(object sender, EventArgs e)
        {
            await NuevoPrograma();
        }

        async System.Threading.Tasks.Task NuevoPrograma()
        {
            if (!click)
            {
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    if (agricultor.Invernaderos != null)
                    {
                        await Navigation.PushAsync(new AgregarProgramaPG(programas, null));
                        return;
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "Debes tener por lo menos un invernadero para realizar esta acción.", "Aceptar");
                    }
                }
                else
                {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                }
                click = !click;
            }
        }
    }
}
