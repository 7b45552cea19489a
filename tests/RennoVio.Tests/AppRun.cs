using System;
using System.IO;
using RennoVio.Droid;
using Xunit;

// Xamarin.Forms keeps static state (Application.Current, the device's services): one run at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RennoVio.Tests
{
    /// <summary>Runs the app through the head's start, as a person would, and returns what the
    /// screen printed.</summary>
    static class AppRun
    {
        /// <summary>Runs the commands on a fresh phone (no stored properties).</summary>
        public static string Run(params string[] lines)
        {
            var file = Path.Combine(Path.GetTempPath(), "rennovio-" + Guid.NewGuid().ToString("N") + ".xml");
            try { return RunWith(file, lines); }
            finally { File.Delete(file); }
        }

        /// <summary>Runs the commands with Application.Properties kept in the given file, so a
        /// later run starts where this one left off.</summary>
        public static string RunWith(string propertiesFile, params string[] lines)
        {
            var previous = Environment.GetEnvironmentVariable("RENNOVIO_PROPERTIES");
            Environment.SetEnvironmentVariable("RENNOVIO_PROPERTIES", propertiesFile);
            try
            {
                var output = new StringWriter();
                int exit = MainActivity.Run(new StringReader(string.Join("\n", lines) + "\n"), output);
                var transcript = output.ToString();
                Assert.True(exit == 0, "the app crashed:\n" + transcript);
                return transcript;
            }
            finally
            {
                Environment.SetEnvironmentVariable("RENNOVIO_PROPERTIES", previous);
            }
        }
    }
}
