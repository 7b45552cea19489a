/*
 * Page that lets the user create a product from a typed name. A tap disables the form and runs the
 * save routine. It checks that the name is present, that there is a connection, and that
 * `Conexion.SyncPendiente` returns true. Then it calls `Conexion.NuevoProducto` behind a loading
 * dialog. Any failing step shows an alert and re-enables the form.
 */
using RennoVio.Models;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevoProducto : ContentPage
    {
        public NuevoProducto()
        {
            InitializeComponent();
        }
        private async void btnGuardar_TappedAsync(object sender, EventArgs e)
        {
            // Disabling the form before the await blocks repeated taps while a save is running.
            stackNuevoProducto.IsEnabled = false;
            await crearProductoAsync();
        }

        private async Task crearProductoAsync()
        {
            // Null or empty text stops here, but whitespace-only names pass.
            if (string.IsNullOrEmpty(txtProducto.Text))
            {
                await DisplayAlert("Advertencia", "El nombre es obligatorio.", "Aceptar");
                txtProducto.Focus();
                stackNuevoProducto.IsEnabled = true;
                return;
            }
            string nomProducto = txtProducto.Text;
            if (await Conexion.CheckInternetConnection())
            {
                // A false result here shows the same no-connection alert as the check above.
                if (await Conexion.SyncPendiente())
                {
                    bool envio = false;
                    // Disposing the loading dialog hides it before any result alert appears.
                    using (var loading = UserDialogs.Instance.Loading("Guardando"))
                    {
                        envio = await Conexion.NuevoProducto(nomProducto);
                    }
                    if (envio)
                    {
                        await DisplayAlert("Aviso", "Producto agregado exitosamente", "Aceptar");
                        // After success the form stays disabled because the page is popped.
                        await Navigation.PopAsync();

                    }else
                    {
                        await DisplayAlert("Advertencia", "Ha ocurrido un error, favor de intentar más tarde.", "Aceptar");
                        stackNuevoProducto.IsEnabled = true;
                    }
                }
                else
                {

                    await DisplayAlert("Advertencia", "No tiene conexión", "Aceptar");
                    stackNuevoProducto.IsEnabled = true;
                }
            }
            else
            {
                await DisplayAlert("Advertencia", "No tiene conexión", "Aceptar");
                stackNuevoProducto.IsEnabled = true;
            }
        }
    }
}
