// Stand-in for the parts of the Android SDK (Mono.Android) that the Android head calls. It draws
// nothing: dialogs and started activities are recorded on StandIn.Phone, where a test can read
// them and press a dialog's buttons.
using System;
using System.Collections.Generic;
using StandIn;

namespace Android.OS
{
    public class Bundle : Dictionary<string, string>
    {
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Java.Util
{
    public class Locale
    {
        public Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; }
        public string Country { get; }

        /// <summary>
        /// The device's language, from LANG (e.g. de_DE.UTF-8), en_US when it names none.
        /// </summary>
        public static Locale Default
        {
            get
            {
                // de_DE.UTF-8 is cut at '.' and '@' to de_DE, which gives de and DE; Java's
                // Locale.getDefault reports the device's configured locale and never reads LANG.
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? "").Split('.', '@')[0];
                string[] parts = lang.Split('_');
                if (parts[0].Length < 2 || parts[0] == "C" || parts[0] == "POSIX")
                {
                    return new Locale("en", "US");
                }
                return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
            }
        }

        public override string ToString()
        {
            return Country.Length > 0 ? Language + "_" + Country : Language;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageManager
    {
    }

    public class ApplicationInfo
    {
        /// <summary>
        /// The resource id of the manifest's label, 0 when the label is a literal.
        /// </summary>
        public int LabelRes { get; internal set; }

        public string NonLocalizedLabel { get; internal set; }

        public string LoadLabel(PackageManager pm)
        {
            return LabelRes == 0 ? NonLocalizedLabel : Phone.GetString(LabelRes);
        }
    }
}

namespace Android.Content.Res
{
    public class LocaleList
    {
        public Java.Util.Locale Get(int index)
        {
            // The index is ignored and the same default comes back for every position; Android's
            // LocaleList.get returns the locale at that place in the user's preference list.
            return Java.Util.Locale.Default;
        }
    }

    public class Configuration
    {
        public LocaleList Locales { get; } = new LocaleList();
    }

    public class Resources
    {
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        /// <summary>
        /// Always an empty bundle, never null; on Android, Extras is null until an extra is put on
        /// the intent.
        /// </summary>
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();
    }

    public class Context
    {
        public Android.Content.PM.ApplicationInfo ApplicationInfo
        {
            get { return Phone.ApplicationInfo; }
        }

        public string PackageName
        {
            get { return Phone.PackageName; }
        }

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public string GetString(int resId)
        {
            return Phone.GetString(resId);
        }

        /// <summary>
        /// Recorded on Phone.StartedIntents.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Phone.StartedIntents.Add(intent);
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public class Typeface
    {
        public static Typeface Default { get; } = new Typeface();
    }

    /// <summary>
    /// Measures with the proportions of Android's default font (Roboto).
    /// </summary>
    public class Paint
    {
        public class FontMetrics
        {
            public float Top;
            public float Ascent;
            public float Descent;
            public float Bottom;
        }

        public float TextSize { get; set; } = 12;

        public Typeface Typeface { get; private set; }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }

        public FontMetrics GetFontMetrics()
        {
            return new FontMetrics
            {
                Top = -1.056f * TextSize,
                Ascent = -0.928f * TextSize,
                Descent = 0.244f * TextSize,
                Bottom = 0.271f * TextSize
            };
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags : uint
    {
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = 0x80000000
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public class View
    {
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public int[] Padding { get; private set; } = new int[4];

        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding = new[] { left, top, right, bottom };
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        public List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            Children.Add(child);
        }
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public View DecorView { get; } = new View(null);
        public Android.Graphics.Color? StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetStatusBarColor(Android.Graphics.Color color)
        {
            StatusBarColor = color;
        }
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Android.Content.Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public int Width { get; private set; }
        public float TextSize { get; private set; } = 14;
        public float LineSpacingExtra { get; private set; }
        public float LineSpacingMultiplier { get; private set; } = 1;

        public void SetWidth(int pixels)
        {
            Width = pixels;
        }

        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            // The unit is ignored and the size is stored as given; Android converts Dip and Sp to
            // pixels, so its TextSize reads back scaled by the display density.
            TextSize = size;
        }

        public void SetLineSpacing(float add, float mult)
        {
            LineSpacingExtra = add;
            LineSpacingMultiplier = mult;
        }
    }

    public class Button : TextView
    {
        public Button(Android.Content.Context context) : base(context)
        {
        }

        public event EventHandler Click;

        /// <summary>
        /// A tap on the button: runs its Click handlers.
        /// </summary>
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            // Always true; Android's PerformClick returns false when no click listener is set.
            return true;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application
    {
        /// <summary>
        /// The application's context, for as long as an activity has been created.
        /// </summary>
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public class Activity : Android.Content.Context
    {
        public Android.Content.Context BaseContext
        {
            get { return Application.Context; }
        }

        public Android.Content.Intent Intent { get; set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnNewIntent(Android.Content.Intent intent)
        {
        }
    }

    public class Dialog
    {
        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            // Showing only records the dialog; because of the cast, a Dialog that is not an
            // AlertDialog throws InvalidCastException here, whereas Android shows any dialog.
            lock (Phone.Dialogs) Phone.Dialogs.Add((AlertDialog)this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            lock (Phone.Dialogs) Phone.Dialogs.Remove((AlertDialog)this);
        }
    }

    public class AlertDialog : Dialog
    {
        public const int ThemeHoloLight = 3;

        public string Title { get; private set; }
        public Android.Views.View View { get; private set; }

        public class Builder
        {
            readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// The context and theme are ignored; Android applies themeResId to the dialog it
            /// builds.
            /// </summary>
            public Builder(Android.Content.Context context, int themeResId)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetView(Android.Views.View view)
            {
                _dialog.View = view;
                return this;
            }

            public AlertDialog Create()
            {
                // Every call returns the same dialog; Android's Create builds a new one each time.
                return _dialog;
            }
        }
    }
}
