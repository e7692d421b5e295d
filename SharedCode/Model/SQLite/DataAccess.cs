using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;

using SharedCode.Utilities;

using Newtonsoft.Json;

using Xamarin.Forms;

namespace SharedCode.Model.SQLite
{
    public abstract class DataAccess
    {
        /** Variables for updating **/
        private long SecondsBeforeMfapiupdate = 2419200L;
        private string BaseUrl = System.Environment.GetEnvironmentVariable("RESOURCES_API_BASE_URL") ?? "https://resources-api.example/mfapi/resources/v2";
        // The maximum times the app can download
        private int MaxNumDownloadTries = 3;
        private int NumDownloadTries;
        // Key used for search results since the object is JSON object not string
        protected string ObjectKey = "object";
        protected string ScoreKey = "score";

        /** Referencess **/
        protected FlightResourcesDbMan DbMan;

        /** Listeners **/
        public Action<DataAccess, bool> DataAccessUpdateComplete;
        public Action<DataAccess, double> DataAccessDownloadProgress;
        public Action<DataAccess, double> DataAccessInsertProgress;
        public Action<DataAccess> DataAccessUpdateStarted;

        /** Abstract Methods **/
        protected abstract bool DidDownloadNewData(String downloadedData);
        protected abstract String MfapiController();
        public abstract double UpdateProgressWeight();
        protected abstract void DeleteAllRows();
        public DataAccess(FlightResourcesDbMan dbMan) {
            this.DbMan = dbMan;
        }




        /// <summary>
        /// Clearing both timestamps forces a full download (from epoch 0) in the new language on
        /// the next check. The rows are deleted so that no entries from the old language remain.
        /// </summary>
        public void LanguageChanged()
        {
            ResetLastUpdated();
            ResetLastChecked();
            DeleteAllRows();
        }


        public void CheckForUpdates()
        {
            if (IsUpdating)
            {
                return;
            }

            // The retry counter is shared across callbacks and is reset only here.
            this.NumDownloadTries = 0;

            CheckForUpdates(0);
        }

        private void CheckForUpdates(int numPreviousTries)
        {
            if (numPreviousTries >= this.MaxNumDownloadTries)
            {
                // Do not update anymore
                DataAccessUpdateComplete?.Invoke(this, false);
                IsUpdating = false;
                return;
            }

            // Download resources that are after lastUpdated epoch in seconds
            long lastUpdated = GetLastUpdated();
            long lastChecked = GetLastChecked();
            long now = Epoch.EpochForNow();

            string mfapiController = this.MfapiController();
            // With no successful check in the last 2419200 seconds (28 days), an update proceeds.
            // Otherwise the method returns silently with no completion callback.
            if (now - lastChecked <= SecondsBeforeMfapiupdate  || string.IsNullOrWhiteSpace(mfapiController)) {
                return;
            }

            // This is set before the download starts, so that concurrent calls to the public
            // CheckForUpdates are ignored until completion or the retries run out.
            this.IsUpdating = true;

            // Notify the user experience and start the update of the tables
            this.DataAccessUpdateStarted?.Invoke(this);


            // Update url
            string url = string.Format("{0}/{1}/update/{2}?mfapiPasscode=YOUR_MFAPI_PASSCODE&language={3}",
                                           this.BaseUrl,
                                           mfapiController,
                                           lastUpdated,
                                           DbMan.GetCurrentLanguageCode());

            using (WebClient wc = new WebClient())
            {
                wc.Encoding = System.Text.Encoding.UTF8;
                wc.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                wc.DownloadStringCompleted += WebClient_DownloadStringCompleted;
                wc.DownloadStringAsync(new Uri(url));
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesReceived = double.Parse(e.BytesReceived.ToString());
            double bytesToReceive = double.Parse(e.TotalBytesToReceive.ToString());
            // When the server sends no length, TotalBytesToReceive is -1, so the percent is
            // negative.
            double percent = bytesReceived / bytesToReceive;
            this.DataAccessDownloadProgress?.Invoke(this, percent);
        }

        protected void WebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A failed download counts as one try and immediately restarts the whole check. Once
            // three tries have been used, the update reports completion with false.
            if (e.Error != null || e == null || string.IsNullOrEmpty(e.Result))
            {
                // Unsuccessful updated - then just try again
                this.NumDownloadTries++;
                this.CheckForUpdates(this.NumDownloadTries);
                return;
            }

            // Parsing and inserting run off the WebClient callback thread, so listeners may be
            // invoked on a background thread. Whatever they throw counts as a failed try, as a
            // failed download does, so the update still ends.
            Task.Run( () => {
                try
                {
                    ProcessDownloadData(e.Result);
                }
                catch (Exception)
                {
                    this.NumDownloadTries++;
                    this.CheckForUpdates(this.NumDownloadTries);
                }
            });
        }

        private void ProcessDownloadData(String data)
        {
            // A false result from the subclass is treated like a failed download and consumes a
            // retry.
            if (!DidDownloadNewData(data))
            {
                // Unsuccessful updated - then just try again
                this.NumDownloadTries++;
                this.CheckForUpdates(this.NumDownloadTries);
                return;
            }

            IsUpdating = false;

            // The server response must be a JSON object. lastUpdated is optional, and it is kept
            // only when it is positive, so a missing value keeps the previous epoch.
            // The tables finish on worker threads at the same time; the lock keeps their writes
            // to the shared Properties dictionary from being lost.
            lock (FlightResourcesDbMan.CollisionLock)
            {
                dynamic lastUpdatedJSON = JsonConvert.DeserializeObject(data);
                if (lastUpdatedJSON.lastUpdated != null)
                {
                    // Update last time table was updated
                    dynamic lastUpdatedEpoch = lastUpdatedJSON.lastUpdated;
                    long lastUpdated = (long)(lastUpdatedEpoch);
                    if (lastUpdated > 0)
                    {
                        SetLastUpdated(lastUpdated);
                    }
                }

                // lastChecked is only written after a successful update. Until then, every call to
                // CheckForUpdates keeps hitting the network.
                SetLastChecked(Epoch.EpochForNow());
            }
            DataAccessUpdateComplete?.Invoke(this, true);
        }


        private long GetLastUpdated()
        {
            long lastUpdated = 0;
            String lastUpdatedKey = GetLastUpdatedKey();
            if (Application.Current.Properties.ContainsKey(lastUpdatedKey))
            {
                // The unboxing cast requires the stored value to be a long.
                lastUpdated = (long)Application.Current.Properties[lastUpdatedKey];
            }

            return lastUpdated;
        }
        private void SetLastUpdated(long lastUpdated)
        {
            String lastUpdatedKey = GetLastUpdatedKey();
            if (Application.Current.Properties.ContainsKey(lastUpdatedKey))
            {
                Application.Current.Properties[lastUpdatedKey] = lastUpdated;
            }
            else
            {
                Application.Current.Properties.Add(lastUpdatedKey, lastUpdated);
            }
            // The save is not awaited, so persistence may finish after this method returns.
            Application.Current.SavePropertiesAsync();
        }

        private void ResetLastUpdated()
        {
            // reset lastUpdated value so next time the download will be from last epoch
            String lastUpdatedKey = GetLastUpdatedKey();
            if (Application.Current.Properties.ContainsKey(lastUpdatedKey))
            {
                Application.Current.Properties.Remove(lastUpdatedKey);
            }
            Application.Current.SavePropertiesAsync();
        }

        private string GetLastUpdatedKey()
        {
            // The keys are per subclass type name, so each table tracks its own timestamps. Two
            // subclasses with the same name would share them.
            return string.Format("{0}.LastUpdated", this.GetType().Name);
        }

        // Time measured in seconds: used so that the app does not over update the table contents
        // It will only update the table contents every so often
        private long GetLastChecked()
        {
            long lastChecked = 0;
            String lastCheckedKey = GetLastCheckedKey();
            if (Application.Current.Properties.ContainsKey(lastCheckedKey))
            {
                lastChecked = (long)Application.Current.Properties[lastCheckedKey];
            }

            return lastChecked;
        }
        // Time measured in seconds
        private void SetLastChecked(long lastChecked)
        {
            String lastCheckedKey = GetLastCheckedKey();
            if (Application.Current.Properties.ContainsKey(lastCheckedKey))
            {
                Application.Current.Properties[lastCheckedKey] = lastChecked;
            }
            else
            {
                Application.Current.Properties.Add(lastCheckedKey, lastChecked);
            }
            Application.Current.SavePropertiesAsync();
        }

        private void ResetLastChecked()
        {
            // reset lastChecked value so the next update check is not delayed
            String lastCheckedKey = GetLastCheckedKey();
            if (Application.Current.Properties.ContainsKey(lastCheckedKey))
            {
                Application.Current.Properties.Remove(lastCheckedKey);
            }
            Application.Current.SavePropertiesAsync();
        }

        private string GetLastCheckedKey()
        {
            return string.Format("{0}.LastChecked", this.GetType().Name);
        }

        private bool IsUpdating
        {
            get;
            set;
        }

        /** Common to all searches because they all have the same algorithm **/
		/** Searches for name or country code and returns score for this object depending on this.**/
		protected double SearchScore(List<string> searchTerms, List<string> objKeyWords)
		{
			// Empty or null input scores 0, which is below every relevance threshold.
			if(searchTerms == null || searchTerms.Count == 0 || objKeyWords == null || objKeyWords.Count == 0) {
                return 0;
            }

            // No case sensitivity
            searchTerms = searchTerms.ConvertAll(x => x.ToUpper());
            objKeyWords = objKeyWords.ConvertAll(x => x?.ToUpper());

			double score = 0;

			// Since we want to strongly weight the score to all search terms we also need to add the total score of all the partial searches
			// To get the total we can use the recursive formula s(n) = (n+1)/n*s(n-1) + s(1) ==  s(n) = (n/(n-1))^(n-1) * s(1)
			// but longs start overflowing very quickly so we have create our own weights so that it does not go out of bound
            const double MAX_DEFAULT_WEIGHT = 4d;
			double totalTermWeight = MAX_DEFAULT_WEIGHT;
            double totalObjWeight = MAX_DEFAULT_WEIGHT;

            foreach (string searchTerm in searchTerms)
			{
                const double MAX_DEFAULT_SCORE = 10;
                
                double objTotalWeight = MAX_DEFAULT_SCORE;
                double objScore = MAX_DEFAULT_SCORE;

                foreach (string keyWord in objKeyWords)
                {
                    if (string.IsNullOrEmpty(keyWord) || !keyWord.Contains(searchTerm))
                    {
                        // Non-matching keywords still use up positional weight, so the keyword
                        // order in objKeyWords affects the score.
                        if(objScore > 1)
                        {
                            objScore--;
                        }
                        continue;
                    }


                    int index = keyWord.IndexOf(searchTerm);

                    // Note: we know that Length > 0 since we check for !IsNullOrEmpty above
                    double countryCodeRelevance = (double)searchTerm.Length / keyWord.Length;
                    // Matches nearer the start score higher. Index 0 gives 1.0, and a match at the
                    // end of a 6-character keyword that is 2 characters long gives 2/6.
                    double positionInNameRelevance = (double)(keyWord.Length - index) / keyWord.Length;

                    // Each term's contribution shrinks with its position: the first search term is
                    // weighted 4/40, the second 3/40, the third 2/40, and every later term 1/40.
                    // Within a term, each keyword passed, matching or not, lowers the factor by
                    // one until it reaches 1. For a single term "FR" matching the first keyword
                    // "FRANCE": 4*10/(4*10) * 2/6 * 6/6 = 0.333.
                    score += (totalTermWeight * objScore)/(totalObjWeight * objTotalWeight) * countryCodeRelevance * positionInNameRelevance;

                    if (objScore > 1)
                    {
                        objScore--;
                    }
                }


                if(totalTermWeight > 1)
                {
                    totalTermWeight--;
                }
			}

			return score;
		}


        protected List<object> GetObjectsFromOrderedRankings(List<Dictionary<String, object>> rankings, int numSearchTerms)
        {
            List<object> objects = new List<object>();
            if(rankings == null) {
                return objects;
            }

            // Results are capped at 75 even if more meet the threshold.
            const int MAX_NUM_RESULTS = 75;
            // we approximately want to list all of the objects that contain the first search term which is worth 50%
            // For any following search terms we want to have a less strict requirement so in those cases we add extra score
            double minRelevance = 0.5;
            if(numSearchTerms > 1) {
                minRelevance += 0.333;
            }if(numSearchTerms > 2) {
                minRelevance += 0.167 * (numSearchTerms - 2);
            }

            // This assumes rankings is already sorted by descending score. If it is unsorted,
            // results after the first low score are dropped.
            foreach(Dictionary<String, object> rank in rankings)
            {
                // The objects are ordered by score (rank) so if one is less than our condition for relevance we can return since the rest will also be false
                double score = 0;
                if(rank.ContainsKey(ScoreKey)) {
                    // This cast requires the stored value to be a boxed double. A boxed float or
                    // int throws InvalidCastException.
                    score = (double)rank[ScoreKey];
                }
                if(score < minRelevance)
                {
                    break;
                }

                if(rank.ContainsKey(ObjectKey)) {
                    object obj = rank[ObjectKey];

                    // Entries with a null or missing object are skipped, but they still pass the
                    // score check.
                    if(obj != null) {
                        objects.Add(obj);
                    }
                }

                if(objects.Count >= MAX_NUM_RESULTS) {
                    break;
                }
            }

            return objects;
        }
    }
}
