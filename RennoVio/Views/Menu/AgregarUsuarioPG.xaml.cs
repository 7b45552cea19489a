/*
 * Creates or edits a Productor record as a user account. On each appearance the page reads the
 * signed-in Productor, the USUARIO record and the UsuarioNuevo flag from
 * Application.Current.Properties; an existing user with the flag false puts it in edit mode, fills
 * the fields once and adds a delete toolbar button. The chosen grower ids pass through the
 * "IdGrowers" property as a JSON int list: the constructors reset it, OnAppearing seeds and reads
 * it, and a successful save clears it. Saving checks the fields and the grower count, then awaits
 * Conexion.SyncPendiente before Conexion.AgregarProductor, and deleting calls EliminarProductor
 * the same way. The click flag stops save, delete and the grower picker from starting twice, and
 * OnAppearing clears it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using RennoVio.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgregarUsuarioPG : ContentPage
    {
        /// <summary>
        /// Grower ids to send with the user, rebuilt from the "IdGrowers" property on each
        /// appearance; its count drives both the button label and the save checks.
        /// </summary>
        private List<int> ids = new List<int>();
        /// <summary>
        /// productor is the record read from the "Productor" key, whose Id and SuperAdmin rights
        /// apply to the whole screen; Usuario is the account being edited or created.
        /// </summary>
        private Productor productor;
        private Productor Usuario;
        /// <summary>
        /// True until the first edit-mode appearance has copied Usuario into the fields.
        /// </summary>
        private bool start = true;
        private bool nuevouser;
        /// <summary>
        /// Busy flag: set when a save, delete or picker navigation starts and cleared when it ends
        /// or on the next appearance.
        /// </summary>
        private bool click;

        public AgregarUsuarioPG()
        {
            InitializeComponent();
            // An empty string marks the list as not yet seeded, so the first edit-mode appearance
            // loads Usuario.IdGrowers into it.
            Application.Current.Properties["IdGrowers"] = "";
            Application.Current.SavePropertiesAsync();
        }

        public AgregarUsuarioPG(Productor Usuario)
        {
            InitializeComponent();
            // OnAppearing replaces this value with the record read from the "USUARIO" property.
            this.Usuario = Usuario;
            Application.Current.Properties["IdGrowers"] = "";
            Application.Current.SavePropertiesAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            // The "Productor", "UsuarioNuevo" and "USUARIO" keys must already exist, because the
            // Properties indexer throws KeyNotFoundException for a missing key.
            productor = JsonConvert.DeserializeObject<Productor>(Application.Current.Properties["Productor"].ToString());
            nuevouser = Convert.ToBoolean(Application.Current.Properties["UsuarioNuevo"]);
            Usuario = JsonConvert.DeserializeObject<Productor>(Application.Current.Properties["USUARIO"].ToString());
            // Edit mode needs a stored user and UsuarioNuevo false; otherwise Usuario becomes a
            // blank Productor whose Id of 0 later selects an add instead of an edit.
            if (Usuario != null && nuevouser == false)
            {
                // The list is seeded only while it is still empty, so ids stored there while this
                // page was hidden are not overwritten.
                if (Application.Current.Properties["IdGrowers"].ToString() == "")
                {
                    Application.Current.Properties["IdGrowers"] =
                        JsonConvert.SerializeObject(Usuario.IdGrowers);
                    Application.Current.SavePropertiesAsync();
                }

                // Clearing first keeps the delete button from being added again each time the page
                // reappears.
                ToolbarItems.Clear();
                var toolbarItem = new ToolbarItem
                {
                    Text = "Eliminar Usuario",
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };
                toolbarItem.Clicked += Toolbar_Clicked;
                // Android gets trash.png and every other platform gets trash2.png.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        toolbarItem.Icon = "trash.png";
                        break;
                    default:
                        toolbarItem.Icon = "trash2.png";
                        break;
                }
                ToolbarItems.Add(toolbarItem);
                btnAsignar.IsVisible = true;


                // The fields are filled on the first appearance only, so what was typed before
                // opening the farm picker is still there on return.
                if (start)
                {
                    start = false;
                    swadmin.IsToggled = Usuario.Administrador;
                    swsadmin.IsToggled = Usuario.SuperAdmin;
                    enombre.Text = Usuario.Nombre;
                    eMail.Text = Usuario.Mail;
                    eTel.Text = Usuario.Telefono;
                    ePin.Text = Usuario.Pin;
                    ePass.Text = Usuario.Password;
                }
                // Only a super admin may change the PIN and password or see the super admin
                // switch.
                ePin.IsEnabled = productor.SuperAdmin;
                ePass.IsEnabled = productor.SuperAdmin;
                Title = "Editar Usuario";
                AgregarBtn.Text = "Guardar";
                swsadmin.IsVisible = productor.SuperAdmin;
            }
            else
            {
                Usuario = new Productor();
            }

            // Reads the list on every appearance, so a count changed while this page was hidden
            // shows on return; JSON "null" yields null, which the next check replaces with an
            // empty list.
            if (Application.Current.Properties.ContainsKey("IdGrowers") && !NullEmpty(Application.Current.Properties["IdGrowers"].ToString()))
            {
                ids = JsonConvert.DeserializeObject<List<int>>(Application.Current.Properties["IdGrowers"].ToString());
            }

            if (ids == null)
            {
                ids = new List<int>();
            }
            btnAsignar.Text = "Asignar Agricolas (" + ids.Count + ")";

            // Caps the PIN at 10 characters: setting Text raises the event again, so pasting 12
            // characters trims to 11 and then to 10.
            ePin.TextChanged += (sender, args) =>
            {
                var data = ePin.Text;
                if (data.Length > 10)
                {
                    // Delete last character
                    data = data.Remove(data.Length - 1);
                    ePin.Text = data;
                }
            };

            // The two switch handlers keep Administrador and SuperAdmin mutually exclusive.
            swadmin.Toggled += Swadmin_Toggled;
            swsadmin.Toggled += Swsadmin_Toggled;
        }

        /// <summary>
        /// Checks run in order, each with its own alert: connection, name, mail present, mail
        /// format, PIN, password, then the grower count. The phone is not required.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                var hayconexion = await Conexion.CheckInternetConnection();
                if (hayconexion)
                {
                    if (!NullEmpty(enombre.Text))
                    {
                        if (!NullEmpty(eMail.Text))
                        {
                            if (ValidarCorreo(eMail.Text))
                            {
                                if (!NullEmpty(ePin.Text))
                                {
                                    if (!NullEmpty(ePass.Text))
                                    {

                                        // A user with neither switch on may have only one grower,
                                        // so 2 ids with both off is refused but allowed with
                                        // Administrador on; a count of 0 is always refused.
                                        if (swadmin.IsToggled == false && swsadmin.IsToggled == false && ids.Count > 1)
                                        {
                                            await DisplayAlert("Atención", "Solo puedes asignar más de un Agricola a un usuario administrador.", "Aceptar");
                                            click = !click;
                                            return;
                                        }
                                        else if (ids.Count <= 0)
                                        {
                                            await DisplayAlert("Atención", "Asigna por lo menos un Agricola al usuario.", "Aceptar");
                                            click = !click;
                                            return;
                                        }
                                        Usuario.Administrador = swadmin.IsToggled;
                                        Usuario.SuperAdmin = swsadmin.IsToggled;
                                        Usuario.Nombre = enombre.Text;
                                        Usuario.Mail = eMail.Text;
                                        Usuario.Pin = ePin.Text;
                                        Usuario.Password = ePass.Text;
                                        Usuario.Telefono = eTel.Text;
                                        Usuario.IdGrowers = ids;

                                        // A nonzero Id means the record already exists, so Id 0
                                        // sends an add and Id 42 sends an edit.
                                        bool editar = false;
                                        if (Usuario.Id != 0)
                                        {
                                            editar = true;
                                        }

                                        var respuesta = false;
                                        // SyncPendiente is awaited first, so the save request
                                        // starts only after it finishes, both under the same
                                        // "Guardando" loading dialog.
                                        using (UserDialogs.Instance.Loading("Guardando"))
                                        {
                                            await Conexion.SyncPendiente();
                                            respuesta = await Conexion.AgregarProductor(JsonConvert.SerializeObject(Usuario), productor.Id, editar);
                                        }

                                        if (respuesta)
                                        {
                                            await DisplayAlert("Atención", "Se guardó la información correctamente.",
                                                "Aceptar");
                                            // Clears the shared grower list before leaving, so a
                                            // later screen does not inherit it.
                                            Application.Current.Properties["IdGrowers"] = null;
                                            await Navigation.PopAsync();
                                        }
                                        else
                                        {
                                            await DisplayAlert("Atención", "Ocurrió un error, inténtalo más tarde.",
                                                "Aceptar");
                                        }

                                        click = !click;
                                    }
                                    else
                                    {
                                        await DisplayAlert("Atención", "No puedes dejar campos vacíos.", "Aceptar");
                                        click = !click;
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Atención", "No puedes dejar campos vacíos.", "Aceptar");
                                    click = !click;
                                }
                            }
                            else
                            {
                                await DisplayAlert("Atención", "Correo inválido.", "Aceptar");
                                click = !click;
                            }
                        }
                        else
                        {
                            await DisplayAlert("Atención", "No puedes dejar campos vacíos.", "Aceptar");
                            click = !click;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Atención", "No puedes dejar campos vacíos.", "Aceptar");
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

        /// <summary>
        /// The push is not awaited; click stays set until OnAppearing runs again when the user
        /// comes back from the picker.
        /// </summary>
        private void AsignarGrower_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                Navigation.PushAsync(new CambiarAgricolaPG(true));
            }
        }

        private async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // Any answer other than "Aceptar", including dismissing the sheet, only clears the
                // busy flag.
                var resp = await DisplayActionSheet("¿Eliminar Usuario?", null, null, "Aceptar", "Cancelar");
                if (resp == "Aceptar")
                {

                    var hayconexion = await Conexion.CheckInternetConnection();
                    if (hayconexion)
                    {
                        // Deletes Usuario by its Id on behalf of productor.Id, after the same
                        // pending sync used by saving.
                        int idProductor = Convert.ToInt32(Usuario.Id);
                        var respuesta = false;
                        using (UserDialogs.Instance.Loading("Eliminando"))
                        {
                            await Conexion.SyncPendiente();
                            respuesta = await Conexion.EliminarProductor(idProductor, Convert.ToInt32(productor.Id));
                        }
                        if (respuesta)
                        {
                            await DisplayAlert("Aviso", "Usuario eliminado.", "Aceptar");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
                    }

                    click = !click;
                }
                else
                {
                    click = !click;
                }
            }
        }

        private bool NullEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Lowercases the address and requires a full match: a quoted or dotted local part before
        /// @, then either a bracketed four-number address or dot-separated domain labels.
        /// </summary>
        private bool ValidarCorreo(string mail)
        {
            string pattern =
                @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
            return Regex.IsMatch(mail.ToLower(), pattern);
        }

        /// <summary>
        /// Same 10-character cap as the PIN lambda, but reads e.NewTextValue and treats null as
        /// empty so Length never sees null.
        /// </summary>
        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            var data = !string.IsNullOrEmpty(e.NewTextValue) ? e.NewTextValue : "";
            if (data.Length > 10)
            {
                // Delete last character
                data = data.Remove(data.Length - 1);
                ePin.Text = data;
            }
        }

        /// <summary>
        /// Caps the phone field at 10 characters by dropping the last character until the text
        /// fits.
        /// </summary>
        private void Handle_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            var data = !string.IsNullOrEmpty(e.NewTextValue) ? e.NewTextValue : "";
            if (data.Length > 10)
            {
                // Delete last character
                data = data.Remove(data.Length - 1);
                eTel.Text = data;
            }
        }

        /// <summary>
        /// Turning Administrador on turns SuperAdmin off; that change raises Swsadmin_Toggled,
        /// whose condition is then false, so the two handlers do not loop.
        /// </summary>
        private void Swadmin_Toggled(object sender, ToggledEventArgs e)
        {
            if (swsadmin.IsToggled && swadmin.IsToggled)
            {
                swsadmin.IsToggled = false;
            }
        }

        /// <summary>
        /// The mirror case: turning SuperAdmin on turns Administrador off.
        /// </summary>
        private void Swsadmin_Toggled(object sender, ToggledEventArgs e)
        {
            if (swadmin.IsToggled && swsadmin.IsToggled)
            {
                swadmin.IsToggled = false;
            }
        }
    }
}
