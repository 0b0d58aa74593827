using System;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// The server could not be reached (503, name resolution, timeout).
    /// </summary>
    public class OfflineException : Exception
    {
        public OfflineException()
        {
        }

        public OfflineException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
