/*
 * Drives the app through scripted UI lines for hive introductions and checks both the printed
 * screens and the introductions stored in api.Datos. Run, After and Login come from
 * PolinizacionesTests through the using static. The offline tests keep one properties file across
 * runs. A first online run logs in and saves the session, then the back end is stopped for the
 * offline run and restarted in finally, and a last run with the server up syncs what was queued.
 */
using System.Linq;
using Xunit;
using static RennoVio.Tests.PolinizacionesTests;

namespace RennoVio.Tests
{
    /// <summary>Hive introductions, on grower 10's Nave 3 (5000 m2, range 2026-02-01 to
    /// 2026-06-30, no hives) and Nave 1 (introductions 201 of 10 hives and 202 of 4).</summary>
    public class ColmenasTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;

        public ColmenasTests(ApiFixture api)
        {
            this.api = api;
            // xUnit builds a new instance for every test while the ApiFixture is shared, so this
            // Reset restores Nave 3 without hives and Nave 1 with introductions 201 and 202 before
            // each test.
            api.Reset();
        }

        [Fact]
        public void IntroductionIsCheckedAddedEditedAndDeletedOnline()
        {
            // The steps trip each check in turn: 2026-07-01 lies after Nave 3's range end of
            // 2026-06-30, then 0 hives is refused, and 5 hives on 2026-03-02 with Tipo Refuerzo is
            // accepted before being edited to 8 and deleted.
            var t = Run("tap Polinizaciones", "select Nave 3", "tap Colmenas", "tap Nueva Introducción",
                "date datepicker = 2026-07-01", "type cantidadtb = 40000", "tap Guardar", "answer Aceptar",
                "date datepicker = 2026-03-02", "clear cantidadtb", "type cantidadtb = 0", "tap Guardar", "answer Aceptar",
                "clear cantidadtb", "type cantidadtb = 5", "pick tipopicker = Refuerzo", "tap Guardar", "answer Aceptar",
                "tap Colmenas", "select Cantidad: 5", "clear cantidadtb", "type cantidadtb = 8", "tap Guardar", "answer Aceptar",
                "tap Colmenas", "select Cantidad: 8", "tap Eliminar Introducción", "answer Aceptar", "answer Aceptar", "back");

            Assert.Contains("Advertencia: Fecha fuera del rango establecido en el invernadero.", t);
            Assert.Contains("Advertencia: Debes pedir por lo menos una colmena.", t);
            Assert.Contains("Aviso: Colmena introducida con éxito.", t);
            // 5000 m2 is 0.5 ha, so 5 hives give 5 / 0.5 = 10.00, and after the edit 8 hives give
            // 16.00.
            Assert.Contains("Colmenas/Ha: 10.00", t);
            Assert.Contains("- Fecha: March 2, 2026 | Tipo: Refuerzo | Cantidad: 5", t);
            Assert.Contains("Editar Introducción (NuevaColmena)", t);
            Assert.Contains("Aviso: Colmena modificada con éxito.", t);
            Assert.Contains("Colmenas/Ha: 16.00", t);
            Assert.Contains("Aviso: Introducción eliminada.", t);
            // The text after the last back must show the greenhouse with no hives left.
            Assert.Contains("Colmenas/Ha: 0.00", After(t, "back"));
            // Nave 3 is Id 13 in the back end's data, Nave 1 is Id 11.
            Assert.Empty(api.Datos.Invernadero(13).Introducciones);
        }

        [Fact]
        public void OfflineAddEditAndDeleteAreQueuedAndReachTheBackEndOnSync()
        {
            var properties = api.PropertiesFile();
            AppRun.RunWith(properties, Login.Append("quit").ToArray());
            api.Stop();
            string offline;
            try
            {
                offline = AppRun.RunWith(properties, "tap Polinizaciones", "select Nave 3", "tap Colmenas", "tap Nueva Introducción",
                    "date datepicker = 2026-04-20", "type cantidadtb = 3", "type comentariostb = Introducción junto al túnel",
                    "tap Guardar", "answer Aceptar", "tap Colmenas", "select Cantidad: 3", "clear cantidadtb", "type cantidadtb = 4",
                    "tap Guardar", "answer Aceptar", "back",
                    "select Nave 1", "tap Colmenas", "select Cantidad: 4", "tap Eliminar Introducción", "answer Aceptar", "answer Aceptar",
                    "quit");
            }
            finally { api.Start(); }
            // With the server back, this start takes the two Aceptar answers, and the sync message
            // is checked below.
            var sync = AppRun.RunWith(properties, "answer Aceptar", "answer Aceptar", "quit");

            Assert.Contains("Aviso: Introducción guardada, sincroniza cuando tengas conexión a internet.", offline);
            // Offline the edit already counts: 4 hives on 0.5 ha give 8.00.
            Assert.Contains("Colmenas/Ha: 8.00", offline);
            // Deleting the introduction of 4 hives (202) leaves Nave 1 with only the 10 hives of
            // 201.
            Assert.Contains("label NumeroDeColmenas: Colmenas: 10", After(offline, "answer Aceptar"));
            Assert.Contains("Aviso: La información se sincronizó con éxito", sync);
            var nueva = Assert.Single(api.Datos.Invernadero(13).Introducciones);
            // The queued add and edit reach the back end as one introduction with the edited
            // count, and Tipo holds Introducción since none was picked.
            Assert.Equal((4, "Introducción", "Introducción junto al túnel"), (nueva.NumColmenas, nueva.Tipo, nueva.Comentario));
            Assert.Equal(new[] { 201 }, api.Datos.Invernadero(11).Introducciones.Select(i => i.Id));
        }

        [Fact]
        public void AnIntroductionMadeOfflineAndDeletedOnlineBeforeASyncLeavesNothingOnTheBackEnd()
        {
            var properties = api.PropertiesFile();
            AppRun.RunWith(properties, Login.Append("quit").ToArray());
            api.Stop();
            try
            {
                AppRun.RunWith(properties, "tap Polinizaciones", "select Nave 3", "tap Colmenas", "tap Nueva Introducción",
                    "date datepicker = 2026-04-20", "type cantidadtb = 3", "tap Guardar", "answer Aceptar", "quit");
            }
            finally { api.Start(); }
            // Cancelar declines the first prompt of this online start, so the queued introduction
            // is deleted before any sync sends it.
            var borrado = AppRun.RunWith(properties, "answer Cancelar", "tap Polinizaciones", "select Nave 3", "tap Colmenas",
                "select Cantidad: 3", "tap Eliminar Introducción", "answer Aceptar", "answer Aceptar", "quit");

            Assert.Contains("Aviso: Introducción eliminada.", borrado);
            Assert.Empty(api.Datos.Invernadero(13).Introducciones);
        }
    }
}
