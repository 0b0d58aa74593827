/*
 * Collects named values for a page model's Init; AddObject returns the bundle so calls can be
 * chained.
 */
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Named values handed to a page model's Init.
    /// </summary>
    public class PageBundle
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public PageBundle AddObject(string key, object value)
        {
            // A repeated key overwrites the earlier value.
            objects[key] = value;
            return this;
        }

        /// <summary>
        /// A missing key gives null, and so does a stored null.
        /// </summary>
        public object GetObject(string key) => objects.TryGetValue(key, out var value) ? value : null;
    }
}
