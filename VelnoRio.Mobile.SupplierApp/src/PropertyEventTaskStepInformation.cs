/*
 * Task step with a name, a sort order and a type id.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyEventTaskStepInformation
    {
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public int TaskStepTypeId { get; set; }
    }
}
