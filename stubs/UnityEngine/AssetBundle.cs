// Stand-in for Unity's AssetBundle, reading the placeholder bundle format: a text file, one asset a line,
// "Type name [materials]" where a material is "matName", "matName:Shader/Name" or "trail:matName[:Shader/Name]"
// (a ParticleSystemRenderer's trail material); '#' starts a comment line. A GameObject gets a renderer holding its materials,
// and a component for each "+Namespace.Type,Assembly" token.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private readonly Dictionary<string, string[]> entries = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> shared = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && !parts[0].StartsWith("#"))
                {
                    bundle.entries[parts[1]] = parts;
                }
            }
            return bundle;
        }

        // The same object for every load of a name; null when the name is not listed or is not a T.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out Object asset) && entries.TryGetValue(name, out string[] entry))
            {
                Type type = typeof(Object).Assembly.GetType("UnityEngine." + entry[0]);
                asset = type == null ? null : HostLoop.BuildPrefab(() => Create(type, entry));
                assets[name] = asset;
            }
            return asset as T;
        }

        private Object Create(Type type, string[] entry)
        {
            if (type != typeof(GameObject))
            {
                return Engine.Blank(type, entry[1]);
            }
            var go = new GameObject(entry[1]);
            var materials = new List<Material>();
            for (int i = 2; i < entry.Length; i++)
            {
                if (entry[i].StartsWith("+"))
                {
                    Type component = Type.GetType(entry[i].Substring(1));
                    if (component != null)
                    {
                        go.AddComponent(component);
                    }
                    else
                    {
                        Debug.LogWarning("Placeholder bundle component type not found: " + entry[i]);
                    }
                }
                else if (entry[i].StartsWith("trail:"))
                {
                    var particles = new GameObject("Particles");
                    particles.transform.SetParent(go.transform, false);
                    particles.AddComponent<ParticleSystemRenderer>().trailMaterial = SharedMaterial(entry[i].Substring(6));
                }
                else
                {
                    materials.Add(SharedMaterial(entry[i]));
                }
            }
            if (materials.Count > 0)
            {
                go.AddComponent<MeshRenderer>().sharedMaterials = materials.ToArray();
            }
            return go;
        }

        // Materials and shaders are shared assets of the bundle: every prefab naming one gets the same object.
        private Material SharedMaterial(string token)
        {
            string[] parts = token.Split(new[] { ':' }, 2);
            if (!shared.TryGetValue("mat:" + parts[0], out Object material))
            {
                var blank = (Material)Engine.Blank(typeof(Material), parts[0]);
                if (parts.Length > 1)
                {
                    if (!shared.TryGetValue("shader:" + parts[1], out Object shader))
                    {
                        shared["shader:" + parts[1]] = shader = new Shader(parts[1]);
                    }
                    blank.shader = (Shader)shader;
                }
                shared["mat:" + parts[0]] = material = blank;
            }
            return (Material)material;
        }
    }
}
