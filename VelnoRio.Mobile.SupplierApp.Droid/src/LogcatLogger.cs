/*
 * Writes plain text to logcat at debug level and sends events to App Center Analytics. LogLogin
 * folds the method, the outcome and any optional attributes into one string dictionary before
 * sending it.
 */
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Android.Util;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
	internal class LogcatLogger : IDeviceLogger
	{
        public void Log(string text)
        {
            Android.Util.Log.Debug("MELLEREX", text);
        }

        public void LogLogin(string loginMethod, bool loginSucceeded, Dictionary<string, object> customAttributes = null)
		{
			var dict = new Dictionary<string, string>
			{
				{"Method", loginMethod},
				{"Success", loginSucceeded.ToString()}
			};

			if (customAttributes != null)
			{
				foreach (var kvp in customAttributes)
				{
					// Add throws on a key that is already present, including Method or Success,
					// and a null value throws on ToString.
					dict.Add(kvp.Key, kvp.Value.ToString());
				}
			}

			LogEvent("Log In", dict);
		}

		public void LogEvent(string eventName, Dictionary<string, string> dictionary)
		{
			Analytics.TrackEvent(eventName, dictionary);
		}
    }
}
