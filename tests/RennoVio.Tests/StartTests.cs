/*
 * Runs the app with no back-end fixture and checks that the splash page, with its version label,
 * comes before login, where an empty PIN is refused.
 */
using Xunit;

namespace RennoVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void Splash_then_login_with_version_and_empty_pin_is_refused()
        {
            var screen = AppRun.Run("tap Iniciar Sesión", "answer OK", "quit");

            Assert.Contains("(SplashView)", screen);
            Assert.Contains("label lblVersion: Versión: 1.0.0", screen);
            Assert.Contains("[alert] Aviso: Ingresa tu PIN", screen);
            Assert.True(screen.IndexOf("(SplashView)") < screen.IndexOf("(LoginPage)"));
        }
    }
}
