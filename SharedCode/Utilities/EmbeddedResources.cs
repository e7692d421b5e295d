using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace SharedCode.Utilities
{
    /// <summary>
    /// Utility to get images embedded in the app bundle (anywhere in the app)
    /// </summary>
    public class EmbeddedResources
    {
        //cache all resources
        static List<String> AllResources;

        public static String PathForResourceName(String resourceName)
        {
            if (AllResources == null)
            {
                // Names are cached on first use. Only this assembly's resources are searched.
                AllResources = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());
            }

            //find match
            return AllResources.Where(s => s.Contains(resourceName)).FirstOrDefault();
        }

        public static ImageSource ImageSourceForResourceName(String resourceName)
        {
            string resourcePath = PathForResourceName(resourceName);

            if (!String.IsNullOrWhiteSpace(resourcePath))
            {
                //found path
                return ImageSource.FromResource(resourcePath);
            }

            return null;
        }

    }
}
