/*
 * Supplies the Android ICrashReporting implementation, which accepts a comment to log and an
 * exception to report.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    public class CrashReporting : ICrashReporting
    {
        public void Log(string comment)
        {
            
        }

        public void Report(Exception e)
        {
            
        }
    }
}
