/*
 * Checks login outcomes through scripted runs: which menu entries each user gets, the alerts for
 * bad input or a stopped back end, and that a saved session reopens the menu without the password
 * being stored.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace RennoVio.Tests
{
    public class LoginTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture api;

        public LoginTests(ApiFixture api) => this.api = api;

        /// <summary>
        /// Lines ending in "= " are dropped, so an empty value types nothing, e.g. ("1111", "")
        /// gives only the pin, tap and quit lines, and the password field stays empty.
        /// </summary>
        static string[] Login(string pin, string pass) =>
            new[] { "type PinTxt = " + pin, "type PasswordTxt = " + pass, "tap btnLogin", "quit" }.Where(l => !l.EndsWith("= ")).ToArray();

        /// <summary>
        /// IndexOf gives -1 when the menu never showed, and Substring then throws, which fails the
        /// test.
        /// </summary>
        static string Menu(string transcript) => transcript.Substring(transcript.IndexOf("=== (MenuPG)"));

        [Fact]
        public void SuperAdminLogsInToTheFirstGrowersMenuWithProductosAndUsuarios()
        {
            var menu = Menu(AppRun.Run(Login("1111", "admin1")));
            Assert.Contains("titleMenu: Agrícola Los Álamos", menu);
            Assert.Contains("lbl5: Productos", menu);
            Assert.Contains("lbl6: Usuarios", menu);
        }

        [Fact]
        public void PlainUserSeesNeitherProductosNorUsuarios()
        {
            var menu = Menu(AppRun.Run(Login("2222", "user2")));
            Assert.Contains("titleMenu: Agrícola Los Álamos", menu);
            Assert.DoesNotContain("lbl5", menu);
            Assert.DoesNotContain("lbl6", menu);
        }

        [Theory]
        [InlineData("1111", "admin2", "Usuario o contraseña incorrectos")]
        [InlineData("1111", "", "Ingresa tu contraseña")]
        public void BadCredentialsStayOnLogin(string pin, string pass, string alert)
        {
            var transcript = AppRun.Run(Login(pin, pass));
            Assert.Contains(alert, transcript);
            Assert.DoesNotContain("(MenuPG)", transcript);
        }

        [Fact]
        public void BackEndDownSaysNoConnection()
        {
            // Start in finally brings the back end up for later tests even when an assert fails.
            api.Stop();
            try
            {
                var transcript = AppRun.Run(Login("1111", "admin1"));
                Assert.Contains("No tienes conexión a internet", transcript);
                Assert.DoesNotContain("(MenuPG)", transcript);
            }
            finally { api.Start(); }
        }

        [Fact]
        public void StillLoggedInRestartsIntoTheMenu()
        {
            var properties = api.PropertiesFile();
            AppRun.RunWith(properties, Login("3333", "montaña3"));
            var restart = AppRun.RunWith(properties, "quit");
            Assert.Contains("titleMenu: Agrícola Los Álamos", restart);
            Assert.DoesNotContain("(LoginPage)", restart);
            // The password is not kept on the device.
            Assert.DoesNotContain("montaña3", File.ReadAllText(properties));
            // The escaped form covers the password being saved with its ñ written as a JSON
            // escape.
            Assert.DoesNotContain("monta\\u00f1a3", File.ReadAllText(properties));
        }
    }
}
