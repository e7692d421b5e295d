using System;

using Android.OS;
using SharedCode.Views.Alert;
using Plugin.CurrentActivity;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(SharedCode.Views.Alert.Droid.Alert_Android))]
namespace SharedCode.Views.Alert.Droid
{
    public class Alert_Android : IAlert
    {
        /// <summary>
        /// The dialog is attached to the current activity, so that activity must be non-null when
        /// this is called.
        /// </summary>
        public void DisplayAlert(string title, string message, string okButtonTitle, Action okButtonHandler)
        {
            Context context = CrossCurrentActivity.Current.Activity;
            int appNameResId = context.ApplicationInfo.LabelRes;

            String appName = appNameResId == 0 ? context.ApplicationInfo.NonLocalizedLabel.ToString() : context.GetString(appNameResId);
            String packageName = context.PackageName;

            var builder = new AlertDialog.Builder(context, AlertDialog.ThemeHoloLight);
            builder.SetTitle(title);

            var linear = new Android.Widget.LinearLayout(context)
            {
                Orientation = Android.Widget.Orientation.Vertical,
            };

            // Set Padding programmatically.  Hate doing it this way, but no biggie.
            linear.SetPadding(40, 40, 40, 40);  // set(left, top, right, bottom)

            // This causes the Alert Dialog to be in the center of the device horizontally.
            // It's not in the center vertically.  That would require more logic, 
            // and we haven't discussed those kinds of solutions yet.
            builder.SetView(linear);

            // Views added to linear after Create still show, because the dialog holds that same
            // layout object.
            var diag = builder.Create();

            var tv = new TextView(context)
            {
                Text = message
            };
            // SetWidth and SetPadding take raw pixels, so these sizes vary with screen density.
            // Text size is in dip.
            tv.SetWidth(240);
            tv.SetPadding(0, 0, 0, 40);
            tv.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

            linear.AddView(tv);

            var ok = new Button(context)
            {
                Text = okButtonTitle
            };
            // The handler is posted to the main thread after Dismiss, so it runs once the click
            // returns. A null handler is ignored.
            ok.Click += delegate
            {
                diag.Dismiss();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => okButtonHandler?.Invoke());
            };
            linear.AddView(ok);

            diag.Show();
        }

        /// <summary>
        /// Same layout as DisplayAlert with a second button. Each button dismisses the dialog first
        /// and then posts only its own handler.
        /// </summary>
        public void DisplayYesNo(string title, string message, string yesButtonTitle, Action yesButtonHandler, string noButtonTitle, Action noButtonHandler)
        {
            Context context = CrossCurrentActivity.Current.Activity;
            int appNameResId = context.ApplicationInfo.LabelRes;

            String appName = appNameResId == 0 ? context.ApplicationInfo.NonLocalizedLabel.ToString() : context.GetString(appNameResId);
            String packageName = context.PackageName;

            var builder = new AlertDialog.Builder(context, AlertDialog.ThemeHoloLight);
            builder.SetTitle(title);

            var linear = new Android.Widget.LinearLayout(context)
            {
                Orientation = Android.Widget.Orientation.Vertical,
            };
            // Set Padding programmatically.  Hate doing it this way, but no biggie.
            linear.SetPadding(40, 40, 40, 40);  // set(left, top, right, bottom)

            // This causes the Alert Dialog to be in the center of the device horizontally.
            // It's not in the center vertically.  That would require more logic, 
            // and we haven't discussed those kinds of solutions yet.
            builder.SetView(linear);

            var diag = builder.Create();

            var tv = new TextView(context)
            {
                Text = message
            };
            tv.SetWidth(240);
            tv.SetPadding(0, 0, 0, 40);
            tv.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

            linear.AddView(tv);

            var ok = new Button(context)
            {
                Text = yesButtonTitle
            };
            ok.Click += delegate
            {
                diag.Dismiss();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => yesButtonHandler?.Invoke());
            };
            linear.AddView(ok);

            // Closing the dialog any other way than these two buttons runs neither handler.
            var no = new Button(context)
            {
                Text = noButtonTitle
            };
            no.Click += delegate
            {
                diag.Dismiss();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => noButtonHandler?.Invoke());
            };
            linear.AddView(no);

            diag.Show();
        }
    }
}
