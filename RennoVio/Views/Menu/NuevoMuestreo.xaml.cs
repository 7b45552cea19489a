/*
 * Backs a page for entering one pollination sample for a greenhouse: a sample size, three level
 * counts, a date and a comment, with a live percentage of the sample the levels cover. The
 * constructor loads the grower list and the current grower from Application.Current.Properties,
 * and when editing it fills the form from a stored sample. Samples that already have a server Id
 * open read-only with a delete action. The text handlers keep the three levels from summing past
 * the sample size. Saving merges the sample into a pending sync object, then either sends it or
 * stores it with the grower data in the app properties, and returns to the greenhouse page.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Models;
using Acr.UserDialogs;

namespace RennoVio.Views.Menu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NuevoMuestreo : ContentPage
	{
        /// <summary>
        /// Sample size last read from the sample entry. The level handlers divide by it and treat
        /// zero as not yet entered.
        /// </summary>
        int n_muestra;
        /// <summary>
        /// True when the page opened on a stored sample. Saving then replaces that sample at
        /// indexPoli instead of appending, and keeps its creation date.
        /// </summary>
        bool editar;
        /// <summary>
        /// Set when no greenhouse was passed in, so saving takes the greenhouse from the picker's
        /// selected description.
        /// </summary>
        bool poliesnull;
        Invernadero Invernadero;
        /// <summary>
        /// Position of the edited sample in its greenhouse's list, found by folio in the
        /// constructor and reused by SaveCurrentProperties.
        /// </summary>
        int indexPoli;
        /// <summary>
        /// Blocks repeat taps on save. Guardar_Tapped sets it on entry and flips it back on each
        /// path that leaves the page open, and OnAppearing clears it.
        /// </summary>
        bool click;
        /// <summary>
        /// After the constructor runs, this is the same object as the matching element of
        /// agricultores. Changes made through it therefore land in the list that is serialized
        /// back.
        /// </summary>
        GrowerAbejorros agricultor = new GrowerAbejorros();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        Polinizaciones polinizacion = new Polinizaciones();
        public NuevoMuestreo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The greenhouse may be null. In that case the picker is shown and the sample is tied to
        /// the chosen greenhouse when saved.
        /// </summary>
        public NuevoMuestreo(Invernadero Invernadero)
        {
            InitializeComponent();
            n_muestra = 0;
            editar = false;
            this.Invernadero = Invernadero;

            // Both the GROWERS and GROWER keys must be present in the properties, or the indexer
            // throws.
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());

            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            // Replaces the deserialized grower with the matching element of the list, so later
            // edits reach agricultores.
            agricultor = agricultores.Find(X => X.Id == agricultor.Id);

            if (Invernadero != null)
            {
                // This reassigns the parameter, not the field. The field keeps the caller's
                // object, while the rest of the constructor reads the grower's own copy. A
                // greenhouse that is not found makes the parameter null and sends the page to the
                // picker branch.
                Invernadero = agricultor.Invernaderos.Find(X => X.Id == Invernadero.Id);
            }

            if (Invernadero != null)
            {
                editar = Convert.ToBoolean(Application.Current.Properties["Editar"]);
                
                if (editar)
                {
                    polinizacion = JsonConvert.DeserializeObject<Polinizaciones>(Application.Current.Properties["Polinizacion"].ToString());

                    // Found by folio rather than Id, because samples not yet synced still have an
                    // Id of 0.
                    indexPoli = Invernadero.Polinizaciones.FindIndex(X => X.Folio_Polinizacion == polinizacion.Folio_Polinizacion);

                    Title = (polinizacion.Id == 0 ? "Editar Muestreo" : "Muestreo de Polinización");

                    n_muestra = polinizacion.Muestreo;
                    int valueNivel1 = polinizacion.Nivel1;
                    int valueNivel2 = polinizacion.Nivel2;
                    int valueNivel3 = polinizacion.Nivel3;
                    DateTime Fecha = polinizacion.Fecha_Creacion;

                    muestraEntry.Text = polinizacion.Muestreo.ToString();
                    Nivel1.Text = Convert.ToString(valueNivel1);
                    Nivel2.Text = Convert.ToString(valueNivel2);
                    Nivel3.Text = Convert.ToString(valueNivel3);
                    // Integer division runs before the conversion to decimal, so the fraction is
                    // dropped. For example, levels 2, 1 and 0 over a sample of 7 give 300 / 7 =
                    // 42, shown as 42%.
                    decimal porcentaje = (100 * (valueNivel1 + valueNivel2 + valueNivel3)) / (n_muestra);
                    totalEntry.Text = porcentaje.ToString("0.##") + "%";
                    dtpFecha.Date = Fecha;
                    comentariostb.Text = polinizacion.Comentario;
                }

                // A sample with a server Id is view-only: the inputs are disabled, the save area
                // is hidden and a delete item is added. When not editing, polinizacion is the
                // fresh instance from the field initializer.
                if (polinizacion.Id > 0)
                {
                    muestraEntry.IsEnabled = false;
                    Nivel1.IsEnabled = false;
                    Nivel2.IsEnabled = false;
                    Nivel3.IsEnabled = false;
                    comentariostb.IsEnabled = false;
                    stackguardar.IsVisible = false;

                    ToolbarItem ToolBorrar = new ToolbarItem { Text = "Eliminar", IconImageSource = "trash.png" };
                    ToolBorrar.Clicked += ToolBorrar_Clicked;
                    ToolbarItems.Add(ToolBorrar);
                }
            }
            else
            {
                // Picker items are greenhouse descriptions in list order, and the first one is
                // preselected. GetIdInvernadero and SaveCurrentProperties map the selection back
                // by description.
                lblInv.IsVisible = true;
                invernaderospicker.IsVisible = true;
                invernaderospicker.ItemsSource = GetInvernaderos(agricultor.Invernaderos);
                invernaderospicker.SelectedIndex = 0;
                poliesnull = true;
            }
        }

        /// <summary>
        /// Deletes the shown sample after confirmation, re-reading it from the properties instead
        /// of using the field. Without a connection nothing happens. Pending local data is synced
        /// before the delete call, and on success the page closes.
        /// </summary>
        private async void ToolBorrar_Clicked(object sender, EventArgs e)
        {
            polinizacion = JsonConvert.DeserializeObject<Polinizaciones>(Application.Current.Properties["Polinizacion"].ToString());
            Productor productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());

            string answer = await DisplayActionSheet(("¿Desea eliminar esta polinización?"), null, null, "Aceptar", "Cancelar");

            if (answer == "Aceptar")
            {
                if (await Conexion.CheckInternetConnection())
                {
                    long polinizacionId = polinizacion.Id;

                    bool eliminado = false;

                    using (UserDialogs.Instance.Loading("Eliminando", null, null, true, null))
                    {
                        await Conexion.SyncPendiente();

                        eliminado = await Conexion.EliminarPolinizacion(polinizacionId, productor.Id);
                    }

                    if (eliminado)
                    {
                        await DisplayAlert("Aviso", "Polinización eliminada.", "Aceptar");

                        await Navigation.PopAsync();
                    }else
                    {
                        await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                        click = !click;
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            // Clearing the flag on every appearance allows saving again after returning to this
            // page.
            base.OnAppearing();

            click = false;
        }

        /// <summary>
        /// Runs when the sample size changes and recomputes the percentage from the current levels.
        /// It shows 0% when the levels already exceed the new size, for example levels totalling 12
        /// against a sample of 10.
        /// </summary>
        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valueNivel1 = string.IsNullOrEmpty(Nivel1.Text) ? 0 : Convert.ToInt32(Nivel1.Text);
            int valueNivel2 = string.IsNullOrEmpty(Nivel2.Text) ? 0 : Convert.ToInt32(Nivel2.Text);
            int valueNivel3 = string.IsNullOrEmpty(Nivel3.Text) ? 0 : Convert.ToInt32(Nivel3.Text);

            // An emptied entry skips this block and leaves n_muestra at its last value.
            if (!(string.IsNullOrEmpty(e.NewTextValue)))
            {
                n_muestra = Convert.ToInt32(e.NewTextValue);
                if (n_muestra > 0)
                {
                    if (n_muestra >= (valueNivel1 + valueNivel2 + valueNivel3))
                    {
                        decimal porcentaje = (100 * (valueNivel1 + valueNivel2 + valueNivel3)) / (n_muestra);
                        totalEntry.Text = porcentaje.ToString("0.##") + "%";
                    }
                    else
                    {
                        totalEntry.Text = "0%";
                    }
                }else
                {
                    // The alert is not awaited. Clearing the entry raises this handler again with
                    // empty text, which then skips everything.
                    DisplayAlert("Aviso", "La muestra no puede ser menor que cero.", "Aceptar");
                    muestraEntry.Text = "";
                    muestraEntry.Focus();
                }
            }
        }

        /// <summary>
        /// faltante is the room the other two levels leave for level 1. With a sample of 10 and
        /// levels 2 and 3 at 3 and 4, typing 3 gives 100%. Typing 35 then exceeds 3, so the last
        /// digit is dropped, restoring 3.
        /// </summary>
        private void N1_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valueNivel1 = string.IsNullOrEmpty(Nivel1.Text) ? 0 : Convert.ToInt32(Nivel1.Text);
            int valueNivel2 = string.IsNullOrEmpty(Nivel2.Text) ? 0 : Convert.ToInt32(Nivel2.Text);
            int valueNivel3 = string.IsNullOrEmpty(Nivel3.Text) ? 0 : Convert.ToInt32(Nivel3.Text);
            int faltante = n_muestra - valueNivel2 - valueNivel3;

            if (n_muestra != 0)
            {
                if (valueNivel1 <= faltante)
                {
                    decimal porcentaje = (100 * (valueNivel1 + valueNivel2 + valueNivel3)) / (n_muestra);
                    totalEntry.Text = porcentaje.ToString("0.##") + "%";
                }
                else
                {
                    DisplayAlert("Atención", "El valor excede el tamaño de la muestra.", "Aceptar");
                    string editado = Nivel1.Text;
                    // Removing the last character undoes the keystroke that overflowed. Setting
                    // the text raises this handler again with the shortened value, which passes
                    // the check.
                    editado = editado.Remove(editado.Length - 1);
                    Nivel1.Text = editado;
                    Nivel1.Focus();
                }
            }
            // Clearing the level below raises this handler again with an empty value; that is no
            // entry and asks nothing.
            else if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                DisplayAlert("Atención", "Introduce el tamaño de la muestra.", "Aceptar");
                muestraEntry.Focus();
                Nivel1.Text = "";
            }
        }

        /// <summary>
        /// Same checks as N1_TextChanged, with level 2 as the edited value and levels 1 and 3
        /// limiting it.
        /// </summary>
        private void N2_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valueNivel1 = string.IsNullOrEmpty(Nivel1.Text) ? 0 : Convert.ToInt32(Nivel1.Text);
            int valueNivel2 = string.IsNullOrEmpty(Nivel2.Text) ? 0 : Convert.ToInt32(Nivel2.Text);
            int valueNivel3 = string.IsNullOrEmpty(Nivel3.Text) ? 0 : Convert.ToInt32(Nivel3.Text);
            int faltante = n_muestra - valueNivel1 - valueNivel3;

            if (n_muestra != 0)
            {
                if (valueNivel2 <= faltante)
                {
                    decimal porcentaje = (100 * (valueNivel1 + valueNivel2 + valueNivel3)) / (n_muestra);
                    totalEntry.Text = porcentaje.ToString("0.##") + "%";

                }
                else
                {
                    DisplayAlert("Atención", "El valor excede el tamaño de la muestra.", "Aceptar");
                    string editado = Nivel2.Text;
                    editado = editado.Remove(editado.Length - 1);
                    Nivel2.Text = editado;
                    Nivel2.Focus();
                }
            }
            else if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                DisplayAlert("Atención", "Introduce el tamaño de la muestra.", "Aceptar");
                muestraEntry.Focus();
                Nivel2.Text = "";
            }
        }

        /// <summary>
        /// Same checks as N1_TextChanged, with level 3 as the edited value and levels 1 and 2
        /// limiting it.
        /// </summary>
        private void N3_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valueNivel1 = string.IsNullOrEmpty(Nivel1.Text) ? 0 : Convert.ToInt32(Nivel1.Text);
            int valueNivel2 = string.IsNullOrEmpty(Nivel2.Text) ? 0 : Convert.ToInt32(Nivel2.Text);
            int valueNivel3 = string.IsNullOrEmpty(Nivel3.Text) ? 0 : Convert.ToInt32(Nivel3.Text);
            int faltante = n_muestra - valueNivel1 - valueNivel2;

            if (n_muestra != 0)
            {
                if (valueNivel3 <= faltante)
                {
                    decimal porcentaje = (100 * (valueNivel1 + valueNivel2 + valueNivel3)) / (n_muestra);
                    totalEntry.Text = porcentaje.ToString("0.##") + "%";
                }
                else
                {
                    DisplayAlert("Atención", "El valor excede el tamaño de la muestra.", "Aceptar");
                    string editado = Nivel3.Text;
                    editado = editado.Remove(editado.Length - 1);
                    Nivel3.Text = editado;
                    Nivel3.Focus();
                }
            }
            else if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                DisplayAlert("Atención", "Introduce el tamaño de la muestra.", "Aceptar");
                muestraEntry.Focus();
                Nivel3.Text = "";
            }
        }

        /// <summary>
        /// Each info icon opens the same popup page, passing the level number 1, 2 or 3.
        /// </summary>
        async void ImgNivel1_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoPG(1));
        }

        async void ImgNivel2_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoPG(2));
        }

        async void ImgNivel3_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoPG(3));
        }

        /// <summary>
        /// Validates the sample size, copies the form into polinizacion, merges it into the pending
        /// sync object, and then sends it, stores it locally or leaves the page open, depending on
        /// the connection and the user's answer.
        /// </summary>
        async void Guardar_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                if (!(string.IsNullOrEmpty(muestraEntry.Text)))
                {
                    n_muestra = Convert.ToInt32(muestraEntry.Text);
                    if (n_muestra > 0)
                    {
                        // Only samples without a server Id are saved. For any other sample nothing
                        // happens and click stays set.
                        if (polinizacion.Id == 0)
                        {
                            Productor productor = new Productor();
                            productor = JsonConvert.DeserializeObject<Productor>(Application.Current.Properties["Productor"].ToString());

                            int valueNivel1 = string.IsNullOrEmpty(Nivel1.Text) ? 0 : Convert.ToInt32(Nivel1.Text);
                            int valueNivel2 = string.IsNullOrEmpty(Nivel2.Text) ? 0 : Convert.ToInt32(Nivel2.Text);
                            int valueNivel3 = string.IsNullOrEmpty(Nivel3.Text) ? 0 : Convert.ToInt32(Nivel3.Text);
                            DateTime Fecha = dtpFecha.Date;

                            polinizacion.Id_Usr = productor.Id;
                            polinizacion.Comentario = string.IsNullOrEmpty(comentariostb.Text) ? "" : comentariostb.Text;
                            // Editing keeps the original creation date; only new samples take the
                            // date picker's value.
                            polinizacion.Fecha_Creacion = (editar ? polinizacion.Fecha_Creacion : Fecha);
                            polinizacion.Muestreo = n_muestra;
                            polinizacion.Nivel1 = valueNivel1;
                            polinizacion.Nivel2 = valueNivel2;
                            polinizacion.Nivel3 = valueNivel3;
                            // Uses the same integer percentage as the display, for example 5 of 8
                            // gives 500 / 8 = 62.
                            polinizacion.Porcentaje = (100 * (valueNivel1 + valueNivel2 + valueNivel3)) / (n_muestra);
                            if (string.IsNullOrEmpty(polinizacion.Folio_Polinizacion))
                            {
                                // A folio is kept once assigned, so saving the same pending sample
                                // again replaces it in the sync list instead of adding a copy.
                                polinizacion.Folio_Polinizacion = GetFolio();
                            }
                            if (poliesnull)
                            {
                                // Maps the selected description back to an Id. Duplicate
                                // descriptions resolve to the first match, and an unmatched one
                                // gives 0.
                                polinizacion.Id_Nave = GetIdInvernadero(invernaderospicker.SelectedItem.ToString());
                            }
                            else
                            {
                                polinizacion.Id_Nave = Invernadero.Id;
                            }

                            ObjectSync objeto = new ObjectSync { ListaPolinizaciones = new List<Polinizaciones>() };
                            // The returned list holds every sample already pending under
                            // ObjetoSync plus this one, so the JSON that is sent or stored carries
                            // all of them.
                            objeto = GetObjetoSync();
                            string jsonpolinizaciones = JsonConvert.SerializeObject(objeto);

                            if (await Conexion.CheckInternetConnection())
                            {
                                string answer = await DisplayActionSheet(("¿Deseas enviar este muestreo?"), null, null, "Sí", "No");
                                if (answer == "Sí")
                                {
                                    bool guardado = false;

                                    using (UserDialogs.Instance.Loading("Enviando", null, null, true, null))
                                    {
                                        // Pending local data is pushed before this send.
                                        await Conexion.SyncPendiente();

                                        guardado = await Conexion.MandarPolinizaciones(jsonpolinizaciones, productor.Id);
                                    }

                                    if (guardado)
                                    {
                                        await DisplayAlert("Aviso", "Su muestreo se envió con éxito.", "Aceptar");
                                    }else
                                    {
                                        // Nothing was sent or kept, so the form stays open to send
                                        // again or keep the sample on the device.
                                        await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                                        click = !click;
                                        return;
                                    }
                                }
                                else if (answer == "No")
                                {
                                    Application.Current.Properties["ObjetoSync"] = jsonpolinizaciones;

                                    // Being async void, SaveCurrentProperties runs synchronously
                                    // up to its own save. GROWERS and GROWER are therefore already
                                    // written when the next line saves.
                                    SaveCurrentProperties();

                                    await Application.Current.SavePropertiesAsync();
                                    await DisplayAlert("Aviso", "Muestreo guardado, sincroniza más tarde.", "Aceptar");
                                }else
                                {
                                    click = !click;
                                    return;
                                }
                            }
                            else
                            {
                                Application.Current.Properties["ObjetoSync"] = jsonpolinizaciones;

                                SaveCurrentProperties();

                                await Application.Current.SavePropertiesAsync();
                                await DisplayAlert("Aviso", "Muestreo guardado, sincroniza cuando tengas conexión a internet.", "Aceptar");
                            }

                            // With more than three pages on the stack, the page returns to the
                            // nearest greenhouse page below it; otherwise it pops only itself.
                            // Only the new page's type is used for the search.
                            if (Navigation.NavigationStack.Count > 3)
                            {
                                PopUntilDestination(new InvernaderoPG(Invernadero).GetType());
                            }
                            else
                            {
                                await Navigation.PopAsync();
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert("Aviso", "La muestra no puede ser menor que cero.", "Aceptar");
                        muestraEntry.Focus();
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Aviso", "EL campo no puede estar vacío.", "Aceptar");
                    muestraEntry.Focus();
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Reads the pending sync object from the properties. It replaces the entry with the same
        /// folio as polinizacion, or appends polinizacion if no entry matches, and returns the
        /// result without storing it.
        /// </summary>
        private ObjectSync GetObjetoSync()
        {
            ObjectSync objetoSync = new ObjectSync();

            if (Application.Current.Properties.ContainsKey("ObjetoSync"))
            {
                try
                {
                    objetoSync = JsonConvert.DeserializeObject<ObjectSync>(Application.Current.Properties["ObjetoSync"].ToString());
                }
                catch
                {

                }
            }

            int IndexPoli = 0;

            if (objetoSync.ListaPolinizaciones != null)
            {
                // For example, with pending folios a1b2c3 and d4e5f6 and a current folio of
                // d4e5f6, index 1 is overwritten; any other folio gives -1 and is appended.
                IndexPoli = objetoSync.ListaPolinizaciones.FindIndex(X => X.Folio_Polinizacion == this.polinizacion.Folio_Polinizacion);
                if (IndexPoli != -1)
                {
                    objetoSync.ListaPolinizaciones[IndexPoli] = this.polinizacion;
                }
                else
                {
                    objetoSync.ListaPolinizaciones.Add(this.polinizacion);
                }
            }
            else
            {
                objetoSync.ListaPolinizaciones = new List<Polinizaciones> { polinizacion };
            }

            return objetoSync;
        }
     
        /// <summary>
        /// Writes polinizacion into the grower data held in agricultores, then stores GROWERS,
        /// GROWER and the cleared Polinizacion key and saves them.
        /// </summary>
        async void SaveCurrentProperties()
        {
            int indexagricultor = agricultores.FindIndex(X => X.Id == agricultor.Id);
            int indexinvernadero = 0;
            if (Invernadero != null)
            {
                indexinvernadero = agricultor.Invernaderos.FindIndex(X => X.Id == Invernadero.Id);
            }
            else
            {
                // Without a greenhouse, the picker's description picks the greenhouse, matching
                // the first one with that text.
                indexinvernadero = agricultor.Invernaderos.FindIndex(X => X.Descripcion == invernaderospicker.SelectedItem.ToString());
            }

            if (editar)
            {
                // indexPoli was found in the constructor against the same grower's greenhouse
                // list, so it points at the edited sample.
                agricultores[indexagricultor].Invernaderos[indexinvernadero].Polinizaciones[indexPoli] = polinizacion;
            }
            else
            {
                if (agricultores[indexagricultor].Invernaderos[indexinvernadero].Polinizaciones != null)
                {
                    agricultores[indexagricultor].Invernaderos[indexinvernadero].Polinizaciones.Add(polinizacion);
                }
                else
                {
                    agricultores[indexagricultor].Invernaderos[indexinvernadero].Polinizaciones = new List<Polinizaciones> { polinizacion };
                }
            }

            Application.Current.Properties["GROWERS"] = JsonConvert.SerializeObject(agricultores);
            Application.Current.Properties["GROWER"] = JsonConvert.SerializeObject(agricultores[indexagricultor]);
            // Clears the stored edited sample once it has been written into the grower data.
            Application.Current.Properties["Polinizacion"] = null;
            await Application.Current.SavePropertiesAsync();
        }

        private string GetFolio()
        {
            // The first six characters of a new GUID's hyphenated form are all hex digits, for
            // example 3f2a9c.
            return Guid.NewGuid().ToString().Substring(0, 6);
        }

        /// <summary>
        /// Keeps the list order, so picker index i corresponds to invernaderos[i].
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

        /// <summary>
        /// Returns the Id of the first greenhouse whose description equals the picker text, or 0
        /// when none matches.
        /// </summary>
        public long GetIdInvernadero(string InvStringItem)
        {
            for (int i = 0; i < agricultor.Invernaderos.Count; i++)
            {
                if (InvStringItem == agricultor.Invernaderos[i].Descripcion)
                {
                    return agricultor.Invernaderos[i].Id;
                }
            }
            return 0;
        }

        /// <summary>
        /// Removes the pages between this page and the nearest page of the given type, then pops
        /// this page. For a stack of Root, A, InvernaderoPG, B, C and this page, the loop stops at
        /// index 2, with PageIndex 3 and two pages to remove. After B and C are removed, the pop
        /// lands on InvernaderoPG.
        /// </summary>
        private void PopUntilDestination(Type DestinationPage)
        {
            int PageIndex = 0;
            int PagesToRemove = 0;

            // Starts below the current page and stops above index 0, so the root page is never
            // removed. If no page matches, everything down to index 1 goes.
            for (int i = Navigation.NavigationStack.Count - 2; i > 0; i--)
            {

                if (Navigation.NavigationStack[i].GetType().Equals(DestinationPage))
                {
                    break;
                }

                PageIndex = i;
                PagesToRemove++;
            }

            for (int j = 0; j < PagesToRemove; j++)
            {
                // Removing at the same index works because each removal shifts the later pages
                // down into that slot.
                Navigation.RemovePage(Navigation.NavigationStack[PageIndex]);
            }

            // The pop is not awaited, so this method returns before the transition ends.
            Navigation.PopAsync();
        }
    }
}
