/*
 * Shows a database-update notice with a progress bar as a Xamarin.Forms view. The constructor
 * fills two labels with text in the language of the app's resource culture. Setting Progress
 * stores the value and queues an update of the bar on the main thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.Model.SQLite
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DbUpdatingView : ContentView
	{
		double _progress;

		/// <summary>
		/// The value is stored and passed to the bar without clamping or checks.
		/// </summary>
		public double Progress
		{
			get
			{
				return _progress;
			}
			set
			{
				_progress = value;
				SetProgress(_progress);
			}
		}

		public DbUpdatingView ()
		{
			// This must run before the label assignments below, because it creates the named
			// elements dbLabel1, dbLabel2 and dbProgressBar from the XAML.
			InitializeComponent ();

            // Only the two-letter code matters here, so a culture such as "de-AT" picks the German
            // case. Any language without its own case falls to the default branch and shows
            // English.
            switch (SharedCode.UsingResxLocalization.AppResources.Culture.TwoLetterISOLanguageName)
            {
                case "en":
                default:
                    dbLabel1.Text = "Updating database!";
                    dbLabel2.Text = "Please wait.";
                    break;
                case "de":
                    dbLabel1.Text = "Datenbank wird aktualisiert!";
                    dbLabel2.Text = "Warten Sie mal.";
                    break;
                case "es":
                    dbLabel1.Text = "Actualización de la base de datos!";
                    dbLabel2.Text = "Por favor espera.";
                    break;
                case "fr":
                    dbLabel1.Text = "Mise à jour de la base de données";
                    dbLabel2.Text = "S'il vous plaît, attendez.";
                    break;
                case "it":
                    dbLabel1.Text = "Aggiornamento del database!";
                    dbLabel2.Text = "Attendere prego.";
                    break;
                case "ja":
                    dbLabel1.Text = "データベースの更新中！";
                    dbLabel2.Text = "お待ちください。";
                    break;
                case "ko":
                    dbLabel1.Text = "데이터베이스 업데이트 중!";
                    dbLabel2.Text = "잠시 기다려주십시오.";
                    break;
                case "nl":
                    dbLabel1.Text = "Database bijwerken!";
                    dbLabel2.Text = "Even geduld aub.";
                    break;
                case "pt":
                    dbLabel1.Text = "Atualizando banco de dados!";
                    dbLabel2.Text = "Por favor, espere.";
                    break;
                case "zh":
                    dbLabel1.Text = "更新数据库！";
                    dbLabel2.Text = "请稍候。";
                    break;
            }
        }

        void SetProgress(double progress)
		{
			// The bar change is queued on the UI thread, so Progress can be set from a background
			// thread. The lambda reads the field when it runs, so the bar shows the value stored
			// at that moment.
			Device.BeginInvokeOnMainThread(() =>
			{
				dbProgressBar.Progress = _progress;
			});
		}
	}
}
