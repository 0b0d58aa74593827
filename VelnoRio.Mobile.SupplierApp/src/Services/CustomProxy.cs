using System;
using System.Net;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// A proxy that sends every request directly.
    /// </summary>
    public class CustomProxy : IWebProxy
    {
        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => destination;

        public bool IsBypassed(Uri host) => true;
    }
}
