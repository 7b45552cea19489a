/*
 * Shows one stored pollination sample, lets the user change its level, percentage and comment, and
 * either queues the change on the device or sends it to the server at once. The constructor fills
 * the controls from the passed HistorialPolinizacion and unlocks them only when its Offline value
 * is 1 or 2. The picker handler keeps iddedatopolinizacion in step with the chosen level.
 * AgregarClicked writes the change into two JSON strings in Application.Current.Properties, the
 * sync queue under "ObjetoSync" and the history list under "HistorialPolinizaciones", matching
 * records by Fecha_Creacion, then persists them. Handle_Clicked removes the sample's queued copy,
 * posts it through Conexion.MandarPolinizaciones and restores the queue if the post fails.
 */
using RennoVio.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RennoVio.Views.Menu
{
    public partial class DetalleHistorial : ContentPage
    {
        /// <summary>
        /// The sample shown on the page. The parameterless constructor leaves this empty instance
        /// in place. Both click handlers read its Offline, Fecha_Creacion and
        /// Listadatospolinizacion.
        /// </summary>
        HistorialPolinizacion historialpolinizacion = new HistorialPolinizacion();
        /// <summary>
        /// Filled from the "GROWERS" property each time an edit is confirmed in AgregarClicked.
        /// </summary>
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        /// <summary>
        /// Logged-in producer, parsed from the "Productor" property in the constructor. Its Id
        /// becomes Id_Usr on every record built here and is the user id passed to the send call.
        /// </summary>
        Productor productor = new Productor();
        /// <summary>
        /// Id of the selected level, used to find the matching entry in Listadatospolinizacion. It
        /// starts from the sample's TipoPolinizacionId and is then set by the picker handler to 1,
        /// 2 or 3.
        /// </summary>
        long iddedatopolinizacion = 1;
        /// <summary>
        /// Builds the page with no sample, so every field keeps its default: productor is empty and
        /// iddedatopolinizacion is 1.
        /// </summary>
        public DetalleHistorial()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Copies the sample's values into the controls and decides whether they can be edited.
        /// </summary>
        public DetalleHistorial(HistorialPolinizacion historialpolinizacion)
        {
            InitializeComponent();
            this.historialpolinizacion = historialpolinizacion;
            iddedatopolinizacion = historialpolinizacion.TipoPolinizacionId;

            // The Properties indexer throws KeyNotFoundException for a missing key, so a producer
            // must already be stored before this page opens.
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());

            // The percentage is shown in the device culture's default number format.
            porcentajetb.Text = historialpolinizacion.Porcentaje.ToString();
            comentariostb.Text = historialpolinizacion.Comentario;
            this.Title = historialpolinizacion.Descripcion;
            // Only Offline values 1 and 2 leave the sample editable. Any other value, for example
            // 0, locks the fields and hides the modify button, so the sample can only be viewed.
            if (historialpolinizacion.Offline != 2 && historialpolinizacion.Offline != 1)
            {
                porcentajetb.IsEnabled = false;
                comentariostb.IsEnabled = false;
                pickerdatopoli.IsEnabled = false;
                botonmodificar.IsVisible = false;
            }
            else
            {
                porcentajetb.IsEnabled = true;
                comentariostb.IsEnabled = true;
                pickerdatopoli.IsEnabled = true;
                botonmodificar.IsVisible = true;
            }

            // The picker index is the level id minus one: a sample with TipoPolinizacionId 3
            // selects index 2, the third item. This relies on the picker listing the levels in id
            // order.
            pickerdatopoli.SelectedIndex = Convert.ToInt16(iddedatopolinizacion - 1);
        }

        /// <summary>
        /// Maps the picked text to a level id, so "Nivel 2" gives 2. Any other text leaves
        /// iddedatopolinizacion as it was.
        /// </summary>
        private void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            string tipoSeleccionado = (sender as Picker).SelectedItem.ToString();
            switch (tipoSeleccionado)
            {
                case "Nivel 1":
                    iddedatopolinizacion = 1;
                    break;
                case "Nivel 2":
                    iddedatopolinizacion = 2;
                    break;
                case "Nivel 3":
                    iddedatopolinizacion = 3;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Saves the edit on the device only and sends nothing. Work starts only when the user
        /// picks "Aceptar". Choosing "Cancelar" or dismissing the sheet leaves everything
        /// unchanged.
        /// </summary>
        async void AgregarClicked(object sender, EventArgs e)
        {
            var result = await DisplayActionSheet("¿Seguro que quieres modificar esta captura?", "Cancelar", null, "Aceptar");
            if (result == "Aceptar")
            {
                // An empty percentage counts as 0, as when the sample is sent.
                double porcentaje = 0;
                // Text such as "abc" shows the warning and stops here, while "55.5" sets
                // porcentaje to 55.5. Parsing follows the device culture.
                if (!string.IsNullOrEmpty(porcentajetb.Text) && !double.TryParse(porcentajetb.Text, out porcentaje))
                {
                    await DisplayAlert("Advertencia", "El porcentaje debe ser un número.", "Aceptar");
                    return;
                }
                // If no entry of Listadatospolinizacion has the selected id, datopoli stays this
                // empty instance. The level id, name and image written below are then its
                // defaults.
                DatosPolinizacion datopoli = new DatosPolinizacion();
                agricultores = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
                // Convert.ToInt16 throws OverflowException for an id outside the short range; ids
                // 1 to 3 pass unchanged.
                int dato = Convert.ToInt16(iddedatopolinizacion);
                for (int i = 0; i < historialpolinizacion.Listadatospolinizacion.Count; i++)
                {
                    if (historialpolinizacion.Listadatospolinizacion[i].Id_Dato_Poli == dato)
                    {
                        datopoli = historialpolinizacion.Listadatospolinizacion[i];
                        break;
                    }
                }
                // The sample is already in the device queue, so its queued entry is updated in
                // place rather than appended. A sample that is no longer queued (or no queue at
                // all) is queued again below.
                if ((historialpolinizacion.Offline == 1 || historialpolinizacion.Offline == 2) && Application.Current.Properties["ObjetoSync"] != null
                    && Newtonsoft.Json.JsonConvert.DeserializeObject<ObjectSync>(Application.Current.Properties["ObjetoSync"].ToString()).ListaPolinizaciones?.Exists(X => X.Fecha_Creacion == historialpolinizacion.Fecha_Creacion) == true)
                {
                    // The match test above treats a queue whose list is null as not holding the
                    // sample, because a null result is not equal to true. Such a queue goes to the
                    // else branch.
                    if (Application.Current.Properties["ObjetoSync"] != null)
                    {
                        // The queue is parsed again here. The record whose Fecha_Creacion equals
                        // the sample's is changed in place and kept in polinizacion, so the
                        // history copy below can mirror it.
                        Polinizaciones polinizacion = new Polinizaciones();
                        ObjectSync objetoSync = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjectSync>(Application.Current.Properties["ObjetoSync"].ToString());
                        for (int i = 0; i < objetoSync.ListaPolinizaciones.Count; i++)
                        {
                            if (objetoSync.ListaPolinizaciones[i].Fecha_Creacion == historialpolinizacion.Fecha_Creacion)
                            {
                                objetoSync.ListaPolinizaciones[i].TipoPolinizacionId = datopoli.Id_Dato_Poli;
                                objetoSync.ListaPolinizaciones[i].TipoPolinizacion = datopoli.Nombre_DatoPoli;
                                objetoSync.ListaPolinizaciones[i].Porcentaje = porcentaje;
                                objetoSync.ListaPolinizaciones[i].Comentario = comentariostb.Text;
                                // Offline 2 is written on every edited record, which also keeps
                                // the sample editable when this page opens again.
                                objetoSync.ListaPolinizaciones[i].Offline = 2;
                                polinizacion = objetoSync.ListaPolinizaciones[i];
                                break;
                            }

                        }
                        // The queue is written back as JSON before the history is touched. Both
                        // stay in memory only until SavePropertiesAsync runs below.
                        Application.Current.Properties["ObjetoSync"] = Newtonsoft.Json.JsonConvert.SerializeObject(objetoSync);

                        List<HistorialPolinizacion> listaHistorial = new List<HistorialPolinizacion>();
                        // The history list is a separate JSON copy of the same samples. It is
                        // edited too, or the stored history would keep the old values.
                        listaHistorial = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());
                        for (int i = 0; i < listaHistorial.Count; i++)
                        {
                            // Fecha_Creacion is the key that ties a history entry to its queued
                            // record. If two entries share a timestamp, only the first one is
                            // updated.
                            if (listaHistorial[i].Fecha_Creacion == historialpolinizacion.Fecha_Creacion)
                            {
                                listaHistorial[i].TipoPolinizacionId = datopoli.Id_Dato_Poli;
                                // Level name, percentage and comment come from the queued record
                                // just updated, which keeps history and queue identical.
                                listaHistorial[i].TipoPolinizacion = polinizacion.TipoPolinizacion;
                                listaHistorial[i].Porcentaje = polinizacion.Porcentaje;
                                listaHistorial[i].Comentario = polinizacion.Comentario;
                                listaHistorial[i].Offline = 2;
                                break;
                            }

                        }
                        Application.Current.Properties["HistorialPolinizaciones"] = Newtonsoft.Json.JsonConvert.SerializeObject(listaHistorial);
                        // Persists both properties, so the edit survives an app restart.
                        await Application.Current.SavePropertiesAsync();
                        await DisplayAlert("Aviso", "Tu captura se modificó con éxito. En el momento en el que se conecte a internet, deberá sincronizar su información.", "Aceptar");
                        // Leaves the page and returns to the previous one.
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // The sample is queued again in one of two ways. With no queue stored, a new
                    // queue is created that holds only this sample. Otherwise the sample is
                    // appended to the existing list. A sample whose Offline is neither 1 nor 2
                    // also reaches this branch.
                    if (Application.Current.Properties["ObjetoSync"] == null)
                    {
                        ObjectSync objetoSync = new ObjectSync();
                        List<Polinizaciones> listapolinizaciones = new List<Polinizaciones>();
                        Polinizaciones polinizacion = new Polinizaciones();

                        // Id and Folio_Polinizacion are copied from the history entry, so the
                        // queued record carries the same sample identity.
                        polinizacion.Id = historialpolinizacion.Id_Polinizacion;
                        polinizacion.Id_Usr = productor.Id;
                        polinizacion.Id_Nave = historialpolinizacion.Id_Nave;
                        polinizacion.Fecha_Creacion = historialpolinizacion.Fecha_Creacion;
                        polinizacion.Folio_Polinizacion = historialpolinizacion.Folio_Polinizacion;
                        // Revisado starts false on every record built in this page.
                        polinizacion.Revisado = false;
                        polinizacion.TipoPolinizacionId = datopoli.Id_Dato_Poli;
                        polinizacion.TipoPolinizacion = datopoli.Nombre_DatoPoli;
                        polinizacion.Porcentaje = porcentaje;
                        polinizacion.Comentario = comentariostb.Text;
                        // Imagen comes from the chosen level's entry, not from the sample itself.
                        polinizacion.Imagen = datopoli.Img_DatoPoli;
                        polinizacion.Offline = 2;

                        listapolinizaciones.Add(polinizacion);

                        objetoSync.ListaPolinizaciones = listapolinizaciones;

                        // The new queue holds exactly one record, this sample.
                        Application.Current.Properties["ObjetoSync"] = Newtonsoft.Json.JsonConvert.SerializeObject(objetoSync);

                        List<HistorialPolinizacion> listaHistorial = new List<HistorialPolinizacion>();
                        // The same history update as in the branch above, taking its values from
                        // the record just queued.
                        listaHistorial = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());
                        for (int i = 0; i < listaHistorial.Count; i++)
                        {
                            if (listaHistorial[i].Fecha_Creacion == historialpolinizacion.Fecha_Creacion)
                            {
                                listaHistorial[i].TipoPolinizacionId = datopoli.Id_Dato_Poli;
                                listaHistorial[i].TipoPolinizacion = polinizacion.TipoPolinizacion;
                                listaHistorial[i].Porcentaje = polinizacion.Porcentaje;
                                listaHistorial[i].Comentario = polinizacion.Comentario;
                                listaHistorial[i].Offline = 2;
                                break;
                            }

                        }
                        Application.Current.Properties["HistorialPolinizaciones"] = Newtonsoft.Json.JsonConvert.SerializeObject(listaHistorial);
                        await Application.Current.SavePropertiesAsync();
                        await DisplayAlert("Aviso", "Tu captura se modificó con éxito. En el momento en el que se conecte a internet, deberá sincronizar su información.", "Aceptar");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        //hay otros que ya existen en la lista
                        var objetoSync = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjectSync>(Application.Current.Properties["ObjetoSync"].ToString());
                        Polinizaciones polinizacion = new Polinizaciones();

                        polinizacion.Id = historialpolinizacion.Id_Polinizacion;
                        polinizacion.Id_Usr = productor.Id;
                        polinizacion.Id_Nave = historialpolinizacion.Id_Nave;
                        polinizacion.Fecha_Creacion = historialpolinizacion.Fecha_Creacion;
                        polinizacion.Folio_Polinizacion = historialpolinizacion.Folio_Polinizacion;
                        polinizacion.Revisado = false;
                        polinizacion.TipoPolinizacionId = datopoli.Id_Dato_Poli;
                        polinizacion.TipoPolinizacion = datopoli.Nombre_DatoPoli;
                        polinizacion.Porcentaje = porcentaje;
                        polinizacion.Comentario = comentariostb.Text;
                        polinizacion.Imagen = datopoli.Img_DatoPoli;
                        polinizacion.Offline = 2;

                        // The record is appended at the end, and the records already queued are
                        // kept unchanged.
                        objetoSync.ListaPolinizaciones.Add(polinizacion);

                        Application.Current.Properties["ObjetoSync"] = Newtonsoft.Json.JsonConvert.SerializeObject(objetoSync);

                        List<HistorialPolinizacion> listaHistorial = new List<HistorialPolinizacion>();
                        // History is updated the same way as in the other branches, keyed by
                        // Fecha_Creacion.
                        listaHistorial = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistorialPolinizacion>>(Application.Current.Properties["HistorialPolinizaciones"].ToString());
                        for (int i = 0; i < listaHistorial.Count; i++)
                        {
                            if (listaHistorial[i].Fecha_Creacion == historialpolinizacion.Fecha_Creacion)
                            {
                                listaHistorial[i].TipoPolinizacionId = datopoli.Id_Dato_Poli;
                                listaHistorial[i].TipoPolinizacion = polinizacion.TipoPolinizacion;
                                listaHistorial[i].Porcentaje = polinizacion.Porcentaje;
                                listaHistorial[i].Comentario = polinizacion.Comentario;
                                listaHistorial[i].Offline = 2;
                                break;
                            }

                        }
                        Application.Current.Properties["HistorialPolinizaciones"] = Newtonsoft.Json.JsonConvert.SerializeObject(listaHistorial);
                        await Application.Current.SavePropertiesAsync();
                        await DisplayAlert("Aviso", "Tu captura se modificó con éxito. En el momento en el que se conecte a internet, deberá sincronizar su información.", "Aceptar");
                        await Navigation.PopAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Sends the sample to the server at once, as a one-record ObjectSync. It works in this
        /// order: reject a sample already sent, check level and percentage, check connectivity, ask
        /// for confirmation, build the record, drop its queued copy, send, and put the queue back
        /// on failure.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            // This is the same Offline test as in the constructor, so a locked sample gets only
            // the warning.
            if (historialpolinizacion.Offline != 2 && historialpolinizacion.Offline != 1)
            {
                await DisplayAlert("Advertencia", "Este muestreo se envió con anterioridad.", "Aceptar");
            }
            else
            {
                // Proceeds only for a nonzero level id. The picker handler only ever sets 1, 2 or
                // 3.
                if (iddedatopolinizacion != 0)
                {
                    double porcentaje = 0;
                    // The check accepts empty text, which leaves porcentaje at 0, or a number from
                    // 0 up to but not including 101. "100.5" passes, while "101" or "-1" fails. A
                    // failed check shows no message, and the click does nothing.
                    if ((string.IsNullOrEmpty(porcentajetb.Text) || double.TryParse(porcentajetb.Text, out porcentaje)) && porcentaje >= 0 && porcentaje < 101)
                    {
                        // Without a connection, as judged by Conexion.CheckInternetConnection, the
                        // method returns and shows no message.
                        if (await Conexion.CheckInternetConnection())
                        {

                            DatosPolinizacion datoparaenviar = new DatosPolinizacion();
                            var result = await DisplayActionSheet("¿Estás seguro que quieres enviar este muestreo?", "Cancelar", null, "Aceptar");
                            if (result == "Aceptar")
                            {
                                // The level is found by comparing Id_Dato_Poli with the long
                                // field. If nothing matches, datoparaenviar stays empty.
                                for (int i = 0; i < historialpolinizacion.Listadatospolinizacion.Count; i++)
                                {
                                    if (historialpolinizacion.Listadatospolinizacion[i].Id_Dato_Poli == iddedatopolinizacion)
                                    {
                                        datoparaenviar = historialpolinizacion.Listadatospolinizacion[i];
                                        break;
                                    }
                                }
                                Polinizaciones polinizacion = new Polinizaciones();
                                polinizacion.Id = historialpolinizacion.Id_Polinizacion;
                                polinizacion.Id_Usr = productor.Id;
                                polinizacion.Id_Nave = historialpolinizacion.Id_Nave;
                                polinizacion.Fecha_Creacion = historialpolinizacion.Fecha_Creacion;
                                polinizacion.Folio_Polinizacion = historialpolinizacion.Folio_Polinizacion;
                                polinizacion.Revisado = false;
                                polinizacion.TipoPolinizacionId = datoparaenviar.Id_Dato_Poli;
                                polinizacion.TipoPolinizacion = datoparaenviar.Nombre_DatoPoli;
                                // An empty or null percentage becomes 0, as in the range test
                                // above, and an empty or null comment becomes "".
                                if (porcentajetb.Text == null || porcentajetb.Text == "")
                                {
                                    polinizacion.Porcentaje = 0;
                                }
                                else
                                {
                                    polinizacion.Porcentaje = Convert.ToDouble(porcentajetb.Text);
                                }

                                if (comentariostb.Text == "" || comentariostb.Text == null)
                                {
                                    polinizacion.Comentario = "";
                                }
                                else
                                {

                                    polinizacion.Comentario = comentariostb.Text;
                                }
                                polinizacion.Imagen = datoparaenviar.Img_DatoPoli;



                                // The payload is built fresh and holds only this record, so other
                                // queued samples are not sent by this button.
                                ObjectSync objetosync = new ObjectSync();
                                List<Polinizaciones> polinizaciones = new List<Polinizaciones>();
                                objetosync.ListaPolinizaciones = polinizaciones;
                                objetosync.ListaPolinizaciones.Add(polinizacion);

                                // Drops this sample's queued copy, matched by Fecha_Creacion,
                                // before sending. If that leaves the queue empty, the key is set
                                // to null. The null check at the top of AgregarClicked relies on
                                // that. If the send fails, the queue is put back as it was.
                                var pendientes = Application.Current.Properties["ObjetoSync"];
                                // pendientes keeps the raw stored value, a JSON string or null,
                                // not a parsed object. Writing it back later therefore reproduces
                                // the stored queue exactly.
                                if (Application.Current.Properties["ObjetoSync"] != null)
                                {
                                    var pendientesSync = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjectSync>(Application.Current.Properties["ObjetoSync"].ToString());
                                    if (pendientesSync.ListaPolinizaciones != null)
                                    {
                                        for (int i = 0; i < pendientesSync.ListaPolinizaciones.Count; i++)
                                        {
                                            if (polinizacion.Fecha_Creacion == pendientesSync.ListaPolinizaciones[i].Fecha_Creacion)
                                            {
                                                // The copy is removed by the same Fecha_Creacion key
                                                // that AgregarClicked uses, and only the first match
                                                // is dropped.
                                                pendientesSync.ListaPolinizaciones.Remove(pendientesSync.ListaPolinizaciones[i]);
                                                break;
                                            }
                                        }
                                        if (pendientesSync.ListaPolinizaciones.Count == 0)
                                        {
                                            Application.Current.Properties["ObjetoSync"] = null;
                                            await Application.Current.SavePropertiesAsync();
                                        }
                                        else
                                        {
                                            Application.Current.Properties["ObjetoSync"] = Newtonsoft.Json.JsonConvert.SerializeObject(pendientesSync);
                                            await Application.Current.SavePropertiesAsync();
                                        }
                                    }
                                }

                                // The sample goes out as serialized ObjectSync JSON together with
                                // the producer's id. The call returns a boolean success flag.
                                var Respuesta = await Conexion.MandarPolinizaciones(Newtonsoft.Json.JsonConvert.SerializeObject(objetosync), productor.Id);
                                if (Respuesta)
                                {
                                    await DisplayAlert("Aviso", "Su muestreo se envió con éxito.", "Aceptar");
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // Restoring pendientes re-queues the sample's earlier stored
                                    // edit, not the values just typed, because those were never
                                    // written to the queue.
                                    Application.Current.Properties["ObjetoSync"] = pendientes;
                                    await Application.Current.SavePropertiesAsync();
                                    await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                                }

                            }


                        }
                    }
                }

            }

        }
    }
}
