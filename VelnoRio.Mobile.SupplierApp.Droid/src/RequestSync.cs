/*
 * Relays a sync request as the PerformSync event; SynJob calls Sync on a background thread, and
 * the handlers then run on that thread.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    public class RequestSync : IRequestSync
    {
        public event EventHandler PerformSync;

        internal void Sync()
        {
            PerformSync?.Invoke(this, EventArgs.Empty);
        }
    }
}
