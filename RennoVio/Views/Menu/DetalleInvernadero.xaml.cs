/*
 * Shows the detail page for one greenhouse. The constructor fills the grower, contact and phone
 * labels and the page title. Each time the page appears, two lists are rebuilt from JSON cached in
 * Application.Current.Properties: hive introductions gathered from every grower's greenhouses and
 * kept only for this greenhouse, and pollination sampling history for this greenhouse, shown
 * newest first. An info label replaces each list when it has nothing to show. The buttons open the
 * sampling and hive request pages for the same greenhouse.
 */
using RennoVio.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleInvernadero : ContentPage
    {
		/// <summary>
		/// These four values are kept only so Muestreo_Clicked can pass them on to
		/// SolicitudMuestreo.
		/// </summary>
		private string contacto= "";
		private string telefono = "";
		private string nombre="";
		private string direccion="";
		/// <summary>
		/// Its Id filters both lists in OnAppearing; the parameterless constructor leaves this
		/// default instance in place.
		/// </summary>
		private Invernadero invernadero = new Invernadero();
        private List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        private List<HistorialPolinizacion> historialistobject = new List<HistorialPolinizacion>();

        public DetalleInvernadero ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// invernadero must not be null, because its Descripcion becomes the page title.
		/// </summary>
		public DetalleInvernadero(Invernadero invernadero, string contacto, string telefono,string nombre, string direccion)
		{
			InitializeComponent();
			this.contacto = contacto;
			this.telefono = telefono;
			this.nombre = nombre;
			this.direccion = direccion;
			this.invernadero = invernadero;

			agricultortb.Text = "Agricultor: " + nombre;
			contactotb.Text = "Contacto: " + contacto;
			numerotb.Text = "Teléfono: " + telefono;
            this.Title = invernadero.Descripcion;
		}


		/// <summary>
		/// This runs on every appearance, so both lists are rebuilt from the current cache rather
		/// than added to.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());

            var ColmenasHistorial = new List<IntroduccionModel>();

            try
            {
                // Introductions are flattened across all growers and greenhouses before filtering,
                // so two greenhouses holding 2 and 3 introductions give 5 entries. Null greenhouse
                // or introduction lists are skipped.
                for (int i = 0; i < agricultores.Count; i++)
                {
                    if (agricultores[i].Invernaderos != null)
                    {
                        for (int j = 0; j < agricultores[i].Invernaderos.Count; j++)
                        {
                            if (agricultores[i].Invernaderos[j].Introducciones != null)
                            {
                                for (int k = 0; k < agricultores[i].Invernaderos[j].Introducciones.Count; k++)
                                {
                                    ColmenasHistorial.Add(agricultores[i].Invernaderos[j].Introducciones[k]);
                                }
                            }
                        }
                    }
                }
                // Only introductions whose IdInv equals this greenhouse's Id remain.
                ColmenasHistorial.RemoveAll(x => x.IdInv != invernadero.Id);
            }
            catch (Exception)
            {
            }

            // With no sampling history cached, the history is empty; the introductions are still
            // listed below.
            if (Application.Current.Properties["HistorialPolinizaciones"] == null || Application.Current.Properties["HistorialPolinizaciones"].ToString() == "" || Application.Current.Properties["HistorialPolinizaciones"].ToString() == "[]")
            {
                historialistobject = new List<HistorialPolinizacion>();
            }
            else
            {
                historialistobject = JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());
            }

            var Listmuestreo = JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());


			// History records are matched to the greenhouse through Id_Nave rather than IdInv.
			historialistobject.RemoveAll(x => x.Id_Nave != invernadero.Id);
            // An empty introduction list shows lbl_info2 and leaves ColmenasList unchanged.
            if (ColmenasHistorial == null || ColmenasHistorial.Count == 0)
            {
                lbl_info2.IsVisible = true;
            }
            else
            {
                lbl_info2.IsVisible = false;
                ColmenasList.ItemsSource = ColmenasHistorial;
                ColmenasList.IsVisible = true;
            }

            if (historialistobject.Count != 0)
            {
                // The comparison is b against a, so the order is descending: a record with a later
                // Fecha_Creacion comes before an earlier one.
                historialistobject.Sort((a, b) => b.Fecha_Creacion.CompareTo(a.Fecha_Creacion));
                HistorialList.ItemsSource = historialistobject;
                lbl_info.IsVisible = false;
            }
            else
            {
                lbl_info.IsVisible = true;
            }
        }

		private async void Muestreo_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new SolicitudMuestreo(this.invernadero,contacto,telefono,nombre,direccion));
        }

		private async void Colmena_Clicked(object sender, EventArgs e)
		{
            // Only the hive request checks connectivity first; the sampling request opens without
            // this check.
            if (await Conexion.CheckInternetConnection())
            {
                await Navigation.PushAsync(new SolicitudColmenas(this.invernadero));
            }
            else
            {
                await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Manually deselect item.
            ((ListView)sender).SelectedItem = null;
        }
    }
}
