/*
 * Builds and shows a dialog asking the user to rate the app, localised by hand from the system's
 * first locale. The app name and package come from the current activity, and four phrases are
 * chosen by language code and joined around the app name for the title, the message and the rate
 * button. The rate button opens the store listing for this package and the cancel button only
 * closes the dialog.
 */
using System;
using Android.App;
using Android.Content;
using Plugin.CurrentActivity;
using Android.Widget;
using Android.Views;
using SharedCode.Utilities.RateApp.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(RateApp_Android))]
namespace SharedCode.Utilities.RateApp.Droid
{
    public class RateApp_Android : IRateApp
    {
        // http://stackoverflow.com/questions/32072106/change-dialog-theme-on-android

        /// <summary>
        /// Shows the rate app notification.
        /// https://github.com/xamarin/monodroid-samples/blob/master/android5.0/materialdesign/LovelyDog.cs
        /// </summary>
        public void ShowRateAppNotification()
        {
            // The activity is needed, not the application context, because the dialog must attach
            // to a visible window.
            Context context = CrossCurrentActivity.Current.Activity;
            int appNameResId = context.ApplicationInfo.LabelRes;

            // A LabelRes of 0 means the label is not a resource, so the plain manifest label is
            // used instead.
            String appName = appNameResId == 0 ? context.ApplicationInfo.NonLocalizedLabel.ToString() : context.GetString(appNameResId);
            String packageName = context.PackageName;

            // Only the two-letter language part is compared, so "fr-CA" and "fr-FR" both match
            // "fr".
            var language = Android.Content.Res.Resources.System.Configuration.Locales.Get(0).Language;

            // Each phrase is joined as support + appName + thanks for the message and ask +
            // appName for the title; in English with an app named X, the title is "Rate X" and the
            // message is "If you enjoy using X please take a moment to rate it. Thanks for your
            // support!".
            string ask = null;
            string support = null;
            string thanks = null;
            string cancel = null;

            // Does not handle dialects, e.g. "fr-FR" or the like.
            switch (language)
            {
                case ("es"):
                    ask = "Valorar el ";
                    support = "Si le gusta usar el ";
                    thanks = ", tómese un momento para calificarlo. ¡Gracias por su apoyo!";
                    cancel = "No, gracias";
                    break;
                case ("pt"):
                    ask = "Classifique o ";
                    support = "Se você gosta de usar o ";
                    thanks = ", reserve um momento para avaliá-lo. Obrigado por seu apoio!";
                    cancel = "Não, obrigado";
                    break;
                case ("ko"):
                    ask = "비행";
                    // The empty string keeps the join pattern intact, so the message here is the
                    // app name followed directly by thanks.
                    support = "";   // Korean does not use grammatical idea "use"
                    thanks = "를 즐기는 경우 잠시 시간을내어 평가하십시오. 지원해 주셔서 감사합니다.";
                    cancel = "괜찮습니다";
                    break;
                case ("ja"):
                    ask = "の評価";
                    support = "あなたは";   // Japanese does not use grammatical idea "use"
                    thanks = "を使用して楽しむ場合はそれを評価するために時間を割いてください。 ご協力ありがとうございました！";
                    cancel = "結構です";
                    break;
                case ("it"):
                    ask = "Valuta ";
                    support = "Se ti piace usare ";
                    thanks = ", prenditi un momento per valutarlo. Grazie per il vostro sostegno!";
                    cancel = "No grazie";
                    break;
                case ("de"):
                    ask = "Bewerten ";
                    support = "Wenn Sie ";
                    thanks = " gerne nutzen, nehmen Sie sich bitte einen Moment Zeit, um ihn zu bewerten. Danke für deine Unterstützung!";
                    cancel = "Nein Danke";
                    break;
                case ("fr"):
                    ask = "Évaluer ";
                    support = "Si vous aimez utiliser ";
                    thanks = ", prenez le temps de le noter. Merci pour votre aide!";
                    cancel = "Non merci";
                    break;
                case ("nl"):
                    ask = "Rate ";
                    support = "Als je graag ";
                    thanks = " wilt gebruiken, neem dan even de tijd om het te beoordelen. Bedankt voor uw steun!";
                    cancel = "Nee, dank u wel";
                    break;
                case ("zh"):
                    ask = "评估";
                    support = "如果您喜欢使用";
                    thanks = "，请花点时间评分。 感谢您的支持！";
                    cancel = "不用了，谢谢";
                    break;
                // Any language not listed above falls through to the English phrases.
                case ("en"):    // default
                default:
                    ask = "Rate ";
                    support = "If you enjoy using ";
                    thanks = " please take a moment to rate it. Thanks for your support!";
                    cancel = "No, thanks";
                    break;
            }


            // The explicit Holo Light theme fixes the dialog's look whatever the app theme is.
            var builder = new AlertDialog.Builder(context, AlertDialog.ThemeHoloLight);
            builder.SetTitle($"{ask}{appName}");

            // A vertical layout stacks the message, the rate button and the cancel button in the
            // order they are added.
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

            // The dialog is created before the buttons exist so their click handlers can capture
            // it; views added to the layout afterwards still appear because the builder holds that
            // same layout.
            var diag = builder.Create();

            var tv = new TextView(context)
            {
                Text = $"{support}{appName}{thanks}"
            };
            // The width and padding are raw pixels, so they look smaller on denser screens; the
            // 40-pixel bottom padding separates the text from the buttons.
            tv.SetWidth(240);
            tv.SetPadding(0, 0, 0, 40);
            // Text size is in dip, so unlike the width it scales with screen density.
            tv.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

            linear.AddView(tv);

            var ok = new Button(context)
            {
                Text = $"{ask}{appName}"
            };
            ok.Click += (object sender, EventArgs e) =>
            {
                // The market scheme asks the installed store app to open this package's listing.
                Android.Net.Uri uri = Android.Net.Uri.Parse($"market://details?id={packageName}");
                context.StartActivity(new Intent(Intent.ActionView, uri));
                // The dialog closes only after the store activity has been started.
                diag.Dismiss();
            };
            linear.AddView(ok);

            var cancelBtn = new Button(context)
            {
                Text = $"{cancel}"
            };
            cancelBtn.Click += (object sender, EventArgs e) =>
            {
                diag.Dismiss();
            };
            linear.AddView(cancelBtn);

            // Nothing appears until this call, so every view must be added before it.
            diag.Show();
        }
    }
}
