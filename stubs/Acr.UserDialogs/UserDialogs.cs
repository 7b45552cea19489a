// Stand-in for the Acr.UserDialogs package (not served by NuGet here): only the members the app
// calls. As on a phone, the platform sets Instance at start-up (there: UserDialogs.Init); here the
// device stand-in (stubs/AndroidDevice) does, and shows the loading messages and toasts.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public interface IUserDialogs
    {
        /// <summary>Shows a loading message until the returned object is disposed.</summary>
        IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        IDisposable Toast(string title);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }
}
