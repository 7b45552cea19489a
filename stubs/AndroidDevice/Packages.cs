// Stand-in for the Android sides of two packages: Acr.UserDialogs' (loading messages and toasts,
// printed on the screen as they show) and Xam.Plugin.Media's photo gallery (the person answers
// with a picture file's path; back cancels).
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Media.Abstractions;

namespace AndroidDevice
{
    sealed class PhoneDialogs : IUserDialogs
    {
        readonly Phone phone;

        public PhoneDialogs(Phone phone) => this.phone = phone;

        /// <summary>
        /// onCancel, cancelText and maskType are ignored and disposing closes nothing, while
        /// Acr.UserDialogs shows a progress dialog that disposing hides.
        /// </summary>
        public IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            if (show)
                phone.Print("[loading] " + title);
            return new Closer();
        }

        public IDisposable Toast(string title)
        {
            phone.Print("[toast] " + title);
            return new Closer();
        }

        sealed class Closer : IDisposable
        {
            public void Dispose() { }
        }
    }

    sealed class Gallery : IMedia
    {
        readonly Phone phone;

        public Gallery(Phone phone) => this.phone = phone;

        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync()
        {
            var result = new TaskCompletionSource<MediaFile>();
            phone.Ask(new Question
            {
                Text = "[gallery] pick a picture: answer <path of the picture file>",
                Answer = path =>
                {
                    if (!File.Exists(path))
                    {
                        phone.Print("[gallery] no picture at " + path);
                        return false;
                    }
                    var full = Path.GetFullPath(path);
                    result.SetResult(new MediaFile(full, () => File.OpenRead(full)));
                    return true;
                },
                Cancel = () => result.SetResult(null)
            });
            return result.Task;
        }
    }
}
