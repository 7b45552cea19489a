// Stand-in for what Xamarin.Forms.Platform.Android's Forms.Init supplies to Xamarin.Forms: the
// platform services (runtime platform "Android", main thread, timers, named sizes...), the
// device info of a phone screen, the system styles, and the store of Application.Properties
// (on a phone a file in the app's private storage; here the file named by RENNOVIO_PROPERTIES,
// by default ~/.rennovio/properties.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly Looper looper;
        readonly Assembly[] appAssemblies;
        readonly Action quit;
        readonly Action<string> print;

        public PlatformServices(Looper looper, Assembly[] appAssemblies, Action quit, Action<string> print)
        {
            this.looper = looper;
            this.appAssemblies = appAssemblies;
            this.quit = quit;
            this.print = print;
        }

        public bool IsInvokeRequired => !looper.OnLoopThread;
        /// <summary>
        /// Always Light here, whereas Forms on Android reports Dark or Light from the system's
        /// night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => looper.Post(_ => action(), null);
        public Ticker CreateTicker() => looper.Ticker;

        public Assembly[] GetAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Union(appAssemblies).ToArray();

        public string GetHash(string input) =>
            string.Concat(SHA256.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return useOldSizes ? 9 : 10;
                case NamedSize.Small: return useOldSizes ? 11 : 14;
                case NamedSize.Medium: return useOldSizes ? 14 : 17;
                case NamedSize.Large: return useOldSizes ? 18 : 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 14;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Forms on Android returns the app's isolated storage here; this version throws on every
        /// call.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the device stand-in.");

        /// <summary>
        /// Only prints the address, where Forms on Android starts a view intent that opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => print("[device] opens " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => looper.StartTimer(interval, callback);

        public void QuitApplication() => quit();

        // Nothing is drawn, so every view asks for the same small size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
    }

    /// <summary>A 1080x1920 phone at 3x.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The platform's styles behind Device.Styles.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Each style here is an empty Label style with no setters, unlike Android's, which take
        /// font size and text color from the theme's text appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                styles[key] = new Style(typeof(Label));
            return styles;
        }
    }

    /// <summary>Application.Properties kept in a file between runs, as Forms' Android deserializer
    /// keeps them (DataContractSerializer). Its tasks are complete when returned: Properties'
    /// getter waits on them on the main thread.</summary>
    sealed class PropertiesFile : IDeserializer
    {
        readonly string path;

        public PropertiesFile(string path) => this.path = path;

        public static string DefaultPath =>
            Environment.GetEnvironmentVariable("RENNOVIO_PROPERTIES") is string p && p.Length > 0
                ? p
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rennovio", "properties.xml");

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(path))
                return Task.FromResult<IDictionary<string, object>>(null);
            try
            {
                using (var stream = File.OpenRead(path))
                    return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not deserialize properties: " + e.Message);
                return Task.FromResult<IDictionary<string, object>>(null);
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (var stream = File.Create(path))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            catch (SerializationException e)
            {
                Console.Error.WriteLine("Could not serialize properties: " + e.Message);
            }
            return Task.CompletedTask;
        }
    }
}
