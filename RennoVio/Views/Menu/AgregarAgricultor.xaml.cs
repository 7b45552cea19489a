using System;
using System.Collections.Generic;
using System.IO;
using RennoVio.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgregarAgricultor : ContentPage
    {
        /// <summary>
        /// Holds the photo last picked in Image_Tapped, or null if none was picked. Handle_Clicked
        /// passes it on with the grower record.
        /// </summary>
        private MediaFile _mediaFile;
        public AgregarAgricultor()
        {
            InitializeComponent();
            // The navigation bar is hidden, so Handle_Tapped is the page's own way back.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void Handle_Tapped(object sender, System.EventArgs e)
        {
            // Removes the top modal page, so it returns only if this page was shown modally.
            await Navigation.PopModalAsync();
        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Whitespace-only text passes this check; the cost fields are checked as numbers below.
            if (nombreTb.Text == "" || nombreTb.Text == null || contactoTb.Text == "" || contactoTb.Text == null || direccionTb.Text == "" || direccionTb.Text == null || telefonoTb.Text == "" || telefonoTb.Text == null ||
                costocolmenatb.Text == "" || costocolmenatb.Text == null || costofletetb.Text == "" || costofletetb.Text == null)
            {
                await DisplayAlert("Advertencia", "No puedes dejar ningún campo vacío.", "Aceptar");
                return;
            }
            // Parsed with the current culture, as the keypad writes them.
            decimal costoColmena, costoFlete;
            if (!decimal.TryParse(costocolmenatb.Text, out costoColmena) || !decimal.TryParse(costofletetb.Text, out costoFlete))
            {
                await DisplayAlert("Advertencia", "Los costos deben ser un número.", "Aceptar");
                return;
            }

            // Id and DiasCredito start at zero, and Invernaderos starts as an empty list rather
            // than null.
            GrowerCli growerCli = new GrowerCli();
            growerCli.Id = 0;
            growerCli.DiasCredito = 0;
            growerCli.Nombre = nombreTb.Text;
            growerCli.Contacto = contactoTb.Text;
            growerCli.Direccion = direccionTb.Text;
            growerCli.Telefono = telefonoTb.Text;
            growerCli.CostoColmena = costoColmena;
            growerCli.CostFleteColmena = costoFlete;
            growerCli.Invernaderos = new List<Invernadero>();

            string UrlImg = "";
            if (_mediaFile != null)
            {
                // The image name is the current short date in the local culture followed by the
                // picked file's name.
                UrlImg = DateTime.Now.ToShortDateString() + Path.GetFileName(_mediaFile.Path);
                // Slashes from the date are removed so the name holds no path separators.
                UrlImg = UrlImg.Replace("/", "");
            }
            // Stays empty when no photo was picked.
            growerCli.UrlImg = UrlImg;

            // Nothing is saved here; the grower, the photo file, a marker string and the image
            // name all go to AgregarInvernadero.
            await Navigation.PushAsync(new AgregarInvernadero(growerCli,_mediaFile, "VieneDeAgregarAgricultores", UrlImg));
        }

        async void Image_Tapped(object sender, System.EventArgs e)
        {
            // Initialize must finish before IsPickPhotoSupported is read.
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("No Permission", "No Permission", "No Permission");
                return;
            }
            _mediaFile = await CrossMedia.Current.PickPhotoAsync();

            if (_mediaFile == null)
                return;
                // The lambda reads the _mediaFile field and opens a new stream each time the image
                // source loads.
                imagencontrol.Source = ImageSource.FromStream(() =>
                {
                    return _mediaFile.GetStream();
                });
        }

    }
}
