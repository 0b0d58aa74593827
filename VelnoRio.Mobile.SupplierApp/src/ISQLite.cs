/*
 * Supplies a SQLiteAsyncConnection from the sqlite-net library for database access.
 */
using SQLite;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface ISQLite
    {
        SQLiteAsyncConnection GetConnection();
    }
}
