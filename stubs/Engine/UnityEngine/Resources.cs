// Stand-in for Unity's Resources: text and data files from the Resources folder beside the program; prefabs are made by the stand-in, art is a blank placeholder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly string[] dataExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".lua", ".ralvebex", ".bit" };

        internal static string FindFile(string path)
        {
            string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(basePath)) return basePath;
            return dataExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            if (file != null && (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            if (systemTypeInstance == typeof(TextAsset)) return null;
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject))
                return StandIn.Prefab(path);
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
                return StandIn.Prefab(path).GetComponent(systemTypeInstance);
            return StandIn.Placeholder(systemTypeInstance, Path.GetFileName(path));
        }
        /// <summary>
        /// This always returns an empty array, whereas Unity returns every asset of type T under
        /// the folder at path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The load finishes before the request is returned, whereas Unity completes it over later
        /// frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }
        public static Object GetBuiltinResource(Type type, string path) { return StandIn.Placeholder(type, Path.GetFileNameWithoutExtension(path)); }
        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)GetBuiltinResource(typeof(T), path); }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
