/*
 * Stores a property's consumption period as a SQLite row with descriptions in three languages,
 * which the second constructor copies from a PropertyConsumptionPeriodMeter. GetDescription then
 * picks the text that matches the current UI culture.
 */
using System;
using System.Linq;
using System.Globalization;

namespace VelnoRio.Mobile.SupplierApp 
{
    public class ConsumptionPeriod : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public Guid ConsumptionId { get; set; }

        public Guid PropertyId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string EnglishDescription { get; set; }

        public string DanishDescription { get; set; }

        public string GermanDescription { get; set; }

        public ConsumptionPeriod() { }

        public ConsumptionPeriod(Guid propertyId, Guid consumptionId, PropertyConsumptionPeriodMeter period)
        {
            PropertyId = propertyId;
            ConsumptionId = consumptionId;
            StartDate = period.StartDate;
            EndDate = period.EndDate;
            // Each language is found by a lower-cased substring test on the language name, and the
            // first match wins; with no match the description stays null.
            EnglishDescription = period.LanguageTexts.FirstOrDefault(x => x.Language.ToLower().Contains("eng"))?.Text;
            DanishDescription = period.LanguageTexts.FirstOrDefault(x => x.Language.ToLower().Contains("dan"))?.Text;
            GermanDescription = period.LanguageTexts.FirstOrDefault(x => x.Language.ToLower().Contains("ger"))?.Text;
        }

        public string GetDescription()
        {
            // Only "en", "da" and "de" choose a column, and any other culture, such as "fr", falls
            // back to English. A null Danish or German text is returned as null rather than
            // replaced.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "en":
                    return EnglishDescription;
                case "da":
                    return DanishDescription;
                case "de":
                    return GermanDescription;
            }

            return EnglishDescription;
        }

        public override string ToString()
        {
            // Tab-separated debug line; a null EndDate prints as an empty column.
            return LocalId + "\t" + PropertyId + "\t" + ConsumptionId + "\t" + StartDate + "\t" + EndDate;
        }
    }
}
