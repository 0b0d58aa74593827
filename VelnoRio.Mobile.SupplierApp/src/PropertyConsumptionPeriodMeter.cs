/*
 * Meter period with a start date, an optional end date and language texts.
 */
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyConsumptionPeriodMeter
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public List<LanguageText> LanguageTexts { get; set; }
    }
}
