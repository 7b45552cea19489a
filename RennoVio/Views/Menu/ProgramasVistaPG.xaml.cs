using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoVio.Models;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramasVistaPG : ContentPage
    {
        List<ProgramaTentativo> programas = new List<ProgramaTentativo>();
        private bool click;

        /// <summary>
        /// One week's plans, as grouped by ProgramaTentativoPG. The list is handed on to
        /// AgregarProgramaPG, whose edit mode looks the plan up in it; a save or delete there
        /// returns straight to ProgramaTentativoPG, so this page never has to refresh.
        /// </summary>
        public ProgramasVistaPG(List<ProgramaTentativo> programas, int numSemana)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            this.programas = programas;
            Title = "Semana " + numSemana;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            click = false;
            ListProgramas.ItemsSource = programas;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!click)
            {
                click = !click;
                var lista = (ListView)sender;
                // Clearing the selection fires ItemSelected again with a null item, which only
                // flips click back.
                lista.SelectedItem = null;
                var item = e.SelectedItem as ProgramaTentativo;
                if (item != null)
                {
                    Navigation.PushAsync(new AgregarProgramaPG(programas, item));
                }
                else { click = !click; }
            }
        }
    }
}
