/*
 * Exercises the Opciones screen through scripted runs and checks both the printed screens and the
 * records in api.Datos. It covers greenhouses, mail recipients, the grower switch, the report
 * mail, sync and log out. Most tests use Run as the super admin. Tests that need the back end
 * stopped or failing first log in online with a kept properties file, then call Stop or Fail, and
 * call Start again in finally. The constructor runs no Reset, so checks find data by name, Id or a
 * sampling number used by one test only.
 */
using System;
using System.Linq;
using Xunit;

namespace RennoVio.Tests
{
    /// <summary>Opciones (greenhouses, recipients, grower switch, report, sync, log out).</summary>
    public class OpcionesTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;

        public OpcionesTests(ApiFixture api) => this.api = api;

        /// <summary>
        /// Opciones opens with a tap on the options_01.png image.
        /// </summary>
        const string Opciones = "tap options_01.png";
        static readonly string[] Admin = { "type PinTxt = 1111", "type PasswordTxt = admin1", "tap btnLogin" };
        /// <summary>
        /// A plain user, used where the super admin's extra entries must be absent.
        /// </summary>
        static readonly string[] Login = { "type PinTxt = 2222", "type PasswordTxt = user2", "tap btnLogin" };

        /// <summary>Logs in as the super admin and runs the lines from the menu.</summary>
        static string Run(params string[] lines) => AppRun.Run(Admin.Concat(lines).Append("quit").ToArray());

        /// <summary>
        /// LastIndexOf picks the last visit of a page, so the text checked is the page as shown
        /// after all earlier steps; a marker that never appears makes Substring throw.
        /// </summary>
        static string After(string transcript, string marker) => transcript.Substring(transcript.LastIndexOf(marker));

        /// <summary>
        /// Single fails the test if no grower or more than one has that name.
        /// </summary>
        ApiServer.Grower Grower(string nombre) => api.Datos.Growers.Single(g => g.Nombre == nombre);

        /// <summary>
        /// Records a sampling with the given count from the menu and returns to Opciones, leaving
        /// it pending for sync or log out; each test passes its own number so Enviado matches only
        /// that test's sampling.
        /// </summary>
        static string[] Muestreo(int muestra) => new[] { "tap Polinizaciones", "tap Nuevo Muestreo", "type muestraEntry = " + muestra,
            "tap Guardar", "answer No", "answer Aceptar", "back", "answer Cancelar", Opciones };

        /// <summary>
        /// Searches every greenhouse of every grower, since a sampling is stored in its
        /// greenhouse's Polinizaciones.
        /// </summary>
        bool Enviado(int muestra) => api.Datos.Invernaderos.SelectMany(i => i.Polinizaciones).Any(p => p.Muestreo == muestra);

        [Fact]
        public void TwoGreenhousesAddedInOneVisitShowInTheListsAndTheBackEnd()
        {
            // Two greenhouses are queued with Agregar, shown in the added list (2), and sent
            // together by Terminar; back, back and Polinizaciones then reopen the lists.
            var screen = Run(Opciones, "tap Invernaderos", "tap Agregar Invernadero",
                "type descripciontb = Nave Norte", "type metrostb = 1500", "pick pickerproductos = Pepino",
                "date dateinicio = 2027-01-05", "date datefin = 2027-03-01", "tap Agregar",
                "type descripciontb = Nave Sur", "type metrostb = 900", "pick pickerproductos = Melón",
                "date dateinicio = 2027-01-10", "date datefin = 2027-04-01", "tap Agregar",
                "tap Ver Invernaderos Agregados (2)", "tap Cerrar", "tap Terminar", "answer Aceptar",
                "back", "back", "tap Polinizaciones");

            Assert.Contains("- Descripción: Nave Norte | Producto: Pepino | Superficie: 1500 m2", screen);
            Assert.Contains("- Descripción: Nave Sur | Producto: Melón | Superficie: 900 m2", screen);
            // The last greenhouse list is the one shown after sending.
            var lista = After(screen, "(InvernaderosVista)");
            Assert.Matches(@"- Nave Norte \| .* \| Producto: Pepino", lista);
            Assert.Matches(@"- Nave Sur \| .* \| Producto: Melón", lista);
            var polinizaciones = After(screen, "(PolinizacionesActualesPG)");
            Assert.Contains("- Nave Norte | Fecha: Aún no hay muestreos.", polinizaciones);
            Assert.Contains("- Nave Sur | Fecha: Aún no hay muestreos.", polinizaciones);
            var sur = Grower("Agrícola Los Álamos").Invernaderos.Single(i => i.Descripcion == "Nave Sur");
            // The back end keeps the area, product and both dates as entered.
            Assert.Equal((900.0, "Melón", new DateTime(2027, 1, 10), new DateTime(2027, 4, 1)), (sur.Metros, sur.Producto, sur.Fecha_Inicio, sur.Fecha_Fin));
        }

        [Fact]
        public void AddingRefusesEmptyFieldsBadDatesTakenNamesAndNothingToSend()
        {
            // In order: Terminar with nothing queued, Agregar with empty fields, equal start and
            // end dates (both 2027-02-01), a valid Nave Este, NAVE ESTE in the same visit,
            // Terminar, then nave este in a new visit.
            var screen = Run(Opciones, "tap Invernaderos", "tap Agregar Invernadero",
                "tap Terminar", "answer Aceptar", "tap Agregar", "answer Aceptar",
                "type descripciontb = Nave Este", "type metrostb = 700",
                "date dateinicio = 2027-02-01", "date datefin = 2027-02-01", "tap Agregar", "answer Aceptar",
                "date datefin = 2027-05-01", "tap Agregar",
                "type descripciontb = NAVE ESTE", "type metrostb = 5", "tap Agregar", "answer Aceptar",
                "tap Terminar", "answer Aceptar", "tap Agregar Invernadero",
                "type descripciontb = nave este", "type metrostb = 5", "tap Agregar", "answer Aceptar", "tap closeimagen");

            Assert.Contains("[alert] Advertencia: Se debe insertar por lo menos un invernadero.", screen);
            Assert.Contains("[alert] Advertencia: No puedes dejar ningún campo vacío.", screen);
            Assert.Contains("[alert] Fecha inválida: La fecha de inicio no puede ser mayor o igual que la fecha final.", screen);
            // Once against this visit's list, once against the greenhouse sent in the first visit.
            Assert.Equal(2, screen.Split("El nombre del invernadero ya existe.").Length - 1);
            // Of the three spellings, only the first Nave Este reached the back end.
            Assert.Single(Grower("Agrícola Los Álamos").Invernaderos, i => i.Descripcion.ToLower() == "nave este");
        }

        [Fact]
        public void EditedGreenhouseShowsItsChangesAndDeletedOneIsGone()
        {
            // Nave 3 is edited step by step: an empty name, then Nave 1, a name already used, then
            // a start of 2027-06-01 after an end of 2027-05-01, and finally an end of 2027-09-30
            // that saves; Nave 2 is then deleted.
            var screen = Run(Opciones, "tap Invernaderos", "select Nave 3",
                "clear descripciontb", "tap Guardar", "answer Aceptar",
                "type descripciontb = Nave 1", "tap Guardar", "answer Aceptar",
                "clear descripciontb", "type descripciontb = Nave Tres", "clear metrostb", "type metrostb = 5500",
                "pick pickerproductos = Sandía", "date dateinicio = 2027-06-01", "date datefin = 2027-05-01", "tap Guardar", "answer Aceptar",
                "date datefin = 2027-09-30", "tap Guardar", "answer Aceptar",
                "select Nave 2", "tap Eliminar Invernadero", "answer Aceptar", "answer Aceptar",
                "back", "back", "tap Polinizaciones", "select Nave Tres");

            Assert.Contains("[alert] Advertencia: No puedes dejar ningún campo vacío.", screen);
            Assert.Contains("[alert] Aviso: El nombre del invernadero ya existe.", screen);
            Assert.Contains("[alert] Fecha inválida:", screen);
            var lista = After(screen, "(InvernaderosVista)");
            Assert.Matches(@"- Nave Tres \| .* \| Producto: Sandía", lista);
            Assert.DoesNotContain("Nave 2", lista);
            // The header must be followed right away by the product label, so the reopened
            // greenhouse shows the new product.
            Assert.Contains("=== < Nave Tres (InvernaderoPG) ===\n  label: Producto: Sandía", After(screen, "> select Nave Tres"));
            var invernaderos = Grower("Agrícola Los Álamos").Invernaderos;
            // Nave 3 keeps Id 13 through the rename, and Nave 2 is Id 12.
            var tres = invernaderos.Single(i => i.Id == 13);
            Assert.Equal(("Nave Tres", 5500.0, "Sandía", new DateTime(2027, 6, 1), new DateTime(2027, 9, 30)),
                (tres.Descripcion, tres.Metros, tres.Producto, tres.Fecha_Inicio, tres.Fecha_Fin));
            Assert.DoesNotContain(invernaderos, i => i.Id == 12);
        }

        [Fact]
        public void GreenhouseChangesTheBackEndRefusesAreReportedAsErrors()
        {
            var properties = api.PropertiesFile();
            // Logging in before Fail lets the failing run start from the saved session.
            AppRun.RunWith(properties, Admin.Append("quit").ToArray());
            api.Fail();
            string screen;
            try
            {
                screen = AppRun.RunWith(properties, Opciones, "tap Invernaderos", "tap Agregar Invernadero",
                    "type descripciontb = Nave Oeste", "type metrostb = 800", "date datefin = 2027-03-01", "tap Agregar", "tap Terminar", "answer Aceptar", "tap closeimagen",
                    "select Nave 1", "tap Eliminar Invernadero", "answer Aceptar", "answer Aceptar", "show", "quit");
            }
            finally { api.Start(); }

            Assert.Contains("[alert] Advertencia: Ha ocurrido un error, intentalo más tarde.", screen);
            Assert.DoesNotContain("El invernadero se insertó con éxito.", screen);
            Assert.Contains("[alert] Advertencia: Ocurrió un error. Inténtalo más tarde.", screen);
            // After show, the page is still EditarInvernadero, so the refused delete did not leave
            // it.
            Assert.Contains("(EditarInvernadero)", After(screen, "> show"));
        }

        [Fact]
        public void RecipientNeedsBothFieldsAndAValidMail()
        {
            var screen = Run(Opciones, "tap Lista de Correos", "tap Agregar Destinatario", "tap Agregar", "answer Aceptar",
                "type entryNombre = Pedro Gómez", "type entryEmail = pedro@", "show", "tap Agregar", "answer Aceptar",
                "type entryEmail = ejemplo.com", "tap Agregar", "answer Aceptar");

            Assert.Contains("[alert] Atención: Llena los datos correctamente", screen);
            Assert.Contains("label lblError: Correo inválido.", screen);
            Assert.Contains("[alert] Atención: Ingresa un correo válido", screen);
            Assert.Contains("[alert] Aviso: Correo guardado con éxito.", screen);
            Assert.Contains("- Pedro Gómez | pedro@ejemplo.com", After(screen, "(CorreosPG)"));
            Assert.Contains(Grower("Agrícola Los Álamos").Emails, e => e.Nombre == "Pedro Gómez" && e.Correo == "pedro@ejemplo.com");
        }

        [Fact]
        public void OtherGrowerIsUsedEverywhereAndGetsTheReport()
        {
            // Correos is cleared so Assert.Single below sees only the mail this report sends.
            api.Server.Correos.Clear();
            var screen = Run(Opciones, "tap Cambiar de Agricola", "select Invernaderos del Valle", "tap Invernaderos", "back",
                "tap Enviar Reporte", "answer Aceptar", "answer Aceptar", "back", "tap Polinizaciones");

            Assert.Contains("label Growerlbl: Invernaderos del Valle", screen);
            Assert.Contains("=== < Invernaderos Invernaderos del Valle (InvernaderosVista)", screen);
            Assert.Contains("[alert] Reporte de polinizaciones enviado", screen);
            Assert.Contains("label titleMenu: Invernaderos del Valle", After(screen, "(MenuPG)"));
            Assert.Contains("- Nave A |", After(screen, "(PolinizacionesActualesPG)"));
            var correo = Assert.Single(api.Server.Correos);
            // The report goes to a recipient of Invernaderos del Valle and names that grower.
            Assert.Contains("marisol@delvalle.example", correo);
            Assert.Contains("Invernaderos del Valle", correo);
        }

        [Fact]
        public void SincronizarSendsPendingSamplingsAndOtherwiseRefreshes()
        {
            // The first Sincronizar has sampling 21 pending, asks to confirm and sends it; the
            // second has nothing pending.
            var screen = Run(Muestreo(21).Concat(new[] { "tap Sincronizar", "answer Aceptar", "tap Sincronizar" }).ToArray());

            Assert.Contains("[action sheet] ¿Seguro quieres sincronizar tu información?", screen);
            Assert.Contains("[toast] Datos sincronizados", screen);
            Assert.True(Enviado(21));
        }

        [Fact]
        public void OneGrowerUserCannotSwitchAndLogsOutToLoginAlsoAfterARestart()
        {
            var properties = api.PropertiesFile();
            // Cancelar at the first Cerrar Sesion keeps the session, and Aceptar at the second
            // ends it.
            var screen = AppRun.RunWith(properties, Login.Concat(new[] { Opciones, "tap Cerrar Sesion", "answer Cancelar", "tap Cerrar Sesion", "answer Aceptar", "quit" }).ToArray());
            Assert.Contains("label Growerlbl: Agrícola Los Álamos", screen);
            Assert.DoesNotContain("Cambiar de Agricola", screen);
            Assert.Equal(2, screen.Split("[action sheet] ¿Seguro quieres cerrar sesión?").Length - 1);
            Assert.Contains("(LoginPage)", After(screen, "answer Aceptar"));
            // A restart on the same properties file opens at login, so log out cleared the saved
            // session.
            var restart = AppRun.RunWith(properties, "quit");
            Assert.Contains("(LoginPage)", restart);
            Assert.DoesNotContain("(MenuPG)", restart);
        }

        [Fact]
        public void LogOutWithPendingDataSyncsFirstOrLeavesAnyway()
        {
            const string aviso = "[action sheet] Antes de cerrar sesión tienes que sincronizar tu información.";
            // Sampling 22 is pending, so log out first warns; choosing Sincronizar sends it, and
            // the two Aceptar answers take the prompts that follow.
            var sincronizada = Run(Muestreo(22).Concat(new[] { "tap Cerrar Sesion", "answer Sincronizar", "answer Aceptar", "answer Aceptar" }).ToArray());
            Assert.Contains(aviso, sincronizada);
            Assert.Contains("[alert] Aviso: Tu información se sincronizó con éxito", sincronizada);
            Assert.Contains("(LoginPage)", After(sincronizada, "¿Seguro quieres cerrar sesión?"));
            Assert.True(Enviado(22));

            // Choosing Cerrar Sesión instead leaves at once, and sampling 23 never reaches the
            // back end.
            var sinSincronizar = Run(Muestreo(23).Concat(new[] { "tap Cerrar Sesion", "answer Cerrar Sesión" }).ToArray());
            Assert.Contains("(LoginPage)", After(sinSincronizar, aviso));
            Assert.False(Enviado(23));
        }

        [Fact]
        public void WithTheBackEndStoppedEachActionSaysThereIsNoConnection()
        {
            var properties = api.PropertiesFile();
            AppRun.RunWith(properties, Admin.Append("quit").ToArray());
            api.Stop();
            string screen;
            try
            {
                // Each action meets the stopped back end in turn: report, sync, editing Nave 1,
                // adding a greenhouse, adding a recipient, saving a sampling, and log out with
                // sync.
                screen = AppRun.RunWith(properties, Opciones, "tap Enviar Reporte", "answer Aceptar", "tap Sincronizar", "answer Aceptar",
                    "tap Invernaderos", "select Nave 1", "answer Aceptar", "tap Agregar Invernadero", "answer Aceptar", "back",
                    "tap Lista de Correos", "tap Agregar Destinatario", "answer Aceptar", "back",
                    "back", "tap Polinizaciones", "tap Nuevo Muestreo", "type muestraEntry = 5", "tap Guardar", "answer Aceptar", "back",
                    Opciones, "tap Cerrar Sesion", "answer Sincronizar", "answer Aceptar", "quit");
            }
            finally { api.Start(); }

            Assert.Contains("[alert] Sin Conexión: Inténtalo más tarde.", screen);
            // The two texts differ by the period before the two spaces, so neither count includes
            // the other's alerts.
            Assert.Equal(2, screen.Split("[alert] Advertencia: No tienes conexión a internet  ").Length - 1);
            Assert.Equal(3, screen.Split("[alert] Advertencia: No tienes conexión a internet.  ").Length - 1);
            Assert.DoesNotContain("(EditarInvernadero)", screen);
            Assert.DoesNotContain("(AgregarInvernadero)", screen);
            Assert.DoesNotContain("(AgregarCorreo)", screen);
            Assert.Contains("[alert] Advertencia: No tienes conexión a internet", After(screen, "answer Sincronizar"));
            // Choosing Sincronizar at log out fails for lack of connection, and the session stays
            // open.
            Assert.DoesNotContain("(LoginPage)", screen);
        }
    }
}
