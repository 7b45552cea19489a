/*
 * Main menu that titles itself with the grower's name, resets its option tiles to their default
 * look, shows the products and users tiles to super admins, and offers to upload pending offline
 * data when online. Each tap handler highlights its tile and pushes the matching page. The shared
 * click flag lets only one navigation start until OnAppearing runs again and clears it. Session
 * values live in Application.Current.Properties, which OnAppearing reads and
 * actualizacionPendienteAsync updates after a successful sync.
 */
using System;
using System.Threading.Tasks;
using RennoVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Views.Menu;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace RennoVio.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuPG : ContentPage
	{
        /// <summary>
        /// Set by the first tap handler to run and cleared in OnAppearing, so repeated taps before
        /// the next page shows push no extra pages.
        /// </summary>
        bool click;
		public MenuPG ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);
		}

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The grower is stored as a JSON string under "GROWER"; its Nombre becomes the menu
            // title.
            var p = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            titleMenu.Text = p.Nombre;
            // Every tile is reset to gray here because a tap leaves its tile green and the page
            // reappears when the user navigates back.
            DefaultColor(frame1,lbl1,img1);
            DefaultColor(frame2, lbl2, img2);
            DefaultColor(frame3, lbl3, img3);
            DefaultColor(frame4, lbl4, img4);
            DefaultColor(frProductos, lbl5, img5);
            DefaultColor(frUsuarios, lbl6, img6);
            bool esAdmin = Convert.ToBoolean(Application.Current.Properties["EsAdmin"]);
            // Default to false when the key was never stored, so the conversion below has a value
            // to read.
            if (!Application.Current.Properties.ContainsKey("EsSuperAdmin"))
                Application.Current.Properties["EsSuperAdmin"] = false;

            bool esSuperAdmin = Convert.ToBoolean(Application.Current.Properties["EsSuperAdmin"]);
            // Only super admins get the users and products tiles made visible.
            if (esSuperAdmin)
            {
                frUsuarios.IsVisible = true;
            }
            if (esSuperAdmin)
                frProductos.IsVisible = true;

            // Re-enable the tiles now that the menu is visible again.
            click = false;
            if (await Conexion.CheckInternetConnection()) {
                // Either sync property being non-null counts as pending offline data.
                if (Application.Current.Properties["ObjetoSync"] != null || Application.Current.Properties["IntroduccionesSync"] != null)
                {
                    await actualizacionPendienteAsync();
                }
            }
        }

        /// <summary>
        /// Asks the user, then uploads introductions and other pending info for the stored producer
        /// while a loading overlay is shown.
        /// </summary>
        async Task actualizacionPendienteAsync() {
            Productor productor = new Productor();
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());

            var res = await DisplayActionSheet("Hay información no sincronizada, ¿Quiere sincronizar?", null, null, "Aceptar", "Cancelar");
            if (res == "Aceptar")
            {
                var send = false;
                using (UserDialogs.Instance.Loading("Sincronizando"))
                {
                    // Introductions are sent first; only the result of SincronizarInfo decides
                    // whether the sync counts as successful.
                    await Conexion.SincronizarIntroducciones(productor.Id);
                    send = await Conexion.SincronizarInfo(productor.Id);
                }
                // On success the greenhouse list is reloaded into "GROWERS", ObjetoSync is
                // cleared, and SavePropertiesAsync persists the change.
                if (send)
                {
                    Application.Current.Properties["GROWERS"] = await Conexion.GetInvernaderos(productor.Id.ToString());
                    await DisplayAlert("Aviso", "La información se sincronizó con éxito", "Aceptar");
                    Application.Current.Properties["ObjetoSync"] = null;
                    await Application.Current.SavePropertiesAsync();
                }
                else
                {
                    await DisplayAlert("Advertencia", "Ocurrión error al sincronizar tu informació. Intétalo má tarde.", "Aceptar");
                    
                }
            }
        }

        /// <summary>
        /// Gray look with the plain arrow icon for an unselected tile.
        /// </summary>
        private void DefaultColor(Frame f, Label lbl, Image img) {
            f.BackgroundColor = Color.FromHex("#f2f2f2");
            f.BorderColor = Color.FromHex("#f2f2f2");
            lbl.TextColor = Color.FromHex("#4c4c4c");
            img.Source = "next_page2.png";
        }

        /// <summary>
        /// Green highlight with the selected arrow, left on the tapped tile while its page opens.
        /// </summary>
        private void ChangeColor(Frame f, Label lbl,Image img)
        {
            f.BackgroundColor = Color.FromHex("#71B830");
            f.BorderColor = Color.FromHex("#71B830");
            lbl.TextColor = Color.White;
            img.Source = "next_page2_select.png";
        }

        void Polinizaciones_Tapped(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;
                ChangeColor(frame1, lbl1, img1);
                // The push is not awaited, so the handler returns at once; click stays true until
                // the menu reappears.
                Navigation.PushAsync(new PolinizacionesActualesPG());
            }
        }

        void ProgramaT_Tapped(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;
                ChangeColor(frame2, lbl2, img2);
                Navigation.PushAsync(new ProgramaTentativoPG(), true);
            }
        }

        void Solicitud_Tapped(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;
                ChangeColor(frame3, lbl3, img3);
                Navigation.PushAsync(new ColmenasSolicitadasPG(), true);
            }
        }

        void Compatibilidad_Tapped(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;
                ChangeColor(frame4, lbl4, img4);
                Navigation.PushAsync(new Productos(), true);
            }
        }

        /// <summary>
        /// Opens options without highlighting any tile; Handle_Clicked below does the same.
        /// </summary>
        void Opciones_Click(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;
                Navigation.PushAsync(new Opciones(), true);
            }
        }

        async void Productos_Tapped(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;

                ChangeColor(frProductos, lbl5, img5);
                // Unlike the other handlers, this one awaits the push.
                await Navigation.PushAsync(new ProductosPG());
            }
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (!click)
            {
                click = true;
                Navigation.PushAsync(new Opciones(), true);
            }
        }

        void Usuarios_Tapped(object sender, EventArgs e)
        {
            if (!click)
            {
                click = true;

                ChangeColor(frUsuarios, lbl6, img6);
                Navigation.PushAsync(new UsuariosPage(), true);
            }
        }
    }
}
