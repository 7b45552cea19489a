using System;
using System.IO;
using AndroidDevice;

namespace RennoVio.Droid
{
    /// <summary>
    /// The launcher activity. On a phone its OnCreate initialises the packages and Forms and loads
    /// the app; here the phone is the device stand-in (stubs/AndroidDevice), driven through the
    /// input and showing its screen on the output.
    /// </summary>
    public class MainActivity
    {
        public static int Main(string[] args) => Run(Console.In, Console.Out);

        /// <summary>Starts the app as Main does, with the person's commands read from input and the
        /// screen written to output; returns the exit code (non-zero after a crash).</summary>
        public static int Run(TextReader input, TextWriter output) => new MainActivity().OnCreate(input, output);

        int OnCreate(TextReader input, TextWriter output)
        {
            var phone = new Phone(input, output, typeof(MainActivity).Assembly, typeof(App).Assembly);
            phone.InitUserDialogs();
            phone.InitMedia();
            phone.InitPopups();
            return phone.Run(() => new App());
        }
    }
}
