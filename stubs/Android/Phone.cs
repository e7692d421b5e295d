// Stand-in for the Android device: its main loop, the launch and lifecycle of the app's launcher
// activity, the package's name and label from AndroidManifest.xml and Resources/values/strings.xml,
// what is on its screen, and the dialogs and activities the app starts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace StandIn
{
    /// <summary>
    /// The device's one main (UI) thread: runs what is posted to it, in order, and is the
    /// SynchronizationContext there, so awaits come back to it.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public Thread Thread { get; private set; }

        public bool IsMainThread
        {
            get { return Thread.CurrentThread == Thread; }
        }

        /// <summary>
        /// What the app threw on the main thread; a device would have stopped it.
        /// </summary>
        public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        public void Post(Action action)
        {
            _queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        /// <summary>
        /// Runs the loop on the calling thread until Quit.
        /// </summary>
        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Errors.Enqueue(e);
                    Console.Error.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Runs the loop on a thread of its own.
        /// </summary>
        public void Start()
        {
            var started = new ManualResetEventSlim();
            Post(started.Set);
            new Thread(Run) { IsBackground = true, Name = "main" }.Start();
            started.Wait();
        }

        public void Quit()
        {
            _queue.CompleteAdding();
        }

        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action)
        {
            Invoke(() => { action(); return true; });
        }

        /// <summary>
        /// Calls callback on the loop every interval for as long as it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    lock (_timers) _timers.Remove(timer);
                    timer.Dispose();
                }
            }));
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    public static class Phone
    {
        static Assembly _app;
        static Dictionary<string, string> _strings = new Dictionary<string, string>();

        public static MainLoop Loop { get; } = new MainLoop();

        /// <summary>
        /// The dialogs on screen, oldest first.
        /// </summary>
        public static List<AlertDialog> Dialogs { get; } = new List<AlertDialog>();

        public static AlertDialog[] DialogsShown()
        {
            lock (Dialogs) return Dialogs.ToArray();
        }

        /// <summary>
        /// The intents the app started activities with.
        /// </summary>
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        /// <summary>
        /// Whether the ad service has ads to give; false makes every ad load fail.
        /// </summary>
        public static bool AdsAvailable { get; set; } = true;

        /// <summary>
        /// How many interstitial ads were asked for, and how many were shown.
        /// </summary>
        public static int InterstitialLoads { get; set; }
        public static int InterstitialsShown { get; set; }

        public static Activity Activity { get; private set; }

        public static string PackageName { get; private set; }

        public static ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        /// <summary>
        /// Starts the app as a tap on its icon does: creates the activity marked MainLauncher in
        /// the app's assembly, then runs its OnCreate, OnStart and OnResume on the main loop.
        /// </summary>
        public static Activity Launch(Assembly app)
        {
            return Loop.Invoke(() =>
            {
                _app = app;
                ReadPackage(Path.GetDirectoryName(app.Location));
                // The app's own folders, which Android makes when it installs the app.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify));
                var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Activity = (Activity)Activator.CreateInstance(launcher);
                Activity.Intent = new Intent(Intent.ActionMain);
                Activity.OnCreate(null);
                Activity.OnStart();
                Activity.OnResume();
                return Activity;
            });
        }

        /// <summary>
        /// The app leaves the screen (home button, another app): pause and stop.
        /// </summary>
        public static void Leave()
        {
            Loop.Invoke(() =>
            {
                Activity.OnPause();
                Activity.OnStop();
            });
        }

        /// <summary>
        /// The app comes back to the screen: start and resume.
        /// </summary>
        public static void Return()
        {
            Loop.Invoke(() =>
            {
                Activity.OnStart();
                Activity.OnResume();
            });
        }

        /// <summary>
        /// Delivers an intent to the running activity, as a tapped notification does.
        /// </summary>
        public static void DeliverIntent(Intent intent)
        {
            Loop.Invoke(() => Activity.OnNewIntent(intent));
        }

        /// <summary>
        /// The string resource with id resId, from Resources/values/strings.xml.
        /// </summary>
        public static string GetString(int resId)
        {
            var field = ResourceFields("String").FirstOrDefault(f => (int)f.GetValue(null) == resId);
            string value = null;
            return field != null && _strings.TryGetValue(field.Name, out value) ? value : null;
        }

        static IEnumerable<FieldInfo> ResourceFields(string kind)
        {
            var type = _app?.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
            return type == null ? Enumerable.Empty<FieldInfo>() : type.GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        static void ReadPackage(string folder)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(folder, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            _strings = XDocument.Load(Path.Combine(folder, "Resources", "values", "strings.xml")).Root
                .Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            string label = (string)manifest.Element("application")?.Attribute(android + "label");
            if (label != null && label.StartsWith("@string/"))
            {
                var field = ResourceFields("String").FirstOrDefault(f => f.Name == label.Substring(8));
                ApplicationInfo.LabelRes = field == null ? 0 : (int)field.GetValue(null);
            }
            else
            {
                ApplicationInfo.NonLocalizedLabel = label;
            }
        }

        /// <summary>
        /// The page on screen: the top of the main page's navigation and modal stacks.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var page = Xamarin.Forms.Application.Current?.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page?.Navigation.ModalStack.LastOrDefault() ?? page;
            }
        }

        /// <summary>
        /// The elements of the page on screen that a user sees, in the order they are declared:
        /// visible, not transparent, and at least partly within the screen.
        /// </summary>
        public static IEnumerable<Element> ShownElements()
        {
            var page = CurrentPage;
            return page == null ? Enumerable.Empty<Element>() : Shown(page, Point.Zero);
        }

        static IEnumerable<Element> Shown(Element element, Point origin)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible || visual.Opacity == 0 || visual.Width < 0)
                {
                    yield break;
                }
                origin = new Point(origin.X + visual.X + visual.TranslationX, origin.Y + visual.Y + visual.TranslationY);
                if (origin.X >= ScreenSize.Width || origin.Y >= ScreenSize.Height || origin.X + visual.Width <= 0 || origin.Y + visual.Height <= 0)
                {
                    yield break;
                }
                if (visual is ScrollView scroll)
                {
                    origin = new Point(origin.X - scroll.ScrollX, origin.Y - scroll.ScrollY);
                }
            }
            yield return element;
            IEnumerable<Element> children = element is ListView list ? HeadlessPlatform.Rows(list) : ((IElementController)element).LogicalChildren;
            foreach (var child in children.ToList())
            {
                foreach (var shown in Shown(child, origin))
                {
                    yield return shown;
                }
            }
        }

        static Size ScreenSize
        {
            get { return Device.Info.ScaledScreenSize; }
        }

        /// <summary>
        /// The text an element shows itself, if any.
        /// </summary>
        public static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Entry entry:
                    return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case Button button:
                    return button.Text;
                case ProgressBar progressBar:
                    return (int)(progressBar.Progress * 100) + "%";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The texts a user sees, top to bottom: the page on screen, then any dialogs.
        /// </summary>
        public static string VisibleText()
        {
            return Loop.Invoke(() =>
            {
                var text = new StringBuilder();
                foreach (var shown in ShownElements().Select(TextOf).Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    text.AppendLine(shown.Trim());
                }
                foreach (var dialog in DialogsShown())
                {
                    text.AppendLine(dialog.Title);
                    foreach (var view in ((Android.Views.ViewGroup)dialog.View).Children.OfType<Android.Widget.TextView>())
                    {
                        text.AppendLine(view.Text);
                    }
                }
                return text.ToString();
            });
        }
    }
}
