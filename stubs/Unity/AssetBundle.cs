// Stand-in for UnityEngine (Unity engine): AssetBundle over the placeholder text format, one asset a
// line: `<type> <name>`. An asset loads as a blank one of that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<(string Type, string Name)> entries = new List<(string, string)>();
        private readonly Dictionary<(string, string), Object> loaded = new Dictionary<(string, string), Object>();

        /// Null when the file is missing
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                int sp = line.IndexOfAny(new[] { ' ', '\t' });
                if (sp > 0) bundle.entries.Add((line.Substring(0, sp), line.Substring(sp + 1).Trim()));
            }
            return bundle;
        }

        /// The named asset of type T (the same object on every call), or null when the file lists none
        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (var e in entries)
            {
                if (!string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                if (!loaded.TryGetValue(e, out var asset) || asset == null) loaded[e] = asset = Make(e.Type, e.Name);
                if (asset is T t) return t;
            }
            return null;
        }

        private static Object Make(string type, string name)
        {
            switch (type)
            {
                case "GameObject":
                    var go = new GameObject(name, false);
                    go.AddComponent<MeshFilter>().sharedMesh = Primitives.Cube();
                    go.AddComponent<MeshRenderer>();
                    return go;
                case "Material": return new Material(name);
                default: return null;
            }
        }

        /// With true, the assets loaded from it are destroyed as well
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in loaded.Values) HostLoop.DestroyNow(a);
            loaded.Clear();
            HostLoop.DestroyNow(this);
        }
    }
}
