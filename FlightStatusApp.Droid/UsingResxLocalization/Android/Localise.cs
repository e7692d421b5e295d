using System;
using System.Globalization;
using UsingResxLocalization.Android;
using SharedCode.UsingResxLocalization;
using FlightStatusApp.Droid.Model.Localise;

[assembly: Xamarin.Forms.Dependency(typeof(UsingResxLocalization.Android.Localise))]
namespace UsingResxLocalization.Android
{
	/// <summary>
	/// Android implementation of ILocalise. It turns the device's Java locale into a .NET
	/// CultureInfo and applies a chosen culture to the current thread.
	/// </summary>
	public class Localise : ILocalise
	{
		#region ILocalise implementation

		/// <summary>
		/// Only the calling thread's CurrentCulture and CurrentUICulture change; other threads keep
		/// their own cultures.
		/// </summary>
		public void SetLocale(CultureInfo ci)
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = ci;
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			SetUICulture (ci);
		}

		public void SetUICulture(CultureInfo ci)
		{
			Culture.SetUICulture (ci);
		}

		public CultureInfo GetCurrentCultureInfo ()
		{
			const string defaultLang = "en";
			string netLanguage = defaultLang;

            var activityLocale = Java.Util.Locale.Default;

            // Java writes locales with underscores, e.g. "en_US", so they become "en-US" before
            // any .NET lookup.
            netLanguage = AndroidToDotnetLanguage (activityLocale.ToString ().Replace ("_", "-"));
		
			CultureInfo ci = null;

            try
			{
				ci = new CultureInfo(netLanguage);
			}
			catch (CultureNotFoundException)
			{
				// Iff .NET does not recognize the Android language/locale because it's
				// a special type of script (e.g. zh-Hans-CN), try to let .NET create it
				// based on the "language part" of it (i.e. with zh-Hans-CN fallback to just zh)
				try
				{
					string dotnetFallbackLanguage = ToDotnetFallbackLanguage (new PlatformCulture (netLanguage));

					ci = new CultureInfo(dotnetFallbackLanguage);
				}
				catch (CultureNotFoundException)
				{
					ci = new CultureInfo(defaultLang);
				}
			}
			return ci;
		}

		//
		// Language-related methods (modeled on Xamarin's example):
		// https://github.com/xamarin/monodroid-samples/blob/master/ApplicationFundamentals/SpecificCultureResources/SpecificCultureResources/SpecificCultureResources.Android/LocalizeImplementation.cs
		//
		#endregion

		// Android languages: http://developer.android.com/reference/java/util/Locale.html#getLanguage%28%29
		// Dotnet languages: http://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx
		private string AndroidToDotnetLanguage (string androidLanguage)
		{
			var netLanguage = androidLanguage;

			// Only exact full tags are remapped, e.g. "ms-MY" becomes "ms". Any other tag passes
			// through unchanged.
			switch (androidLanguage)
			{
				case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
				case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
				case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
					netLanguage = "ms"; // closest supported
					break;
				// Java reports Indonesian with the language code "in".
				case "in-ID":  // "Indonesian (Indonesia)" has different code in .NET 
					netLanguage = "id-ID"; // correct code for .NET
					break;
				case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
					netLanguage = "de-CH"; // closest supported
					break;
			}
			return netLanguage;
		}

		/// <summary>
		/// .NET Languages: http://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx
		// .NET Language,Locale https://msdn.microsoft.com/en-us/library/ee825488%28v=cs.20%29.aspx#Englis
		// Android Languages: https://developer.android.com/reference/java/util/Locale.html#getLanguage--
		// Android Locales: https://developer.android.com/reference/android/content/res/Configuration.html#locale
		/// </summary>
		private string ToDotnetFallbackLanguage (PlatformCulture platCulture)
		{
			// Only "gsw" is remapped. Every other LanguageCode value is returned as it is.
			var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);

			switch (platCulture.LanguageCode)
			{
				case "gsw":
					netLanguage = "de-CH";
					break;
			}
			return netLanguage;
		}
	}
}
