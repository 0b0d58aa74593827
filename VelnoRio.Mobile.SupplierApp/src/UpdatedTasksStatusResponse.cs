/*
 * Batch reply listing the result for each updated task.
 */
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class UpdatedTasksStatusResponse
    {
        public List<UpdateTaskStatusResponse> UpdatedTasks { get; set; }
    }
}
