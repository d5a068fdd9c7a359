// Stand-in for SQLiteNetExtensions (not served): [TextBlob] properties are ignored by sqlite-net and written to and
// read from their named string property as JSON by the ...WithChildrenAsync calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class TextBlobAttribute : IgnoreAttribute
    {
        public TextBlobAttribute(string textProperty) { TextProperty = textProperty; }

        public string TextProperty { get; }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    /// <summary>
    /// These calls read and write only [TextBlob] properties; in SQLiteNetExtensions the
    /// ...WithChildrenAsync calls also handle OneToMany, ManyToOne and other relationship
    /// properties, and take filter and recursive arguments that this stub lacks.
    /// </summary>
    public static class ReadOperations
    {
        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection connection) where T : new()
        {
            var items = await connection.Table<T>().ToListAsync();
            foreach (var item in items)
                foreach (var (property, text) in Blobs(typeof(T)))
                {
                    var json = (string)text.GetValue(item);
                    property.SetValue(item, json == null ? null : JsonConvert.DeserializeObject(json, property.PropertyType));
                }
            return items;
        }

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection connection, object element)
        {
            WriteBlobs(element);
            return connection.UpdateAsync(element);
        }

        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection connection, object element)
        {
            WriteBlobs(element);
            return connection.InsertAsync(element);
        }

        static void WriteBlobs(object element)
        {
            foreach (var (property, text) in Blobs(element.GetType()))
            {
                var value = property.GetValue(element);
                text.SetValue(element, value == null ? null : JsonConvert.SerializeObject(value));
            }
        }

        static IEnumerable<(PropertyInfo property, PropertyInfo text)> Blobs(Type type)
            => type.GetProperties()
                   .Select(p => (p, attribute: p.GetCustomAttribute<TextBlobAttribute>()))
                   .Where(x => x.attribute != null)
                   .Select(x => (x.p, type.GetProperty(x.attribute.TextProperty)));
    }
}
