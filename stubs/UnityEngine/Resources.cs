// Stand-in for the Unity engine (UnityEngine): assets read from the Resources folder beside the
// build. *.png and *.jpg are textures, *.txt text assets, and *.json one asset each:
// {"type": "ClassName", "field": value, ...}, where a field that refers to another asset holds its
// resource path and a GameObject field holds the name of a blank placeholder object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Every asset of type T in the folder and its subfolders, in path order.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string directory = Path.Combine(Root, path);
            if (!Directory.Exists(directory))
                return new T[0];

            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(LoadFile)
                .OfType<T>()
                .ToArray();
        }

        /// <summary>
        /// The asset at the path, given without its extension.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string directory = Path.GetDirectoryName(Path.Combine(Root, path));
            string file = Directory.Exists(directory)
                ? Directory.GetFiles(directory, Path.GetFileName(path) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
                : null;
            return file == null ? null : LoadFile(file) as T;
        }

        /// <summary>
        /// Does nothing and returns nothing, so every loaded asset stays in the cache for the life
        /// of the program; Unity frees unreferenced assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        private static Object LoadFile(string file)
        {
            if (_loaded.TryGetValue(file, out Object loaded))
                return loaded;

            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                    var texture = new Texture2D(1, 1) { name = name };
                    ImageConversion.LoadImage(texture, File.ReadAllBytes(file));
                    asset = texture;
                    break;
                case ".txt":
                    asset = new TextAsset(File.ReadAllText(file)) { name = name };
                    break;
                case ".json":
                    asset = LoadJsonAsset(JObject.Parse(File.ReadAllText(file)), name);
                    break;
                default:
                    return null;
            }
            return _loaded[file] = asset;
        }

        private static Object LoadJsonAsset(JObject json, string name)
        {
            string typeName = (string)json["type"];
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .First(t => t.Name == typeName && typeof(Object).IsAssignableFrom(t));

            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            foreach (JProperty property in json.Properties().Where(p => p.Name != "type"))
            {
                FieldInfo field = Object.SerializedFields(type).First(f => f.Name == property.Name);
                field.SetValue(asset, ToFieldValue(property.Value, field.FieldType));
            }
            return asset;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }

        private static object ToFieldValue(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null)
                return null;
            if (type == typeof(GameObject))
                return GameObject.CreateAsset((string)token);
            if (type == typeof(Sprite))
            {
                Texture2D texture = Load<Texture2D>((string)token);
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            }
            if (typeof(Object).IsAssignableFrom(type))
                return typeof(Resources).GetMethod(nameof(Load)).MakeGenericMethod(type).Invoke(null, new object[] { (string)token });
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                var array = Array.CreateInstance(type.GetElementType(), token.Count());
                int i = 0;
                foreach (JToken item in token)
                    array.SetValue(ToFieldValue(item, type.GetElementType()), i++);
                return array;
            }
            return token.ToObject(type);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
