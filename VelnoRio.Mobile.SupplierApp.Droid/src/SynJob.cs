/*
 * Android job service that raises the sync event off the main thread and reports completion to the
 * scheduler.
 */
using Android.App.Job;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class SynJob : JobService
    {
        /// <summary>
        /// Returning true tells the scheduler that work continues after this method returns, and
        /// JobFinished with needsReschedule false ends the run. The registered IRequestSync must be
        /// a RequestSync, or the cast yields null and Sync throws.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParams)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                (DependencyService.Get<IRequestSync>() as RequestSync).Sync();
                JobFinished(jobParams, needsReschedule: false);
            });

            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            // Returning false means a stopped run is not retried before its next period.
            return false;
        }
    }

}
