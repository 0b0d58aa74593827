using System;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Platform agnostic crash reporting support
    /// </summary>
    public interface ICrashReporting
    {
        /// <summary>
        /// Adds a text entry to the crash report record.
        /// </summary>
        void Log(string comment);
        void Report(Exception e);
    }
}
