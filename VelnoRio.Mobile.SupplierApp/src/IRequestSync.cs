/*
 * Exposes a single PerformSync event that uses plain EventHandler arguments.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IRequestSync
    {
        event EventHandler PerformSync;
    }
}
