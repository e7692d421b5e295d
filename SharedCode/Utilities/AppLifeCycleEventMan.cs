using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedCode.Utilities
{
    /// <summary>
    /// If other aspects of the app such as the App class in the Xamarin Forms main PCL or the AppDelegate class have lifecycle events
    /// that need to be accessible to view models then this class provides an interface
    /// </summary>
    public class AppLifeCycleEventMan
    {
        //actions to call, keyed by the object that registered them
        static Dictionary<object, Action<object>> onSleepActions = new Dictionary<object, Action<object>>();
        /// <summary>
        /// Keys are held strongly, so registered objects stay alive until RemoveFromActions is
        /// called.
        /// </summary>
        static Dictionary<object, Action<object>> onResumeActions = new Dictionary<object, Action<object>>();

        /// <summary>
        /// On start of the application this is called with a set of tasks to be carried out on start up, for instance making a network call to update time zone information.
        /// By calling here instead of explicitly from code the app can evolve without worrying about object names of code changes. 
        /// </summary>
        public static void OnAppStartTasks(Action[] startUpTasks)
        {
            //we are not going to wait so run each task in the background
            foreach (Action task in startUpTasks)
            {
                // Tasks are fire-and-forget. Exceptions are not observed here, and there is no
                // ordering between tasks.
                Task.Run(task);
            }
        }

        /// <summary>
        /// Register  for notification on a sleep event
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <param name="action">Action.</param>
        public static void SetActionForOnSleep(Object obj, Action<Object> action)
        {
            // A null object or action is silently ignored. Registering again for the same object
            // replaces its earlier action.
            if (obj != null && action != null)
            {
                if (onSleepActions.ContainsKey(obj))
                {
                    onSleepActions[obj] = action;
                }
                else
                {
                    onSleepActions.Add(obj, action);
                }
            }
        }

        /// <summary>
        /// Register  for notification on an on resume event
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <param name="action">Action.</param>
        public static void SetActionForOnResume(Object obj, Action<Object> action)
        {
            if (obj != null && action != null)
            {
                if (onResumeActions.ContainsKey(obj))
                {
                    onResumeActions[obj] = action;
                }
                else
                {
                    onResumeActions.Add(obj, action);
                }
            }
        }

        public static void RemoveFromActions(Object obj)
        {
            // Passing null throws, because Dictionary.ContainsKey rejects null keys.
            if (onSleepActions.ContainsKey(obj))
            {
                onSleepActions.Remove(obj);
            }

            if (onResumeActions.ContainsKey(obj))
            {
                onResumeActions.Remove(obj);
            }
        }

        /// <summary>
        /// Call all actions registerd for sleep 
        /// </summary>
        public static void OnSleep()
        {
            // An action that registers or removes entries while this loop runs invalidates the
            // enumerator and throws.
            foreach (KeyValuePair<Object, Action<Object>> entry in onSleepActions)
            {
                entry.Value.Invoke(entry.Key);
            }
        }

        /// <summary>
        /// Call all actions registered for resume
        /// </summary>
        public static void OnResume()
        {
            foreach (KeyValuePair<Object, Action<Object>> entry in onResumeActions)
            {
                entry.Value.Invoke(entry.Key);
            }

        }

    }

}
