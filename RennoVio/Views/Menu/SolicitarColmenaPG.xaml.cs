/*
 * Runs the hive order form. With a pedido, the constructor fills the quantity and comment,
 * relabels the button and adds a delete toolbar item; with null the form starts empty. OnAppearing
 * reloads the weeks into the picker each time the page shows, and GetIdSemana maps the chosen
 * label back to its Id through that same semanasobjeto. Handle_Clicked checks the connection, week
 * and quantity, then sends an IntroduccionModel as JSON with the editar flag, while
 * Toolbar_Clicked confirms and deletes. The click field blocks repeat taps in both handlers and is
 * cleared on every path that stays on the page.
 */
using System;
using Acr.UserDialogs;
using Newtonsoft.Json;
using RennoVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
    /// <summary>
    /// Hive order form of ColmenasSolicitadasPG: a null pedido asks for a new order, otherwise the
    /// order is edited or deleted. The form and messages are those of SolicitudColmenas.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolicitarColmenaPG : ContentPage
    {
        private PedidosModel pedido;
        private Productor productor = new Productor();
        private GrowerAbejorros agricultor = new GrowerAbejorros();
        /// <summary>
        /// Replaced on every OnAppearing, so the ids GetIdSemana returns always belong to the
        /// labels the picker currently shows.
        /// </summary>
        private SemanasMostrarModel semanasobjeto = new SemanasMostrarModel();
        /// <summary>
        /// Fixed in the constructor. It picks Id, FechaAlta and the send mode in Handle_Clicked,
        /// and the delete item exists only when it is true, so Toolbar_Clicked can rely on pedido
        /// being non-null.
        /// </summary>
        private bool editar;
        /// <summary>
        /// Set while a handler runs so a second tap does nothing; each failing path flips it back,
        /// and OnAppearing clears it.
        /// </summary>
        private bool click;

        public SolicitarColmenaPG(PedidosModel pedido)
        {
            InitializeComponent();
            this.pedido = pedido;
            editar = pedido != null;

            // Both reads index Application.Current.Properties directly, so "Productor" and
            // "GROWER" must already be stored; a missing key throws KeyNotFoundException.
            productor = Productor.FromJson(Application.Current.Properties["Productor"].ToString());
            agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());

            if (editar)
            {
                cantidadtb.Text = pedido.NumColmenas.ToString();
                comentariostb.Text = pedido.Comentario;
                botonsolicitar.Text = "Guardar";
                Title = "Editar Pedido";

                ToolbarItem TIeliminar = new ToolbarItem { Text = "Eliminar Pedido", Order = ToolbarItemOrder.Primary, Priority = 1 };
                TIeliminar.Clicked += Toolbar_Clicked;
                // Only the exact string "Android" gets trash.png; every other platform gets
                // trash2.png.
                if (Device.RuntimePlatform == "Android")
                {
                    TIeliminar.IconImageSource = "trash.png";
                }
                else
                {
                    TIeliminar.IconImageSource = "trash2.png";
                }
                ToolbarItems.Add(TIeliminar);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Cleared here so both handlers work again whenever the page reappears.
            click = false;

            // The weeks are fetched anew on each appearance. If GetSemanas gives null, the picker
            // has no items and SelectedItem stays null, which Handle_Clicked reports as a missing
            // delivery date.
            semanasobjeto = await Conexion.GetSemanas();
            semanapicker.ItemsSource = semanasobjeto?.ListaSemanasString;
            // Preselects the first week for a new order; for an edit, the next step overrides it
            // with the order's own week.
            semanapicker.SelectedIndex = 0;

            if (editar)
            {
                // The order's label has the same format as the week labels (SemanasModel.SemanaMostrar).
                semanapicker.SelectedItem = pedido.SemanaParaMostrar;
            }
        }

        async void Handle_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                // Set before the first await, so taps made while dialogs or network calls are
                // pending fall through the check above.
                click = !click;
                if (await Conexion.CheckInternetConnection())
                {
                    // Empty or non-numeric text leaves cantidad at 0. That case, like "-3", falls
                    // into the "at least one hive" branch, while "5" gives 5.
                    int.TryParse(cantidadtb.Text, out var cantidad);

                    if (semanapicker.SelectedItem == null)
                    {
                        await DisplayAlert("Advertencia", "Elige la fecha de entrega.", "Aceptar");
                        click = !click;
                    }
                    else if (cantidad > 0)
                    {
                        var Intro = new IntroduccionModel();
                        // A new order sends Id 0 and the current time. An edit keeps the order's
                        // Id and its original FechaPedido, and editar is passed to MandarColmena
                        // as well.
                        Intro.Id = editar ? pedido.Id : 0;
                        Intro.FechaAlta = editar ? pedido.FechaPedido : DateTime.Now;
                        Intro.NumColmenas = cantidad;
                        Intro.Comentario = comentariostb.Text;

                        // The order belongs to the selected grower, whose Pedidos ColmenasSolicitadasPG
                        // lists. SolicitudColmenas sends the user's Id for non-admins, which works there
                        // only because its greenhouse (IdInv) names the grower; this form has none.
                        Intro.IdGrower = (int)agricultor.Id;

                        // A label with no match in semanasobjeto gives IdSemana 0.
                        Intro.IdSemana = GetIdSemana(semanapicker.SelectedItem.ToString());

                        bool Mandado = false;
                        // The loading dialog is disposed at the end of the block, so it is gone
                        // before any alert appears.
                        using (UserDialogs.Instance.Loading("Guardando"))
                        {
                            await Conexion.SyncPendiente();
                            Mandado = await Conexion.MandarColmena(JsonConvert.SerializeObject(Intro), (int)productor.Id, editar);
                        }

                        if (Mandado)
                        {
                            // Quotes the entry's raw text rather than the parsed number, so an
                            // entry of "05" is shown as "05" although 5 is sent.
                            await DisplayAlert("Aviso", "Se ha enviado tu solicitud para " + cantidadtb.Text + " colmenas", "Aceptar");
                            // click stays set after success, so no second send can start while the
                            // page is being popped.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Advertencia", "Ha ocurrido un error. Intentalo más tarde.", "Aceptar");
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
                    await DisplayAlert("Advertencia", "No tienes conexión a internet", "Aceptar");
                    click = !click;
                }
            }
        }

        /// <summary>
        /// Linear search comparing the label with each SemanaMostrar. The first match wins, so
        /// duplicate labels resolve to the earliest week, and no match returns 0.
        /// </summary>
        public long GetIdSemana(string ListaSemanasStringItem)
        {
            for (int a = 0; a < semanasobjeto.SemanasMostrar.Count; a++)
            {
                if (ListaSemanasStringItem == semanasobjeto.SemanasMostrar[a].SemanaMostrar)
                {
                    return semanasobjeto.SemanasMostrar[a].Id;
                }
            }
            return 0;
        }

        async void Toolbar_Clicked(object sender, EventArgs e)
        {
            if (!click)
            {
                click = !click;
                // The sheet has no cancel or destructive button. Any result other than "Aceptar",
                // including a dismissed sheet, skips straight to the reset at the end.
                if (await DisplayActionSheet("¿Eliminar pedido?", null, null, "Aceptar", "Cancelar") == "Aceptar")
                {
                    if (await Conexion.CheckInternetConnection())
                    {
                        bool result = false;

                        using (UserDialogs.Instance.Loading("Eliminando"))
                        {
                            await Conexion.SyncPendiente();
                            // Only the returned bool decides the outcome; SyncPendiente is awaited
                            // first under the same dialog.
                            result = await Conexion.EliminarPedido((int)productor.Id, pedido.Id);
                        }

                        if (result)
                        {
                            await DisplayAlert("Aviso", "Pedido eliminado.", "Aceptar");
                            await Navigation.PopAsync();
                            // Returning skips the reset below, keeping taps blocked while the page
                            // is popped.
                            return;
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
                }
                // Reached after a refusal, a failed delete or no connection, so the form can be
                // used again.
                click = !click;
            }
        }
    }
}
