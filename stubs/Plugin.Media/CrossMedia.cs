// Stand-in for Xam.Plugin.Media (not served by NuGet here): the members the app calls. The photo
// gallery belongs to the device, so the device stand-in (stubs/AndroidDevice) sets Current with
// one that asks the person for a picture file's path.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync();
    }

    public class MediaFile
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => streamGetter();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; }
    }
}
