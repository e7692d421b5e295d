using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using FlightStatusApp.Droid;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlightStatusApp.Tests
{
    /// <summary>
    /// The app, started once for the tests in the "app" collection as a tap on its icon starts
    /// it, on a HOME of its own.
    /// </summary>
    public sealed class TheApp
    {
        public TheApp()
        {
            Environment.SetEnvironmentVariable("HOME", NewHome());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
            Phone.Loop.Start();
            Activity = Phone.Launch(typeof(MainActivity).Assembly);
        }

        public Android.App.Activity Activity { get; }

        public static string NewHome()
        {
            return Directory.CreateTempSubdirectory("flightstatus-").FullName;
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!Phone.Loop.Invoke(condition))
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(50);
            }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<TheApp>
    {
    }

    /// <summary>
    /// The start command, stubs/AndroidHost, run as a child process: the app in a process of its
    /// own, e.g. after a restart or with another device language.
    /// </summary>
    public sealed class Host : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();

        public Host(string home, string lang = "en_US.UTF-8")
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["HOME"] = home;
            start.Environment["LANG"] = lang;
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public void WaitFor(string text, int seconds = 60)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "no \"" + text + "\" in:\n" + Output);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Ends the input: the app leaves the screen and the process ends.
        /// </summary>
        public void Dispose()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(30000))
            {
                _process.Kill();
            }
        }
    }
}
