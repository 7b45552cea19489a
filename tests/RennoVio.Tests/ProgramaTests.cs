/*
 * Checks user2's tentative hive programme on grower 10 against the back end. It covers week rows
 * that sum planned hives, adding with its checks, sorting, opening a week, editing and deleting
 * plans, refusing a repeated week per greenhouse, and the offline case. Printed rows are parsed
 * with Filas and compared with back-end plans read through Planes and summed by ListaSigue. Later
 * sessions in the first test reuse its properties file, so they start past login and must open the
 * programme themselves.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RennoVio.Tests
{
    public class ProgramaTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;
        public ProgramaTests(ApiFixture api) { this.api = api; api.Reset(); }

        /// <summary>
        /// Logs in and opens the programme page, so scripts built on it start on the week list.
        /// </summary>
        static readonly string[] Login = { "type PinTxt = 2222", "type PasswordTxt = user2", "tap btnLogin", "tap Programa Tentativo" };
        /// <summary>
        /// Builds the week picker's text: the week number, then the date in the current culture's
        /// short format.
        /// </summary>
        static string Semana(int numero, int y, int m, int d) => numero + ", " + new DateTime(y, m, d).ToShortDateString();
        /// <summary>
        /// Back-end plans of grower 10 for one greenhouse id; plans with no greenhouse are read
        /// with id 0.
        /// </summary>
        ApiServer.Programa[] Planes(int idInv) => api.Datos.Growers.First(g => g.Id == 10).Programas.Where(p => p.IdInv == idInv).ToArray();

        /// <summary>The list last shown follows the back end: week w's row holds the sum of its plans.</summary>
        void ListaSigue(string pantalla, int w)
        {
            // Starts where the list page was last printed. No AgregarProgramaPG may follow, which
            // proves the form had closed.
            var lista = pantalla.Substring(pantalla.LastIndexOf("=== < Programa Tentativo (ProgramaTentativoPG) ==="));
            var total = api.Datos.Growers.First(g => g.Id == 10).Programas.Where(p => p.NumSemana == w).Sum(p => p.NumColmenas);
            Assert.DoesNotContain("(AgregarProgramaPG)", lista);
            // Expects one row holding the sum, or no row once the week has no hives left. For
            // example, plans of 5 and 3 in week w give exactly (w, 8).
            Assert.Equal(total > 0 ? new[] { (w, total) } : new (int, int)[0], Filas(lista).Where(f => f.semana == w));
        }

        /// <summary>The week rows printed, as (week, hives).</summary>
        static (int semana, int colmenas)[] Filas(string pantalla) =>
            Regex.Matches(pantalla, @"- Semana: (\d+) \| Colmenas Programadas: (\d+)").Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToArray();

        [Fact]
        public void PlansByWeekSortAddOpenEditAndDelete()
        {
            var props = api.PropertiesFile();
            // Saving an empty form, zero hives and 99999999999 hives each raise an alert; the last
            // two share the greater-than-zero message.
            var alta = AppRun.RunWith(props, Login.Concat(new[] {
                "tap Agregar", "tap Guardar", "answer Aceptar", "type cantidadtb = 0", "tap Guardar", "answer Aceptar",
                "clear cantidadtb", "type cantidadtb = 99999999999", "tap Guardar", "answer Aceptar",
                "clear cantidadtb", "type cantidadtb = 5", "pick invernaderospicker = Nave 2", "type comentariostb = Envío temprano",
                "tap Guardar", "answer Aceptar",
                "tap Ordenar", "show", "tap Ordenar", "show", "quit" }).ToArray());
            Assert.Contains("[alert] Advertencia: No puedes dejar campos vacíos.", alta);
            Assert.Equal(2, Regex.Matches(alta, "La cantidad debe ser mayor que cero.").Count);
            Assert.Contains("[alert] Aviso: Su programa se envió con éxito.", alta);
            var plan = Assert.Single(Planes(12));
            Assert.Equal((5, "Envío temprano"), (plan.NumColmenas, plan.Comentario));
            var ordenes = alta.Split("[toast] ");
            Assert.StartsWith("Ordenado por Semana.", ordenes[1]);
            // Each slice runs from one toast to the next, so its rows must already be ascending by
            // week, and in the second slice by hives.
            Assert.Equal(Filas(ordenes[1]).OrderBy(f => f.semana), Filas(ordenes[1]));
            Assert.StartsWith("Ordenado por Cantidad de Colmenas.", ordenes[2]);
            Assert.Equal(Filas(ordenes[2]).OrderBy(f => f.colmenas), Filas(ordenes[2]));
            ListaSigue(alta, plan.NumSemana);

            // Sorted by week, the first row holding "Semana: N" is week N itself.
            var abrir = new[] { "tap Ordenar", "select Semana: " + plan.NumSemana };
            // The edit moves the plan from Nave 2 (id 12) to Nave 3 (id 13) with 8 hives and keeps
            // its id, so it updates the plan rather than adding one.
            var edicion = AppRun.RunWith(props, new[] { "tap Programa Tentativo" }.Concat(abrir).Concat(new[] {
                "select Nave 2", "clear cantidadtb", "type cantidadtb = 8", "pick invernaderospicker = Nave 3", "tap Guardar", "answer Aceptar", "quit" }).ToArray());
            Assert.Contains($"=== < Semana {plan.NumSemana} (ProgramasVistaPG) ===", edicion);
            Assert.Contains("- Invernadero: Nave 2 | Colmenas: 5 | Comentarios: Envío temprano", edicion);
            Assert.Contains("=== < Editar Programa (AgregarProgramaPG) ===", edicion);
            Assert.Empty(Planes(12));
            Assert.Equal((plan.Id, 8), (Planes(13).Single().Id, Planes(13).Single().NumColmenas));
            ListaSigue(edicion, plan.NumSemana);

            // After deleting the plan, ListaSigue expects the week's row to be gone unless other
            // plans still fill it.
            var borrado = AppRun.RunWith(props, new[] { "tap Programa Tentativo" }.Concat(abrir).Concat(new[] {
                "select Nave 3", "tap Eliminar Programa", "answer Aceptar", "answer Aceptar", "quit" }).ToArray());
            Assert.Contains("[alert] Aviso: Programa eliminado.", borrado);
            Assert.Empty(Planes(13));
            ListaSigue(borrado, plan.NumSemana);
        }

        [Fact]
        public void AWeekIsRefusedForAGreenhouseThatHasItAmongAnyOfItsPlansButNeverWithoutGreenhouse()
        {
            string s3 = Semana(3, 2027, 1, 18), s52 = Semana(52, 2026, 12, 21);
            // Each add ends on answer Aceptar. A refused add leaves the form open, hence the back
            // after the second one.
            string[] Agregar(string inv, string semana) => new[] { "tap Agregar", "type cantidadtb = 4", "pick invernaderospicker = " + inv, "pick semanapicker = " + semana, "tap Guardar", "answer Aceptar" };
            var pantalla = AppRun.Run(Login.Concat(Agregar("Nave 1", s3)).Concat(Agregar("Nave 1", s3)).Concat(new[] { "back" })
                .Concat(Agregar("Opcional", s3)).Concat(new[] {
                "tap Ordenar", "select Semana: 3", "select Nave 1", "pick semanapicker = " + s52, "tap Guardar", "answer Aceptar", "quit" }).ToArray());
            // There are two refusals: the repeated Nave 1 week 3, and moving that plan to week 52,
            // which Nave 1 already holds in another plan.
            Assert.Equal(2, Regex.Matches(pantalla, "Esa semana ya se agregó al invernadero.").Count);
            // Nave 1 keeps its existing week 52 and the new week 3.
            Assert.Equal(new[] { 52, 3 }, Planes(11).Select(p => p.NumSemana));
            // A plan without a greenhouse is taken even though week 3 already held one.
            Assert.Equal(2, Planes(0).Count(p => p.NumSemana == 3));
        }

        [Fact]
        public void AddingWithoutConnectionIsRefusedAndTheWeeksStillOpen()
        {
            var props = api.PropertiesFile();
            AppRun.RunWith(props, "type PinTxt = 2222", "type PasswordTxt = user2", "tap btnLogin", "quit");
            api.Stop();
            try
            {
                // Offline, Agregar alerts and opens no form, but the stored week 52 row (6 hives)
                // still opens its week page.
                var pantalla = AppRun.RunWith(props, "tap Programa Tentativo", "tap Agregar", "answer Aceptar", "select Semana: 52", "quit");
                Assert.Contains("- Semana: 52 | Colmenas Programadas: 6", pantalla);
                Assert.Contains("[alert] Advertencia: No tienes conexión a internet", pantalla);
                Assert.DoesNotContain("(AgregarProgramaPG)", pantalla);
                Assert.Contains("=== < Semana 52 (ProgramasVistaPG) ===", pantalla);
            }
            finally { api.Start(); }
        }
    }
}
