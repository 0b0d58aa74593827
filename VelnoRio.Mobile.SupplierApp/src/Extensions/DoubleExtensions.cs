/*
 * Clamps a double between min and max; for example 5 with range 0 to 3 gives 3.
 */
using System;
namespace VelnoRio.Mobile.SupplierApp.Extensions
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
