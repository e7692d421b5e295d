// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android and Forms.Init):
// Xamarin.Forms set up as a platform does, headless, on the stand-in's one main loop. Elements
// are enabled and laid out on a phone-sized screen, each element whose type has an
// [ExportRenderer] gets that renderer, page alerts become dialogs, Application.Properties persist
// to a file in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            // Only [ExportRenderer] handlers are registered; Xamarin.Forms' Android Init also
            // registers cell, image source handler and font exports.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(Phone.Loop, Page.AlertSignalName, (page, alert) => AlertDialogs.Show(alert));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IHeadlessRenderer
    {
        object NativeView { get; }

        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : IHeadlessRenderer where TView : View where TNativeView : global::Android.Views.View
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public Context Context
        {
            get { return (Context)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity ?? global::Android.App.Application.Context; }
        }

        object IHeadlessRenderer.NativeView
        {
            get { return Control; }
        }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        /// <summary>
        /// Nothing is drawn, so there is no native layout to redo.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public class ViewRenderer : ViewRenderer<View, global::Android.Views.View>
    {
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.TextView(Context));
            }
            if (Control != null)
            {
                // The text is copied only when the element is set; Xamarin.Forms' LabelRenderer
                // also follows later Text changes, which never reach this TextView.
                Control.Text = e.NewElement?.Text;
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>
    /// The activity that hosts the Xamarin.Forms application and passes Android's lifecycle on to
    /// it: start, sleep when it leaves the screen, resume when it comes back.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            // A null application is stored as it is; Xamarin.Forms' LoadApplication throws
            // ArgumentNullException for it.
            _application = application;
            Application.SetCurrentApplication(application);
            HeadlessPlatform.Attach(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
            else
            {
                _application?.SendResume();
            }
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }

    /// <summary>
    /// What a platform does for the elements: enables them, gives them their renderers, lays the
    /// pages out on the screen and tells them when they appear.
    /// </summary>
    public static class HeadlessPlatform
    {
        public const double ScreenWidth = 360;
        public const double ScreenHeight = 640;

        static readonly ConditionalWeakTable<Element, IHeadlessRenderer> _renderers = new ConditionalWeakTable<Element, IHeadlessRenderer>();

        public static IHeadlessRenderer GetRenderer(Element element)
        {
            IHeadlessRenderer renderer;
            return _renderers.TryGetValue(element, out renderer) ? renderer : null;
        }

        internal static void Attach(Application application)
        {
            application.DescendantAdded += (s, e) => Enable(e.Element);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Show(application.MainPage);
                }
            };
            Show(application.MainPage);
        }

        static void Show(Page page)
        {
            if (page == null)
            {
                return;
            }
            Enable(page);
            var navigation = page as NavigationPage;
            if (navigation != null)
            {
                navigation.Pushed += (s, e) => Appear(navigation);
                navigation.Popped += (s, e) => { e.Page.SendDisappearing(); Appear(navigation); };
            }
            page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            page.SendAppearing();
        }

        static void Appear(NavigationPage navigation)
        {
            foreach (var page in navigation.Navigation.NavigationStack.Where(p => p != navigation.CurrentPage))
            {
                page.SendDisappearing();
            }
            navigation.CurrentPage.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            navigation.CurrentPage.SendAppearing();
        }

        /// <summary>
        /// Scrolls as asked, within the content, and reports the scroll finished.
        /// </summary>
        static void Scroll(ScrollView scrollView, ScrollToRequestedEventArgs request)
        {
            var controller = (IScrollViewController)scrollView;
            Point target = request.Mode == ScrollToMode.Element
                ? controller.GetScrollPositionForElement((VisualElement)request.Element, request.Position)
                : new Point(request.ScrollX, request.ScrollY);
            double maxX = Math.Max(0, scrollView.ContentSize.Width - scrollView.Width);
            double maxY = Math.Max(0, scrollView.ContentSize.Height - scrollView.Height);
            // The request's ShouldAnimate is ignored and the position jumps at once;
            // Xamarin.Forms' Android renderer animates the scroll when asked.
            controller.SetScrolledPosition(Math.Min(Math.Max(0, target.X), maxX), Math.Min(Math.Max(0, target.Y), maxY));
            controller.SendScrollFinished();
        }

        /// <summary>
        /// The views of a list's rows, made and laid out one under the other as the list shows
        /// them.
        /// </summary>
        public static IEnumerable<View> Rows(ListView list)
        {
            double y = 0;
            foreach (var cell in list.TemplatedItems.OfType<ViewCell>().ToList())
            {
                Enable(cell);
                var height = cell.View.Measure(list.Width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                cell.View.Layout(new Rectangle(0, y, list.Width, height));
                y += height;
                yield return cell.View;
            }
        }

        static void Enable(Element element)
        {
            var visual = element as VisualElement;
            if (visual != null && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                if (visual is ScrollView scrollView)
                {
                    ((IScrollViewController)scrollView).ScrollToRequested += (s, e) => Scroll(scrollView, e);
                }
                var rendererType = Registrar.Registered.GetHandlerTypeForObject(element);
                if (rendererType != null && typeof(IHeadlessRenderer).IsAssignableFrom(rendererType) && GetRenderer(element) == null)
                {
                    var renderer = (IHeadlessRenderer)Activator.CreateInstance(rendererType);
                    _renderers.Add(element, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }
    }

    /// <summary>
    /// Shows a page's DisplayAlert as the platform's dialog: its buttons answer the alert.
    /// </summary>
    static class AlertDialogs
    {
        public static void Show(AlertArguments alert)
        {
            var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            var layout = new global::Android.Widget.LinearLayout(context);
            var dialog = new AlertDialog.Builder(context, AlertDialog.ThemeHoloLight).SetTitle(alert.Title).SetView(layout).Create();
            layout.AddView(new global::Android.Widget.TextView(context) { Text = alert.Message });
            AddButton(layout, dialog, alert.Accept, () => alert.SetResult(true));
            AddButton(layout, dialog, alert.Cancel, () => alert.SetResult(false));
            dialog.Show();
        }

        static void AddButton(global::Android.Widget.LinearLayout layout, AlertDialog dialog, string text, Action answer)
        {
            if (text == null)
            {
                return;
            }
            var button = new global::Android.Widget.Button(layout.Context) { Text = text };
            button.Click += (s, e) =>
            {
                dialog.Dismiss();
                answer();
            };
            layout.AddView(button);
        }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired
        {
            get { return !Phone.Loop.IsMainThread; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always Light; Xamarin.Forms on Android reports Dark when the device is in night
            // mode.
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Phone.Loop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Android's named font sizes, in dp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Xamarin.Forms on Android returns the application's isolated storage here instead of
            // throwing.
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            // Android would start an activity for this VIEW intent; here the intent is only
            // recorded.
            Phone.StartedIntents.Add(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Phone.Loop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            Phone.Leave();
        }

        /// <summary>
        /// The size the native view would take: text measured with Android's default font, an
        /// ad at its ad size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width = double.IsInfinity(widthConstraint) ? ScreenWidth : widthConstraint;
            var native = HeadlessPlatform.GetRenderer(view)?.NativeView;
            var ad = native as global::Android.Gms.Ads.AdView;
            if (ad != null)
            {
                return new SizeRequest(new Size(ad.AdSize.Width > 0 ? ad.AdSize.Width : width, ad.AdSize.Height > 0 ? ad.AdSize.Height : 50));
            }
            switch (view)
            {
                case Label label:
                    return MeasureText(label.FormattedText?.ToString() ?? label.Text, label.FontSize, width, 0);
                case Entry entry:
                    return new SizeRequest(new Size(width, MeasureText("X", entry.FontSize, width, 0).Request.Height + 24));
                case Button button:
                    return MeasureText(button.Text, button.FontSize, width, 32);
                case Image image:
                    return new SizeRequest(image.Source == null ? Size.Zero : new Size(24, 24));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                default:
                    return new SizeRequest(new Size(0, 48));
            }
        }

        const double ScreenWidth = HeadlessPlatform.ScreenWidth;

        static SizeRequest MeasureText(string text, double fontSize, double widthConstraint, double padding)
        {
            double charWidth = fontSize * 0.55;
            double lineHeight = Math.Ceiling(fontSize * 1.2);
            int lines = 0;
            double widest = 0;
            foreach (var line in (text ?? "").Split('\n'))
            {
                double lineWidth = line.Length * charWidth + padding;
                int wrapped = Math.Max(1, (int)Math.Ceiling(lineWidth / widthConstraint));
                lines += wrapped;
                widest = Math.Max(widest, Math.Min(lineWidth, widthConstraint));
            }
            return new SizeRequest(new Size(Math.Ceiling(widest), lines * lineHeight + (padding > 0 ? 16 : 0)));
        }
    }

    class LoopTicker : Ticker
    {
        Timer _timer;
        int _pending;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref _pending, 1) == 0)
                {
                    Phone.Loop.Post(() =>
                    {
                        _pending = 0;
                        SendSignals();
                    });
                }
            }, null, 0, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            get { return new Size(HeadlessPlatform.ScreenWidth * ScalingFactor, HeadlessPlatform.ScreenHeight * ScalingFactor); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(HeadlessPlatform.ScreenWidth, HeadlessPlatform.ScreenHeight); }
        }

        public override double ScalingFactor
        {
            // A fixed density of 3, so PixelScreenSize is 1080 by 1920; Xamarin.Forms takes the
            // density from the display's metrics.
            get { return 3; }
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // An empty dictionary, so Device.Styles keys such as BodyStyle find no style here; the
            // Android platform of Xamarin.Forms fills them with text styles.
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Application.Properties, kept in a file in the app's data folder.
    /// </summary>
    class PropertiesStore : IDeserializer
    {
        static string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms");
            }
        }

        static DataContractSerializer Serializer
        {
            get { return new DataContractSerializer(typeof(Dictionary<string, object>)); }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            if (File.Exists(FilePath))
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    properties = (IDictionary<string, object>)Serializer.ReadObject(stream);
                }
            }
            return Task.FromResult(properties ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (this)
            {
                using (var stream = File.Create(FilePath))
                {
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                }
            }
            return Task.CompletedTask;
        }
    }
}
