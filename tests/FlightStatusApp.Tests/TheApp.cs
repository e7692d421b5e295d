using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
    /// it, on a HOME of its own, with the local servers behind its three settings.
    /// </summary>
    public sealed class TheApp : IDisposable
    {
        public TheApp()
        {
            Servers = new LocalServers();
            LocalServers.PointSettingsAt(Servers.BaseUrl, Environment.SetEnvironmentVariable);
            Environment.SetEnvironmentVariable("HOME", NewHome());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
            Phone.Loop.Start();
            Activity = Phone.Launch(typeof(MainActivity).Assembly);
        }

        public static LocalServers Servers { get; private set; }

        public Android.App.Activity Activity { get; }

        public static string NewHome()
        {
            return Directory.CreateTempSubdirectory("flightstatus-").FullName;
        }

        /// <summary>
        /// Runs action while the servers are down, as without a network, then starts them again
        /// on their port.
        /// </summary>
        public static void WithoutServers(Action action)
        {
            WithSlowServers(-1, action);
        }

        /// <summary>
        /// Runs action while the servers answer at pace (see LocalServers), or are down for a
        /// negative pace, then starts them again as they were.
        /// </summary>
        public static void WithSlowServers(int pace, Action action)
        {
            int port = new Uri(Servers.BaseUrl).Port;
            string[] earlier = Servers.Lines;
            Servers.Dispose();
            var slow = pace < 0 ? null : new LocalServers(port, pace);
            try
            {
                action();
            }
            finally
            {
                slow?.Dispose();
                Servers = new LocalServers(port, 0);
                Servers.KeepEarlier(earlier);
            }
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30, string what = "")
        {
            var stopwatch = Stopwatch.StartNew();
            while (!Phone.Loop.Invoke(condition))
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what + " on:\n" + Phone.VisibleText());
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Servers.Dispose();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<TheApp>
    {
    }

    /// <summary>
    /// A child process that records what it prints, one line at a time.
    /// </summary>
    public abstract class ChildProcess : IDisposable
    {
        readonly List<string> _lines = new List<string>();
        readonly List<string> _errors = new List<string>();

        protected ChildProcess(string program, Action<ProcessStartInfo> setUp)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            setUp(start);
            Process = Process.Start(start);
            Process.OutputDataReceived += (s, e) => { lock (_lines) _lines.Add(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (_errors) _errors.Add(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        protected Process Process { get; }

        /// <summary>
        /// Puts lines printed by an earlier process before this one's.
        /// </summary>
        public void KeepEarlier(string[] lines)
        {
            lock (_lines) _lines.InsertRange(0, lines);
        }

        public string[] Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        public string Output
        {
            get { return string.Join("\n", Lines); }
        }

        public string Errors
        {
            get { lock (_errors) return string.Join("\n", _errors.Where(e => !string.IsNullOrEmpty(e))); }
        }

        public bool HasExited
        {
            get { return Process.HasExited; }
        }

        public void WaitFor(string text, int seconds = 60)
        {
            WaitUntil(() => Output.Contains(text), "\"" + text + "\"", seconds);
        }

        public void WaitUntil(Func<bool> condition, string what, int seconds = 60)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "no " + what + " in:\n" + Output + "\nerrors:\n" + string.Join("\n", _errors));
                Thread.Sleep(100);
            }
        }

        public virtual void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
            }
        }
    }

    /// <summary>
    /// stubs/Servers on a free loopback port: the app's three servers.
    /// </summary>
    public sealed class LocalServers : ChildProcess
    {
        public LocalServers(int pace = 0) : this(FreePort(), pace)
        {
        }

        internal LocalServers(int port, int pace) : base("Servers.dll", start => start.Arguments += " " + port + " " + pace)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            WaitFor("listening");
        }

        public string BaseUrl { get; }

        public string[] Requests
        {
            get { return Lines.Where(l => l != null && l.StartsWith("GET ")).ToArray(); }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sets the app's three settings to the servers at baseUrl.
        /// </summary>
        public static void PointSettingsAt(string baseUrl, Action<string, string> set)
        {
            set("MFAPI_BASE_URL", baseUrl);
            set("IMAGESTORE_BASE_URL", baseUrl);
            set("RESOURCES_API_BASE_URL", baseUrl + "/mfapi/resources/v2");
        }
    }

    /// <summary>
    /// The start command, stubs/AndroidHost, run as a child process: the app in a process of its
    /// own, e.g. after a restart or with another device language.
    /// </summary>
    public sealed class Host : ChildProcess
    {
        public Host(string home, string lang = "en_US.UTF-8", string servers = null, string statusServer = null) : base("AndroidHost.dll", start =>
        {
            start.Environment["HOME"] = home;
            start.Environment["LANG"] = lang;
            LocalServers.PointSettingsAt(servers ?? TheApp.Servers.BaseUrl, (name, value) => start.Environment[name] = value);
            if (statusServer != null)
            {
                start.Environment["MFAPI_BASE_URL"] = statusServer;
            }
        })
        {
        }

        /// <summary>
        /// The texts on screen, as the host last printed them.
        /// </summary>
        public string Screen
        {
            get { return Output.Split("-----").Last(); }
        }

        /// <summary>
        /// Ends the input: the app leaves the screen and the process ends.
        /// </summary>
        public override void Dispose()
        {
            Process.StandardInput.Close();
            if (!Process.WaitForExit(30000))
            {
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// A server on a free loopback port that answers every request with a page that is not JSON.
    /// </summary>
    public sealed class NotJsonServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly List<string> _requests = new List<string>();

        public NotJsonServer()
        {
            BaseUrl = "http://127.0.0.1:" + LocalServers.FreePort();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = _listener.GetContext();
                        lock (_requests) _requests.Add(context.Request.RawUrl);
                        byte[] body = Encoding.UTF8.GetBytes("<html><body>Service unavailable</body></html>");
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        public string[] Requests
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
