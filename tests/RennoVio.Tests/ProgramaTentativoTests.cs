using System.Linq;
using Xunit;

namespace RennoVio.Tests
{
    /// <summary>Programa tentativo: a week row lists that week's plans (ProgramasVistaPG); a plan opens
    /// in AgregarProgramaPG's edit mode, whose save and delete return to the list of weeks.</summary>
    public class ProgramaTentativoTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;

        public ProgramaTentativoTests(ApiFixture api)
        {
            this.api = api;
            api.Reset();
        }

        static string Run(params string[] lines) => AppRun.Run(new[]
        {
            "type PinTxt = 2222", "type PasswordTxt = user2", "tap btnLogin",
            "tap Programa Tentativo", "select Semana: 52", "select Nave 1"
        }.Concat(lines).Append("quit").ToArray());

        static string After(string transcript, string line) => transcript.Substring(transcript.LastIndexOf(line));

        [Fact]
        public void EditingAPlanOfAWeekSavesItAndReturnsToTheWeeks()
        {
            var t = Run("clear cantidadtb", "type cantidadtb = 9", "tap Guardar", "answer Aceptar");
            Assert.Contains("Invernadero: Nave 1 | Colmenas: 6 | Comentarios: Refuerzo de invierno", After(t, "> select Semana: 52"));
            Assert.Contains("=== < Editar Programa (AgregarProgramaPG)", After(t, "> select Nave 1"));
            Assert.Contains("Su programa se envió con éxito.", t);
            var weeks = After(t, "> answer Aceptar");
            Assert.Contains("(ProgramaTentativoPG)", weeks);
            Assert.Contains("Semana: 52 | Colmenas Programadas: 9", weeks);
            Assert.Equal(9, api.Datos.Growers.SelectMany(g => g.Programas).Single(p => p.IdSemana == 202652).NumColmenas);
        }

        [Fact]
        public void DeletingAPlanOfAWeekRemovesIt()
        {
            var t = Run("tap Eliminar Programa", "answer Aceptar", "answer Aceptar");
            Assert.Contains("Programa eliminado.", t);
            var weeks = After(t, "> answer Aceptar");
            Assert.Contains("(ProgramaTentativoPG)", weeks);
            Assert.DoesNotContain("Semana: 52", weeks);
            Assert.DoesNotContain(api.Datos.Growers.SelectMany(g => g.Programas), p => p.Id == 401);
        }
    }
}
