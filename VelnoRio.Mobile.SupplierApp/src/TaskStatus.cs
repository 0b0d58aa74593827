/*
 * Task states, implicitly numbered from Unassigned as 0 to Rejected as 6.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public enum TaskStatus
    {
        Unassigned,
        Assigned,
        Committed,
        Accepted,
        InProgress,
        Done,
        Rejected
    }
}
