// Stand-in for the Android phone running the app: what Xamarin.Forms' Forms.Init and
// LoadApplication set up, the activity's life (start, running until the person leaves, sleep),
// its screen (text on the output) and its touchscreen and keyboard (commands on the input, one a
// line, read only when the app is idle). An exception escaping app code ends the run as a crash
// ends the app: printed, with a non-zero exit code.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    public sealed partial class Phone
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(60);
        static Phone current;

        readonly TextReader input;
        readonly TextWriter output;
        readonly Looper looper;
        readonly Platform platform;
        Application app;
        bool leaving;
        (Page page, Page popup) drawn;

        /// <summary>Forms.Init: the platform side Xamarin.Forms needs. appAssemblies are searched
        /// for [assembly: Dependency] registrations.</summary>
        public Phone(TextReader input, TextWriter output, params Assembly[] appAssemblies)
        {
            this.input = input;
            this.output = output;
            looper = new Looper();
            platform = new Platform(this);
            current = this;
            Application.Current = null;
            ClearPopups();
            Device.PlatformServices = new PlatformServices(looper, appAssemblies, () => leaving = true, Print);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(PropertiesFile.DefaultPath));
        }

        /// <summary>UserDialogs.Init: loading messages and toasts on this screen.</summary>
        public void InitUserDialogs() => UserDialogs.Instance = new PhoneDialogs(this);

        /// <summary>The media plugin's gallery on this phone.</summary>
        public void InitMedia() => CrossMedia.Current = new Gallery(this);

        /// <summary>Popup.Init: popups hosted over this screen.</summary>
        public void InitPopups() => platform.HostPopups();

        /// <summary>A toast (Android.Widget.Toast) on the phone running now.</summary>
        public static void Toast(string text) => current?.Print("[toast] " + text);

        /// <summary>LoadApplication and the activity's life: runs the app until quit, end of
        /// input, or back from the first page; 0, or 1 after a crash.</summary>
        public int Run(Func<Application> createApp)
        {
            var context = SynchronizationContext.Current;
            var log = Console.Out;
            bool echo = input != Console.In || Console.IsInputRedirected;
            SynchronizationContext.SetSynchronizationContext(looper);
            // The app's own Console logging goes to the log (logcat), not the screen.
            Console.SetOut(Console.Error);
            try
            {
                looper.Invoke(() =>
                {
                    app = createApp();
                    platform.Load(app);
                });
                while (looper.Crash == null && !leaving)
                {
                    if (!looper.RunUntilIdle(() => platform.Questions.Count, IdleTimeout))
                        Print($"[device] the app is still busy after {IdleTimeout.TotalSeconds} s");
                    if (looper.Crash != null || leaving)
                        break;
                    DrawIfChanged();
                    var line = input.ReadLine();
                    if (line == null)
                        break;
                    if (echo)
                        Print("> " + line);
                    looper.Invoke(() => Execute(line));
                }
                if (looper.Crash == null && app != null)
                {
                    // Leaving the app: it sleeps, and its properties are saved.
                    looper.Invoke(app.SendSleep);
                    looper.RunUntilIdle(() => platform.Questions.Count, IdleTimeout);
                }
                if (looper.Crash != null)
                {
                    Print("[crash] " + looper.Crash);
                    return 1;
                }
                return 0;
            }
            finally
            {
                platform.Unload();
                ClearPopups();
                Application.Current = null;
                if (current == this)
                    current = null;
                Console.SetOut(log);
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        internal void Print(string text)
        {
            output.WriteLine(text);
            output.Flush();
        }

        internal void Ask(Question question) => platform.Ask(question);

        Page TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        void Draw()
        {
            foreach (var line in Screen.Draw(platform.Shown, platform.IsModal))
                Print(line);
            drawn = (platform.Shown, TopPopup);
        }

        void DrawIfChanged()
        {
            if (drawn != (platform.Shown, TopPopup))
                Draw();
        }

        /// <summary>A page is leaving the screen: one that was never drawn is drawn now, so each
        /// page shown appears in the output.</summary>
        internal void Leaving(Page page)
        {
            if (page != null && drawn.page != page)
                Draw();
        }

        static void ClearPopups() =>
            ((System.Collections.IList)typeof(PopupNavigation).GetField("stack", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(PopupNavigation.Instance)).Clear();
    }
}
