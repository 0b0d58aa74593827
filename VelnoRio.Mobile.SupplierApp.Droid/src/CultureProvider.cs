using System.Globalization;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// The device locale, e.g. Java's "de_DE", as a .NET culture.
    /// </summary>
    public class CultureProvider : ICultureProvider
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return new CultureInfo(Java.Util.Locale.Default.ToLanguageTag());
        }
    }
}
