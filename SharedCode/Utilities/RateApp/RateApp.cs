/*
 * Adds up the ratings passed to IncrementRating into a score. Once the score reaches 10 and at
 * least 10512000 seconds have passed since the last prompt, it asks the platform's IRateApp
 * service to show a rating prompt 10 seconds later and resets the score to 0. The score and the
 * last prompt time live in Application.Current.Properties. They are read once, when the single
 * instance is built on first use of SharedInstance, and written back after each change.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedCode.Utilities.RateApp {
    public class RateApp {
        private const string _ratingValueKey = "RateApp.RatingValue";
        private const string _lastReviewRequestKey = "RateApp.LastReviewRequest";

        public static RateApp SharedInstance { get { return Nested.SharedInstance; } }

        /// <summary>
        /// 10512000 seconds is about 121.7 days between prompts.
        /// </summary>
        private long _secsIn4Months = 10512000;
        private double _currentRating;
        private long _lastReviewRequestEpoch;
        private double _showAlertThreshold = 10;

        private RateApp () {
            RetrieveLastReviewRequest();
            RetrieveRatingValue();
        }

        public void IncrementRating (double rating) {
            _currentRating += rating;
            SaveRatingValue();

            long currentEpoch = Epoch.EpochForNow();
            // With a stored request time of 0, any current epoch of at least 10512000 passes;
            // ratings of 6 then 5 sum to 11, so the second call prompts. If the time check fails,
            // the score keeps growing and a later call prompts.
            if (_currentRating >= _showAlertThreshold && currentEpoch >= (_lastReviewRequestEpoch + _secsIn4Months)) {
                // Not awaited, so the state below is reset and saved at once while the prompt
                // waits out its delay.
                ShowRateAppNotificationAsync();
                _lastReviewRequestEpoch = currentEpoch;
                SaveLastReviewRequest();
                _currentRating = 0;
                SaveRatingValue();
            }
        }

        private async Task ShowRateAppNotificationAsync () {
            await Task.Delay(10000);
            DependencyService.Get<IRateApp>().ShowRateAppNotification();
        }

        private void RetrieveRatingValue () {
            if (Application.Current.Properties.ContainsKey(_ratingValueKey)) {
                // The unboxing cast needs a stored double, which is what SaveRatingValue writes.
                _currentRating = (double) Application.Current.Properties[_ratingValueKey];
            } else {
                _currentRating = 0;
            }
        }

        private void SaveRatingValue () {
            if (Application.Current.Properties.ContainsKey(_ratingValueKey)) {
                Application.Current.Properties[_ratingValueKey] = _currentRating;
            } else {
                Application.Current.Properties.Add(_ratingValueKey, _currentRating);
            }
            Application.Current.SavePropertiesAsync();
        }

        private void RetrieveLastReviewRequest () {
            if (Application.Current.Properties.ContainsKey(_lastReviewRequestKey)) {
                _lastReviewRequestEpoch = (long) Application.Current.Properties[_lastReviewRequestKey];
            } else {
                _lastReviewRequestEpoch = 0;
            }
        }

        private void SaveLastReviewRequest () {
            if (Application.Current.Properties.ContainsKey(_lastReviewRequestKey)) {
                Application.Current.Properties[_lastReviewRequestKey] = _lastReviewRequestEpoch;
            } else {
                Application.Current.Properties.Add(_lastReviewRequestKey, _lastReviewRequestEpoch);
            }
            Application.Current.SavePropertiesAsync();
        }

        private class Nested {
            /// <summary>
            /// The explicit static constructor keeps the instance from being built before
            /// SharedInstance is first read.
            /// </summary>
            static Nested () { }
            internal static readonly RateApp SharedInstance = new RateApp();
        }
    }
}
