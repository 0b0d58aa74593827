// Stand-in for SQLiteNetExtensions' TextBlobAttribute: the property is not a column; it is kept as JSON in the named text property.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class TextBlobAttribute : IgnoreAttribute
    {
        public TextBlobAttribute(string textProperty)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; }

        // Copies each TextBlob property of element to (toText) or from its text property.
        internal static void Transfer(object element, bool toText)
        {
            foreach (var property in element.GetType().GetRuntimeProperties())
            {
                var blob = property.GetCustomAttributes<TextBlobAttribute>(true).FirstOrDefault();
                if (blob == null)
                {
                    continue;
                }
                var text = element.GetType().GetRuntimeProperty(blob.TextProperty);
                if (toText)
                {
                    var value = property.GetValue(element);
                    text.SetValue(element, value == null ? null : JsonConvert.SerializeObject(value));
                }
                else
                {
                    var json = (string)text.GetValue(element);
                    property.SetValue(element, json == null ? null : JsonConvert.DeserializeObject(json, property.PropertyType));
                }
            }
        }
    }
}
