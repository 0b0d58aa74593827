// Stand-in for Mono.Android's Android.App: activities, the application context, the activity manager and the job scheduler of the device stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public bool MainLauncher { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public enum Importance
    {
        Foreground = 100,
        Visible = 200,
        Service = 300,
        Cached = 400
    }

    public class Application : Context
    {
        public static Context Context => Phone.Application;
    }

    public class Activity : Context
    {
        readonly View content = new View();

        internal bool Resumed { get; private set; }

        internal bool ProgressVisible { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Finish here runs OnPause at once and never OnStop or OnDestroy; on Android the system
        /// runs the rest of the lifecycle after the call returns.
        /// </summary>
        public void Finish()
        {
            OnPause();
            Resumed = false;
            Phone.Notice("activity finished");
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartForResult(this, intent, requestCode);

        public View FindViewById(int id) => id == Android.Resource.Id.Content ? content : null;

        public void SetProgressBarIndeterminateVisibility(bool visible) => ProgressVisible = visible;

        // The lifecycle as the device runs it.
        internal void Launch()
        {
            // The saved state is always null here, so OnCreate never sees a restored bundle,
            // unlike Android after an activity is recreated.
            OnCreate(null);
            OnStart();
            OnResume();
            Resumed = true;
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }

        public static void GetMyMemoryState(RunningAppProcessInfo outState) =>
            outState.Importance = Phone.Activity?.Resumed == true ? Importance.Foreground : Importance.Cached;
    }
}

namespace Android.App.Job
{
    public enum NetworkType
    {
        None,
        Any,
        Unmetered
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; }
    }

    public abstract class JobService : Context
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>
        /// Empty in this stub: Android's JobFinished tells the system the job is done and
        /// reschedules it when needsReschedule is true.
        /// </summary>
        public void JobFinished(JobParameters @params, bool needsReschedule)
        {
        }
    }

    public class JobInfo : Java.Lang.Object
    {
        internal int Id { get; private set; }

        internal ComponentName Service { get; private set; }

        internal bool Persisted { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo job = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                job.Id = jobId;
                job.Service = jobService;
            }

            public Builder SetPersisted(bool isPersisted)
            {
                job.Persisted = isPersisted;
                return this;
            }

            /// <summary>
            /// This setter and the next two ignore their argument in this stub, so no network,
            /// period or idle constraint is kept, unlike Android's builder.
            /// </summary>
            public Builder SetRequiredNetworkType(NetworkType networkType) => this;

            public Builder SetPeriodic(long intervalMillis) => this;

            public Builder SetRequiresDeviceIdle(bool requiresDeviceIdle) => this;

            public JobInfo Build() => job;
        }
    }

    // Holds the scheduled jobs; the device runs them when told to (`job`).
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;

        internal readonly Dictionary<int, JobInfo> Scheduled = new Dictionary<int, JobInfo>();

        public int Schedule(JobInfo job)
        {
            var service = job.Service.Class.Type;
            if (service.GetCustomAttributes(typeof(ServiceAttribute), false).Cast<ServiceAttribute>().FirstOrDefault()?.Permission != "android.permission.BIND_JOB_SERVICE")
            {
                throw new ArgumentException($"Scheduled service {service.Name} does not require android.permission.BIND_JOB_SERVICE permission");
            }
            if (job.Persisted && !Phone.Permissions.Contains("android.permission.RECEIVE_BOOT_COMPLETED"))
            {
                throw new ArgumentException("Error: requested job be persisted without holding RECEIVE_BOOT_COMPLETED permission.");
            }
            Scheduled[job.Id] = job;
            return ResultSuccess;
        }

        internal void RunAll()
        {
            foreach (var job in Scheduled.Values.ToList())
            {
                Phone.Notice($"job {job.Id} started: {job.Service.Class.Type.Name}");
                ((JobService)Activator.CreateInstance(job.Service.Class.Type)).OnStartJob(new JobParameters(job.Id));
            }
        }
    }
}
