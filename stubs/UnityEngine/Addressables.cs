// Stand-in for Unity's Addressables: LoadAssetAsync gives a blank asset named after the key's file name (the same object for the same key),
// or what a host-registered builder makes for the game prefabs whose parts the plugin reads.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        // Host side: game assets with parts, by key; filled by the game's stand-in. Built as prefabs (no lifecycle calls).
        public static readonly Dictionary<string, Func<Object>> Builders = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string path = (key as AssetReference)?.AssetGUID ?? key?.ToString() ?? "";
            if (!cache.TryGetValue(path, out Object asset))
            {
                asset = HostLoop.BuildPrefab(() => Builders.TryGetValue(path, out Func<Object> build) ? build() : Engine.Blank(typeof(TObject), Path.GetFileNameWithoutExtension(path)));
                if (asset is Material material && !Builders.ContainsKey(path))
                {
                    // A game material's blank shader is named after it, so a copied shader shows where it came from.
                    material.shader = new Shader(material.name + " shader");
                }
                cache[path] = asset;
            }
            return new AsyncOperationHandle<TObject>(asset is TObject result ? result : default);
        }
    }

    public partial class AssetReference
    {
        public AssetReference(string guid) => AssetGUID = guid;
        public string AssetGUID { get; }
    }

    public partial class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // Every load completes at once.
    public partial struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result) => Result = result;
        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}
