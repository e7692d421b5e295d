/*
 * Coordinates three data tables as one shared instance. The constructor creates the tables,
 * connects each table's start, download, insert and completion callbacks to private aggregators,
 * registers a resume action and checks for updates. Before each check, the language of
 * AppResources.Culture is compared with the code saved in Application.Current.Properties. A change
 * to a supported language, or a fallback to "en", marks all tables as language-changed and updates
 * them. Otherwise the tables just check for updates. During an update, per-table progress is
 * folded into one weighted fraction and forwarded to registered handlers on the main thread. All
 * handler maps and progress state are guarded by CollisionLock.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using SharedCode.Model.Mfapi;
using SharedCode.Model.UserData;
using SQLite;
using SharedCode.Utilities;


namespace SharedCode.Model.SQLite {
    public class FlightResourcesDbMan {

        /// <summary>
        /// Guards the per-table progress state, which table callbacks may update from background
        /// threads, and the handler registration dictionaries that those callbacks go through.
        /// </summary>
        public static object CollisionLock = new object();

        public static FlightResourcesDbMan SharedInstance {
            get {
                return Nested.sharedInstance;
            }
        }

        private class Nested {
            static internal readonly FlightResourcesDbMan sharedInstance = new FlightResourcesDbMan();
        };

        /// <summary>
        /// Filled by CreateTables. Every loop over tables in this class goes through this list.
        /// </summary>
        protected List<DataAccess> AllTables = new List<DataAccess>();
        public AirportsDataAccess Airports;
        public AirlinesDataAccess Airlines;
        public EquipmentsDataAccess Equipment;

        /// <summary>
        /// Handlers are keyed by an owner object, so each owner has at most one handler of each
        /// kind.
        /// </summary>
        Dictionary<object, Action<int>> _dataBaseUpdateComplete = new Dictionary<object, Action<int>>();
        Dictionary<object, Action<double>> _dataBaseUpdateProgress = new Dictionary<object, Action<double>>();
        Dictionary<object, Action<int>> _dataBaseUpdateStarted = new Dictionary<object, Action<int>>();
        /// <summary>
        /// Owners whose start handler has already been called in the current update round, so that
        /// each one is called at most once per round.
        /// </summary>
        HashSet<object> _delegatesNotifiedOfUpdateOccurring = new HashSet<object>();
        /// <summary>
        /// Tables that have reported a start but not yet completion. The round ends when this set
        /// becomes empty.
        /// </summary>
        HashSet<DataAccess> _tablesUpdating = new HashSet<DataAccess>();
        /// <summary>
        /// Latest progress per table, from 0.0 to 1.0, where download covers 0 to 0.5 and insert
        /// covers 0.5 to 1.
        /// </summary>
        Dictionary<DataAccess, double> _tablesProgress = new Dictionary<DataAccess, double>();

        /// <summary>
        /// Order matters: tables must exist before their callbacks are wired, and callbacks must be
        /// wired before CheckForUpdates, so that the progress of the first update reaches the
        /// aggregators.
        /// </summary>
        protected FlightResourcesDbMan() {
            
            Action<object> action = (_) =>
            {
                OnResume();
            };
            AppLifeCycleEventMan.SetActionForOnResume(this, action);
            
            // Virtual call from the constructor, so a subclass override runs before the subclass's
            // own constructor body.
            CreateTables();

            foreach (DataAccess table in AllTables)
            {
                Action<DataAccess> updateStartedAction = (t) =>
                {
                    // Each wired callback drops reports that carry a null table before they reach
                    // the aggregators.
                    if (t != null) {
                        DataTableUpdateStarted(t);
                    }
                };
                table.DataAccessUpdateStarted = updateStartedAction;

                Action<DataAccess, double> downloadProgressAction = (t, progress) =>
                {
                    if (t != null)
                    {
                        DataTableDownloadProgress(t, progress);
                    }
                };
                table.DataAccessDownloadProgress = downloadProgressAction;

                Action<DataAccess, double> insertProgressAction = (t, progress) =>
                {
                    if (t != null)
                    {
                        DataTableInsertProgress(t, progress);
                    }
                };
                table.DataAccessInsertProgress = insertProgressAction;

                Action<DataAccess, bool> updateCompletedAction = (t, success) =>
                {
                    if (t != null)
                    {
                        DataTableUpdateCompleted(t, success);
                    }
                };
                table.DataAccessUpdateComplete = updateCompletedAction;
            }

            // Also run on every resume through OnResume.
            CheckForUpdates();
        }

        protected virtual void CreateTables() {
            Airports = new AirportsDataAccess(this); AllTables.Add(Airports);
            Airlines = new AirlinesDataAccess(this); AllTables.Add(Airlines);
			Equipment = new EquipmentsDataAccess(this); AllTables.Add(Equipment);
        }

		/// <summary>
		/// Marks every table as language-changed and then runs the normal check. That check calls
		/// LanguageChanged again and updates the tables only if the stored language also differs.
		/// </summary>
		public void ResetDatabase() {
			foreach (DataAccess table in AllTables)
			{
				table.LanguageChanged();
			}
			CheckForUpdates();
		}
		
		/// <summary>
		/// Asks every table to check for updates, whatever the language state.
		/// </summary>
		private void UpdateDatabase() {
			foreach (DataAccess table in AllTables)
            {
				table.CheckForUpdates();
            }
		}
		
		private void OnResume() {
            CheckForUpdates();
        }

        /// <summary>
        /// When SetCurrentLanguageCode returns true it has already run UpdateDatabase, so the
        /// tables are asked again only when the language did not change.
        /// </summary>
        private void CheckForUpdates() {

            if (!CheckUsersLanguage())
            {
                foreach (DataAccess table in AllTables)
                {
                    table.CheckForUpdates();
                }
            }
        }

        private bool CheckUsersLanguage() {
            var ci = UsingResxLocalization.AppResources.Culture;
            return SetCurrentLanguageCode(ci.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Returns null when no language code has been saved yet.
        /// </summary>
        public string GetCurrentLanguageCode() {
            string retVal = null;
            var key = GetCurrentLanguageCodeKey();
			if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key)) {
    			retVal = (string)Xamarin.Forms.Application.Current.Properties[key];
			}
			return retVal;
        }

        /// <summary>
        /// Returns true only when the stored code was changed and the tables were reset and
        /// updated. Culture "de" with stored "en" saves "de". Culture "it" with stored "en" changes
        /// nothing. Culture "it" with stored "de" or with nothing stored saves "en". A blank code
        /// returns false.
        /// </summary>
        public bool SetCurrentLanguageCode(string languageCode) {
            if (string.IsNullOrWhiteSpace(languageCode) || languageCode == null) {
				return false;
			}
			// Lower-cased so that a code such as "DE" matches the supported list and the stored
			// value.
			languageCode = languageCode.ToLower();
            string currentLanguageCode = GetCurrentLanguageCode();

            if (currentLanguageCode != languageCode)
            {
                if (languageCode == "ar" || languageCode == "de" || languageCode == "en" || languageCode == "es" || languageCode == "fr" || languageCode == "ja" || languageCode == "ko" || languageCode == "pt" || languageCode == "zh")
                {
                    SaveCurrentLanguageCodeKey(languageCode);

                    foreach (DataAccess table in AllTables)
                    {
                        table.LanguageChanged();
                    }

                    UpdateDatabase();
                    return true;
                }
                else
                {
                    if (currentLanguageCode != "en")
                    {
                        SaveCurrentLanguageCodeKey("en");

                        foreach (DataAccess table in AllTables)
                        {
                            table.LanguageChanged();
                        }

                        UpdateDatabase();
                        return true;
                    }
                }
            }
			return false;
        }
		
		private void SaveCurrentLanguageCodeKey(string languageCode) {
			var key = GetCurrentLanguageCodeKey();
			if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key)) {
				Xamarin.Forms.Application.Current.Properties[key] = languageCode;
			} else {
				Xamarin.Forms.Application.Current.Properties.Add(key, languageCode);
			}
			// Properties are updated in memory at once, and persisting them runs in the background
			// without being awaited.
			Xamarin.Forms.Application.Current.SavePropertiesAsync();
		}

        string GetCurrentLanguageCodeKey() {
            return "FlightResourcesSqlDb.CurrentLanguageCode";
        }

        string GetPreferredLanguageCodeKey() {
            return "FlightResourcesSqlDb.PreferredLanguageCode";
        }

        /// <summary>
        /// Can be called repeatedly for the same table, since both adds are guarded. Progress
        /// callbacks call it too, so a table that reports progress without a start report still
        /// joins the round. Each registered start handler is queued at most once per round.
        /// </summary>
        void DataTableUpdateStarted(DataAccess table) {
            lock (CollisionLock)
            {
                if (!_tablesUpdating.Contains(table))
                {
                    _tablesUpdating.Add(table);
                }

                if (!_tablesProgress.ContainsKey(table))
                {
                    _tablesProgress.Add(table, 0.0);
                }

                foreach (KeyValuePair<object, Action<int>> entry in _dataBaseUpdateStarted)
                {
                    var obj = entry.Key;

                    if (!_delegatesNotifiedOfUpdateOccurring.Contains(obj))
                    {
                        Action<int> handler = entry.Value;

                        // Only queued here, so the handler runs later on the main thread and
                        // outside CollisionLock. The per-entry local makes each closure call its
                        // own handler.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(
                            () =>
                            {
                                if( handler != null) {
                                    handler(0);
                                }
                            }
                        );
                        // The owner is marked when the call is queued, not when it runs, so a
                        // second table starting in the same round does not queue it again.
                        _delegatesNotifiedOfUpdateOccurring.Add(obj);
                    }
                }
            }
        }

        void DataTableDownloadProgress(DataAccess table, double progress) {

            DataTableUpdateStarted(table);

            // Maps download progress into the first half of the table's range, so a download at
            // 0.4 is stored as 0.2.
            progress = progress / 2.0;

            lock (CollisionLock)
            {
                if (_tablesProgress.ContainsKey(table))
                {
                    _tablesProgress[table] = progress;
                }
                else
                {
                    _tablesProgress.Add(table, progress);
                }
            }

            CalculateOverallProgress();
        }

        void DataTableInsertProgress(DataAccess table, double progress) {

            DataTableUpdateStarted(table);

            // first half was for downloading, second for inserting: an insert at 0.6 is stored as
            // 0.8.
            progress = progress / 2.0 + 0.5;

            lock (CollisionLock)
            {
                if (_tablesProgress.ContainsKey(table))
                {
                    _tablesProgress[table] = progress;
                }
                else
                {
                    _tablesProgress.Add(table, progress);
                }
            }

            CalculateOverallProgress();
        }

        /// <summary>
        /// Weighted mean of the stored table progress values. For example, weights 2 and 1 with
        /// progress 0.5 and 1.0 give (1.0 + 1.0) / 3, about 0.67. If every weight is zero, the 0/0
        /// division gives NaN.
        /// </summary>
        void CalculateOverallProgress() {
            lock (CollisionLock)
            {
                double overallProgress = 0.0;
                double totalAmountOfProgress = 0.0;
                foreach (KeyValuePair<DataAccess, double> entry in _tablesProgress)
                {
                    var table = entry.Key;
                    var progress = entry.Value;
                    overallProgress += progress * table.UpdateProgressWeight();
                    totalAmountOfProgress += table.UpdateProgressWeight();
                }

                overallProgress = overallProgress / totalAmountOfProgress;

                // Each queued closure captures the same computed value, so every progress handler
                // receives the same fraction.
                foreach (KeyValuePair<object, Action<double>> entry in _dataBaseUpdateProgress)
                {
                    Action<double> handler = entry.Value;

                    Xamarin.Forms.Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        if( handler != null) {
                            handler(overallProgress);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The success flag does not change anything here. Completion handlers are called only when
        /// the last table still updating finishes.
        /// </summary>
        void DataTableUpdateCompleted(DataAccess table, bool success) {
            lock (CollisionLock)
            {
                if (_tablesUpdating.Contains(table))
                {
                    _tablesUpdating.Remove(table);
                }

                if (_tablesUpdating.Count == 0)
                {
                    // New collections start the next round empty, so start handlers can be called
                    // again and old table progress no longer weighs on the mean.
                    _tablesProgress = new Dictionary<DataAccess, double>();
                    _delegatesNotifiedOfUpdateOccurring = new HashSet<object>();
                    _tablesUpdating = new HashSet<DataAccess>();

                    foreach (KeyValuePair<object, Action<int>> entry in _dataBaseUpdateComplete)
                    {
                        Action<int> handler = entry.Value;

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            if( handler != null) {
                                handler(0);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Null owners or handlers are ignored. Adding again for the same owner replaces its
        /// previous handler.
        /// </summary>
        public void AddDataBaseUpdateStartedHandler(object obj, Action<int> handler) {

            if (obj == null || handler == null) {
                return;
            }

            lock (CollisionLock)
            {
                if (_dataBaseUpdateStarted.ContainsKey(obj))
                {
                    _dataBaseUpdateStarted[obj] = handler;
                }
                else
                {
                    _dataBaseUpdateStarted.Add(obj, handler);
                }
            }
        }

        /// <summary>
        /// Removing an owner that has no handler does nothing.
        /// </summary>
        public void RemoveDataBaseUpdateStartedHandler(object obj) {

            if (obj == null) {
                return;
            }

            lock (CollisionLock)
            {
                if (_dataBaseUpdateStarted.ContainsKey(obj))
                {
                    _dataBaseUpdateStarted.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Same replace-per-owner rule as the start handlers. A registered handler receives the
        /// weighted fraction from CalculateOverallProgress.
        /// </summary>
        public void AddDataBaseUpdateProgressHandler(object obj, Action<double> handler) {

            if (obj == null || handler == null) {
                return;
            }

            lock (CollisionLock)
            {
                if (_dataBaseUpdateProgress.ContainsKey(obj))
                {
                    _dataBaseUpdateProgress[obj] = handler;
                }
                else
                {
                    _dataBaseUpdateProgress.Add(obj, handler);
                }
            }
        }

        /// <summary>
        /// Removing an owner that has no handler does nothing.
        /// </summary>
        public void RemoveDataBaseUpdateProgressHandler(object obj) {

            if (obj == null) {
                return;
            }

            lock (CollisionLock)
            {
                if (_dataBaseUpdateProgress.ContainsKey(obj))
                {
                    _dataBaseUpdateProgress.Remove(obj);
                }
            }
        }

        /// <summary>
        /// A registered handler is called with 0 on the main thread each time an update round ends.
        /// </summary>
        public void AddDataBaseUpdateCompleteHandler(object obj, Action<int> handler) {

            if (obj == null || handler == null) {
                return;
            }

            lock (CollisionLock)
            {
                if (_dataBaseUpdateComplete.ContainsKey(obj))
                {
                    _dataBaseUpdateComplete[obj] = handler;
                }
                else
                {
                    _dataBaseUpdateComplete.Add(obj, handler);
                }
            }
        }

        /// <summary>
        /// Removing an owner that has no handler does nothing.
        /// </summary>
        public void RemoveDataBaseUpdateCompleteHandler(object obj) {

            if (obj == null) {
                return;
            }

            lock (CollisionLock)
            {
                if (_dataBaseUpdateComplete.ContainsKey(obj))
                {
                    _dataBaseUpdateComplete.Remove(obj);
                }
            }
        }
    };
}
