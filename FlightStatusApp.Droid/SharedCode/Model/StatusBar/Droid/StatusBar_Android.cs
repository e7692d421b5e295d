/*
 * Recolours the status bar and switches its icon contrast on the activity that
 * CrossCurrentActivity tracks, which MainActivity initialises in OnCreate. Each method first
 * clears the translucent-status flag and turns on drawing of system bar backgrounds, which Android
 * requires before a status bar colour takes effect. The value 8192 is what MakeIconsDark writes
 * and 0 restores the default; assigning either replaces every other system UI visibility flag on
 * the decor view.
 */
using System;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.App;
using Android.OS;

namespace SharedCode.Model.StatusBar.Droid
{
    public class StatusBar_Android : IStatusBar
    {
        public void MakeIconsDark()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // this doesn't cause an issue with the Camera...we hope.
            activity.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            activity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds); // 0x80000000
            activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)8192;
        }

        public void MakeIconsLight()
        {
            var activity = CrossCurrentActivity.Current.Activity;

            activity.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            activity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds); // 0x80000000
            activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)0; // default icon visibility
        }

        public void SetBackgroundColour(Xamarin.Forms.Color color)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            activity.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            activity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds); // 0x80000000
            // Forms colour components run from 0 to 1 and are scaled to bytes; for example R = 0.5
            // gives 127.5, which Convert.ToByte rounds to 128.
            var acol = new Android.Graphics.Color(Convert.ToByte(0xFF * color.R), Convert.ToByte(0xFF * color.G), Convert.ToByte(0xFF * color.B), Convert.ToByte(0xFF * color.A));
            activity.Window.SetStatusBarColor(acol);

            // Switch if colour is too light.
            if (color.R + color.G + color.B >= 1.5d)
            {
                // Light backgrounds get the same value MakeIconsDark writes: white sums to 3.0 and
                // takes this branch, while navy (0, 0, 0.5) sums to 0.5 and gets the default.
                activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)8192;
            }
            else
            {
                activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)0; // default icon visibility
            }


        }
    }
}
