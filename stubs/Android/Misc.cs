// Stand-in for Mono.Android's smaller namespaces (OS, Net, Provider, Util, Views, Runtime, Resource) on the device stand-in.
using Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Takes all text after the last slash, query and fragment included, and gives an empty
        /// string after a trailing slash; Android parses out the path segments instead.
        /// </summary>
        public string LastPathSegment => System.Uri.UnescapeDataString(text.Substring(text.LastIndexOf('/') + 1));

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }

    // Reports the device's connectivity switch (`network on|off`).
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        public NetworkInfo ActiveNetworkInfo => Phone.NetworkOn ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Phone.NetworkOn;
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        public static string GetDocumentId(Android.Net.Uri documentUri) => documentUri.LastPathSegment;

        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri) => uri.ToString().Contains("/document/");
    }

    public static class MediaStore
    {
        public static class MediaColumns
        {
            public const string Data = "_data";
        }

        public static class Images
        {
            public static class ImageColumns
            {
                public const string Id = "_id";
            }

            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? Phone.AndroidId : null;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Phone.Log($"D/{tag}: {msg}");
            // Android returns the number of bytes written; this stub always returns 0.
            return 0;
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}
