/*
 * Declares a Xamarin.Forms content page that sets up nothing itself.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RennoVio
{
    public partial class Prueba : ContentPage
    {
        /// <summary>
        /// The body is empty, so the page keeps default property values.
        /// </summary>
        public Prueba()
        {
        }
    }
}
