// Stand-in for Unity's Resources folder: assets are files under Resources/ next to the program.
//   <path>.asset.json   a ScriptableObject: {"$type": "Full.Type.Name", <serialized fields>}
//   <path>.prefab.json  a GameObject tree: {"name", "active", "components": [{"$type", <fields>}], "children": [...]}
//                       an Object field names "./Child/Path" (inside the tree) or a Resources path
//   <path>.mat.json     a Material: {"shader": "Shader/Name"}
//   <path>.png / .jpg   a Texture2D
// An asset is loaded once and answered from memory after that, as Unity does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static string RootFolder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!loaded.TryGetValue(path, out var asset) || !asset)
            {
                asset = LoadFromDisk(path);
                if (asset == null) return null;
                loaded[path] = asset;
            }
            // Unlike Unity, which picks the asset of the asked type among those at the path, only
            // the first file found in extension order is tried, so a type mismatch gives null even
            // when another file at that path would fit.
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        private static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();

        /// <summary>One of the engine's own assets (such as the font "LegacyRuntime.ttf"): an empty one of the type, by name.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtin.TryGetValue(path, out var asset) || !(asset is T))
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(path);
                builtin[path] = asset;
            }
            return (T)asset;
        }

        /// <summary>Every live object of the type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

        /// <summary>Forgets the loaded assets that were destroyed, so that the next Load reads them again.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unity unloads each asset nothing references; here nothing is unloaded, and only
            // entries whose asset was already destroyed are dropped.
            foreach (var path in new List<string>(loaded.Keys))
                if (!loaded[path]) loaded.Remove(path);
            return new AsyncOperation();
        }

        private static Object LoadFromDisk(string path)
        {
            var basePath = Path.Combine(RootFolder, path);
            if (File.Exists(basePath + ".asset.json")) return LoadScriptableObject(File.ReadAllText(basePath + ".asset.json"), path);
            if (File.Exists(basePath + ".prefab.json")) return LoadPrefab(File.ReadAllText(basePath + ".prefab.json"), path);
            if (File.Exists(basePath + ".mat.json")) return new Material(Shader.Find((string)JsonUtility.Parse(File.ReadAllText(basePath + ".mat.json"))["shader"])) { name = Path.GetFileName(path) };
            foreach (var extension in new[] { ".png", ".jpg" })
                if (File.Exists(basePath + extension))
                {
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(basePath + extension));
                    texture.name = Path.GetFileName(path);
                    return texture;
                }
            foreach (var extension in new[] { ".txt", ".json", ".bytes", "" })
                if (File.Exists(basePath + extension)) return new TextAsset(File.ReadAllText(basePath + extension)) { name = Path.GetFileName(path) };
            return null;
        }

        private static ScriptableObject LoadScriptableObject(string text, string path)
        {
            var json = JsonUtility.Parse(text);
            var asset = ScriptableObject.CreateInstance(FindType(json));
            asset.name = Path.GetFileName(path);
            JsonUtility.ReadObject(json, asset, null);
            return asset;
        }

        /// <param name="loadAsset">Finds the assets that the prefab names by path (Resources.Load when not given).</param>
        internal static GameObject LoadPrefab(string text, string path, Func<string, Type, Object> loadAsset = null)
        {
            var json = JsonUtility.Parse(text);
            var fieldsToRead = new List<(Component, JsonObject)>();
            var root = BuildTree(json, null, fieldsToRead);
            foreach (var (component, fields) in fieldsToRead)
                JsonUtility.ReadObject(fields, component, (reference, type) => Resolve(root, reference, type, loadAsset));
            foreach (var transform in root.GetComponentsInChildren<Transform>(true)) GameObject.all.Remove(transform.gameObject);
            return root;
        }

        private static GameObject BuildTree(JsonObject json, Transform parent, List<(Component, JsonObject)> fieldsToRead)
        {
            var gameObject = new GameObject((string)json["name"] ?? "GameObject");
            if (json["active"] is JsonValue active) gameObject.SetActiveSilently(active.GetValue<bool>());
            if (parent != null) gameObject.transform.SetParentSilently(parent);
            if (json["components"] is JsonArray components)
                foreach (var node in components)
                {
                    var type = FindType(node.AsObject());
                    var component = type == typeof(Transform) ? gameObject.transform : type == typeof(RectTransform) ? gameObject.AddComponent(type) : (Component)Activator.CreateInstance(type, true);
                    if (component != gameObject.transform) gameObject.Attach(component);
                    fieldsToRead.Add((component, node.AsObject()));
                }
            if (json["children"] is JsonArray children)
                foreach (var child in children) BuildTree(child.AsObject(), gameObject.transform, fieldsToRead);
            return gameObject;
        }

        private static Object Resolve(GameObject root, string reference, Type type, Func<string, Type, Object> loadAsset)
        {
            if (!reference.StartsWith("./")) return loadAsset != null ? loadAsset(reference, type) : Load(reference, type);
            var target = root.transform;
            foreach (var part in reference.Substring(2).Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                Transform found = null;
                foreach (var child in target.children)
                    if (child.name == part) { found = child; break; }
                target = found ?? throw new ArgumentException("prefab reference not found: " + reference);
            }
            return type == typeof(GameObject) ? target.gameObject : target.gameObject.GetComponent(type);
        }

        private static Type FindType(JsonObject json)
        {
            var name = (string)json["$type"] ?? throw new ArgumentException("asset without $type");
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name);
                if (type != null) return type;
            }
            throw new TypeLoadException("type not found: " + name);
        }
    }
}
