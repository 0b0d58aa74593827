/*
 * Reports whether a network is available and exposes a change event that carries a boolean.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface INetworkStatus
    {
        event EventHandler<EventArgs<bool>> NetworkStatusChanged;
        bool IsNetworkAvailable();
    }
}
