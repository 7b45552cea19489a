/*
 * Shows the current grower's tentative programs grouped by week, with tap-through, add, sort and
 * search. On each appearance it reads the grower list and the current grower as JSON from
 * Application.Current.Properties, finds that grower by Id, and groups its Programas into
 * SemanaTemp entries bound to ListProgramas. Tapping a week pushes a detail page with that week's
 * programs, and the add handlers push an add page once connection and greenhouses are checked. The
 * shared click flag stops a second tap from starting another navigation until the page appears
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Models;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramaTentativoPG : ContentPage
    {
        /// <summary>
        /// Position of the current grower in agricultores, set in OnAppearing and used by
        /// GetSemanas and the add handlers; if the Id is not found it is -1 and the indexing in
        /// OnAppearing throws into its catch.
        /// </summary>
        private int index;
        private bool click;

        Productor productor = new Productor();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        GrowerAbejorros agricultor = new GrowerAbejorros();
        /// <summary>
        /// Set to the same list object as agricultores[index].Programas, and that object is what
        /// the add page receives.
        /// </summary>
        List<ProgramaTentativo> programas = new List<ProgramaTentativo>();
        List<SemanaTemp> semanas = new List<SemanaTemp>();
        /// <summary>
        /// Selects the next sort: 1 sorts by week, 2 by hive count; after the hive-count sort it
        /// wraps back to 1.
        /// </summary>
        int ordertype = 1;

        public class SemanaTemp
        {
            public int NumSemana { get; set; }
            public List<ProgramaTentativo> Programas { get; set; }
            /// <summary>
            /// Sum of the hives of every program in the week, e.g. programs with 3 and 5 hives give
            /// 8; a null Programas list gives 0.
            /// </summary>
            public int NumColmenas
            {
                get
                {
                    if (Programas != null)
                    {
                        int col = 0;
                        foreach (ProgramaTentativo pt in Programas)
                        {
                            col += pt.NumColmenas;
                        }
                        return col;
                    }
                    return 0;
                }
            }
        }
        public ProgramaTentativoPG()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, ""); 

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            // OnAppearing runs every time the page shows, so the items are rebuilt from scratch to
            // avoid duplicates.
            ToolbarItems.Clear();
            ToolbarItem toolc2 = new ToolbarItem { Text = "Ordenar" };
            toolc2.Clicked += Toolbarsort_Clicked;
            // On Android adding moves to a toolbar item and the in-page add view is removed; other
            // platforms keep it and put sorting in the secondary menu.
            if (Device.RuntimePlatform == "Android")
            {
                ToolbarItem tool = new ToolbarItem { Text = "Agregar", Icon = "add.png" };
                toolc2.Icon = "sort.png";
                tool.Clicked += Toolbar_Clicked;
                ToolbarItems.Add(tool);
                
                gridsillo.Children.Remove(stacknuevo);
                // The row count check stops the third row from being removed again on later
                // appearances.
                if (gridsillo.RowDefinitions.Count == 3) 
                { 
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1); 
                }
                
            }
            else
            {
                toolc2.Icon = "sort2.png";
                toolc2.Order = ToolbarItemOrder.Secondary;
                toolc2.Priority = 1;
            }
            try
            {
                agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
                agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

                index = agricultores.FindIndex(X => X.Id == agricultor.Id);

                // The list and the sort button are only switched on when the grower has at least
                // one program; a null list is replaced by an empty one so grouping can iterate it.
                if (agricultores[index].Programas != null)
                {
                    if (agricultores[index].Programas.Count > 0)
                    {
                        lbl_nohayinfo.IsVisible = false;
                        ListProgramas.IsVisible = true;
                        ToolbarItems.Add(toolc2);
                    }
                }
                else
                {
                    agricultores[index].Programas = new List<ProgramaTentativo>();
                }

                programas = agricultores[index].Programas;
                // The groups are rebuilt on every appearance, so earlier sorting is lost, while
                // ordertype keeps its value.
                semanas = GetSemanas();
                ListProgramas.ItemsSource = semanas;
            }
            catch (Exception ex)
            {
                DisplayAlert(null, ex.ToString(), "OK");
            }
        }
        /// <summary>
        /// Groups programs by NumSemana in order of first appearance; weeks 12, 14, 12 give a group
        /// for 12 holding two programs, then one for 14.
        /// </summary>
        private List<SemanaTemp> GetSemanas()
        {
            List<SemanaTemp> temp = new List<SemanaTemp>();
            foreach (ProgramaTentativo programaTentativo in agricultores[index].Programas)
            {
                if (temp.Count > 0)
                {
                    int indexsemana = temp.FindIndex(X => X.NumSemana == programaTentativo.NumSemana);
                    if (indexsemana != -1)
                    {
                        temp[indexsemana].Programas.Add(programaTentativo);
                    }
                    else
                    {
                        temp.Add(new SemanaTemp{NumSemana = programaTentativo.NumSemana, Programas = new List<ProgramaTentativo> {programaTentativo}});
                    }
                }
                else
                {
                    temp.Add(new SemanaTemp{NumSemana = programaTentativo.NumSemana, Programas = new List<ProgramaTentativo> {programaTentativo}});
                }
            }
            return temp;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // click blocks a second tap from pushing another page before navigation completes; it
            // is cleared again in OnAppearing, when the selection was cleared or after an add warning.
            if (!click)
            {
                click = !click;
                var lista = (ListView)sender;
                // Clearing the selection raises ItemSelected again with a null item; click is
                // already set, so that second call is ignored.
                lista.SelectedItem = null;
                var item = e.SelectedItem as SemanaTemp;
                if (item != null)
                {
                    // The push is not awaited and click stays set until OnAppearing clears it on
                    // return.
                    Navigation.PushAsync(new ProgramasVistaPG(item.Programas, item.NumSemana));
                }
                else { click = !click; }
            }
        }
        /// <summary>
        /// Same checks as Toolbar_Clicked: a connection and a non-null greenhouse list are needed;
        /// an empty greenhouse list still passes.
        /// </summary>
        async void Agregar_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    if (agricultores[index].Invernaderos != null)
                    {
                        await Navigation.PushAsync(new AgregarProgramaPG(programas, null));
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "Debes tener por lo menos un invernadero para realizar esta acción.", "Aceptar");
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                    click = !click;
                }
            }
        }
        /// <summary>
        /// Android toolbar counterpart of Agregar_Tapped; on a warning click is cleared so the user
        /// can try again.
        /// </summary>
        async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    if (agricultores[index].Invernaderos != null)
                    {
                        await Navigation.PushAsync(new AgregarProgramaPG(programas, null));
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "Debes tener por lo menos un invernadero para realizar esta acción.", "Aceptar");
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                    click = !click;
                }
            }
        }
        void Toolbarsort_Clicked(object sender, EventArgs e)
        {
            // The list is sorted in place, so ItemsSource is detached and reassigned to make the
            // view redraw.
            ListProgramas.ItemsSource = null;
            string mensaje = "Ordenado por";
            if (ordertype == 1)
            {
                // Trace: first tap with ordertype 1 sorts by week and leaves 2; the next tap sorts
                // by hives, sets 0, then increments to 1.
                semanas.Sort((a, b) => { return a.NumSemana.CompareTo(b.NumSemana); });
                mensaje += " Semana.";
            }
            if (ordertype == 2)
            {
                semanas.Sort((a, b) => { return a.NumColmenas.CompareTo(b.NumColmenas); });
                mensaje += " Cantidad de Colmenas.";
                ordertype = 0;
            }
            ordertype++;
            // Shows the chosen order through the platform IMessage service's short alert.
            DependencyService.Get<Controls.IMessage>().ShortAlert(mensaje);
            ListProgramas.ItemsSource = semanas;
        }
        void Buscar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string filter = e.NewTextValue;
            if (!string.IsNullOrEmpty(filter))
            {
                // When the lowered text contains "semana ", its first seven characters are
                // dropped, so "Semana 12" becomes "12" and matches week numbers.
                if (filter.ToLower().Contains("semana "))
                {
                    filter = filter.Remove(0, "semana ".Length);
                }
            }

            FilterNames(filter);
            // The list is shown even if the grower had no programs, replacing the no-data label
            // while searching.
            ListProgramas.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }
        void Buscar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Unlike the text-changed handler, the raw text is used without removing the week
            // prefix.
            FilterNames(barraBuscar.Text);
            ListProgramas.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }
        /// <summary>
        /// Filters the week groups by their plans, matching greenhouse name, week number or long
        /// date text, case-insensitively.
        /// </summary>
        public void FilterNames(string filter)
        {
            ListProgramas.BeginRefresh();

            // A blank filter restores every week group; otherwise a whole group stays visible when
            // any of its programs matches.
            if (string.IsNullOrWhiteSpace(filter))
            {
                ListProgramas.ItemsSource = semanas;
            }
            else
            {
                // Week matching is a substring test, so "1" also matches weeks 10 and 21; the
                // filter is lazy and runs again whenever the list enumerates it.
                ListProgramas.ItemsSource = semanas.Where(semana => semana.Programas.Any(programaslista => programaslista.NombreInvernadero.ToLower().Contains(filter.ToLower()) ||
                 programaslista.NumSemana.ToString().Contains(filter.ToLower()) || programaslista.FechaAlta.ToLongDateString().ToLower().Contains(filter.ToLower())));
            }
            ListProgramas.EndRefresh();
        }
    }
}
