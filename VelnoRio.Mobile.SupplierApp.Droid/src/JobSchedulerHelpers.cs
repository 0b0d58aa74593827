/*
 * Adds a Context extension that starts a JobInfo builder for job service type T, resolving T to
 * its Java class and component name under the given job id.
 */
using Android.App.Job;
using Android.Content;
using Java.Lang;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    public static class JobSchedulerHelpers
    {
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId) where T : JobService
        {
            Class serviceComponent = Class.FromType(typeof(T));
            var serviceName = new ComponentName(context, serviceComponent);

            return new JobInfo.Builder(jobId, serviceName);
        }
    }
}
