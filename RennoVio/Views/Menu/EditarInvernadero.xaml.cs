/*
 * Edits or deletes one greenhouse record. The constructor stores the given greenhouse as JSON
 * under "Invernaderito" in Application.Current.Properties. OnAppearing reads it back from there,
 * together with the grower list, the current grower and the product catalog, then fills the form
 * and rebuilds the delete toolbar item. Saving checks the fields and sends the changed greenhouse
 * through Conexion as a one-element JSON list. Deleting first asks for confirmation and checks the
 * connection. Both handlers share the click flag, and both pop the page on success.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarInvernadero : ContentPage
    {
        Productor productor = new Productor();
        GrowerCli growerCli = new GrowerCli();
        List<ProductosInvernaderoModel> listaproductos = new List<ProductosInvernaderoModel>();
        /// <summary>
        /// Passed unchanged to Conexion.AgregarInvernaderoMetodo when saving; delete uses
        /// productor.Id instead.
        /// </summary>
        long idgrower;
        long idproductor;
        /// <summary>
        /// Rebuilt from the stored JSON on every appearance, so the form always starts from the
        /// last stored copy, not from unsaved edits.
        /// </summary>
        Invernadero invernadero;
        List<Invernadero> listainvernaderos = new List<Invernadero>();
        GrowerAbejorros agricultor = new GrowerAbejorros();
        public EditarInvernadero(Invernadero invernadero,long idgrower, long idproductor)
        {
            this.InitializeComponent();
            // With a null argument nothing is stored, and OnAppearing shows whichever greenhouse
            // was stored under that key earlier.
            if (invernadero != null)
            {
                Application.Current.Properties["Invernaderito"] = JsonConvert.SerializeObject(invernadero);
                // Not awaited; the in-memory Properties entry is already set, so OnAppearing can
                // read it even before persistence finishes.
                Application.Current.SavePropertiesAsync();
            }
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            this.idgrower = idgrower;
            this.idproductor = idproductor;
        }
        /// <summary>
        /// Busy flag shared by both handlers: set at the start of each operation and reset on every
        /// exit path, so repeated taps during an await start nothing new.
        /// </summary>
        bool click;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            
            List<GrowerAbejorros> TempGrower = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            // Swaps in the matching entry from the full grower list by Id; its Invernaderos list
            // is what the duplicate-name check in Guardar_Clicked searches.
            agricultor = TempGrower.Find(X => X.Id == agricultor.Id);

            invernadero = JsonConvert.DeserializeObject<Invernadero>(Application.Current.Properties["Invernaderito"].ToString());

            descripciontb.Text = invernadero.Descripcion;
            metrostb.Text = invernadero.Metros.ToString();
            dateinicio.Date = invernadero.FechaInicio;
            datefin.Date = invernadero.FechaFin;

            listaproductos = JsonConvert.DeserializeObject<List<ProductosInvernaderoModel>>(Application.Current.Properties["Catalogo"].ToString());
            // The picker holds only product names, so selection and the later Id lookup both match
            // by name string.
            pickerproductos.ItemsSource = ProductsList(listaproductos);
            pickerproductos.SelectedItem = invernadero.Producto;

            // OnAppearing runs each time the page reappears, so clearing first keeps a single
            // delete button instead of adding one per visit.
            ToolbarItems.Clear();

            ToolbarItem toolbarItem = new ToolbarItem
            {
                Text = "Eliminar Invernadero",
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };
            toolbarItem.Clicked += Toolbar_Clicked;
            if (Device.RuntimePlatform == "Android")
            {
                toolbarItem.Icon = "trash.png";
            }
            else
            {
                toolbarItem.Icon = "trash2.png";
            }
            ToolbarItems.Add(toolbarItem);
        }

        List<string> ProductsList(List<ProductosInvernaderoModel> productos)
        {
            List<string> nombreproductos = new List<string>();
            foreach (ProductosInvernaderoModel producto in productos)
            {
                nombreproductos.Add(producto.Nombre);
            }
            return nombreproductos;
        }

        private async void Guardar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                // Only empty or null text is rejected; whitespace-only text passes this check.
                if (descripciontb.Text == "" || descripciontb.Text == null
                    || metrostb.Text == "" || metrostb.Text == null)
                {
                    await DisplayAlert("Advertencia", "No puedes dejar ningún campo vacío.", "Aceptar");
                    click = !click;
                    return;
                }

                string producto = pickerproductos.SelectedItem.ToString();
                // Case-insensitive search among the grower's greenhouses; -1 means no greenhouse
                // uses the typed name.
                int textoExiste = agricultor.Invernaderos.FindIndex(obj => obj.Descripcion.ToLower() == descripciontb.Text.ToLower());
                // The save proceeds when the name is unused or unchanged ignoring case. For
                // example, renaming "Norte" to "norte" matches itself in the list but is allowed
                // by the second condition.
                if (textoExiste == -1 || invernadero.Descripcion.ToLower() == descripciontb.Text.ToLower())
                {
                    // Equal dates are also rejected, so the end date must fall at least a day
                    // after the start.
                    if (dateinicio.Date >= datefin.Date)
                    {
                        await DisplayAlert("Fecha inválida", "La fecha de inicio no puede ser mayor o igual que la fecha final.", "Aceptar");
                        click = !click;
                        return;
                    }
                    double metros;
                    // double.TryParse here uses the current culture, so the accepted decimal
                    // separator follows the device settings.
                    if (!double.TryParse(metrostb.Text, out metros))
                    {
                        await DisplayAlert("Advertencia", "Los metros cuadrados deben ser un número.", "Aceptar");
                        click = !click;
                        return;
                    }
                    invernadero.Descripcion = descripciontb.Text;
                    invernadero.Metros = metros;
                    // Returns 0 when the name is not in the catalog.
                    invernadero.Id_Prod = GetIdProducto(listaproductos, producto);
                    invernadero.Producto = producto;
                    invernadero.FechaInicio = dateinicio.Date;
                    invernadero.FechaFin = datefin.Date;


                    // The list is a field, so it is cleared first: a second save from the same page
                    // instance sends only this greenhouse.
                    listainvernaderos.Clear();
                    listainvernaderos.Add(invernadero);

                    string jsoninvernadero = JsonConvert.SerializeObject(listainvernaderos);

                    bool resultado = false;
                    // The loading dialog closes when the using block ends, before any result alert
                    // is shown.
                    using (UserDialogs.Instance.Loading("Guardando", null, null, true))
                    {
                        // Pending local changes are synced before this update is sent.
                        await Conexion.SyncPendiente();
                        resultado = await Conexion.AgregarInvernaderoMetodo(jsoninvernadero, idgrower, idproductor, true);
                    }

                    if (resultado)
                    {
                        await DisplayAlert("Aviso", "El agricultor se modificó con éxito.", "Aceptar");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "Ha ocurrido un error, intentalo más tarde.", "Aceptar");
                    }
                    // Also reached after a successful save and pop, so the flag is cleared in
                    // every outcome.
                    click = !click;
                }
                else
                {
                    await DisplayAlert("Aviso", "El nombre del invernadero ya existe.", "Aceptar");
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the Id of the first catalog entry whose Nombre equals the given
        /// name exactly (case-sensitive), or 0 if none matches.
        /// </summary>
        public long GetIdProducto(List<ProductosInvernaderoModel> listaproductitos, string productoseleccionado)
        {

            for (int i = 0; i < listaproductitos.Count; i++)
            {
                if (listaproductitos[i].Nombre == productoseleccionado)
                {
                    return listaproductitos[i].Id;
                }
            }


            return 0;
        }

        async private void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // The returned string is the tapped button text; "Cancelar" or dismissing the
                // sheet falls to the else branch, which only clears the flag.
                string response = await DisplayActionSheet("¿Eliminar invernadero?", null, null, "Aceptar", "Cancelar");
                if (response == "Aceptar")
                {
                    // Only deletion checks connectivity first; saving calls Conexion without this
                    // check.
                    if (await Conexion.CheckInternetConnection())
                    {
                        int idinv = (int) invernadero.Id;
                        bool resultado = false;
                        using (UserDialogs.Instance.Loading("Eliminando", null, null, true))
                        {
                            await Conexion.SyncPendiente();
                            // The delete is keyed by the stored producer's Id and the greenhouse
                            // Id, both narrowed to int.
                            resultado = await Conexion.EliminarInvernaderoMetodo((int)productor.Id, idinv);
                        }
                        if (resultado)
                        {
                            await DisplayAlert("Aviso", "Invernadero eliminado.", "Aceptar");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                        }
                        click = !click;
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
                        click = !click;
                    }
                }
                else
                {
                    click = !click;
                }
            }
        }
    }
}
