// Stand-in for Mono.Android's Android.Content: contexts, intents, broadcasts, preferences and the content resolver of the device stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App.Job;
using Android.Database;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public class Context : Java.Lang.Object
    {
        public const string JobSchedulerService = "jobscheduler";
        public const string ConnectivityService = "connectivity";

        public Context ApplicationContext => Android.App.Application.Context;

        public string PackageName => Phone.Package;

        public PM.PackageManager PackageManager => new PM.PackageManager();

        public ContentResolver ContentResolver => new ContentResolver();

        public Java.IO.File FilesDir => Phone.Dir("files");

        public Java.IO.File GetExternalFilesDir(string type) => Phone.Dir("external", type ?? "");

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Phone.Dir("shared_prefs").Path + "/" + name + ".json");

        /// <summary>
        /// Only the job scheduler and connectivity names give a service here; any other name gives
        /// null, where Android serves many more.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            JobSchedulerService => Phone.Jobs,
            ConnectivityService => new Android.Net.ConnectivityManager(),
            _ => null
        };

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Phone.Receivers)
            {
                Phone.Receivers.Add((receiver, filter));
            }
            // Always null here, as if no sticky broadcast matched; Android returns the current
            // sticky intent for the filter when there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Phone.Receivers)
            {
                Phone.Receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        public void SendBroadcast(Intent intent) => Phone.Broadcast(intent);

        // No activity on this device handles an app's intent: it is printed.
        public void StartActivity(Intent intent) => Phone.Notice("intent " + intent);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public string Type { get; set; }

        public Android.Net.Uri Data { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put("android.intent.extra.TITLE", title).Put("android.intent.extra.INTENT", target);

        Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public override string ToString() => string.Join(" ", new object[] { Action, Type, Data }.Where(p => p != null)
            .Concat(Extras.Select(e => $"{e.Key}=({e.Value})")));
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The context is ignored in this stub; Android's ComponentName takes the package name from
        /// it.
        /// </summary>
        public ComponentName(Context context, Java.Lang.Class cls)
        {
            Class = cls;
        }

        internal Java.Lang.Class Class { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    // One JSON file per preferences name; an editor's changes are written together on Commit.
    sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly List<Action<Dictionary<string, string>>> edits = new List<Action<Dictionary<string, string>>>();

        public SharedPreferences(string file)
        {
            this.file = file;
        }

        public string GetString(string key, string defValue) => Load().TryGetValue(key, out var value) ? value : defValue;

        public ISharedPreferencesEditor Edit() => new SharedPreferences(file);

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            edits.Add(d => d[key] = value);
            return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            edits.Add(d => d.Remove(key));
            return this;
        }

        public bool Commit()
        {
            lock (typeof(SharedPreferences))
            {
                var values = Load();
                edits.ForEach(e => e(values));
                File.WriteAllText(file, JsonSerializer.Serialize(values));
            }
            return true;
        }

        Dictionary<string, string> Load()
        {
            lock (typeof(SharedPreferences))
            {
                return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
        }
    }

    // Answers the media store's images (a gallery folder on the device) and opens document streams.
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// sortOrder is ignored, and any URI other than the external images one gives an empty
        /// cursor, where Android sorts the rows and asks the provider that the URI names.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var rows = Phone.GalleryRows();
            if (uri.ToString() != Android.Provider.MediaStore.Images.Media.ExternalContentUri.ToString())
            {
                rows.Clear();
            }
            // Selections of the form "column=?" only.
            if (selection != null)
            {
                var column = selection.Split('=')[0].Trim();
                rows = rows.Where(r => r[column] == selectionArgs[0]).ToList();
            }
            return new Cursor(projection, rows.Select(r => projection.Select(c => r.TryGetValue(c, out var v) ? v : null).ToArray()).ToList());
        }

        /// <summary>
        /// Only document URIs with an id of the form prefix:name open here, read from the gallery
        /// folder; Android opens any content URI its provider serves.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Phone.GalleryFile(Android.Provider.DocumentsContract.GetDocumentId(uri).Split(':')[1]));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// packageName and flags are ignored: the app's own manifest answers each call, where
        /// Android looks the package up and throws when it is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo
        {
            VersionName = Phone.ManifestAttribute("versionName"),
            VersionCode = int.Parse(Phone.ManifestAttribute("versionCode"))
        };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int GetColumnIndex(string columnName);

        bool MoveToFirst();

        string GetString(int columnIndex);
    }

    sealed class Cursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<string[]> rows;
        int position = -1;

        public Cursor(string[] columns, List<string[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public bool MoveToFirst() => (position = 0) < rows.Count;

        public string GetString(int columnIndex) => rows[position][columnIndex];
    }
}
