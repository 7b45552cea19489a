/*
 * Lets a grower create, edit or delete one tentative program, which is a week, an optional
 * greenhouse, a hive count and a comment, and sends each change to the server through Conexion.
 * OnAppearing loads the producer and the current grower from Application.Current.Properties, fills
 * both pickers, and when an existing program was passed in, preloads its values and adds a delete
 * toolbar button. Pickers hold display strings, so helper methods map the selected text back to
 * week indexes and greenhouse ids. A shared click flag blocks repeated taps while a save or delete
 * is running, and success pops back to ProgramaTentativoPG.
 */
using System;
using RennoVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RennoVio.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgregarProgramaPG : ContentPage
    {
        /// <summary>
        /// Weeks from the server. The week picker shows one label per entry in the same order, so a
        /// picker position is also an index into SemanasMostrar.
        /// </summary>
        SemanasMostrarModel semanasobjeto = new SemanasMostrarModel();
        /// <summary>
        /// Starts as the list the caller passed in. Guardar_Tapped replaces it with a one-item list
        /// holding only the program being sent.
        /// </summary>
        List<ProgramaTentativo> programas;
        /// <summary>
        /// Null means a new program. Otherwise it is the program being edited, and OnAppearing
        /// preloads its values.
        /// </summary>
        ProgramaTentativo programa;

        Productor productor = new Productor();
        GrowerAbejorros agricultor = new GrowerAbejorros();

        bool editar;
        int indexprog;
        /// <summary>
        /// True while a save, delete or confirmation is running. Every path that does not leave the
        /// page sets it back to false, so a later tap can act again.
        /// </summary>
        bool click;

        public AgregarProgramaPG(List<ProgramaTentativo> programas, ProgramaTentativo programa)
        {
            InitializeComponent();
            this.programas = programas;
            this.programa = programa;
            // Edit mode starts off. OnAppearing switches it on only when a program was passed in.
            indexprog = -1;
            editar = false;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs each time the page shows, so the tap guard is cleared here.
            click = false;
            // The Productor, GROWER and GROWERS keys must already be in Application.Current.Properties,
            // or the indexer throws (GROWER is the copy taken at login; the grower's current
            // greenhouses and plans are in GROWERS).
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
            // The copy in GROWER supplies only the Id. The full record with current greenhouses
            // and programs is then taken from the GROWERS list.
            agricultor = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString()).Find(X => X.Id == agricultor.Id);

            invernaderospicker.ItemsSource = GetInvernaderos(agricultor.Invernaderos);

            semanasobjeto = await Conexion.GetSemanas();
            semanapicker.ItemsSource = GetSemanas(semanasobjeto.SemanasMostrar);

            // Defaults first. In edit mode the selections are then overridden from the program's
            // stored values.
            semanapicker.SelectedIndex = 0;
            invernaderospicker.SelectedIndex = 0;

            if (programa != null)
            {
                int IndexInv = 0;
                // An IdInv of 0 means no greenhouse, which is shown as the "Opcional" entry.
                if (programa.IdInv != 0)
                {
                    IndexInv = agricultor.Invernaderos.FindIndex(obj => obj.Id == programa.IdInv);
                    invernaderospicker.SelectedItem = agricultor.Invernaderos[IndexInv].Descripcion;
                }
                else
                {
                    invernaderospicker.SelectedItem = "Opcional";
                }

                semanapicker.SelectedItem = BuscarNombreSemana(semanasobjeto.SemanasMostrar, programa.IdSemana);
                cantidadtb.Text = "" + programa.NumColmenas;
                comentariostb.Text = programa.Comentario;

                indexprog = programas.FindIndex(X => X.Id == programa.Id);
                editar = true;
                Title = "Editar Programa";

                // The toolbar is cleared before the delete button is added, so appearing again
                // does not stack duplicate buttons.
                ToolbarItems.Clear();
                ToolbarItem TIeliminar = new ToolbarItem { Text = "Eliminar Programa", Order = ToolbarItemOrder.Primary, Priority = 1 };
                TIeliminar.Clicked += Toolbar_Clicked;

                if (Device.RuntimePlatform == "Android")
                {
                    TIeliminar.Icon = "trash.png";
                }
                else
                {
                    TIeliminar.Icon = "trash2.png";
                }

                ToolbarItems.Add(TIeliminar);
            }
        }

        /// <summary>
        /// Builds each label as the week number, a comma and a space, then the start date in the
        /// current culture's short format. GetIndexSemana and BuscarNombreSemana build this same
        /// text to match a label.
        /// </summary>
        List<string> GetSemanas(List<SemanasModel> semanasMostrar)
        {
            List<string> lista = new List<string>();

            foreach (SemanasModel objsem in semanasMostrar)
            {
                lista.Add(objsem.Numero + ", " + objsem.Inicio.ToShortDateString());
            }

            return lista;
        }

        /// <summary>
        /// Gives the picker label for a week id, or "Opcional" when no week in the list has that
        /// id.
        /// </summary>
        string BuscarNombreSemana(List<SemanasModel> semanasMostrar, int idSem)
        {
            foreach (SemanasModel x in semanasMostrar)
            {
                if (x.Id == idSem)
                {
                    return "" + x.Numero + ", " + x.Inicio.ToShortDateString();
                }
            }

            return "Opcional";
        }

        /// <summary>
        /// "Opcional" is always at position 0, so the position of each greenhouse in the picker is
        /// its list index plus one.
        /// </summary>
        List<string> GetInvernaderos(List<Invernadero> invernaderos)
        {
            List<string> lista = new List<string>();
            lista.Add("Opcional");

            foreach (Invernadero inv in invernaderos)
            {
                lista.Add(inv.Descripcion);
            }

            return lista;
        }

        async void Guardar_Tapped(object sender, EventArgs e)
        {
            // Ignores the tap while another save is running. Every failure branch below clears the
            // flag again; success does not, because the page is popped.
            if (!click)
            {
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    if (!string.IsNullOrEmpty(cantidadtb.Text))
                    {
                        // Accepts only text that parses as an int and is greater than zero. For
                        // example, "0", "-3" and "abc" all reach the warning below.
                        if (int.TryParse(cantidadtb.Text, out int cantidad) && cantidad > 0)
                        {
                            int index = GetIndexSemana(semanapicker.SelectedItem.ToString());
                            // The duplicate check applies only to new programs. In edit mode it
                            // runs further down, and only when the week or greenhouse was changed.
                            if (!SemanaRepetida(index) || editar)
                            {
                                ProgramaTentativo programasTentativo = new ProgramaTentativo
                                {
                                    Comentario = !string.IsNullOrEmpty(comentariostb.Text) ? comentariostb.Text : "",
                                    FechaAlta = DateTime.Today,
                                    IdGrower = (int)agricultor.Id,
                                    IdInv = (int)GetIdInvernadero(invernaderospicker.SelectedItem.ToString()),
                                    IdSemana = semanasobjeto.SemanasMostrar[index].Id,
                                    NumColmenas = Convert.ToInt32(cantidadtb.Text)
                                };

                                // An edit keeps the original Id so the server can match the
                                // program. A new program is sent without one.
                                if (editar)
                                {
                                    // Re-checks for a duplicate only when the week or the
                                    // greenhouse name differs from the stored program, so saving
                                    // an unchanged program is not rejected as a repeat of itself.
                                    if (programa.IdSemana != programasTentativo.IdSemana || programa.NombreInvernadero != invernaderospicker.SelectedItem.ToString())
                                    {
                                        if (SemanaRepetida(index))
                                        {
                                            await DisplayAlert("Advertencia", "Esa semana ya se agregó al invernadero.", "Aceptar");
                                            click = !click;
                                            return;
                                        }
                                    }
                                    programasTentativo.Id = programa.Id;
                                }

                                // The server receives a JSON array with this single program,
                                // whether it is new or edited.
                                programas = new List<ProgramaTentativo>() { programasTentativo };
                                string jsonprogramas = JsonConvert.SerializeObject(programas);

                                bool result = false;

                                using (var dlg = UserDialogs.Instance.Loading("Guardando"))
                                {
                                    // Pending work is synced first, then the program is sent. The
                                    // loading dialog stays open for both calls.
                                    await Conexion.SyncPendiente();
                                    result = await Conexion.MandarProgramas(jsonprogramas, productor.Id, editar);
                                }

                                if (result)
                                {
                                    await DisplayAlert("Aviso", "Su programa se envió con éxito.", "Aceptar");
                                    PopUntilDestination(new ProgramaTentativoPG().GetType());
                                }
                                else
                                {
                                    await DisplayAlert("Advertencia", "Ocurrió un error. Inténtalo más tarde.", "Aceptar");
                                    click = !click;
                                }
                            }
                            else
                            {
                                await DisplayAlert("Advertencia", "Esa semana ya se agregó al invernadero.", "Aceptar");
                                click = !click;
                            }
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "La cantidad debe ser mayor que cero.", "Aceptar");
                            click = !click;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Advertencia", "No puedes dejar campos vacíos.", "Aceptar");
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
        /// Returns true when the grower already has a program for the selected greenhouse with the
        /// same week number. Matching is by Numero, not by week Id. If no greenhouse is chosen
        /// ("Opcional") or the grower has no programs, the result is false.
        /// </summary>
        bool SemanaRepetida(int index)
        {
            if (agricultor.Programas != null)
            {
                if (invernaderospicker.SelectedItem.ToString() != "Opcional")
                {
                    int indexinv = agricultor.Invernaderos.FindIndex(X => X.Descripcion == invernaderospicker.SelectedItem.ToString());
                    int indexprograma = agricultor.Programas.FindIndex(X => X.IdInv == agricultor.Invernaderos[indexinv].Id && X.NumSemana == semanasobjeto.SemanasMostrar[index].Numero);
                    if (indexprograma != -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns a week picker label back into its SemanasMostrar index by rebuilding each label.
        /// If two weeks give the same text, the first one wins.
        /// </summary>
        public int GetIndexSemana(string ListaSemanasStringItem)
        {
            return semanasobjeto.SemanasMostrar.FindIndex(X => X.Numero + ", " + X.Inicio.ToShortDateString() == ListaSemanasStringItem);
        }

        /// <summary>
        /// Maps a greenhouse label to its Id by description, taking the first match. "Opcional" and
        /// unknown text both give 0, which is stored as no greenhouse.
        /// </summary>
        public long GetIdInvernadero(string InvStringItem)
        {
            if (InvStringItem == "Opcional")
            {
                return 0;
            }

            for (int ind = 0; ind < agricultor.Invernaderos.Count; ind++)
            {
                if (InvStringItem == agricultor.Invernaderos[ind].Descripcion)
                {
                    return agricultor.Invernaderos[ind].Id;
                }
            }

            return 0;
        }

        //Boton de arriba para eliminar
        async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // Only the "Aceptar" choice deletes. Cancelling, or closing the sheet, goes to the
                // else branch, which only clears the guard.
                if (await DisplayActionSheet("¿Eliminar programa?", null, null, "Aceptar", "Cancelar") == "Aceptar")
                {
                    if (await Conexion.CheckInternetConnection())
                    {
                        int idprograma = programa.Id;
                        bool result = false;

                        using (var dlg = UserDialogs.Instance.Loading("Eliminando"))
                        {
                            await Conexion.SyncPendiente();
                            result = await Conexion.EliminarPrograma(productor.Id, idprograma);
                        }

                        if (result)
                        {
                            await DisplayAlert("Aviso", "Programa eliminado.", "Aceptar");
                            PopUntilDestination(new ProgramaTentativoPG().GetType());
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
                    // The guard is cleared after both success and failure, because the delete path
                    // clears it even when the page is popped.
                    click = !click;
                }
                else
                {
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Removes every page between the current page and the nearest DestinationPage below it,
        /// then pops the current page. The loop never checks index 0.
        /// </summary>
        void PopUntilDestination(System.Type DestinationPage)
        {
            var pagestoremove = 0;
            var pagecounter = 0;

            // Example: stack [Root, Dest, A, B, Current] has Count 5. At i=3 (B), pagestoremove=3
            // and pagecounter=1; at i=2 (A), pagestoremove=2 and pagecounter=2; at i=1 Dest is
            // found and the loop stops.
            for (var i = Navigation.NavigationStack.Count - 2; i > 0; i--)
            {
                if (Navigation.NavigationStack[i].GetType().Equals(DestinationPage))
                {
                    break;
                }
                else
                {
                    pagestoremove = i;
                    pagecounter++;
                }
            }

            // pagestoremove ends at the lowest index to remove. After each removal the next page
            // shifts down into that index, so in the example stack[2] is removed twice, taking out
            // A and then B.
            for (var i = 0; i < pagecounter; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[pagestoremove]);
            }

            Navigation.PopAsync();
        }
    }
}
