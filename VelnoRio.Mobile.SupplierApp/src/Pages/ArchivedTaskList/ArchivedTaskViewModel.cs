/*
 * An empty internal class with only a parameterless constructor and no members.
 */
namespace VelnoRio.Mobile.SupplierApp.Pages.ArchivedTaskList
{
    internal class ArchivedTaskViewModel
    {
        public ArchivedTaskViewModel()
        {
        }
    }
}
