/*
 * Page for requesting a number of hives for one greenhouse and delivery week, either by a grower
 * or by an admin acting for a selected grower. The constructor stores the greenhouse and reads the
 * producer and grower as JSON from application properties. OnAppearing loads the weeks into the
 * picker. The button handler checks connectivity and input, builds an IntroduccionModel and sends
 * it as JSON through Conexion. GetIdSemana maps the picked text back to a week Id using the list
 * that OnAppearing loaded.
 */
using RennoVio.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolicitudColmenas : ContentPage
    {
        /// <summary>
        /// These defaults are overwritten in the constructor; semanasobjeto is overwritten in
        /// OnAppearing.
        /// </summary>
        private Invernadero invernadero = new Invernadero();
        private Productor productor = new Productor();
        private SemanasMostrarModel semanasobjeto = new SemanasMostrarModel();
        private GrowerAbejorros agricultor = new GrowerAbejorros();

        public SolicitudColmenas(Invernadero invernadero)
        {
            InitializeComponent();

            this.invernadero = invernadero;

            // Both property keys must already be stored, because indexing a missing key throws
            // KeyNotFoundException.
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            agricultor = Newtonsoft.Json.JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The weeks are reloaded every time the page appears; a null result leaves the picker
            // without items because of the null-conditional.
            semanasobjeto = await Conexion.GetSemanas();
            semanapicker.ItemsSource = semanasobjeto?.ListaSemanasString;
            // Index 0 preselects the first week, so SelectedItem is set before the button can use
            // it unless the list is empty or could not be loaded.
            semanapicker.SelectedIndex = 0;
        }

        async void Handle_Clicked(object sender, EventArgs e)
        {
            var hayconexion = await Conexion.CheckInternetConnection();

            if (hayconexion)
            {
                // Empty or non-numeric text leaves cantidad at 0, so "abc" or "-3" both end in the
                // at-least-one-hive warning.
                int.TryParse(cantidadtb.Text, out var cantidad);

                if (semanapicker.SelectedItem == null)
                {
                    await DisplayAlert("Advertencia", "Elige la fecha de entrega.", "Aceptar");
                }
                else if (cantidad > 0)
                {
                    var Intro = new IntroduccionModel();
                    Intro.Id = 0;
                    Intro.FechaAlta = DateTime.Now;
                    Intro.NumColmenas = cantidad;
                    Intro.Comentario = comentariostb.Text;

                    // This flag decides whose Id goes into IdGrower.
                    var esadmin = Convert.ToBoolean(Application.Current.Properties["EsAdmin"]);

                    if (!esadmin)
                    {
                        Intro.IdGrower = (int)productor.Id;
                    }
                    else
                    {
                        // Admins send the selected grower's Id.
                        Intro.IdGrower = (int)agricultor.Id;
                    }

                    Intro.IdInv = (int)invernadero.Id;
                    // Text that matches no loaded week yields week Id 0.
                    Intro.IdSemana = GetIdSemana(semanapicker.SelectedItem.ToString());

                    // The producer's Id and false are passed whichever IdGrower was chosen above.
                    var Mandado = await Conexion.MandarColmena(Newtonsoft.Json.JsonConvert.SerializeObject(Intro), (int)productor.Id, false);

                    if (Mandado)
                    {
                        await DisplayAlert("Aviso", "Se ha enviado tu solicitud para " + cantidadtb.Text + " colmenas", "Aceptar");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "Ha ocurrido un error. Intentalo más tarde.", "Aceptar");
                    }
                }
                else
                {
                    await DisplayAlert("Advertencia", "Debes pedir por lo menos una colmena.", "Aceptar");
                    cantidadtb.Focus();
                }
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
            }
        }

        /// <summary>
        /// Linear search with exact string comparison: with duplicate texts the first week wins,
        /// and no match returns 0.
        /// </summary>
        public long GetIdSemana(string ListaSemanasStringItem)
        {
            for (int a = 0; a < semanasobjeto.SemanasMostrar.Count; a++)
            {
                if (ListaSemanasStringItem == semanasobjeto.SemanasMostrar[a].SemanaMostrar)
                {
                    return semanasobjeto.SemanasMostrar[a].Id;
                }
            }
            return 0;
        }
    }
}
