/*
 * Checks user management as the super admin against the fixture's back-end users. It covers
 * adding, editing and deleting users, ticking their assigned growers, and the checks run before a
 * save. It then logs in as the saved user to confirm the user sees both assigned growers.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RennoVio.Tests
{
    public class UsuariosTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;
        public UsuariosTests(ApiFixture api) { this.api = api; api.Reset(); }

        /// <summary>
        /// Logs in as super admin and opens the users page through lbl6.
        /// </summary>
        static readonly string[] Admin = { "type PinTxt = 1111", "type PasswordTxt = admin1", "tap btnLogin", "tap lbl6" };
        /// <summary>
        /// Entries for a complete new user; tests change or add to them to trigger each check.
        /// </summary>
        static readonly string[] Datos = { "type enombre = Pedro Núñez", "type eMail = pedro.nunez@rennovio.example", "type eTel = 6671112233", "type ePin = 4444", "type ePass = pedro4" };

        [Fact]
        public void AddEditAndDeleteUsersAndTheNewUserSeesItsGrowers()
        {
            // The new user is later edited into an admin with a second grower. Ana Torres is then
            // deleted, with both prompts answered.
            var pantalla = AppRun.Run(Admin.Concat(new[] { "tap Agregar Usuario" }).Concat(Datos).Concat(new[] {
                "tap btnAsignar", "select Agrícola Los Álamos", "back", "tap AgregarBtn", "answer Aceptar",
                "select Pedro", "clear enombre", "type enombre = Pedro Núñez Ortiz", "toggle swadmin",
                "tap btnAsignar", "select Invernaderos del Valle", "show", "back", "tap Guardar", "answer Aceptar",
                "select Ana Torres", "tap Eliminar Usuario", "answer Aceptar", "answer Aceptar", "quit" }).ToArray());
            Assert.Contains("- Pedro Núñez | pedro.nunez@rennovio.example", pantalla);
            Assert.Contains("=== < Editar Usuario (AgregarUsuarioPG) ===", pantalla);
            Assert.Contains("- Invernaderos del Valle | No. Invernaderos: 2 | Marisol Vega | 6688112233 | selected_grower.png", pantalla);
            Assert.Contains("[alert] Aviso: Usuario eliminado.", pantalla);
            var lista = pantalla.Substring(pantalla.LastIndexOf("=== < Usuarios (UsuariosPage) ==="));
            // After the delete, the list holds Carlos and the renamed Pedro, in that order.
            Assert.Contains("list ListaUsuarios: 2 rows\n    - Carlos Ruiz | carlos.ruiz@rennovio.example\n    - Pedro Núñez Ortiz | pedro.nunez@rennovio.example", lista);
            Assert.DoesNotContain(api.Datos.Usuarios, u => u.Nombre == "Ana Torres");
            var pedro = api.Datos.Usuarios.Single(u => u.Pin == "4444");
            // Toggling swadmin made Pedro an administrator but not a super admin. His growers are
            // stored as ids 10 and 20, in assignment order.
            Assert.Equal(("Pedro Núñez Ortiz", "pedro4", true, false), (pedro.Nombre, pedro.Password, pedro.Administrador, pedro.SuperAdmin));
            Assert.Equal(new[] { 10, 20 }, pedro.IdGrowers);

            // Logging in as Pedro opens on his first grower, shows no lbl6, and lists both growers
            // to switch between.
            var suyos = AppRun.Run("type PinTxt = 4444", "type PasswordTxt = pedro4", "tap btnLogin", "tap options_01.png", "tap Cambiar de Agricola", "quit");
            Assert.Contains("label titleMenu: Agrícola Los Álamos", suyos);
            Assert.DoesNotContain("lbl6", suyos);
            Assert.Contains("list ListAgricolas: 2 rows\n    - Agrícola Los Álamos |", suyos);
            Assert.Contains("\n    - Invernaderos del Valle |", suyos);
        }

        [Fact]
        public void AssignedGrowersAreTickedAlsoAfterAGrowerNoLongerListed()
        {
            // Puts grower id 5, which is not listed, ahead of Ana's ids. Both listed growers must
            // still be ticked, so ticks follow ids, not positions.
            api.Datos.Usuarios.Single(u => u.Pin == "3333").IdGrowers.Insert(0, 5);
            var pantalla = AppRun.Run(Admin.Concat(new[] { "select Ana Torres", "tap btnAsignar", "quit" }).ToArray());
            Assert.Matches(@"- Agrícola Los Álamos \|.*\| selected_grower.png", pantalla);
            Assert.Matches(@"- Invernaderos del Valle \|.*\| selected_grower.png", pantalla);
        }

        [Fact]
        public void ChecksBeforeSavingAUser()
        {
            var pantalla = AppRun.Run(Admin.Concat(new[] { "tap Agregar Usuario", "tap AgregarBtn", "answer Aceptar" }).Concat(Datos).Concat(new[] {
                "clear eMail", "type eMail = pedro@rennovio", "tap AgregarBtn", "answer Aceptar",
                "clear eMail", "type eMail = pedro@rennovio.example", "tap AgregarBtn", "answer Aceptar",
                "tap btnAsignar", "select Agrícola Los Álamos", "select Berries", "back", "tap AgregarBtn", "answer Aceptar",
                "toggle swadmin", "toggle swsadmin", "show", "quit" }).ToArray());
            // Captures each Atención alert's text up to the two spaces before its buttons, in
            // order of appearance.
            var alertas = Regex.Matches(pantalla, @"\[alert\] Atención: (.*?)  \[").Select(m => m.Groups[1].Value);
            // The alerts come in this order: empty fields, pedro@rennovio refused as an address,
            // no grower assigned, and two growers for a user who is not an administrator.
            Assert.Equal(new[] { "No puedes dejar campos vacíos.", "Correo inválido.", "Asigna por lo menos un Agricola al usuario.",
                "Solo puedes asignar más de un Agricola a un usuario administrador." }, alertas);
            // Turning on super admin after admin leaves admin off, and the button still counts the
            // two assigned growers.
            Assert.Contains("switch swadmin: off\n  label: Super Admin:\n  switch swsadmin: on\n  button btnAsignar: Asignar Agricolas (2)", pantalla);
            // No save passed its checks, so the back end still holds 3 users.
            Assert.Equal(3, api.Datos.Usuarios.Count);
        }
    }
}
