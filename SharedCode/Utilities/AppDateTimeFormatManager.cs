using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SharedCode.Utilities
{
    /// <summary>
    /// A singleton for managing the application wide time format. By changing the time format Is24HourClock then any interested option may be informed. 
    /// </summary>
    public class AppDateTimeFormatManager
    {
        //format for time
        private bool _is24HourClock;
        public bool Is24HourClock
        {
            get
            {
                return _is24HourClock;
            }
            set
            {
                // Listeners are notified and the value is saved only on an actual change.
                // Assigning the same value is a no-op.
                if (value != _is24HourClock)
                {
                    _is24HourClock = value;
                    NotifyDelegatesTimeFormatChange();
                    SaveCurrentTimeFormat();
                }
            }
        }

        /// <summary>
        /// A set of weak references to registered delegates. 
        /// To add, remove and test if an delegate exists, use RegisterForDateTimeFormatChangeNotifications, RemoveFromDateTimeFormatChangeNotifications and RegisteredObjectContainsDelegate. 
        /// </summary>
        private HashSet<WeakReference> _registeredObjects = new HashSet<WeakReference>();

        /// <summary>
        /// Returns the shared instance of AppDateTimeFormatManager.
        /// </summary>
        /// <value>The shared instance.</value>
        public static AppDateTimeFormatManager SharedInstance
        {
            get { return Nested.sharedInstance; }
        }

        class Nested
        {
            //singleton
            internal static readonly AppDateTimeFormatManager sharedInstance = new AppDateTimeFormatManager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedCode.Utilities.AppDateTimeFormatManager"/> class and loads the saved time format. 
        /// </summary>
        public AppDateTimeFormatManager()
        {
            // Runs during singleton creation, so Application.Current must already exist before
            // SharedInstance is first used.
            SetCurrentTimeFormat();
        }

        /// <summary>
        /// Tests if the delegate already exists
        /// </summary>
        /// <param name="del">Del.</param>
        private bool RegisteredObjectContainsDelegate(IAppDateTimeFormatManager del)
        {
            // Matching is by reference against each weak target. Dead references are pruned after
            // every lookup.
            foreach (WeakReference gwr in _registeredObjects)
            {
                if ((IAppDateTimeFormatManager)gwr.Target == del)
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

        /// <summary>
        /// Register an object for time format changes. 
        /// </summary>
        /// <param name="del">Del.</param>
        public void RegisterForDateTimeFormatChangeNotifications(IAppDateTimeFormatManager del)
        {
            if (!RegisteredObjectContainsDelegate(del))
            {
                WeakReference weakDel = new WeakReference(del);
                _registeredObjects.Add(weakDel);
                // A new listener is immediately told the current format, so it does not have to
                // wait for a change.
                del.AppTimeFormatDidChange(Is24HourClock);
            }
        }

        /// <summary>
        /// Remove an objct from time format change notifications.
        /// </summary>
        /// <param name="del">Del.</param>
        public void RemoveFromDateTimeFormatChangeNotifications(IAppDateTimeFormatManager del)
        {
            // Each lookup prunes dead entries, so weakRefToRemove is only null if the target dies
            // between the two scans.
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
        /// Notifies every registered object of the new time format.
        /// </summary>
        private void NotifyDelegatesTimeFormatChange()
        {
            // Only weak references are held, so listeners must be kept alive elsewhere. Collected
            // ones are skipped here.
            foreach (WeakReference weakDel in _registeredObjects)
            {
                IAppDateTimeFormatManager del = (IAppDateTimeFormatManager)weakDel.Target;

                if (del != null)
                {
                    del.AppTimeFormatDidChange(Is24HourClock);
                }
            }
        }

        /// <summary>
        /// Sets the current time format based on preferences. 
        /// </summary>
        public void SetCurrentTimeFormat()
        {
            string keyCode = GetTimeFormatKeyCodeKey();

            if (Application.Current.Properties.ContainsKey(keyCode))
            {
                // Assigning through the property runs its setter, but at construction no listener
                // exists yet. A stored true also triggers a redundant save.
                Is24HourClock = (bool)Application.Current.Properties[keyCode];
            }
        }

        /// <summary>
        /// Saves the current time format as a preference.
        /// </summary>
        private void SaveCurrentTimeFormat()
        {
            string keyCode = GetTimeFormatKeyCodeKey();

            if (Application.Current.Properties.ContainsKey(keyCode))
            {
                Application.Current.Properties[keyCode] = Is24HourClock;
            }
            else
            {
                Application.Current.Properties.Add(keyCode, Is24HourClock);
            }

            // The save is not awaited, so the preference may not be persisted yet when this
            // returns.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets the time format key code key.
        /// </summary>
        private string GetTimeFormatKeyCodeKey()
        {
            return "AppDateTimeFormatManager.TimeFormat";
        }
    }
}
