/*
 * Page for adding or editing one e-mail contact of the currently selected grower, sent to the
 * server through Conexion. Passing an Email to the constructor puts the page in edit mode, and
 * OnAppearing then fills the fields and adds a delete toolbar item. Handle_Clicked validates the
 * entries, runs pending syncs and sends the address, while Toolbar_Clicked deletes it. Both
 * handlers share the click flag so a second tap is ignored while a request is running, and
 * OnAppearing clears that flag each time the page is shown.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgregarCorreo : ContentPage
    {
        /// <summary>
        /// Read again from the "Productor" application property in OnAppearing; its Id is sent with
        /// every insert and delete request.
        /// </summary>
        Productor productor;
        /// <summary>
        /// Non-null only when the page was opened with an existing Email; it decides edit mode, the
        /// Id sent on save and the record deleted.
        /// </summary>
        Email correo = null;
        /// <summary>
        /// Sent to IntroducirCorreo as its third argument. It stays true for the parameterless
        /// constructor, and OnAppearing sets it back to true whenever correo is set.
        /// </summary>
        bool editar = true;
        /// <summary>
        /// Re-entrancy guard. Each handler sets it before its first await and clears it on every
        /// path that leaves the page open.
        /// </summary>
        bool click = false;

        public AgregarCorreo()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
        }

        /// <summary>
        /// Edit-mode constructor. Unlike the parameterless one, it does not clear the back button
        /// title.
        /// </summary>
        public AgregarCorreo(Email email)
        {
            InitializeComponent();
            correo = email;
            editar = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());

            if (correo != null)
            {
                Title = "Editar Correo";
                entryEmail.Text = correo.Correo;
                entryNombre.Text = correo.Nombre;

                btnGuardar.Text = "Guardar";

                editar = true;

                // Clearing first keeps a single delete item when the page appears more than once.
                ToolbarItems.Clear();

                var toolbarItem = new ToolbarItem
                {
                    Text = "Eliminar Correo",
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                };

                toolbarItem.Clicked += Toolbar_Clicked;

                if (Device.RuntimePlatform == Device.Android)
                {
                    toolbarItem.Icon = "trash.png";
                }
                else
                {
                    toolbarItem.Icon = "trash2.png";
                }
                ToolbarItems.Add(toolbarItem);
            }
        }


        async void Handle_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                // Both lists come from JSON kept in application properties. The grower's index is
                // found by matching Id.
                List<GrowerAbejorros> agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
                GrowerAbejorros agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

                if (await Conexion.CheckInternetConnection())
                {
                    int indice = agricultores.FindIndex(x => x.Id == agricultor.Id);

                    if (!string.IsNullOrEmpty(entryNombre.Text) && !string.IsNullOrEmpty(entryEmail.Text))
                    {
                        if (ValidarCorreo(entryEmail.Text))
                        {
                            if (agricultores[indice].Emails == null)
                            {
                                agricultores[indice].Emails = new List<Email>();
                            }

                            // A one-element list is sent. Id 0 is used for a new address, and the
                            // existing Id is used when editing.
                            var list = new List<Email>{
                            new Email{Nombre = entryNombre.Text, Correo = entryEmail.Text, IdGrower = (int)agricultor.Id, Id = correo != null ? correo.Id : 0}
                            };

                            string listemail = JsonConvert.SerializeObject(list);
                            bool respuesta = false;
                            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Sincronizando"))
                            {
                                // Pending local changes are synced before the new address is sent,
                                // all under one loading dialog.
                                await Conexion.SyncPendiente();
                                respuesta = await Conexion.IntroducirCorreo(listemail, (int)productor.Id, editar);
                            }

                            if (respuesta)
                            {
                                await DisplayAlert("Aviso", "Correo guardado con éxito.", "Aceptar");
                            }
                            else
                            {
                                await DisplayAlert("Atención", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                            }
                            // The page is closed whether the save succeeded or not, so click is
                            // not reset on this path.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Atención", "Ingresa un correo válido", "Aceptar");
                            click = !click;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Atención", "Llena los datos correctamente", "Aceptar");
                        click = !click;
                    }
                }
                else
                {
                    await DisplayAlert("Advertencia", "No tienes conexión a internet.", "Aceptar");
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Shows lblError while the typed text is neither empty nor accepted by ValidarCorreo.
        /// </summary>
        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            string correo = e.NewTextValue;

            if (ValidarCorreo(correo) || string.IsNullOrEmpty(correo))
            {
                lblError.IsVisible = false;
            }
            else
            {
                lblError.IsVisible = true;
            }
        }

        /// <summary>
        /// Lowercases the input and matches it against the whole pattern. The local part may be
        /// quoted or dotted without consecutive dots, and the domain may be dotted labels or a
        /// bracketed IPv4-style address.
        /// </summary>
        private bool ValidarCorreo(string mail)
        {
            string expresion;
            expresion = "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$";

            if (Regex.IsMatch(mail.ToLower(), expresion))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;

                // The sheet has no cancel or destroy button, so it returns the tapped button text,
                // and only "Aceptar" goes on to delete.
                if (await DisplayActionSheet("¿Eliminar correo?", null, null, "Aceptar", "Cancelar") == "Aceptar")
                {
                    if (await Conexion.CheckInternetConnection())
                    {
                        // The server delete uses the producer Id and the Id of the Email this page
                        // was opened with.
                        if (await Conexion.EliminarCorreo((int)productor.Id, correo.Id))
                        {
                            await DisplayAlert("Aviso", "Correo eliminado.", "Aceptar");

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
