using System.IO;
using SQLite;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// The database file lives in the app's private files dir.
    /// </summary>
    public class AndroidSQLite : ISQLite
    {
        public SQLiteAsyncConnection GetConnection()
        {
            return new SQLiteAsyncConnection(Path.Combine(Android.App.Application.Context.FilesDir.Path, "VelnoRio.db3"));
        }
    }
}
