/*
 * Shows the current grower's greenhouses from the JSON stored in Application.Current.Properties
 * under "GROWERS" and "GROWER", and lets the user sort, filter and open them, start a new
 * sampling, or send the pollinations by email. OnAppearing reloads the list, rebuilds the toolbar
 * per platform and resets the click flag. That flag is set by each navigating or sending handler
 * to block repeated taps, and is cleared again when a failure path finishes or the page reappears.
 * Sorting reads the "invernaderosaux" snapshot that OnAppearing writes, while filtering works on
 * the in-memory grower list.
 */
using Acr.UserDialogs;
using RennoVio.Controls;
using RennoVio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PolinizacionesActualesPG : ContentPage
    {
        Productor productor = new Productor();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        GrowerAbejorros agricultor = new GrowerAbejorros();
        /// <summary>
        /// Position of the current grower within agricultores. OnAppearing and the add handlers set
        /// it, and the send handler and FilterNames read it.
        /// </summary>
        int index;
        /// <summary>
        /// Next sort the toggle applies: 1 sorts by greenhouse description and 2 sorts by latest
        /// sampling date.
        /// </summary>
        int ordertype = 1;
        /// <summary>
        /// True while a navigation or send started here is pending, so further taps are ignored.
        /// </summary>
        bool click = false;
        public PolinizacionesActualesPG()
        {
            InitializeComponent();
            // An empty title hides the back-button text on pages pushed from this one.
            NavigationPage.SetBackButtonTitle(this, "");
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The toolbar is rebuilt on every appearance, so clearing it first keeps items from
            // piling up.
            ToolbarItems.Clear();

            bool showItem = true;

            try
            {
                agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
                agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

                if (agricultores == null)
                {
                    showItem = false;
                    // Returning here leaves the method before the toolbar is built, so the page
                    // shows no toolbar items.
                    return;

                }
                index = agricultores.FindIndex(X => X.Id == agricultor.Id);

                if (agricultores[index].Invernaderos != null)
                {
                    if (agricultores[index].Invernaderos.Count > 0) 
                    {
                        lbl_nohayinfo.IsVisible = false;
                        ListPolinizaciones.IsVisible = true;
                    }
                }
                else
                {
                    // A grower with no greenhouse list gets an empty one. This lets the snapshot,
                    // sort and binding below run, and the sort item is hidden.
                    agricultores[index].Invernaderos = new List<Invernadero>();
                    showItem = false;
                }

                // Saved before the in-place sort below, so the sort toggle starts from the stored
                // order rather than the displayed one. A null list is stored as an empty JSON
                // array.
                Application.Current.Properties["invernaderosaux"]= JsonConvert.SerializeObject(agricultores[index].Invernaderos);
                Application.Current.SavePropertiesAsync();

                // Newest last sampling first; greenhouses without samplings go last.
                agricultores[index].Invernaderos.Sort((a, b) => FechaUltimo(b).CompareTo(FechaUltimo(a)));
                // The sorted grower list itself is bound, and FilterNames returns to this same
                // list when the search text is cleared.
                ListPolinizaciones.ItemsSource = agricultores[index].Invernaderos;

                // Returning from a pushed page triggers OnAppearing, which re-enables taps.
                click = false;

            }
            catch (Exception e)
            {
                // After an error the toolbar is still built below.
                DisplayAlert(null, e.ToString(), "OK");
            }

            var Toolbarsort = new ToolbarItem() { Text = "Ordenar" };
            Toolbarsort.Clicked += Toolbarsort_Clicked;

            if (Device.RuntimePlatform == "Android")
            {
                var Toolbarnew = new ToolbarItem() { Text = "Nuevo Muestreo", Icon = (FileImageSource)"add.png" };
                Toolbarnew.Clicked += Toolbar_Clicked;

                Toolbarsort.Icon = (FileImageSource)"sort.png";

                ToolbarItems.Add(Toolbarnew);
                // On Android the "Nuevo Muestreo" toolbar item replaces the in-page stacknuevo
                // element. Its grid row is dropped only while the grid still has three rows, so
                // repeated appearances do not remove further rows.
                gridsillo.Children.Remove(stacknuevo);
                if (gridsillo.RowDefinitions.Count == 3)
                    gridsillo.RowDefinitions.RemoveAt(gridsillo.RowDefinitions.Count - 1);
            }
            else
            {
                Toolbarsort.Icon = (FileImageSource)"sort2.png";
                Toolbarsort.Order = ToolbarItemOrder.Secondary;
                Toolbarsort.Priority = 1;
            }

            if (showItem)
               ToolbarItems.Add(Toolbarsort);
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var meas = sender as ListView;

            // Clearing the selection lets the same greenhouse be tapped again. This re-raises the
            // event with a null item, which the check below ignores.
            meas.SelectedItem = null;

            var muestreo = e.SelectedItem as Invernadero;

            if (muestreo != null && !click)
            {
                click = !click;
                Navigation.PushAsync(new InvernaderoPG(muestreo));
            }
        }

        void AddMuestreo_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                // Editar is stored as false before opening NuevoMuestreo with a null argument.
                Application.Current.Properties["Editar"] = false;
                Application.Current.SavePropertiesAsync();

                index = agricultores.FindIndex(X => X.Id == agricultor.Id);

                if (agricultores[index].Invernaderos?.Count > 0)
                {
                    Navigation.PushAsync(new NuevoMuestreo(null));
                }
                else
                {
                    DisplayAlert("Advertencia", "No hay invernaderos para hacer el muestro.", "Aceptar");
                    // No page was pushed, so the flag is reset here, as OnAppearing will not run
                    // to reset it.
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Same steps as AddMuestreo_Tapped. It is triggered from the Android toolbar item.
        /// </summary>
        void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                Application.Current.Properties["Editar"] = false;
                Application.Current.SavePropertiesAsync();

                index = agricultores.FindIndex(X => X.Id == agricultor.Id);

                if (agricultores[index].Invernaderos?.Count > 0)
                {
                    Navigation.PushAsync(new NuevoMuestreo(null));
                }
                else
                {
                    DisplayAlert("Advertencia", "No hay invernaderos para hacer el muestro.", "Aceptar");
                    click = !click;
                }
            }
        }

        void Toolbarsort_Clicked(object sender, EventArgs e)
        {
            ListPolinizaciones.ItemsSource = null;

            // Each click starts from the "invernaderosaux" snapshot, not from the filtered or
            // displayed list.
            var sorted = JsonConvert.DeserializeObject<List<Invernadero>>(Application.Current.Properties["invernaderosaux"].ToString());
            string message = "Ordenado por";

            if (ordertype == 1)
            {
                // Sorted by Descripcion using OrdinalStringComparer.
                sorted = sorted.OrderBy(X => X.Descripcion, new OrdinalStringComparer()).ToList();
                message += " Invernadero.";
            }

            if (ordertype == 2)
            {
                sorted.Sort((a, b) => FechaUltimo(b).CompareTo(FechaUltimo(a)));
                message += " Último Muestreo.";
                // With the increment below this cycles the toggle. For example, 1 sorts by name
                // and becomes 2, then 2 sorts by date, is set to 0 and becomes 1 again.
                ordertype = 0;
            }

            ++ordertype;
            DependencyService.Get<IMessage>().ShortAlert(message);
            ListPolinizaciones.ItemsSource = sorted;
        }

        /// <summary>
        /// Gives the creation date of a greenhouse's newest pollination, or DateTime.MinValue when
        /// it has none. The descending comparisons therefore place greenhouses without pollinations
        /// last: one whose newest pollination is March 5 comes before one with none.
        /// </summary>
        static DateTime FechaUltimo(Invernadero invernadero)
        {
            return invernadero.Polinizaciones?.Count > 0 ? invernadero.Polinizaciones.Max(X => X.Fecha_Creacion) : DateTime.MinValue;
        }

        async void Toolbarsend_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // Each failure branch below resets click, and so does the success branch, because
                // no page is pushed.
                if (await Conexion.CheckInternetConnection())
                {
                    if (agricultores[index].Emails != null)
                    {
                        bool flag = false;

                        using (UserDialogs.Instance.Loading("Enviando"))
                        {
                            // Pending data is synced before the emails are requested, both under a
                            // single loading dialog.
                            await Conexion.SyncPendiente();
                            flag = await Conexion.EnviarCorreos((int)(agricultor.Id));
                        }

                        if (flag)
                        {
                            await DisplayAlert("Polinizaciones enviadas", string.Empty, "Aceptar");
                            click = !click;
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Ocurrió un error, vuelve a intentarlo", "Aceptar");
                            click = !click;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "No hay correos para enviar las polinizaciones.", "Aceptar");
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Sin Conexión", "Inténtalo más tarde.", "Aceptar");
                    click = !click;
                }
            }
        }
        void Buscar_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterNames(e.NewTextValue);
            // The list is forced visible while searching, even when no greenhouse matches.
            ListPolinizaciones.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }
        void Buscar_SearchButtonPressed(object sender, EventArgs e)
        {
            FilterNames(barraBuscar.Text);
            ListPolinizaciones.IsVisible = true;
            lbl_nohayinfo.IsVisible = false;
        }
        public void FilterNames(string filter)
        {
            ListPolinizaciones.BeginRefresh();
            if (string.IsNullOrWhiteSpace(filter))
            {
                // Blank or whitespace text restores the full greenhouse list of the current
                // grower.
                ListPolinizaciones.ItemsSource = agricultores[index].Invernaderos;
            }
            else
            {
                // Matching ignores case by lowercasing both the description and the filter. For
                // example, "nave" matches "Nave 3".
                ListPolinizaciones.ItemsSource = agricultores[index].Invernaderos.Where(polinizacioneslista => polinizacioneslista.Descripcion.ToLower().Contains(filter.ToLower()));
            }
            ListPolinizaciones.EndRefresh();
        }
    }
}
