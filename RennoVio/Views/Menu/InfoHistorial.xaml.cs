using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RennoVio.Views.Menu
{
    public partial class InfoHistorial
    {
        public InfoHistorial()
        {
            
            // Builds the controls declared in the paired XAML, so it must run before any of them
            // are used.
            InitializeComponent();
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Removes the topmost page from the popup navigation stack.
            PopupNavigation.Instance.PopAsync();
        }

    }
}
