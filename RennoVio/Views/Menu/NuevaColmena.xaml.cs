/*
 * Lets a grower record a new hive introduction or reinforcement for a greenhouse, or edit or
 * delete one that already exists. OnAppearing loads the cached grower list, the current grower and
 * the producer from Application.Current.Properties. When the page is opened with an existing
 * introduction, OnAppearing fills the form from it and adds a delete toolbar button. With a
 * connection, saves and deletions go through Conexion. Without one, they are queued under
 * "IntroduccionesSync" and also written into the cached grower data, so lists read from "GROWERS"
 * and "GROWER" reflect them. The click flag stops a second tap from starting another save or
 * delete while one is running.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Models;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevaColmena : ContentPage
    {
        /// <summary>
        /// Cached copy of every grower, rebuilt from "GROWERS" each time the page appears; offline
        /// saves and deletions edit it and write it back.
        /// </summary>
        private List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        /// <summary>
        /// After OnAppearing this holds the same instance that sits in agricultores, so its
        /// Invernaderos list is the one SaveProperties and DeleteIntro change.
        /// </summary>
        private GrowerAbejorros agricultor = new GrowerAbejorros();
        private SemanasMostrarModel semanasobjeto = new SemanasMostrarModel();
        private Productor productor = new Productor();
        private Invernadero invernadero = new Invernadero();
        /// <summary>
        /// Null when creating a new entry; otherwise the entry being edited or deleted.
        /// </summary>
        private IntroduccionModel introduccionModel;
        /// <summary>
        /// True only after OnAppearing has loaded an existing entry; it selects "modificada" or
        /// "introducida" and is passed to the server call.
        /// </summary>
        private bool editar;
        /// <summary>
        /// Set on entry to Guardar_Tapped or Toolbar_Clicked, and cleared on every path that leaves
        /// the user on this page so they can try again.
        /// </summary>
        private bool click;

        public NuevaColmena(Invernadero invernadero, IntroduccionModel introduccionModel)
        {
            InitializeComponent();
            this.invernadero = invernadero;
            this.introduccionModel = introduccionModel;
            editar = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;

            // The grower is re-found by Id in the freshly read list, so changes made through
            // agricultor also land in agricultores before it is serialized.
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            agricultor = agricultores.Find(X => X.Id == agricultor.Id);
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());

            // Index 0 ("Introducción") is the default; an edited entry overrides it with its
            // stored Tipo below.
            tipopicker.ItemsSource = new List<string>() { "Introducción", "Refuerzo" };
            tipopicker.SelectedIndex = 0;

            if (introduccionModel != null)
            {
                datepicker.Date = introduccionModel.FechaIntroduccion;
                tipopicker.SelectedItem = introduccionModel.Tipo;
                cantidadtb.Text = introduccionModel.NumColmenas.ToString();
                comentariostb.Text = introduccionModel.Comentario;
                editar = true;

                Title = "Editar Introducción";
                // OnAppearing runs each time the page is shown again, so the toolbar is cleared
                // first to avoid stacking duplicate delete buttons.
                ToolbarItems.Clear();
                ToolbarItem _deleteIntroduccion = new ToolbarItem
                {
                    Text = "Eliminar Introducción",
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };
                _deleteIntroduccion.Clicked += Toolbar_Clicked;
                if (Device.RuntimePlatform == "Android")
                {
                    _deleteIntroduccion.Icon = "trash.png";
                }
                else
                {
                    _deleteIntroduccion.Icon = "trash2.png";
                }
                ToolbarItems.Add(_deleteIntroduccion);
            }
        }

        protected async void Guardar_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = !click;
                if (!string.IsNullOrEmpty(cantidadtb.Text))
                {
                    // Text that is not a whole number asks for a quantity again.
                    if (int.TryParse(cantidadtb.Text, out int cantidad) && cantidad > 0)
                    {
                        if (ValidarFecha(datepicker.Date))
                        {
                            IntroduccionModel introduccion = new IntroduccionModel();

                            // An edit keeps the entry's Id, creation date and folio. A new entry
                            // starts with Id 0, the current time and an empty folio.
                            introduccion.Id = introduccionModel != null ? introduccionModel.Id : 0;
                            introduccion.FechaAlta = introduccionModel != null ? introduccionModel.FechaAlta : DateTime.Now;
                            introduccion.NumColmenas = Convert.ToInt32(cantidadtb.Text);
                            introduccion.Comentario = string.IsNullOrEmpty(comentariostb.Text) ? "" : comentariostb.Text;
                            introduccion.IdInv = (int)invernadero.Id;
                            introduccion.Tipo = tipopicker.SelectedItem.ToString();
                            introduccion.FolioIntroduccion = introduccionModel != null ? introduccionModel.FolioIntroduccion : "";
                            introduccion.FechaIntroduccion = datepicker.Date;

                            // A new entry gets a random folio. An existing entry that has no folio
                            // uses its Id, so Id 57 gives folio "57". The folio is the key for
                            // queued offline work.
                            if (String.IsNullOrEmpty(introduccion.FolioIntroduccion))
                            {
                                introduccion.FolioIntroduccion = introduccion.Id == 0 ? GetFolio() : introduccion.Id.ToString();
                            }

                            if (await Conexion.CheckInternetConnection())
                            {
                                // The save goes ahead only when this call returns true; false
                                // shows an error and re-enables the button.
                                if (await Conexion.SyncPendiente())
                                {
                                    string json = JsonConvert.SerializeObject(introduccion);
                                    bool successful = false;
                                    using (UserDialogs.Instance.Loading("Guardando"))
                                    {
                                        successful = await Conexion.IntroducirColmena(json, (int)productor.Id, editar);
                                    }
                                    if (successful)
                                    {
                                        string message = editar ? "modificada" : "introducida";
                                        await DisplayAlert("Aviso", "Colmena " + message + " con éxito.", "Aceptar");
                                        // On success the page returns to the greenhouse page
                                        // beneath it; click stays set because this page is
                                        // leaving.
                                        PopUntilDestination(new InvernaderoPG(invernadero).GetType());
                                    }
                                    else
                                    {
                                        await DisplayAlert("Advertencia", "Ha ocurrido un error. Inténtalo más tarde.", "Aceptar");
                                        click = !click;
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Advertencia", "Ha ocurrido un error. Intentalo más tarde.", "Aceptar");
                                    click = !click;
                                    return;
                                }
                            }
                            else
                            {
                                // An entry still at Id 0 is queued as a creation even when it was
                                // reopened for editing, because Editar is forced to false.
                                IntroduccionSync introduccionSync = new IntroduccionSync
                                {
                                    Id = introduccion.FolioIntroduccion,
                                    Introduccion = introduccion,
                                    IdProductor = (int)productor.Id,
                                    Editar = introduccion.Id == 0 ? false : editar,
                                    Eliminar = false
                                };

                                // The local cache is updated before the entry is queued, so the
                                // greenhouse page shows the entry before it is synced.
                                SaveProperties(introduccionSync);
                                SaveOffline(introduccionSync);

                                await DisplayAlert("Aviso", "Introducción guardada, sincroniza cuando tengas conexión a internet.", "Aceptar");
                                PopUntilDestination(new InvernaderoPG(invernadero).GetType());
                            }

                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Fecha fuera del rango establecido en el invernadero. Selecciona una fecha válida o modifica el rango en el invernadero.", "Aceptar");
                            click = !click;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "Debes pedir por lo menos una colmena.", "Aceptar");
                        cantidadtb.Focus();
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Advertencia", "Debes pedir por lo menos una colmena.", "Aceptar");
                    cantidadtb.Focus();
                    click = !click;
                }
            }

        }

        /// <summary>
        /// Adds the record to the offline queue stored as JSON under "IntroduccionesSync". A
        /// missing or null value starts a new one-item list. A record whose Id is already queued is
        /// replaced in place, so repeated offline edits of one entry leave a single record. The
        /// save to disk is started but not awaited.
        /// </summary>
        private void SaveOffline(IntroduccionSync introduccionSync)
        {
            if (!Application.Current.Properties.ContainsKey("IntroduccionesSync"))
            {
                Application.Current.Properties["IntroduccionesSync"] = JsonConvert.SerializeObject(new List<IntroduccionSync> { introduccionSync });
            }
            else if (Application.Current.Properties["IntroduccionesSync"] == null)
            {
                Application.Current.Properties["IntroduccionesSync"] = JsonConvert.SerializeObject(new List<IntroduccionSync> { introduccionSync });
            }
            else
            {
                List<IntroduccionSync> introduccionesSync = JsonConvert.DeserializeObject<List<IntroduccionSync>>(Application.Current.Properties["IntroduccionesSync"].ToString());
                int indexIntroduccionSync = introduccionesSync.FindIndex(X => X.Id == introduccionSync.Id);
                if (indexIntroduccionSync != -1)
                {
                    introduccionesSync[indexIntroduccionSync] = introduccionSync;
                }
                else
                {
                    introduccionesSync.Add(introduccionSync);
                }
                Application.Current.Properties["IntroduccionesSync"] = JsonConvert.SerializeObject(introduccionesSync);
            }

            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Writes the entry into the cached greenhouse's Introducciones list and stores both the
        /// whole grower list and the current grower again. A saved entry is matched by Id and an
        /// unsynced one by folio. A match is replaced, no match is appended, and a null list is
        /// created with just this entry.
        /// </summary>
        private void SaveProperties(IntroduccionSync introduccionSync)
        {
            int indexAgricultor = agricultores.FindIndex(X => X.Id == agricultor.Id);
            // agricultor and agricultores[indexAgricultor] are the same object, so this index is
            // valid for both.
            int indexInvernadero = agricultor.Invernaderos.FindIndex(X => X.Id == invernadero.Id);

            if (agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones != null)
            {
                int indexIntroduccion;
                if (introduccionSync.Introduccion.Id != 0)
                {
                    indexIntroduccion = agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones.FindIndex(X => X.Id == introduccionSync.Introduccion.Id);
                }
                else
                {
                    indexIntroduccion = agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones.FindIndex(X => X.FolioIntroduccion == introduccionSync.Introduccion.FolioIntroduccion);
                }

                if (indexIntroduccion != -1)
                {
                    agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones[indexIntroduccion] = introduccionSync.Introduccion;
                }
                else
                {
                    agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones.Add(introduccionSync.Introduccion);
                }
            }
            else
            {
                agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones = new List<IntroduccionModel> { introduccionSync.Introduccion };
            }

            Application.Current.Properties["GROWERS"] = JsonConvert.SerializeObject(agricultores);
            Application.Current.Properties["GROWER"] = JsonConvert.SerializeObject(agricultores[indexAgricultor]);

            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// The range is inclusive and compares calendar days only. With FechaInicio at 1 March
        /// 10:00, a date of 1 March at any hour passes.
        /// </summary>
        private bool ValidarFecha(DateTime date)
        {
            if (date.Date >= invernadero.FechaInicio.Date)
            {
                if (date.Date <= invernadero.FechaFin.Date)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the Id of the first week whose display text equals the argument, or 0 when none
        /// matches.
        /// </summary>
        public long GetIdSemana(string ListaSemanasStringItem)
        {
            for (int i = 0; i < semanasobjeto.SemanasMostrar.Count; i++)
            {
                if (ListaSemanasStringItem == semanasobjeto.SemanasMostrar[i].SemanaMostrar)
                {
                    return semanasobjeto.SemanasMostrar[i].Id;
                }
            }
            return (long)0;
        }

        /// <summary>
        /// Asks for confirmation before deleting. With a connection, it deletes on the server by
        /// Id. Without one, it queues a deletion record and removes the entry from the cached
        /// grower data.
        /// </summary>
        private async void Toolbar_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // The sheet has no cancel or destructive button, only "Aceptar" and "Cancelar";
                // any result other than "Aceptar" just re-enables the button.
                string newValue = await DisplayActionSheet("¿Eliminar introducción?", null, null, "Aceptar", "Cancelar");
                if (newValue == "Aceptar")
                {
                    if (await Conexion.CheckInternetConnection())
                    {
                        int idintroduccion = introduccionModel.Id;
                        bool successful = false;
                        using (UserDialogs.Instance.Loading("Eliminando"))
                        {
                            await Conexion.SyncPendiente();
                            // An entry made offline is stored by that sync; its folio names it in
                            // the refreshed grower list.
                            if (idintroduccion == 0)
                            {
                                // If any level is missing (grower, greenhouse, list or folio
                                // match), the null-conditional chain makes idintroduccion 0.
                                idintroduccion = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString()).Find(X => X.Id == agricultor.Id)
                                    ?.Invernaderos?.Find(X => X.Id == invernadero.Id)?.Introducciones?.Find(X => X.FolioIntroduccion == introduccionModel.FolioIntroduccion)?.Id ?? 0;
                            }
                            successful = await Conexion.EliminarColmena((int)productor.Id, idintroduccion);
                        }
                        if (successful)
                        {
                            await DisplayAlert("Aviso", "Introducción eliminada.", "Aceptar");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                            click = !click;
                        }
                    }
                    else
                    {
                        // A saved entry takes its Id as both folio and queue key; an Id-0 entry
                        // keeps its folio. That way a queued offline creation, keyed by the same
                        // folio, is overwritten by this deletion record in SaveOffline.
                        introduccionModel.FolioIntroduccion = introduccionModel.Id == 0 ? introduccionModel.FolioIntroduccion : introduccionModel.Id.ToString();
                        IntroduccionSync introduccionSync = new IntroduccionSync
                        {
                            Id = introduccionModel.Id == 0 ? introduccionModel.FolioIntroduccion : introduccionModel.Id.ToString(),
                            Introduccion = introduccionModel,
                            IdProductor = (int)productor.Id,
                            Editar = editar,
                            Eliminar = true
                        };
                        SaveOffline(introduccionSync);
                        DeleteIntro(introduccionSync);
                        // Cleared here, unlike the online success path, before the alert and the
                        // pop.
                        click = !click;
                        await DisplayAlert("Aviso", "Introducción guardada, sincroniza cuando tengas conexión a internet.", "Aceptar");
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Removes the entry from the cached greenhouse, matched by Id or, for Id 0, by folio, then
        /// writes "GROWERS" and "GROWER" back as in SaveProperties.
        /// </summary>
        private void DeleteIntro(IntroduccionSync introduccionSync)
        {
            int indexAgricultor = agricultores.FindIndex(X => X.Id == agricultor.Id);
            int indexInvernadero = agricultor.Invernaderos.FindIndex(X => X.Id == invernadero.Id);

            int indexIntroduccion;
            if (introduccionSync.Introduccion.Id != 0)
            {
                indexIntroduccion = agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones.FindIndex(X => X.Id == introduccionSync.Introduccion.Id);
            }
            else
            {
                indexIntroduccion = agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones.FindIndex(X => X.FolioIntroduccion == introduccionSync.Introduccion.FolioIntroduccion);
            }

            agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones.Remove(agricultores[indexAgricultor].Invernaderos[indexInvernadero].Introducciones[indexIntroduccion]);

            Application.Current.Properties["GROWERS"] = JsonConvert.SerializeObject(agricultores);
            Application.Current.Properties["GROWER"] = JsonConvert.SerializeObject(agricultores[indexAgricultor]);

            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Six characters taken from the start of a new GUID's hyphenated text, which are lowercase
        /// hex digits.
        /// </summary>
        private string GetFolio()
        {
            return Guid.NewGuid().ToString().Substring(0, 6);
        }

        /// <summary>
        /// Removes every page between this one and the nearest DestinationPage below it, then pops
        /// this page so the destination is shown. Example stack [Root, A, InvernaderoPG, B, C,
        /// this]: the scan runs over C then B and stops at InvernaderoPG, giving index 3 and count
        /// 2. Removing index 3 twice drops B and then C, which has shifted into index 3.
        /// </summary>
        private void PopUntilDestination(Type DestinationPage)
        {
            int index = 0;
            int count = 0;
            // The scan starts just below the current page and never reaches index 0. If no page
            // matches, every page from index 1 up is removed and the pop lands on the root.
            for (int i = Navigation.NavigationStack.Count - 2; i > 0; i--)
            {
                if (Navigation.NavigationStack[i].GetType().Equals(DestinationPage))
                {
                    break;
                }
                index = i;
                count++;
            }
            for (int i = 0; i < count; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[index]);
            }
            Navigation.PopAsync();
        }
    }
}
