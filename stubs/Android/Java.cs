// Stand-in for Mono.Android's Java bindings: the few java.* types the app touches.
using System.Globalization;

namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public sealed class Class : Object
    {
        internal System.Type Type { get; private set; }

        public static Class FromType(System.Type type) => new Class { Type = type };
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Relative paths stay relative here, unlike Java, which resolves them.
        /// </summary>
        public string AbsolutePath => Path;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        static Locale current;

        /// <summary>
        /// Keeps the case as given, unlike Java, which lowercases the language and uppercases the
        /// country.
        /// </summary>
        public Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; }

        public string Country { get; }

        // Like Android, .NET's culture follows the device locale.
        public static Locale Default
        {
            get => current;
            set
            {
                current = value;
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(value.ToLanguageTag());
            }
        }

        public string ToLanguageTag() => $"{Language}-{Country}";

        public override string ToString() => $"{Language}_{Country}";
    }
}
