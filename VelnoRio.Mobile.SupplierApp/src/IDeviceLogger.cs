/*
 * Logs login attempts with their outcome and optional custom attributes, named events with string
 * data, and free text.
 */
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IDeviceLogger
    {
        void LogLogin(string loginMethod, bool loginSucceeded, Dictionary<string, object> customAttributes = null);
        void LogEvent(string eventName, Dictionary<string, string> dictionary);

        void Log(string text);
    }
}
