using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace SharedCode.Views.AppSkin
{
    /// <summary>
    /// App skin manager - Sets a singleton object that is persistant thoughout the life of the app.
    /// </summary>
    public class AppSkinMan
    {
        #region Public Properties
        /// <summary>
        /// Gets the shared instance of the app skin manager class. As this is a singleton it is
        /// the only means of accessing the underlying class & instance data.
        /// </summary>
        /// <value>The shared instance.</value>
        public static AppSkinMan SharedInstance
        {
            get
            {
                // The first access runs Nested's static initialiser, which creates the single
                // instance lazily. The runtime makes this happen only once.
                return Nested.sharedInstance;
            }
        }

        /// <summary>
        /// Gets or sets the current skin. Setting null or the same skin is ignored.
        /// </summary>
        /// <value>The current skin.</value>
        public IAppSkin CurrentSkin
        {
            get
            {
                return _currentSkin;
            }
            set
            {
                // Reassigning the current skin, or assigning null, sends no notifications.
                if (value != null && value != _currentSkin)
                {
                    _currentSkin = value;

                    NotifyDelegatesOfSkinChange();
                }
            }
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// The current skin.
        /// </summary>
        IAppSkin _currentSkin = new DefaultAppSkin();

        /// <summary>
        /// List of objects registered for skin change notifications.
        /// </summary>
        readonly HashSet<WeakReference> _registeredObjects = new HashSet<WeakReference>();
        #endregion
        #region Private Methods
        /// <summary>
        /// Returns a value indicating whether the delegate is already registered.
        /// </summary>
        /// <returns><c>true</c>, if object contains delegate, <c>false</c> otherwise.</returns>
        /// <param name="del">Delegate to look for.</param>
        private bool RegisteredObjectContainsDelegate(IAppSkinMan del)
        {
            bool retVal = false;

            //Find out if the object is already registered.
            foreach (WeakReference reg in _registeredObjects)
            {
                // The linear scan is what actually prevents duplicate registrations.
                if ((IAppSkinMan)reg.Target == del)
                {
                    retVal = true;
                    break;
                }
            }

            // It is a good idea to tidy up the list at this point.
            TidyRegisteredObjects();

            return retVal;
        }

        /// <summary>
        /// Tidy the list of weak references held in app skin manager.
        /// </summary>
        void TidyRegisteredObjects()
        {
            // Entries whose target has been collected are dropped. Only registration and removal
            // checks trigger this step.
            _registeredObjects.RemoveWhere(wr => wr.Target == null);
        }

        /// <summary>
        /// Notifies each registered object that the skin has changed.
        /// </summary>
        void NotifyDelegatesOfSkinChange()
        {
            // A registered view that changes its registration inside AppSkinDidChange would modify
            // the set during this loop, which throws.
            foreach (WeakReference reg in _registeredObjects)
            {
                // Entries can be dead between tidy-ups, so a null target is skipped.
                IAppSkinMan del = (IAppSkinMan)reg.Target;
                if (del != null)
                {
                    // Passes CurrentSkin rather than a captured value, so every view receives
                    // whichever skin is current at that moment.
                    del.AppSkinDidChange(CurrentSkin);
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Registers for app skin change notifications.
        /// </summary>
        /// <param name="del">Del.</param>
        public void RegisterForAppSkinChangeNotifications(IAppSkinMan del)
        {
            // Check whether the delegate has already been registered
            if (!RegisteredObjectContainsDelegate(del))
            {
                // If not it is registered.
                _registeredObjects.Add(new WeakReference(del));

                // Notifies it of the current skin.
                del.AppSkinDidChange(CurrentSkin);
            }
        }

        /// <summary>
        /// Removes the delegate from app skin change notifications.
        /// </summary>
        /// <param name="del">Del.</param>
        public void RemoveFromAppSkinChangeNotifications(IAppSkinMan del)
        {
            // Check whether the delegate has been registered.
            if (RegisteredObjectContainsDelegate(del))
            {
                // If so find & remove it from the registered set.
                WeakReference reg = null;
                foreach (WeakReference c in _registeredObjects)
                {
                    if (c.Target == del)
                    {
                        reg = c;
                        break;
                    }
                }

                // Called from a finalizer, the view's weak target is already null, so no entry
                // matches del. reg stays null, and removing null from the set changes nothing.
                _registeredObjects.Remove(reg);
            }
        }
        #endregion
        #region Nested Type Methods
        /// <summary>
        /// Nested class used to instantiate AppSkinManager as a singleton or thread safe type.
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to inform the C# compiler not to mark type as beforefieldinit.
            static Nested() { }

            /// <summary>
            /// The shared instance is created once by the static initialisation of this class.
            /// As this is marked as readonly, any access to the shared instance after creation 
            /// should be treated as thread safe.
            /// </summary>
            internal static readonly AppSkinMan sharedInstance = new AppSkinMan();
        }
        #endregion
    }
}
