// Part of the stand-in Android device: resolves the app's generated Resource ids to names, and reads strings,
// colours and arrays from src/Resources/values* (copied to the output), preferring the locale's values-<lang> folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Host
{
    public sealed class ResourceTable
    {
        readonly Dictionary<int, (string type, string name)> byId = new Dictionary<int, (string, string)>();
        readonly Dictionary<(string type, string name), int> byName = new Dictionary<(string, string), int>();
        readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public ResourceTable(Assembly app)
        {
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            foreach (var type in resource.GetNestedTypes())
                foreach (var field in type.GetFields().Where(f => f.IsLiteral))
                {
                    var id = (int)field.GetRawConstantValue();
                    byId[id] = (type.Name.ToLowerInvariant(), field.Name);
                    byName[(type.Name.ToLowerInvariant(), field.Name)] = id;
                }
        }

        public string Name(int id) => byId.TryGetValue(id, out var entry) ? entry.name : null;

        public int Id(string type, string name) => byName[(type, name)];

        public string FilePath(string folder, string name) => Path.Combine(root, folder, name + ".xml");

        /// <summary>A layout or preference attribute's text: "@string/x" is looked up, anything else is literal.</summary>
        public string Text(string value, Context context = null)
        {
            if (value == null || !value.StartsWith("@string/"))
                return value;
            return (context ?? Device.Current.Context).Resources.GetString(Id("string", value.Substring(8)));
        }

        public string[] Array(string value, Context context) => context.Resources.GetStringArray(Id("array", value.Substring(value.IndexOf('/') + 1)));

        /// <summary>
        /// Only the backslash-apostrophe escape is undone, whereas Android also unescapes sequences
        /// such as backslash-n and backslash-quote and strips surrounding quotes.
        /// </summary>
        public string GetString(int id, string language) => Values(language, "string").FirstOrDefault(e => (string)e.Attribute("name") == Name(id))?.Value.Replace("\\'", "'")
            ?? throw new KeyNotFoundException("Resources$NotFoundException: String resource ID #0x" + id.ToString("x"));

        public string[] GetArray(int id, string language) => Values(language, "string-array").First(e => (string)e.Attribute("name") == Name(id)).Elements().Select(e => e.Value).ToArray();

        public Android.Graphics.Color GetColor(int id)
        {
            var hex = Values(null, "color").First(e => (string)e.Attribute("name") == Name(id)).Value.TrimStart('#');
            // Only six-digit values get an opaque alpha added; Android's short #RGB and #ARGB
            // forms are not expanded here.
            return new Android.Graphics.Color(unchecked((int)Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16)));
        }

        IEnumerable<XElement> Values(string language, string element)
        {
            var folders = new[] { "values-" + language, "values" }.Select(f => Path.Combine(root, f)).Where(Directory.Exists);
            return folders.SelectMany(f => Directory.GetFiles(f, "*.xml")).SelectMany(f => XDocument.Load(f).Root.Elements(element));
        }
    }
}
