/*
 * Batch wrapper holding an array of single task status updates.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class UpdateTasksStatusRequest
    {
        public UpdateTaskStatusRequest[] Tasks { get; set; }
    }
}
