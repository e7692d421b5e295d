/*
 * Runs one shared scheduler that decides when a platform interstitial ad is loaded and shown. Two
 * timers can trigger a show: a 120-second cycle that any registered IInterstitialAdMan delegate
 * can veto, and a shorter timer started once a persisted activity counter passes its threshold,
 * which waits at least 20 seconds after the last ad or resume. A third timer retries loading with
 * growing delays when no ad is ready. The InterstitialDid methods reset the counter, restart the
 * cycle and may show a localized upgrade prompt, while app sleep and resume stop timers and reset
 * failure state.
 */
using FlightStatusApp.Model;
using SharedCode.Utilities;
using SharedCode.Views.Alert;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Xamarin.Forms;

using AppResources = SharedCode.UsingResxLocalization.AppResources;

namespace SharedCode.Views
{
    public sealed class InterstitialAdMan 
    {
        #region Private Types

        /// <summary>
        /// The runtime runs this static constructor once, on first use of sharedInstance, so the
        /// single instance is created lazily when SharedInstance is first read.
        /// </summary>
        private class Nested
        {
            internal static readonly InterstitialAdMan sharedInstance;

            static Nested()
            {
                sharedInstance = new InterstitialAdMan();
            }
        }



        #endregion


        #region Public properties

        public static InterstitialAdMan SharedInstance
        {
            get { return Nested.sharedInstance; }
        }

        /// <summary>
        /// Set by StartInterstitialAds; CreateAndLoadInterstitial fetches an ad object only while
        /// this is non-blank.
        /// </summary>
        public string AdUnitID { get; set; }

        /// <summary>
        /// Passed as the yes and no actions of the upgrade prompt shown after an ad is dismissed.
        /// </summary>
        public Action YesButtonHandler { get; set; }

        public Action NoButtonHandler { get; set; }

        #endregion


        #region Private varaibles and constants

        /// <summary>
        /// Null until CreateAndLoadInterstitial fetches it from DependencyService;
        /// ShowInterstitialAd falls back to fetching while it is still null.
        /// </summary>
        private IAdInterstitial _adInterstitial;

        /// <summary>
        /// Key of the persisted ad counter in Application.Current.Properties.
        /// </summary>
        private string AdCounterKey = "InterstitialAdManAdCounterKey";
        private object _collisionLock = new object();
        /// <summary>
        /// The counter must exceed this value, so three increments of 1 start the show-ad timer on
        /// the third.
        /// </summary>
        private double _showAdThreshold = 2;    
        /// <summary>
        /// Seconds that must pass after the last ad or resume before the show-ad timer fires;
        /// _showAdDelay is that timer's floor, and _maxFreePeriod is the length of the
        /// delegate-checked cycle.
        /// </summary>
        private int _adFreePeriod = 20;	                
        private double _showAdDelay = 3;      
        private double _maxFreePeriod = 120;

        /// <summary>
        /// Set at construction, resume and ad dismissal; StartShowAdTimer measures the free period
        /// from it.
        /// </summary>
        private DateTime _lastAdShown = DateTime.UtcNow;

        /// <summary>
        /// Guarded by _collisionLock because the next-ad timer reads it on a timer thread while
        /// callers add and remove delegates.
        /// </summary>
        private HashSet<IInterstitialAdMan> _delegates = new HashSet<IInterstitialAdMan>();

        /// <summary>
        /// True once the 120-second cycle has been started.
        /// </summary>
        private bool _isStarted = false;
        private bool _showUpgradeNotice = false;
        private System.Timers.Timer _nextAdTimer;
        private System.Timers.Timer _showAdTimer;
        private System.Timers.Timer _loadAdFailureTimer;

        /// <summary>
        /// Retry state reset by ResetAdFailures and advanced by CheckNoAdPresent.
        /// </summary>
        private int _adLoadFailures;
        private int _maxNumLoadAdFailures ;
        private int _adLoadFailureDelaySecs;

        #endregion


        #region Lifecycle

        /// <summary>
        /// Private, so SharedInstance is the only way to obtain an instance.
        /// </summary>
        private InterstitialAdMan()
        {
            // The instance passes itself when registering; the object argument of each action is
            // ignored.
            AppLifeCycleEventMan.SetActionForOnResume(this, (object i) => OnResume());
            AppLifeCycleEventMan.SetActionForOnSleep(this, (object i) => OnSleep());

            ResetAdFailures();
		}

		private void OnResume()
		{
            // The show-ad timer's 20-second free period now counts from the resume.
            _lastAdShown = DateTime.UtcNow;
            ResetAdFailures();
        }

		private void OnSleep()
		{
            // Only the next-ad and show-ad timers are stopped; a pending load-retry timer keeps
            // running, and clearing _isStarted makes the next StartInterstitialAds restart the
            // cycle.
            if (_nextAdTimer != null)
            {
                _nextAdTimer.Stop();
                _nextAdTimer = null;
            }

            if (_showAdTimer != null)
            {
                _showAdTimer.Stop();
                _showAdTimer = null;
            }

            _isStarted = false;
		}

        private void ResetAdFailures()
        {
            // Three retries are allowed, counted from 1, with the first one after 5 seconds.
            _adLoadFailures = 1;
            _maxNumLoadAdFailures = 3;
            _adLoadFailureDelaySecs = 5;
        }

		#endregion


		public void StartInterstitialAds(string adUnitID, bool showUpgradeNotice)
        {
            // A blank ad unit ID leaves all state unchanged.
            if (!String.IsNullOrWhiteSpace(adUnitID))
			{
				AdUnitID = adUnitID;
                _showUpgradeNotice = showUpgradeNotice;

				// Repeated calls only update the ID and the notice flag; the cycle and the first
				// load start once until OnSleep clears _isStarted.
				if (!_isStarted)
                {
				    StartNextAdTimer(_maxFreePeriod);
                    _isStarted = true;

                    CreateAndLoadInterstitial();
                }
            }
        }

		//Some activities increase the counter by more than one, depending upon how much usefulness they're estimated to provide.
        public void IncrementAdCounter(double valueToAdd)
		{
            // Reading AdCounter creates the stored entry at 0 if it is missing, and each write is
            // saved.
            AdCounter += valueToAdd;

            // While the counter stays above the threshold, every further increment restarts the
            // show-ad timer and pushes the show back.
            if(AdCounter > _showAdThreshold)
			{
                StartShowAdTimer();
            }
		}


        //--------      Privates      --------

        private void ShowInterstitialAd()
        {
            // Called from timer threads; treats managed thread 1 as the main thread and otherwise
            // marshals onto it with Device.BeginInvokeOnMainThread before touching the ad.
            if (_adInterstitial != null)
            {
                if (Thread.CurrentThread.ManagedThreadId == 1)
                {
                    if (_adInterstitial.IsReady())
                    {
                        _adInterstitial.ShowAd();
                    }
                    else 
                    {
                        // Not ready yet, so a reload is scheduled instead of a show.
                        CheckNoAdPresent();
                    }
                }
                else
				{
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_adInterstitial.IsReady())
                        {
                            _adInterstitial.ShowAd();
                        }
                        else
                        {
                            CheckNoAdPresent();
                        }
                    });
                }
            } 
            else
            {
                // With no ad object, this call only fetches one; nothing is shown this time.
                CreateAndLoadInterstitial();
            }
        }

        private void CheckNoAdPresent()
        {
            // With the reset values, delays run 5, 10 and 15 seconds for failures 1 to 3; a fourth
            // call does nothing until InterstitialDidLoad or OnResume resets the state.
            if (_adLoadFailures <= _maxNumLoadAdFailures)
            {
                StartLoadAdFailureTimer(_adLoadFailureDelaySecs);

                _adLoadFailures++;
                _adLoadFailureDelaySecs += 5;
            }
		}

		private void CheckNotificationDisplay()
		{
            // The prompt appears only when StartInterstitialAds was given showUpgradeNotice set to
            // true.
            if (_showUpgradeNotice)
			{
                string culture = AppResources.Culture.TwoLetterISOLanguageName;
                string title = null, message = null, yesTitle = null, noTitle = null;

                // Picks the texts by the two-letter language of AppResources.Culture; any other
                // language falls through to English.
                switch (culture)
                {
                    case "de":
                        title = "Upgrade?";
                        message = "Um diese App weiterhin zu unterstützen und die Kosten von Flugdaten zu decken, müssen wir leider Anzeigen schalten. Wenn Sie Anzeigen nicht sehen möchten, können Sie sie entfernen, indem Sie die App aktualisieren.";
                        yesTitle = "Jetzt upgraden";
                        noTitle = "Nein Danke";
                        break;
                    case "es":
                        title = "¿Mejorar?";
                        message = "Con el fin de mantener el apoyo a esta aplicación y cubrir los costos de datos de vuelo por desgracia tenemos que mostrar anuncios. Si prefiere no ver anuncios, puede eliminarlos actualizando la aplicación.";
                        yesTitle = "Asciende ahora";
                        noTitle = "No, gracias";
                        break;
                    case "fr":
                        title = "Mise à niveau?";
                        message = "Afin de continuer à soutenir cette application et couvrir les coûts des données de vol, nous devons malheureusement afficher des publicités. Si vous préférez ne pas voir les publicités, vous pouvez les supprimer en mettant à jour l'application.";
                        yesTitle = "Mettre à niveau maintenant";
                        noTitle = "Non merci";
                        break;
                    case "it":
                        title = "Aggiornamento?";
                        message = "Per continuare a supportare questa app e coprire i costi dei dati di volo, sfortunatamente dobbiamo mostrare gli annunci. Se preferisci non vedere gli annunci pubblicitari, puoi rimuoverli aggiornando l'app.";
                        yesTitle = "Aggiorna ora";
                        noTitle = "No grazie";
                        break;
                    case "ja":
                        title = "アップグレード？";
                        message = "このアプリのサポートを維持し、運行データの費用をカバーするために残念ながら広告を表示する必要があります。 広告を見たくない場合は、アプリをアップグレードして広告を削除することができます。";
                        yesTitle = "今すぐアップグレード";
                        noTitle = "いいえ、結構です";
                        break;
                    case "ko":
                        title = "업그레이드?";
                        message = "비행 데이터의이 응용 프로그램 및 커버 비용을 지원하고 유지하기 위해 불행하게도 우리는 광고를 표시해야합니다. 당신이 광고를보고하지 원하는 경우 앱을 업그레이드하여 제거 할 수 있습니다.";
                        yesTitle = "지금 업그레이드";
                        noTitle = "아니, 고마워.";
                        break;
                    case "nl":
                        title = "Upgrade?";
                        message = "Om deze app te blijven ondersteunen en de kosten van vluchtgegevens te dekken, moeten we helaas advertenties weergeven. Als u liever geen advertenties ziet, kunt u deze verwijderen door de app te upgraden.";
                        yesTitle = "Upgrade nu";
                        noTitle = "Nee bedankt";
                        break;
                    case "pt":
                        title = "Atualizar?";
                        message = "A fim de continuar a apoiar este aplicativo e cobrir os custos dos dados de voo, infelizmente, precisamos mostrar anúncios. Se você preferir não ver anúncios, poderá removê-los atualizando o aplicativo.";
                        yesTitle = "Atualize agora";
                        noTitle = "Não, obrigado";
                        break;
                    case "zh":
                        title = "升级？";
                        message = "为了继续支持这个应用程序，不幸的是我们需要展示广告。 如果你不希望看到广告，你可以通过升级应用程序中删除。";
                        yesTitle = "现在升级";
                        noTitle = "不，谢谢";
                        break;
                    default:
                        title = "Upgrade?";
                        message = "In order to keep supporting this app and cover costs of flight data unfortunately we need to show adverts. If you would prefer not to see adverts you may remove them by upgrading the app.";
                        yesTitle = "Upgrade now";
                        noTitle = "No thanks";
                        break;
                }

                Alert.Alert.DisplayYesNo(title, message, yesTitle, YesButtonHandler, noTitle, NoButtonHandler);
            }
        }

        private void CreateAndLoadInterstitial()
        {
            // The first call obtains the shared platform instance without loading it; only later
            // calls invoke LoadAd.
            if(_adInterstitial == null)
			{ 
                if (!String.IsNullOrWhiteSpace(AdUnitID))
                {
                    _adInterstitial = DependencyService.Get<IAdInterstitial>(DependencyFetchTarget.GlobalInstance);
                }
            } 
            else
			{
                _adInterstitial.LoadAd();
            }
        }


		//--------      Implementation      --------

		public void InterstitialDidDismissScreen(object sender, EventArgs e)
        {
            // Runs after an ad closes: loads the next ad, may show the upgrade prompt, zeroes the
            // counter and restarts the 120-second cycle from now.
            CreateAndLoadInterstitial();
            CheckNotificationDisplay();
            AdCounter = 0;
            _lastAdShown = DateTime.UtcNow;
            StartNextAdTimer(_maxFreePeriod);//restart the main ad cycle.
        }

        public void InterstitialDidLoad(object sender, EventArgs e)
        {
            // A successful load restores the full retry allowance for the next failure.
            ResetAdFailures();
        }

        public void InterstitialDidFailToLoad(object sender, EventArgs e)
        {
            CheckNoAdPresent();
        }


		//--------      ad next cycle timing control (prevent showing too often)      --------

		private void StartNextAdTimer(double timerIntervalSecs)
        {
            if(_nextAdTimer != null)
                _nextAdTimer.Stop();

            // System.Timers.Timer repeats by default through AutoReset, so each handler stops the
            // timer that fired; Elapsed is raised on a thread-pool thread.
            _nextAdTimer = new System.Timers.Timer(timerIntervalSecs * 1000);//Makes interval in ms
            _nextAdTimer.Elapsed += OnNextAdTimerFired;
            _nextAdTimer.Start();
        }

        private void OnNextAdTimerFired(Object sender, ElapsedEventArgs e)
        {
            //see if any delegates would prevent ads for now
            bool canShow = true;

            // Only the timer that fired is stopped and dropped, so a sleep or a new cycle started
            // meanwhile keeps its own timer.
            ((System.Timers.Timer)sender).Stop();
            if (_nextAdTimer == sender)
            {
                _nextAdTimer = null;
            }

            // Any single delegate returning false vetoes the show; the lock keeps AddDelegate and
            // RemoveDelegate from changing the set during enumeration.
            lock (_collisionLock)
			{
                foreach (IInterstitialAdMan del in _delegates)
                {
                    if (!del.CanShowInterstitialAd())
                    {
                        canShow = false;
                        break;
                    }
                }
            }

            // A veto skips this cycle; the next-ad timer is restarted only by StartInterstitialAds
            // or InterstitialDidDismissScreen.
            if (canShow)
            {
                ShowInterstitialAd();
            }
        }


		//--------      ad inactivity timing control (prevent showing too soon if e.g. only scrolled around a map occasionally)      --------

		//Restart the timer according to when we last showed ad and when the ad counter came to the next "check counter time" a bit later than the minimum between ads delay
		private void StartShowAdTimer()
        {
            // Stopping the previous timer means only the latest call's interval counts.
            if(_showAdTimer != null)
                _showAdTimer.Stop();

            TimeSpan timeSinceLastAd = DateTime.UtcNow - _lastAdShown;

            // Example: a last ad 5 seconds ago gives max(20 - 5, 3) = 15 seconds; 30 seconds ago
            // gives max(-10, 3) = 3 seconds.
            double timerInterval = Math.Max(_adFreePeriod - timeSinceLastAd.TotalSeconds, _showAdDelay);

            _showAdTimer = new System.Timers.Timer(timerInterval * 1000);  //Makes interval in ms
            _showAdTimer.Elapsed += OnShowAdTimerFired;
            _showAdTimer.Start();
        }

        private void OnShowAdTimerFired(Object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            if (_showAdTimer == sender)
            {
                _showAdTimer = null;
            }

            // This path doesn't consult the delegates, and the counter is zeroed whether or not an
            // ad was ready.
            ShowInterstitialAd();

            AdCounter = 0;
        }


        //--------      load failure cycle timing control      --------

        private void StartLoadAdFailureTimer(double timerIntervalSecs)
        {
            // Each retry replaces any pending one.
            if(_loadAdFailureTimer != null)  
                _loadAdFailureTimer.Stop();

            _loadAdFailureTimer = new System.Timers.Timer(timerIntervalSecs * 1000);//Makes interval in ms
            _loadAdFailureTimer.Elapsed += OnLoadAdFailureTimerFired;
            _loadAdFailureTimer.Start();
        }

        private void OnLoadAdFailureTimerFired(Object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            if (_loadAdFailureTimer == sender)
            {
                _loadAdFailureTimer = null;
            }

            // Retries through the same path, so a missing ad object is fetched rather than loaded.
            CreateAndLoadInterstitial();
        }


		//--------      Delegates      --------

		public void AddDelegate(IInterstitialAdMan del)
        {
            // Null is ignored, and a delegate already present is left as it is.
            if (del != null)
            {
                lock (_collisionLock)
                {
                    if (!_delegates.Contains(del))
                    {
                        _delegates.Add(del);
                    }
                }
            }
        }

        public void RemoveDelegate(IInterstitialAdMan del)
        {
            // Null or unknown delegates are ignored.
            if (del != null)
            {
				lock (_collisionLock)
				{
                    if (_delegates.Contains(del))
                    {
                        _delegates.Remove(del);
                    }
                }
            }
        }


		//--------      Persistence      --------

		private double AdCounter
        {
            // Persisted in Application.Current.Properties so the count survives app restarts; the
            // stored value must be a boxed double for the cast.
            get 
            {
                if (Application.Current.Properties.ContainsKey(AdCounterKey))
                {
                    return ((double)Application.Current.Properties[AdCounterKey]);
                }
                else 
                {
                    // Assigning through the setter creates and saves the entry.
                    AdCounter = 0;
                    return 0;
                }
            }

            set 
            {
                if(Application.Current.Properties.ContainsKey(AdCounterKey))
                {
                    Application.Current.Properties[AdCounterKey] = value;
                }
                else
				{
                    Application.Current.Properties.Add (AdCounterKey, value);
                }
				// Called on every write without being awaited, so the save finishes in the
				// background.
				Application.Current.SavePropertiesAsync ();
			}
        }
    }
}
