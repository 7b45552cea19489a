using RennoVio.Droid;
using RennoVio.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(AppVersion))]
namespace RennoVio.Droid
{
    /// <summary>The app's version name and build number, from the Android head's version.</summary>
    public class AppVersion : IAppVersion
    {
        static System.Version Version => typeof(AppVersion).Assembly.GetName().Version;

        public string GetVersion() => Version.ToString(3);

        public int GetBuild() => Version.Build;
    }
}
