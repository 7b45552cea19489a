/*
 * Builds the options menu page. On each appearance it reloads the producer, the grower list and
 * the current grower from Application.Current.Properties, and shows the change-grower row only
 * when more than one grower is stored. It also resets the three option rows to their default look.
 * One click flag, shared by all tap handlers, lets only one action run at a time. Sending the
 * report, syncing and logging out go through Conexion calls inside a loading dialog, and syncing
 * writes its results back to Properties.
 */
using RennoVio.Interfaces;
using RennoVio.Models;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RestSharp;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace RennoVio.Views.Menu
{
    public partial class Opciones : ContentPage
    {
        /// <summary>
        /// True while an action is running, so further taps are ignored. Handlers set it by
        /// flipping it with !click, so each path must flip it once more to re-enable the menu.
        /// OnAppearing also forces it to false.
        /// </summary>
        bool click = false;

        public Opciones()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            // The version text comes from the platform implementation of IAppVersion that is
            // registered with DependencyService.
            lblVersion.Text = "APP VERSION: " + DependencyService.Get<IAppVersion>().GetVersion();
        }

        /// <summary>
        /// These start as empty objects and are replaced from stored JSON on every OnAppearing, so
        /// the handlers use the values as of the last appearance.
        /// </summary>
        Productor productor = new Productor();
        List<GrowerAbejorros> agricultores = new List<GrowerAbejorros>();
        GrowerAbejorros agricultor = new GrowerAbejorros();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each key must already be in Properties, because the indexer throws when a key is
            // missing. A null stored value makes ToString throw.
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            agricultores = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            Growerlbl.Text = agricultor.Nombre;
            bool EsAdmin = Convert.ToBoolean(Application.Current.Properties["EsAdmin"]);

            // For example, a stored list of two growers shows the change row. A list of one
            // grower, an empty list, or JSON null (which deserializes to a null list) hides it.
            if(agricultores!=null)
            {
                if(agricultores.Count>1)
                {
                    FrameChangeAgr.IsVisible = true;
                }
                else
                {
                    FrameChangeAgr.IsVisible = false;
                }
            }
            else
            {
                FrameChangeAgr.IsVisible = false;
            }

            // A row highlighted by a tap stays highlighted while the pushed page is on top.
            // Returning raises OnAppearing, which restores all rows and clears click so the taps
            // work again.
            DefaultColor(frame1, lbl1, img1);
            DefaultColor(frame2, lbl2, img2);
            DefaultColor(FrameChangeAgr, lbl3, img3);
            click = false;

        }

        /// <summary>
        /// Unselected look: a grey frame and border, dark text and the plain arrow image.
        /// </summary>
        private void DefaultColor(Frame f, Label lbl, Image img)
        {
            f.BackgroundColor = Color.FromHex("#f2f2f2");
            f.BorderColor = Color.FromHex("#f2f2f2");
            lbl.TextColor = Color.FromHex("#4c4c4c");
            img.Source = "next_page2.png";
        }

        /// <summary>
        /// Selected look, kept on the tapped row until the next OnAppearing resets it.
        /// </summary>
        private void ChangeColor(Frame f, Label lbl, Image img)
        {
            f.BackgroundColor = Color.FromHex("#71B830");
            f.BorderColor = Color.FromHex("#71B830");
            lbl.TextColor = Color.White;
            img.Source = "next_page2_select.png";
        }

        void Invernaderos_Tapped(object sender, EventArgs e)
        {
            if(click==false)
            {
                click = !click;
                ChangeColor(frame1, lbl1, img1);
                // click stays true after the push and is cleared only when this page appears
                // again. The current grower is passed to the new page.
                Navigation.PushAsync(new InvernaderosVista(agricultor));
            }
        }

        void Emails_Tapped(object sender, EventArgs e)
        {
            if(click==false)
            {
                click = !click;
                ChangeColor(frame2, lbl2, img2);
                Navigation.PushAsync(new CorreosPG());
            }
            
        }

        void Change_Tapped(object sender, EventArgs e)
        {
            if (click == false)
            {
                click = !click;
                ChangeColor(FrameChangeAgr, lbl3, img3);
                Navigation.PushAsync(new CambiarAgricolaPG());
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends the pollination report for the current grower's Id.
        /// Each finishing branch flips click back: sent, failed, cancelled or no connection.
        /// </summary>
        async void enviarReporte_TappedAsync(object sender, EventArgs e)
        {
            if (click == false)
            {
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    bool enviado = false;
                    if (await DisplayActionSheet("¿Desea enviar el reporte de polinizaciones?", null, null, "Aceptar", "Cancelar") == "Aceptar")
                    {
                        using (UserDialogs.Instance.Loading("Enviando"))
                        {
                            // The loading dialog closes when the using block is disposed, before
                            // any alert appears. The Id is cast to int for the call.
                            enviado = await Conexion.EnviarCorreos((int)agricultor.Id);
                        }
                        if (enviado)
                        {
                            await DisplayAlert("Reporte de polinizaciones enviado", string.Empty, "Aceptar");
                            click = !click;
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Ocurrió un error, vuelve a intentarlo", "Aceptar");
                            click = !click;
                        }

                    }
                    else
                    {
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
        /// Behaviour depends on pending data. When both sync keys are null, the user only confirms
        /// the logout. Otherwise the user can sync first, log out anyway, or cancel.
        /// </summary>
        async void CerrarSesion_Tapped(object sender, EventArgs e)
        {
            if (click == false)
            {
                click = !click;
                // Both keys must exist in Properties, or the indexer throws. A null value under
                // each key means nothing is waiting to sync.
                if (Application.Current.Properties["ObjetoSync"] == null && Application.Current.Properties["IntroduccionesSync"] == null)
                {
                    var action = await DisplayActionSheet("¿Seguro quieres cerrar sesión?", null, null, "Aceptar", "Cancelar");
                    switch (action)
                    {
                        case "Aceptar":
                            // Replacing MainPage drops the current navigation stack and shows the
                            // login screen.
                            Application.Current.MainPage = new LoginPage();
                            break;
                        default:
                            break;
                    }
                    click = !click;
                }
                else
                {
                    // Cancelar is passed as the cancel button, so a cancel or dismissal reaches
                    // the default case.
                    var action = await DisplayActionSheet("Antes de cerrar sesión tienes que sincronizar tu información.", "Cancelar", null, new string[] { "Sincronizar", "Cerrar Sesión" });
                    switch (action)
                    {
                        case "Sincronizar":
                            if (await Conexion.CheckInternetConnection())
                            {
                                bool sync = false;
                                using (UserDialogs.Instance.Loading("Sincronizando"))
                                {
                                    // Introductions are synced first and the rest second. Only the
                                    // result of SincronizarInfo decides whether the sync counts as
                                    // a success.
                                    await Conexion.SincronizarIntroducciones(productor.Id);
                                    sync = await Conexion.SincronizarInfo(productor.Id);
                                }
                                
                                if (sync)
                                {
                                    await DisplayAlert("Aviso", "Tu información se sincronizó con éxito", "Aceptar");
                                    // Only ObjetoSync is cleared. SavePropertiesAsync then writes
                                    // Properties to storage so the cleared value survives a
                                    // restart.
                                    Application.Current.Properties["ObjetoSync"] = null;
                                    await Application.Current.SavePropertiesAsync();
                                    var action2 = await DisplayActionSheet("¿Seguro quieres cerrar sesión?", null, null, "Aceptar", "Cancelar");
                                    switch (action2)
                                    {
                                        case "Aceptar":
                                            Application.Current.MainPage = new LoginPage(); 
                                            break;

                                        default:
                                            break;
                                    }

                                }
                                else
                                {
                                    await DisplayAlert("Advertencia", "Ocurrió un error al sincronizar tu información. Inténtalo más tarde.", "Aceptar");
                                }
                            }
                            else
                            {
                                await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                            }
                            // Reached after success, failure or no connection. It is also reached
                            // when the user declines the second confirmation without logging out.
                            click = !click;
                            break;
                        case "Cerrar Sesión":
                            // Logs out without syncing, so the pending data stays in Properties.
                            Application.Current.MainPage = new LoginPage();
                            break;
                        default:
                            // Cancel or a dismissed sheet returns here and re-enables the menu.
                            click = !click;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a Task so callers can await it. When nothing is pending, it only refreshes
        /// GROWERS. Otherwise it confirms first and runs the full sync.
        /// </summary>
        public async Task Sincronizar()
        {
            if (click == false)
            {
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    // Same pending-data check as the logout path. Both keys must exist in
                    // Properties.
                    if (Application.Current.Properties["ObjetoSync"] == null&& Application.Current.Properties["IntroduccionesSync"] == null)
                    {
                        
                        using (UserDialogs.Instance.Loading("Sincronizando"))
                        {
                            // Stores the GetInvernaderos result directly under GROWERS.
                            // OnAppearing later deserializes that value as a list of growers.
                            Application.Current.Properties["GROWERS"] = await Conexion.GetInvernaderos(productor.Id.ToString());
                        }
                        // The toast appears after the loading dialog closes.
                        UserDialogs.Instance.Toast("Datos sincronizados");
                        click = !click;
                    }
                    else
                    {
                        var action = await DisplayActionSheet("¿Seguro quieres sincronizar tu información?", null, null, "Aceptar", "Cancelar");
                        switch (action)
                        {
                            case "Aceptar":
                                bool sync = false;
                                using (UserDialogs.Instance.Loading("Sincronizando"))
                                {
                                    await Conexion.SincronizarIntroducciones(productor.Id);
                                    // GROWERS is refreshed between the two sync calls, so it is
                                    // updated even when SincronizarInfo later reports failure.
                                    Application.Current.Properties["GROWERS"] = await Conexion.GetInvernaderos(productor.Id.ToString());
                                    sync = await Conexion.SincronizarInfo(productor.Id);
                                }
                                if (sync)
                                {
                                    // As in the logout path, only ObjetoSync is cleared and saved
                                    // on success.
                                    Application.Current.Properties["ObjetoSync"] = null;
                                    await Application.Current.SavePropertiesAsync();
                                }
                                else
                                {
                                    UserDialogs.Instance.Toast("Ocurrió un error al sincronizar tu información. Inténtalo más tarde.");
                                }
                                break;
                            default:
                                break;

                        }
                        // Flipped back whether the user accepted or cancelled, and whether the
                        // sync succeeded or not.
                        click = !click;
                    }
                    

                }
                else
                {
                    // Without a connection, nothing is synced or stored.
                    await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                    click = !click;
                }
            }
        }

        /// <summary>
        /// The async void event handler awaits Sincronizar, so the click guard inside it covers
        /// taps on the sync option too.
        /// </summary>
        private async void Sync_Tapped(object sender, EventArgs e)
        {
            await Sincronizar();
        }
    }
}
