using System.IO;
using System.Linq;
using Xunit;

namespace RennoVio.Tests
{
    /// <summary>Job 3: the menu offers to send what was kept offline, and Aceptar sends it.</summary>
    public class MenuTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;

        public MenuTests(ApiFixture api) => this.api = api;

        internal static readonly string[] Login = { "type PinTxt = 2222", "type PasswordTxt = user2", "tap btnLogin" };

        static string After(string transcript, string marker) => transcript.Substring(transcript.LastIndexOf(marker));

        [Fact]
        public void SamplingKeptOfflineIsOfferedAndSentFromTheMenu()
        {
            var screen = AppRun.Run(Login.Concat(new[] {
                "tap Polinizaciones", "tap Nuevo Muestreo", "type muestraEntry = 13", "type Nivel1 = 6",
                "tap Guardar", "answer No", "answer Aceptar", "back", "answer Aceptar", "answer Aceptar",
                "tap Polinizaciones", "back", "quit" }).ToArray());

            Assert.Contains("Muestreo guardado, sincroniza más tarde.", screen);
            var menu = After(screen, "> back");
            Assert.Contains("[action sheet] Hay información no sincronizada, ¿Quiere sincronizar?", screen);
            Assert.Contains("[alert] Aviso: La información se sincronizó con éxito", screen);
            Assert.DoesNotContain("no sincronizada", menu);
            Assert.Contains(api.Datos.Invernaderos.SelectMany(i => i.Polinizaciones), p => p.Muestreo == 13 && p.Nivel1 == 6);
        }

        [Fact]
        public void IntroductionMadeWithoutBackEndIsSentWhenTheMenuFindsItAgain()
        {
            var properties = Path.GetTempFileName();
            AppRun.RunWith(properties, Login.Append("quit").ToArray());
            api.Stop();
            string offline;
            try
            {
                offline = AppRun.RunWith(properties, "tap Polinizaciones", "select Nave 1", "tap Colmenas", "tap Nueva Introducción",
                    "date datepicker = 2026-09-15", "type cantidadtb = 17", "tap Guardar", "answer Aceptar", "back", "back", "quit");
            }
            finally { api.Start(); }
            Assert.Contains("Introducción guardada, sincroniza cuando tengas conexión a internet.", offline);
            Assert.DoesNotContain("no sincronizada", offline);
            Assert.DoesNotContain(api.Datos.Invernaderos.SelectMany(i => i.Introducciones), i => i.NumColmenas == 17);

            var online = AppRun.RunWith(properties, "answer Aceptar", "answer Aceptar", "quit");
            Assert.Contains("Hay información no sincronizada", online);
            Assert.Contains("La información se sincronizó con éxito", online);
            Assert.Contains(api.Datos.Invernadero(11).Introducciones, i => i.NumColmenas == 17);
        }
    }
}
