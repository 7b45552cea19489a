/*
 * Contract for reading the app's version string and build number.
 */
namespace RennoVio.Interfaces
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
