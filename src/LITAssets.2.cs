using HG;
using RoR2;
using RoR2BepInExPack.GameAssetPathsBetter;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LostInTransitLegacy
{
    /// <summary>
    /// Loads the asset bundle and soundbank that sit beside the mod's DLL. When the bundle is
    /// missing, every Load returns null, so callers must handle null assets.
    /// </summary>
    internal static class LITAssets
    {
        public const string BundleName = "lostintransitlegacyassets";

        public const string SoundBankName = "LostInTransitLegacy.bnk";

        public static AssetBundle Bundle { get; private set; }

        // shaders the bundle asks for that base RoR2 does not ship, mapped to ones it does
        private static readonly Dictionary<string, string> stubbedShaders = new Dictionary<string, string>
        {
            { "StubbedShader/deferred/hgstandard", RoR2_Base_Shaders.HGStandard_shader },
            { "StubbedShader/fx/hgcloudremap", RoR2_Base_Shaders.HGCloudRemap_shader },
            { "StubbedShader/fx/hgintersectioncloudremap", RoR2_Base_Shaders.HGIntersectionCloudRemap_shader },
        };

        // fallback matching materials by name when their own shader name is not one of the stubs
        private static readonly Dictionary<string, string> materialShaders = new Dictionary<string, string>
        {
            { "matAffixFrenzied", "StubbedShader/deferred/hgstandard" },
            { "matAffixLeeching", "StubbedShader/deferred/hgstandard" },
            { "matAffixVolatile", "StubbedShader/deferred/hgstandard" },
            { "matBeckoningCat", "StubbedShader/deferred/hgstandard" },
            { "matTelescopicSight", "StubbedShader/deferred/hgstandard" },
            { "matVolatileWick", "StubbedShader/deferred/hgstandard" },
            { "matFrenzyingElectric", "StubbedShader/fx/hgcloudremap" },
            { "matTracerLeeching", "StubbedShader/fx/hgcloudremap" },
            { "matVolatileExplosion", "StubbedShader/fx/hgcloudremap" },
            { "matOverlayLeeching", "StubbedShader/fx/hgintersectioncloudremap" },
        };

        private static readonly Dictionary<string, Shader> loadedShaders = new Dictionary<string, Shader>();

        // a material can be shared by more than one renderer, so each one is only swapped once
        private static readonly HashSet<Material> swappedMaterials = new HashSet<Material>();

        private static string AssetPath(string name)
        {
            // Paths resolve from the plugin DLL's folder, so Main.Instance must be set before Init
            // runs.
            return Path.Combine(Path.GetDirectoryName(Main.Instance.Info.Location), name);
        }

        public static void Init()
        {
            string bundlePath = AssetPath(BundleName);
            if (File.Exists(bundlePath))
            {
                Bundle = AssetBundle.LoadFromFile(bundlePath);
            }

            // Bundle stays null if the file is absent or fails to load. This is logged once here,
            // so Load can return null quietly afterwards.
            if (!Bundle)
            {
                Log.Error("Could not load the asset bundle at " + bundlePath + ", content will be missing its models and icons");
            }

            string soundBankPath = AssetPath(SoundBankName);
            if (File.Exists(soundBankPath))
            {
                R2API.SoundAPI.SoundBanks.Add(soundBankPath);
            }
            else
            {
                Log.Warning("Missing soundbank " + soundBankPath + ", Beckoning Cat, Telescopic Sight, Frenzying and Leeching will be silent (see docs/SOUNDBANK.md)");
            }
        }

        /// <summary>
        /// Prefabs get their stub shaders swapped on every load. The swapped-material set keeps
        /// repeat loads from redoing that work.
        /// </summary>
        public static T Load<T>(string name) where T : Object
        {
            if (!Bundle)
            {
                return null;
            }

            T asset = Bundle.LoadAsset<T>(name);
            if (!asset)
            {
                Log.Warning("Asset " + name + " (" + typeof(T).Name + ") is missing from the bundle");
                return null;
            }

            if (asset is GameObject gameObject)
            {
                SwapShaders(gameObject);
            }

            return asset;
        }

        public static Sprite LoadSprite(string name)
        {
            return Load<Sprite>(name);
        }

        public static GameObject LoadPrefab(string name)
        {
            return Load<GameObject>(name);
        }

        /// <summary>
        /// Loads an effect and registers it, so it actually spawns, and so a client can find it.
        /// </summary>
        public static GameObject LoadEffect(string name)
        {
            GameObject effect = LoadPrefab(name);
            if (effect)
            {
                // An existing VFXAttributes is kept as authored. Only prefabs without one get
                // Always priority and no pooling.
                if (!effect.GetComponent<VFXAttributes>())
                {
                    VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
                    attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
                    attributes.DoNotPool = true;
                }

                R2API.ContentAddition.AddEffect(effect);
            }

            return effect;
        }

        /// <summary>
        /// Creates a sound for the server to play and registers it, so it is replicated to clients.
        /// </summary>
        public static NetworkSoundEventDef CreateNetworkSound(string eventName)
        {
            NetworkSoundEventDef def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            // For example, event "Foo" gives "nseLostInTransitLegacyFoo", so defs are told apart
            // by their event names.
            def.name = "nseLostInTransitLegacy" + eventName;
            def.eventName = eventName;
            R2API.ContentAddition.AddNetworkSoundEventDef(def);
            return def;
        }

        // the bundle's materials use stub shaders, which are swapped for the real shaders once they are back in the game
        private static void SwapShaders(GameObject prefab)
        {
            // Passing true includes inactive children, so renderers that are switched off at load
            // still get real shaders.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    SwapShader(material);
                }

                if (renderer is ParticleSystemRenderer particleSystemRenderer)
                {
                    // The trail material is not part of sharedMaterials and needs its own swap.
                    SwapShader(particleSystemRenderer.trailMaterial);
                }
            }
        }

        private static void SwapShader(Material material)
        {
            if (!material || swappedMaterials.Contains(material))
            {
                return;
            }

            // The material is marked before any lookup. A material that needs no swap, or whose
            // swap failed, is never checked again.
            swappedMaterials.Add(material);

            string shaderName = material.shader ? material.shader.name : null;
            // This falls back to the material's name when its shader is not a known stub. Every
            // value in materialShaders must also be a key in stubbedShaders, or the lookup below
            // throws.
            if (shaderName == null || !stubbedShaders.ContainsKey(shaderName))
            {
                if (!materialShaders.TryGetValue(material.name, out shaderName))
                {
                    return;
                }
            }

            // The cache is keyed by stub name and also stores a null result, so a failed load is
            // not retried. WaitForCompletion blocks until the shader is loaded.
            if (!loadedShaders.TryGetValue(shaderName, out Shader shader))
            {
                shader = Addressables.LoadAssetAsync<Shader>(stubbedShaders[shaderName]).WaitForCompletion();
                loadedShaders[shaderName] = shader;
            }

            if (shader)
            {
                material.shader = shader;
            }
            else
            {
                Log.Warning("Could not load the replacement for " + shaderName + ", " + material.name + " will render incorrectly");
            }
        }
    }
}
