using NodaTime;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SharedCode.Utilities
{
    /// <summary>
    /// A singleton for managing the application wide time zone. By changing the time zone CurrentTimeZone then any interested option may be informed. 
    /// </summary>
    public class AppTimeZoneManager
    {

        #region Instance variables

        //time zone we are using
        private DateTimeZone _currentTimeZone = null;

        //whether the test time zone is in use
        private bool _useTestTimeZone = false;

        //this time zone is used when the test setting is on (see above).
        private readonly DateTimeZone TestTimeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull("America/Los_Angeles");

        /// <summary>
        /// A set of weak references to registered delegates. 
        /// To add, remove and test if an delegate exists, use RegisterForTimeZoneChangeNotifications, RemoveFromTimeZoneChangeNotifications and RegisteredObjectContainsDelegate. 
        /// </summary>
        private HashSet<WeakReference> _registeredObjects = new HashSet<WeakReference>();

        /// <summary>
        /// Returns the shared instance of AppTimeZoneManager.
        /// </summary>
        /// <value>The shared instance.</value>
        public static AppTimeZoneManager SharedInstance
        {
            get { return Nested.sharedInstance; }
        }

        class Nested
        {
            //singleton
            internal static readonly AppTimeZoneManager sharedInstance = new AppTimeZoneManager();
        }

        /// <summary>
        /// Gets or sets the current time zone. Note that this must be set to change the app's time zone. 
        /// </summary>
        /// <value>The current time zone.</value>
        public DateTimeZone CurrentTimeZone
        {
            get
            {
                return _currentTimeZone;
            }

            set
            {
                // Compares zones by reference, and relies on the Tzdb provider returning cached
                // instances for the same id.
                if (value != _currentTimeZone)
                {
                    _currentTimeZone = value;
                    // Listeners are notified before the save, so a listener sees the new zone even
                    // if saving fails.
                    NotifyDelegatesOfTimeZoneChange();
                    SaveCurrentTimeZone();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:SharedCode.Utilities.AppTimeZoneManager"/> use test time zone. This gets or sets whether or not a specific test time zone is being used. Used primarily for formating that uses local zone.
        /// </summary>
        /// <value><c>true</c> if use test time zone; otherwise, <c>false</c>.</value>
        public bool UseTestTimeZone
        {
            get
            {
                return _useTestTimeZone;
            }
            set
            {
                // Turning the test zone off clears the current zone to null, which drops any
                // previously chosen zone and removes its saved preference.
                _useTestTimeZone = value;
                if (_useTestTimeZone)
                {
                    // GetZoneOrNull can return null, in which case this behaves the same as
                    // turning the test zone off.
                    CurrentTimeZone = TestTimeZone;
                }
                else
                {
                    CurrentTimeZone = null;
                }
            }
        }


        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SharedCode.Utilities.AppTimeZoneManager"/> class and loads the saved time zone. 
        /// </summary>
        public AppTimeZoneManager()
        {
            // Runs during singleton creation, so Application.Current must already exist before
            // SharedInstance is first used.
            SetCurrentTimeZone();
        }

        #endregion

        #region Private utility methods

        /// <summary>
        /// Tests if the delegate already exists
        /// </summary>
        /// <returns><c>true</c>, if object contains delegate was registeredd, <c>false</c> otherwise.</returns>
        /// <param name="del">Del.</param>
        private bool RegisteredObjectContainsDelegate(IAppTimeZoneManager del)
        {
            foreach (WeakReference gwr in _registeredObjects)
            {
                if ((IAppTimeZoneManager)gwr.Target == del)
                {
                    //found
                    TidyRegisteredObjects();
                    return true;
                }
            }

            //not found
            TidyRegisteredObjects();
            return false;
        }

        /// <summary>
        /// Remove any dead week objects
        /// </summary>
        private void TidyRegisteredObjects()
        {
            _registeredObjects.RemoveWhere((wr) => wr.Target == null);
        }

        #endregion

        #region Communication with delegates

        /// <summary>
        /// Register an object for time zone changes. 
        /// </summary>
        /// <param name="del">Del.</param>
        public void RegisterForTimeZoneChangeNotifications(IAppTimeZoneManager del)
        {
            if (!RegisteredObjectContainsDelegate(del))
            {
                WeakReference weakDel = new WeakReference(del);
                _registeredObjects.Add(weakDel);
                // A new listener is immediately told the current zone, which may be null.
                del.AppTimeZoneDidChange(CurrentTimeZone);
            }
        }

        /// <summary>
        /// Remove an objct from time zone change notifications.
        /// </summary>
        /// <param name="del">Del.</param>
        public void RemoveFromTimeZoneChangeNotifications(IAppTimeZoneManager del)
        {
            if (RegisteredObjectContainsDelegate(del))
            {
                //loop through registered looking for object, then remove if found
                WeakReference weakRefToRemove = null;

                foreach (WeakReference gwr in _registeredObjects)
                {
                    if (gwr.Target == del)
                    {
                        weakRefToRemove = gwr;
                        break;
                    }
                }

                _registeredObjects.Remove(weakRefToRemove);
            }
        }

        /// <summary>
        /// Notifies every registered object of the new time zone.
        /// </summary>
        private void NotifyDelegatesOfTimeZoneChange()
        {
            // Only weak references are held, so listeners must be kept alive elsewhere. Collected
            // ones are skipped here.
            foreach (WeakReference weakDel in _registeredObjects)
            {
                IAppTimeZoneManager del = (IAppTimeZoneManager)weakDel.Target;

                if (del != null)
                {
                    del.AppTimeZoneDidChange(CurrentTimeZone);
                }
            }
        }

        #endregion

        #region Preferences

        /// <summary>
        /// Sets the current time zone based on preferences. 
        /// </summary>
        public void SetCurrentTimeZone()
        {
            string keyCode = GetTimeZoneKeyCodeKey();

            if (Application.Current.Properties.ContainsKey(keyCode))
            {
                string tzs = (string)Application.Current.Properties[keyCode];
                // An unknown or stale id gives null, and null equals the initial value, so nothing
                // is notified or saved.
                CurrentTimeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(tzs);
            }
        }

        /// <summary>
        /// Saves the current time zone as a preference.
        /// </summary>
        private void SaveCurrentTimeZone()
        {
            string keyCode = GetTimeZoneKeyCodeKey();

            // The zone is stored by its Tzdb id. A null zone removes the key, so the next launch
            // starts with no zone set.
            if (CurrentTimeZone != null)
            {
                if (Application.Current.Properties.ContainsKey(keyCode))
                {
                    Application.Current.Properties[keyCode] = CurrentTimeZone.Id;
                }
                else
                {
                    Application.Current.Properties.Add(keyCode, CurrentTimeZone.Id);
                }
            }
            else
            {
                //remove
                Application.Current.Properties.Remove(keyCode);
            }

            // The save is not awaited, so the preference may not be persisted yet when this
            // returns.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets the time zone key code key.
        /// </summary>
        private string GetTimeZoneKeyCodeKey()
        {
            return "AppTimeZoneManager.TimeZone";
        }


        #endregion

    }
}
