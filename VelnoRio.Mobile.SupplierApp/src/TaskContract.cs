/*
 * Empty class with no members; instances carry no data.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskContract { }
}
