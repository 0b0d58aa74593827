using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Chooses the task step row by the kind of step: checkbox, meter reading or header.
    /// </summary>
    public class TaskStepTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }

        public DataTemplate CheckboxTemplate { get; set; }

        public DataTemplate MeterReadingTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
            item is CheckboxTaskStepViewModel ? CheckboxTemplate : item is ConsumptionMeterReadingTaskStepViewModel ? MeterReadingTemplate : HeaderTemplate;
    }
}
