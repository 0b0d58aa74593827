/*
 * Supplies the current CultureInfo; the archived task page model takes one in its constructor.
 */
using System.Globalization;


namespace VelnoRio.Mobile.SupplierApp
{
    public interface ICultureProvider
    {
        CultureInfo GetCurrentCultureInfo();
    }

}
