/*
 * Builds one pollination sample from the percentage, the level picker and the comment, for a
 * greenhouse that is either passed in or chosen from the stored grower's greenhouses. Both
 * constructors call Cargar first, which reads the producer, the grower list and the current grower
 * from Application.Current.Properties. Guardar_Tapped validates the percentage and builds a
 * Polinizaciones to send plus a matching HistorialPolinizacion. It then either sends the sample
 * and stores the history entry with Offline 0, or hands both to GuardarOffline. Every stored
 * change is followed by SavePropertiesAsync before the page is popped.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Newtonsoft.Json;
using RennoVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    /// <summary>
    /// Creates a pollination capture, the new counterpart of DetalleHistorial. The capture is added
    /// to "HistorialPolinizaciones"; it is sent with ActualizarCapturas, or kept in "ObjetoSync"
    /// with Offline 1 ("Creado sin sincronizar") until the next sync.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolicitudMuestreo : ContentPage
    {
        private Invernadero invernadero;
        /// <summary>
        /// The contact fields are copied only into the history entry; the Polinizaciones that is
        /// sent does not carry them.
        /// </summary>
        private string contacto;
        private string telefono;
        private string nombre;
        private string direccion;
        private Productor productor = new Productor();
        private GrowerAbejorros agricultor = new GrowerAbejorros();
        private List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        /// <summary>
        /// True only after the parameterless constructor. It tells Guardar_Tapped to take the
        /// greenhouse from the picker, because invernadero stays null in that case.
        /// </summary>
        private bool poliesnull;
        /// <summary>
        /// Blocks repeat taps on save; every path that stays on the page flips it back, and
        /// OnAppearing clears it.
        /// </summary>
        private bool click;

        /// <summary>
        /// With no greenhouse given, the grower's greenhouses are offered in a picker, as in
        /// NuevoMuestreo(null), and the grower's own contact data go with the capture.
        /// </summary>
        public SolicitudMuestreo()
        {
            InitializeComponent();
            Cargar();

            // These read agricultor as Cargar left it, so Cargar must run first.
            contacto = agricultor.Contacto;
            telefono = agricultor.Telefono;
            nombre = agricultor.Nombre;
            direccion = agricultor.Direccion;

            lblInv.IsVisible = true;
            invernaderospicker.IsVisible = true;
            invernaderospicker.ItemsSource = GetInvernaderos(agricultor.Invernaderos);
            // Preselects the first greenhouse, so the picker always has a selection when the list
            // is not empty.
            invernaderospicker.SelectedIndex = 0;
            poliesnull = true;
        }

        public SolicitudMuestreo(Invernadero invernadero, string contacto, string telefono, string nombre, string direccion)
        {
            InitializeComponent();
            Cargar();

            this.invernadero = invernadero;
            this.contacto = contacto;
            this.telefono = telefono;
            this.nombre = nombre;
            this.direccion = direccion;
            // Only this constructor sets a title. poliesnull stays false, so the greenhouse given
            // here is the one used.
            Title = invernadero.Descripcion;
        }

        private void Cargar()
        {
            // "Productor", "GROWERS" and "GROWER" must all be stored; the indexer throws for a
            // missing key.
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            // Replaces the stored GROWER with the entry that has the same Id in GROWERS, so its
            // greenhouses and contacts come from that list. With no match, Find leaves agricultor
            // null.
            agricultor = agricultores.Find(X => X.Id == agricultor.Id);
            // Preselects the first level, so the level id computed in Guardar_Tapped is at least
            // 1.
            pickerdatopoli.SelectedIndex = 0;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the tap guard each time the page shows.
            click = false;
        }

        async void Guardar_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                // TryParse follows the current culture, so whether "12.5" or "12,5" is accepted
                // depends on the phone's locale. Empty or non-numeric text gets the empty-field
                // message.
                if (double.TryParse(porcentajetb.Text, out double porcentaje))
                {
                    // The upper bound is < 101, so 100.5 passes as well as 100, while any negative
                    // value is rejected.
                    if (porcentaje >= 0 && porcentaje < 101)
                    {
                        // The picker holds Descripcion values, so two greenhouses with the same
                        // description resolve to the first one in the list.
                        Invernadero inv = poliesnull ? agricultor.Invernaderos.Find(X => X.Descripcion == invernaderospicker.SelectedItem.ToString()) : invernadero;

                        // The level data come from the greenhouse; an unknown level keeps an empty
                        // entry, as in DetalleHistorial.
                        // The picker's items are "Nivel 1" to "Nivel 3", so the level id is its index + 1.
                        long iddedatopolinizacion = pickerdatopoli.SelectedIndex + 1;
                        DatosPolinizacion datopoli = new DatosPolinizacion();
                        if (inv.DatosPolinizacion != null)
                        {
                            datopoli = inv.DatosPolinizacion.Find(X => X.Id_Dato_Poli == iddedatopolinizacion) ?? datopoli;
                        }

                        // Fecha_Creacion is the key DetalleHistorial matches both stored lists by.
                        Polinizaciones polinizacion = new Polinizaciones
                        {
                            Id = 0,
                            Id_Usr = productor.Id,
                            Id_Nave = inv.Id,
                            Fecha_Creacion = DateTime.Now,
                            Folio_Polinizacion = Guid.NewGuid().ToString().Substring(0, 6),
                            Revisado = false,
                            TipoPolinizacionId = iddedatopolinizacion,
                            TipoPolinizacion = datopoli.Nombre_DatoPoli,
                            Porcentaje = porcentaje,
                            Comentario = string.IsNullOrEmpty(comentariostb.Text) ? "" : comentariostb.Text,
                            Imagen = datopoli.Img_DatoPoli,
                            Offline = 1
                        };

                        // The history entry copies folio, date, level, percentage and comment from
                        // polinizacion, so both records agree. The folio is the first six
                        // characters of a new Guid string, and the sample always starts with Id 0
                        // and Offline 1.
                        HistorialPolinizacion historial = new HistorialPolinizacion
                        {
                            Contacto = contacto,
                            Telefono = telefono,
                            Nombre_Empresa = nombre,
                            Direccion = direccion,
                            Id_Nave = inv.Id,
                            Descripcion = inv.Descripcion,
                            Producto = inv.Producto,
                            Folio_Polinizacion = polinizacion.Folio_Polinizacion,
                            Fecha_Creacion = polinizacion.Fecha_Creacion,
                            TipoPolinizacionId = polinizacion.TipoPolinizacionId,
                            TipoPolinizacion = polinizacion.TipoPolinizacion,
                            Porcentaje = polinizacion.Porcentaje,
                            Comentario = polinizacion.Comentario,
                            Offline = 1,
                            // DetalleHistorial walks this list to send or modify the capture.
                            Listadatospolinizacion = inv.DatosPolinizacion ?? new List<DatosPolinizacion>()
                        };

                        // With no connection the sample is queued straight away, without asking.
                        if (await Conexion.CheckInternetConnection())
                        {
                            // "Sí" sends and "No" queues. Any other result, such as a dismissed
                            // sheet, leaves the form open with the tap guard cleared.
                            string answer = await DisplayActionSheet(("¿Deseas enviar este muestreo?"), null, null, "Sí", "No");
                            if (answer == "Sí")
                            {
                                // A one-item ObjectSync, the same shape GuardarOffline queues, is
                                // sent directly instead of being queued.
                                ObjectSync objetosync = new ObjectSync { ListaPolinizaciones = new List<Polinizaciones> { polinizacion } };
                                bool enviado = false;

                                using (UserDialogs.Instance.Loading("Enviando", null, null, true, null))
                                {
                                    // SyncPendiente is awaited first under the same dialog, but
                                    // only ActualizarCapturas' result decides success.
                                    await Conexion.SyncPendiente();
                                    enviado = await Conexion.ActualizarCapturas(JsonConvert.SerializeObject(objetosync), productor.Id);
                                }

                                if (enviado)
                                {
                                    // A sent sample enters the history with Offline 0 and is never
                                    // added to ObjetoSync.
                                    historial.Offline = 0;
                                    GuardarHistorial(historial);
                                    // Writes the Properties changed by GuardarHistorial to storage
                                    // before the page is left.
                                    await Application.Current.SavePropertiesAsync();
                                    await DisplayAlert("Aviso", "Su muestreo se envió con éxito.", "Aceptar");
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // Nothing was stored; the form stays as it is for another try.
                                    await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                                    click = !click;
                                }
                            }
                            else if (answer == "No")
                            {
                                // Queues the sample and adds it to the history with Offline 1,
                                // then persists both before leaving.
                                GuardarOffline(polinizacion, historial);
                                await Application.Current.SavePropertiesAsync();
                                await DisplayAlert("Aviso", "Muestreo guardado, sincroniza más tarde.", "Aceptar");
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                click = !click;
                            }
                        }
                        else
                        {
                            // Same storage steps as the "No" answer, with a message that asks the
                            // user to sync once online.
                            GuardarOffline(polinizacion, historial);
                            await Application.Current.SavePropertiesAsync();
                            await DisplayAlert("Aviso", "Muestreo guardado, sincroniza cuando tengas conexión a internet.", "Aceptar");
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Aviso", "El porcentaje debe ser de 0 a 100.", "Aceptar");
                        porcentajetb.Focus();
                        // The percentage entry keeps its text and gets focus, so the value can be
                        // corrected in place.
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Aviso", "EL campo no puede estar vacío.", "Aceptar");
                    porcentajetb.Focus();
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Queues the capture in "ObjetoSync", starting a new queue when there is none, and adds it
        /// to the history.
        /// </summary>
        private void GuardarOffline(Polinizaciones polinizacion, HistorialPolinizacion historial)
        {
            ObjectSync objetoSync = null;
            // An absent key or a null value starts a new queue, and so does a stored value that
            // deserializes to null.
            if (Application.Current.Properties.ContainsKey("ObjetoSync") && Application.Current.Properties["ObjetoSync"] != null)
            {
                objetoSync = JsonConvert.DeserializeObject<ObjectSync>(Application.Current.Properties["ObjetoSync"].ToString());
            }
            if (objetoSync == null)
            {
                objetoSync = new ObjectSync();
            }
            // A queue deserialized without ListaPolinizaciones gets an empty list first. The whole
            // deserialized object is then written back, so the other members it holds are kept.
            if (objetoSync.ListaPolinizaciones == null)
            {
                objetoSync.ListaPolinizaciones = new List<Polinizaciones>();
            }
            objetoSync.ListaPolinizaciones.Add(polinizacion);
            // Only the in-memory Properties change here; the callers follow with
            // SavePropertiesAsync.
            Application.Current.Properties["ObjetoSync"] = JsonConvert.SerializeObject(objetoSync);

            // The history gets the entry too, so a queued sample shows up in
            // HistorialPolinizaciones with Offline 1.
            GuardarHistorial(historial);
        }

        /// <summary>
        /// LoginPage leaves "HistorialPolinizaciones" as "", which starts a new list.
        /// </summary>
        private void GuardarHistorial(HistorialPolinizacion historial)
        {
            List<HistorialPolinizacion> listaHistorial = null;
            if (Application.Current.Properties.ContainsKey("HistorialPolinizaciones") && Application.Current.Properties["HistorialPolinizaciones"] != null)
            {
                listaHistorial = JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());
            }
            // A null deserialization result starts a new list; otherwise the new entry is appended
            // after the stored ones, and the whole list is rewritten.
            if (listaHistorial == null)
            {
                listaHistorial = new List<HistorialPolinizacion>();
            }
            listaHistorial.Add(historial);
            Application.Current.Properties["HistorialPolinizaciones"] = JsonConvert.SerializeObject(listaHistorial);
        }

        /// <summary>
        /// Keeps the list order, so picker index i is greenhouse i. A null list makes the foreach
        /// throw.
        /// </summary>
        private List<string> GetInvernaderos(List<Invernadero> invernaderos)
        {
            List<string> invernaderosList = new List<string>();
            foreach (Invernadero Invernadero in invernaderos)
            {
                invernaderosList.Add(Invernadero.Descripcion);
            }
            return invernaderosList;
        }
    }
}
