// Stand-in for an Android device: its data folder, main thread and system state, and what a user does outside the app
// (picking a picture, switching the network, a push message arriving, the job scheduler running its jobs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Support.Design.Widget;

namespace Android.StandIn
{
    public static class Phone
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly List<string> notices = new List<string>();
        static XElement manifest;
        static (Activity Activity, int RequestCode, Intent Intent)? pending;
        static int httpInFlight;

        static Phone()
        {
            // Counts the app's HTTP requests in flight, so the screen waits for them; with the network off they go nowhere.
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                {
                    l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                        {
                            Interlocked.Increment(ref httpInFlight);
                            if (!NetworkOn && e.Value.GetType().GetProperty("Request")?.GetValue(e.Value) is HttpRequestMessage request)
                            {
                                request.RequestUri = new Uri("http://127.0.0.1:9" + request.RequestUri.PathAndQuery);
                            }
                        }
                        if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        {
                            Interlocked.Decrement(ref httpInFlight);
                        }
                    }), (name, a, b) => true);
                }
            }));
        }

        public static string DataFolder { get; private set; }

        internal static MainLoop Main { get; } = new MainLoop();

        internal static Context Application { get; private set; }

        internal static Activity Activity { get; private set; }

        internal static JobScheduler Jobs { get; private set; }

        // Receivers belong to the app's process, which outlives a re-boot in tests (as Forms' static state does).
        internal static List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter)>();

        internal static bool NetworkOn { get; private set; }

        internal static HashSet<string> Permissions { get; private set; }

        internal static string Package => manifest?.Attribute("package")?.Value;

        internal static Snackbar Snack { get; set; }

        internal static string AndroidId
        {
            get
            {
                var file = Path.Combine(DataFolder, "android_id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return File.ReadAllText(file);
            }
        }

        internal static bool WaitingForUser => pending != null || Screen.Dialogs.Count > 0;

        internal static Intent PendingIntent => pending?.Intent;

        // A fresh device state on the given data folder (created if missing).
        public static void Boot(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            Application = new Android.App.Application();
            Activity = null;
            Jobs = new JobScheduler();
            NetworkOn = true;
            Permissions = new HashSet<string>();
            manifest = null;
            Snack = null;
            pending = null;
            TakeNotices();
            // Every boot sets the locale back to en-US, and the .NET culture with it, whatever the
            // host machine's culture; a real device keeps its locale across boots.
            Java.Util.Locale.Default = new Java.Util.Locale("en", "US");
        }

        // Installs the app (its manifest beside the assembly) and starts its MainLauncher activity; returns the first screen.
        public static string Launch(Assembly app)
        {
            manifest = XElement.Load(Path.Combine(Path.GetDirectoryName(app.Location), "AndroidManifest.xml"));
            // Every permission the manifest declares counts as granted at once, with none of the
            // runtime prompts Android shows for dangerous permissions.
            Permissions = manifest.Elements("uses-permission").Select(p => (string)p.Attribute(android + "name")).ToHashSet();
            // Exactly one activity may be marked MainLauncher: Single throws on none or several,
            // though Android allows several launcher activities.
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Main.Invoke(() =>
            {
                Activity = (Activity)Activator.CreateInstance(type);
                Activity.Launch();
            });
            return Screen.Run("");
        }

        internal static string ManifestAttribute(string name) => (string)manifest.Attribute(android + name);

        internal static Java.IO.File Dir(params string[] parts)
        {
            var path = Path.Combine(new[] { DataFolder }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static void Log(string line)
        {
            lock (notices)
            {
                File.AppendAllText(Path.Combine(DataFolder, "logcat.txt"), line + "\n");
            }
        }

        // Printed once with the next screen.
        internal static void Notice(string text)
        {
            lock (notices)
            {
                notices.Add(text);
            }
        }

        internal static List<string> TakeNotices()
        {
            lock (notices)
            {
                var taken = notices.ToList();
                notices.Clear();
                return taken;
            }
        }

        internal static void Broadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Receivers)
            {
                // Receivers match on the action alone; Android's intent filters also check
                // categories and data.
                targets = Receivers.Where(r => r.Filter.Action == intent.Action).Select(r => r.Receiver).ToList();
            }
            // Android drops a broadcast that no receiver takes; here it is reported as a notice
            // instead.
            if (targets.Count == 0)
            {
                Notice("broadcast " + intent);
            }
            targets.ForEach(r => Main.Post(() => r.OnReceive(Application, intent)));
        }

        internal static void SetNetwork(bool on)
        {
            NetworkOn = on;
            Broadcast(new Intent(Android.Net.ConnectivityManager.ConnectivityAction));
        }

        // Push messages reach the app as a broadcast "<package>.PUSH_RECEIVED".
        internal static void Push() => Broadcast(new Intent(Package + ".PUSH_RECEIVED"));

        internal static void StartForResult(Activity activity, Intent intent, int requestCode) => pending = (activity, requestCode, intent);

        // Answers the pending picker: FILE goes into the gallery and comes back as a media document; no file cancels.
        internal static string Pick(string file)
        {
            if (pending == null)
            {
                return "nothing is waiting for a picture";
            }
            var (activity, requestCode, _) = pending.Value;
            pending = null;
            if (string.IsNullOrEmpty(file))
            {
                activity.DeliverResult(requestCode, Result.Canceled, null);
                return null;
            }
            var id = (GalleryRows().Count + 1).ToString();
            var picture = Path.Combine(Dir("gallery").Path, id + "-" + Path.GetFileName(file));
            File.Copy(Path.GetFullPath(file), picture, true);
            File.AppendAllText(MediaIndex, $"{id}\t{picture}\n");
            activity.DeliverResult(requestCode, Result.Ok, new Intent { Data = Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/image%3A" + id) });
            return null;
        }

        // The media store: pictures added to the gallery, one "id<TAB>path" a line.
        static string MediaIndex => Path.Combine(DataFolder, "media.txt");

        internal static List<Dictionary<string, string>> GalleryRows() => (File.Exists(MediaIndex) ? File.ReadAllLines(MediaIndex) : new string[0])
            .Select(line => line.Split('\t')).Select(p => new Dictionary<string, string> { ["_id"] = p[0], ["_data"] = p[1] }).ToList();

        internal static string GalleryFile(string id) => GalleryRows().Single(r => r["_id"] == id)["_data"];

        // Idle: nothing run on the main thread, no thread-pool work and no HTTP request for 300 ms, and no async
        // main-thread operation left unless the app waits for the user (an alert or the picker).
        internal static void WaitIdle()
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            var last = (-1L, -1L);
            while (clock.Elapsed - quietSince < TimeSpan.FromMilliseconds(300))
            {
                Thread.Sleep(20);
                var now = (ThreadPool.CompletedWorkItemCount, Main.Runs);
                if (now != last || Main.Busy || httpInFlight > 0 || (Main.Operations > 0 && !WaitingForUser))
                {
                    last = now;
                    quietSince = clock.Elapsed;
                }
                if (clock.Elapsed > TimeSpan.FromSeconds(30))
                {
                    Notice("(still busy after 30 s)");
                    return;
                }
            }
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;

            public Observer(Action<T> next)
            {
                this.next = next;
            }

            public void OnNext(T value) => next(value);

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }

    // The device's main (UI) thread: one thread running posted work, installed as its SynchronizationContext.
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(Action Work, bool Counts)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        int waiting;
        int operations;
        long runs;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMain => Thread.CurrentThread == thread;

        public bool Busy => waiting > 0;

        public int Operations => operations;

        public long Runs => Interlocked.Read(ref runs);

        /// <summary>
        /// The base class queues the callback to the thread pool; here it goes to the main thread
        /// and counts toward Busy until it has run.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <summary>
        /// Unlike the base class, which runs the callback on the calling thread, this runs it on
        /// the main thread and waits, rethrowing any exception there.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>
        /// The base class does nothing here; the count keeps WaitIdle waiting while an async
        /// main-thread operation is open.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>
        /// Returns this loop itself, where the base class makes a new plain context, so copies
        /// still post to the main thread.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        // Quiet work (animation ticks) does not keep the screen from being printed.
        public void Post(Action work, bool quiet = false)
        {
            if (!quiet)
            {
                Interlocked.Increment(ref waiting);
            }
            queue.Add((work, !quiet));
        }

        public void Invoke(Action work) => Invoke(() =>
        {
            work();
            return 0;
        });

        public T Invoke<T>(Func<T> work)
        {
            if (IsMain)
            {
                return work();
            }
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (work, counts) in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // Android would end the app here; the stand-in reports it and goes on.
                    Phone.Notice("crash: " + e.GetType().Name + ": " + e.Message);
                    Phone.Log(e.ToString());
                    Console.Error.WriteLine(e);
                }
                if (counts)
                {
                    Interlocked.Increment(ref runs);
                    Interlocked.Decrement(ref waiting);
                }
            }
        }
    }
}
