/*
 * Shows a popup explaining one pollination level, chosen by the number passed to the constructor.
 * The page fills its heading, image and description when it appears, and its button closes it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPG : PopupPage
    {
        /// <summary>
        /// Read only in OnAppearing, so the labels always show the value passed at construction.
        /// </summary>
        int nivel;
        public InfoPG(int nivel)
        {
            InitializeComponent();
            this.nivel = nivel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lblnivel.Text = "Nivel " + nivel;
            // Only levels 1 to 3 set an image and description. Any other value, such as 0 or 4,
            // leaves both as the XAML defines them, while the heading still reads "Nivel 4".
            switch (nivel)
            {
                case 1:
                    imagenivel.Source= "nivel1Polinizacion.jpg";
                    descripnivellbl.Text = "Se observan entre 1 y 3 visitas en la flor.";
                    break;
                case 2:
                    imagenivel.Source= "nivel2Polinizacion.jpg";
                    descripnivellbl.Text = "Se observan entre 4 y 6 visitas en la flor.";
                    break;
                case 3:
                    imagenivel.Source= "nivel3Polinizacion.jpg";
                    descripnivellbl.Text = "Se observa un color rojizo o marrón, debido a más de 6 visitas en la flor.";
                    break;
                default:
                    break;
            }
           
        }

        private void Handle_Clicked_1(object sender, EventArgs e)
        {
            // Pops the topmost popup on the shared stack without awaiting it.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
