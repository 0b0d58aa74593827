// Stand-in for SQLiteNetExtensionsAsync's ReadOperations/WriteOperations: TextBlob-aware insert, read and delete by primary key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Only TextBlob properties are restored and recursive is ignored, so no relationship is
        /// loaded, unlike SQLiteNetExtensions.
        /// </summary>
        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection connection, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = connection.Table<T>();
            var elements = await (filter == null ? query : query.Where(filter)).ToListAsync();
            foreach (var element in elements)
            {
                TextBlobAttribute.Transfer(element, false);
            }
            return elements;
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// Children are never inserted here; only TextBlob properties are serialized before the
        /// plain insert.
        /// </summary>
        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection connection, IEnumerable elements, bool recursive = false)
        {
            var list = elements.Cast<object>().ToList();
            foreach (var element in list)
            {
                TextBlobAttribute.Transfer(element, true);
            }
            return connection.InsertAllAsync(list);
        }

        public static Task DeleteAllIdsAsync<T>(this SQLiteAsyncConnection connection, IEnumerable<object> primaryKeyValues)
        {
            var keys = primaryKeyValues.ToList();
            return connection.RunInTransactionAsync(c =>
            {
                foreach (var key in keys)
                {
                    c.Delete<T>(key);
                }
            });
        }
    }
}
