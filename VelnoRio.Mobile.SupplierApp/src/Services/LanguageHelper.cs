/*
 * Orders the server's language ids so that the device language comes first and English second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Maps the device language to the server's language ids: the device language first, then
    /// English, then the others.
    /// </summary>
    public class LanguageHelper
    {
        /// <summary>
        /// Keyed by two-letter ISO language code.
        /// </summary>
        private static readonly Dictionary<string, Guid> LanguageIds = new Dictionary<string, Guid>
        {
            { "en", new Guid("6f1d0c1e-2b7a-4c3e-9f10-000000000001") },
            { "de", new Guid("6f1d0c1e-2b7a-4c3e-9f10-000000000002") },
            { "da", new Guid("6f1d0c1e-2b7a-4c3e-9f10-000000000003") }
        };

        private readonly ICultureProvider cultureProvider;

        public LanguageHelper(ICultureProvider cultureProvider)
        {
            this.cultureProvider = cultureProvider;
        }

        public IEnumerable<Guid> GetPreferredLanguageGuids()
        {
            var language = cultureProvider.GetCurrentCultureInfo().TwoLetterISOLanguageName;
            // Ranks the device language 0, English 1 and the rest 2. For example, a Danish device
            // gives da, en, de, and a French one gives en, then de and da.
            return LanguageIds.OrderBy(l => l.Key == language ? 0 : l.Key == "en" ? 1 : 2).Select(l => l.Value);
        }
    }
}
