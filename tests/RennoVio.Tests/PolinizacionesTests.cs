/*
 * Drives the app through scripted command sessions as the super admin and checks the pollination
 * screens against the fixture's back-end data. It covers listing greenhouses by newest sampling,
 * the sampling form's checks and percentages, sending, keeping a sampling on the device and later
 * syncing. Each test seeds or reads back-end data through the fixture and runs one or more
 * sessions, each returning its printed transcript as a string. After then slices that transcript
 * to what a single command produced. Runs that share a properties file keep the login between
 * sessions, so later runs start past the login page.
 */
using System;
using System.Linq;
using ApiServer;
using Xunit;

namespace RennoVio.Tests
{
    /// <summary>Polinizaciones and samplings, as the super admin on grower 10
    /// (Nave 1: 12000 m2, 14 hives, last sampling 85% on 2026-12-04; Nave 2: 8000 m2, 6 hives,
    /// 80% on 2026-12-01; Nave 3: 5000 m2, nothing).</summary>
    public class PolinizacionesTests : IClassFixture<ApiFixture>
    {
        /// <summary>
        /// Commands that log in with PIN 1111; Run puts them before every script, so each session
        /// starts past the login page.
        /// </summary>
        internal static readonly string[] Login = { "type PinTxt = 1111", "type PasswordTxt = admin1", "tap btnLogin" };

        readonly ApiFixture api;

        public PolinizacionesTests(ApiFixture api)
        {
            this.api = api;
            // xUnit builds a new instance of the test class for each test while sharing the class
            // fixture, so this call restores the back-end data before every test.
            api.Reset();
        }

        /// <summary>What the screen printed from the last run of the command up to the next command.</summary>
        internal static string After(string transcript, string command)
        {
            // LastIndexOf picks the latest run of a repeated command, such as the second "tap
            // Ordenar". The trailing newline keeps "tap Polinización" from matching "tap
            // Polinizaciones".
            var start = transcript.LastIndexOf("> " + command + "\n");
            Assert.True(start >= 0, command + " not run");
            // Searches past this command's own prompt for the next line that starts with "> ". If
            // there is none, the slice runs to the end. Example: for "> a\nx\n> b\ny", After(t,
            // "a") gives "> a\nx".
            var end = transcript.IndexOf("\n> ", start + 2);
            return end < 0 ? transcript.Substring(start) : transcript.Substring(start, end - start);
        }

        /// <summary>
        /// Appending "quit" closes the session once the script has run.
        /// </summary>
        internal static string Run(params string[] lines) => AppRun.Run(Login.Concat(lines).Append("quit").ToArray());

        /// <summary>
        /// Adds a sampling straight to the back end for greenhouse id nave, dated fecha with the
        /// given percentage. This sets which sampling is newest without going through the app.
        /// </summary>
        void Muestreo(long nave, string fecha, int porcentaje) => api.Datos.Invernadero(nave).Polinizaciones.Add(new Polinizacion
        {
            Id = api.Datos.NuevoId(), Id_Usr = 1, Id_Nave = nave, Fecha_Creacion = DateTime.Parse(fecha),
            Folio_Polinizacion = "t" + nave, Muestreo = 10, Porcentaje = porcentaje,
        });

        [Fact]
        public void GreenhousesAreListedNewestSamplingFirstSearchedSortedAndOpened()
        {
            // Nave 2 sampled last; Nave 3 in November, a month name that sorts after "December".
            Muestreo(12, "2026-12-10", 50);
            Muestreo(13, "2026-11-20", 30);
            // "Nave" sorts before "Nave 1" by name.
            api.Datos.Growers.Single(g => g.Id == 10).Invernaderos.Add(new Invernadero { Id = api.Datos.NuevoId(), Descripcion = "Nave", Metros = 100 });
            // Searching "3" leaves only Nave 3. The first Ordenar sorts by name and the second
            // goes back to newest sampling, so After for "tap Ordenar" sees the second toast.
            var t = Run("tap Polinizaciones", "type barraBuscar = 3", "show", "clear barraBuscar",
                "tap Ordenar", "show", "tap Ordenar", "select Nave 2");

            var lista = After(t, "tap Polinizaciones");
            Assert.Contains("- Nave 2 | Fecha: December 10, 2026 | Porcentaje: 50%", lista);
            // The order follows the sampling dates (Dec 10, Dec 4, Nov 20), not the printed month
            // names.
            Assert.True(lista.IndexOf("Nave 2") < lista.IndexOf("Nave 1") && lista.IndexOf("Nave 1") < lista.IndexOf("- Nave 3"), lista);
            Assert.Contains("list ListPolinizaciones: 1 rows\n    - Nave 3", t.Substring(t.IndexOf("> show")));
            var porNombre = t.Substring(t.IndexOf("[toast] Ordenado por Invernadero."));
            // The pipe after the name makes "- Nave |" match only the 100 m2 greenhouse and never
            // "Nave 1".
            Assert.True(porNombre.IndexOf("- Nave |") < porNombre.IndexOf("- Nave 1 |"), porNombre);
            Assert.Contains("[toast] Ordenado por Último Muestreo.", After(t, "tap Ordenar"));
            var nave = After(t, "select Nave 2");
            Assert.Contains("(InvernaderoPG)", nave);
            // Nave 2 has 6 hives on 8000 m2, which is 0.8 ha, and 6 / 0.8 = 7.50. Its pollination
            // shows the 50% sampling seeded above, not the older 80%.
            Assert.Contains("Colmenas/Ha: 7.50", nave);
            Assert.Contains("Polinización: 50%", nave);
        }

        [Fact]
        public void SamplingSentFromAGreenhouseIsHeldOpensReadOnlyAndIsDeleted()
        {
            // A sample of 10 with levels 4, 3 and 2 gives a 90% total and 40/30/20 per level. Sí
            // sends the sampling, and the last two Aceptar answers go to the delete prompts.
            var t = Run("tap Polinizaciones", "select Nave 3", "tap Polinización", "tap Nuevo Muestreo",
                "type muestraEntry = 10", "type Nivel1 = 4", "type Nivel2 = 3", "type Nivel3 = 2", "tap Guardar",
                "answer Sí", "answer Aceptar", "tap Polinización", "select Muestra: 10", "tap Eliminar", "answer Aceptar", "answer Aceptar");

            Assert.Contains("[action sheet] ¿Deseas enviar este muestreo?  [Sí] [No]", t);
            Assert.Contains("Aviso: Su muestreo se envió con éxito.", t);
            // The list comes from the back end's answer: the sampling is held there.
            Assert.Contains("- Muestra: 10 | Fecha: ", After(t, "tap Polinización"));
            Assert.Contains("Total: 90% | Nivel 1: 40% | Nivel 2: 30% | Nivel 3: 20%", t);
            var enviado = After(t, "select Muestra: 10");
            Assert.Contains("Muestreo de Polinización (NuevoMuestreo)", enviado);
            // A sent sampling opens read-only: the toolbar offers only deletion and no Guardar
            // appears.
            Assert.Contains("toolbar: [Eliminar]", enviado);
            Assert.DoesNotContain("Guardar", enviado);
            Assert.Contains("Aviso: Polinización eliminada.", t);
            // Deleting in the app also removes the sampling from the back end.
            Assert.Empty(api.Datos.Invernadero(13).Polinizaciones);
        }

        [Fact]
        public void LevelChecksTotalInfoPopupAndKeepingOnTheDevice()
        {
            // Each of these raises an alert that the following Aceptar closes: typing a level
            // before the sample size, saving empty, a zero size, and levels 4 + 7 over a size of
            // 10.
            var t = Run("tap Polinizaciones", "tap Nuevo Muestreo", "pick invernaderospicker = Nave 3",
                "type Nivel1 = 3", "answer Aceptar", "tap Guardar", "answer Aceptar",
                "type muestraEntry = 0", "answer Aceptar",
                "type muestraEntry = 10", "type Nivel1 = 4", "type Nivel2 = 7", "answer Aceptar", "show",
                "tap infoniveles.png", "tap Cerrar", "tap Guardar", "back", "tap Guardar", "answer No", "answer Aceptar");

            // One alert for the typed level; clearing it asks nothing more.
            Assert.Single(After(t, "type Nivel1 = 3").Split("[alert]").Skip(1));
            Assert.Contains("Atención: Introduce el tamaño de la muestra.", t);
            Assert.Contains("Aviso: EL campo no puede estar vacío.", t);
            Assert.Contains("Aviso: La muestra no puede ser menor que cero.", t);
            Assert.Contains("Atención: El valor excede el tamaño de la muestra.", After(t, "type Nivel2 = 7"));
            var total = After(t, "show");
            // Nivel2 is cleared after the overflow, so the total counts only Nivel1: 4 / 10 = 40%.
            Assert.Contains("entry Nivel2: \"\"", total);
            Assert.Contains("label totalEntry: 40%", total);
            var info = After(t, "tap infoniveles.png");
            Assert.Contains("popup (InfoPG)", info);
            Assert.Contains("Se observan entre 1 y 3 visitas en la flor.", info);
            Assert.DoesNotContain("popup", After(t, "tap Cerrar"));
            // The first back after Guardar does not return to the greenhouse page. The second
            // Guardar is answered No, which keeps the sampling only on the device.
            Assert.DoesNotContain("(PolinizacionesActualesPG)", After(t, "back"));
            Assert.Contains("Aviso: Muestreo guardado, sincroniza más tarde.", t);
            Assert.Contains("- Nave 3 | Fecha: ", After(t, "answer Aceptar"));
            // Nothing reached the back end, yet the list already shows Nave 3 with a sampling
            // date.
            Assert.Empty(api.Datos.Invernadero(13).Polinizaciones);
        }

        [Fact]
        public void ASamplingTheBackEndFailsToTakeStaysOnTheFormAndThenPending()
        {
            var properties = api.PropertiesFile();
            // The first run only logs in, and the properties file carries that session into the
            // later runs.
            AppRun.RunWith(properties, Login.Append("quit").ToArray());
            // The back end fails requests until Start is called. The finally block restores it
            // even if a run throws, so later tests are unaffected.
            api.Fail();
            string envio, sincronizacion;
            try
            {
                // Sending fails and the form keeps its values. Saving again and answering No
                // stores the sampling on the device instead.
                envio = AppRun.RunWith(properties, "tap Polinizaciones", "tap Nuevo Muestreo", "pick invernaderospicker = Nave 3",
                    "type muestraEntry = 10", "type Nivel1 = 5", "tap Guardar", "answer Sí", "answer Aceptar", "show",
                    "tap Guardar", "answer No", "answer Aceptar", "quit");
                // The new session tries to sync on its own while the back end still fails, and
                // both answers close its prompts.
                sincronizacion = AppRun.RunWith(properties, "answer Aceptar", "answer Aceptar", "quit");
            }
            finally { api.Start(); }
            // With the back end working again, the next start syncs, and exactly one sampling of 5
            // / 10 = 50% arrives.
            var sync = AppRun.RunWith(properties, "answer Aceptar", "answer Aceptar", "quit");

            Assert.Contains("[alert] Advertencia: Ocurrió un error. Inténtalo más tarde.", envio);
            Assert.Contains("entry muestraEntry: \"10\"", After(envio, "show"));
            Assert.Contains("Aviso: Muestreo guardado, sincroniza más tarde.", envio);
            Assert.Contains("[alert] Advertencia: Ocurrión error al sincronizar", sincronizacion);
            Assert.Contains("[alert] Aviso: La información se sincronizó con éxito", sync);
            Assert.Equal(50.0, Assert.Single(api.Datos.Invernadero(13).Polinizaciones).Porcentaje);
        }

        [Fact]
        public void OfflineSamplingIsKeptEditedAndSentOnceOnSync()
        {
            var properties = api.PropertiesFile();
            AppRun.RunWith(properties, Login.Append("quit").ToArray());
            api.Stop();
            string offline;
            try
            {
                // Offline, saving goes straight to the device with its own notice. The stored
                // sampling then opens as an editable form instead of read-only.
                offline = AppRun.RunWith(properties, "tap Polinizaciones", "tap Nuevo Muestreo", "pick invernaderospicker = Nave 3",
                    "type muestraEntry = 12", "type Nivel1 = 6", "tap Guardar", "answer Aceptar",
                    "select Nave 3", "tap Polinización", "select Muestra: 12", "type Nivel3 = 2", "tap Guardar", "answer Aceptar",
                    "tap Polinización", "quit");
            }
            finally { api.Start(); }
            var sync = AppRun.RunWith(properties, "answer Aceptar", "answer Aceptar", "quit");

            Assert.Contains("Aviso: Muestreo guardado, sincroniza cuando tengas conexión a internet.", offline);
            Assert.Contains("Editar Muestreo (NuevoMuestreo)", After(offline, "select Muestra: 12"));
            // Shown percentages are cut, not rounded: 6/12 shows 50%, 2/12 = 16.67% shows 16%, and
            // 8/12 = 66.67% shows 66%.
            Assert.Contains("Total: 66% | Nivel 1: 50% | Nivel 2: 0% | Nivel 3: 16%", offline);
            Assert.Contains("[action sheet] Hay información no sincronizada, ¿Quiere sincronizar?", sync);
            // The edit made no second record: one sampling arrives, holding both the first level
            // and the edited one.
            var muestreo = Assert.Single(api.Datos.Invernadero(13).Polinizaciones);
            Assert.Equal((12, 6, 2, 66.0), (muestreo.Muestreo, muestreo.Nivel1, muestreo.Nivel3, muestreo.Porcentaje));
        }
    }
}
