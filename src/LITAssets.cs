/*
 * Loads the mod's two asset bundles and its soundbank from the plugin's own folder, logging
 * whatever is absent instead of failing. Load looks in the first bundle, then the second, and runs
 * every prefab it returns through a shader pass. That pass walks each renderer's materials and
 * either copies a vanilla material over one wholesale or remaps a stub shader name to the game's
 * shader, loaded through Addressables. Loaded shaders are cached, and each processed material is
 * recorded so shared materials are handled once. Init must run before any Load, since the bundles
 * stay null until then.
 */
using System.Collections.Generic;
using System.IO;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2BepInExPack;
using GameAssetPathsBetter = RoR2BepInExPack.GameAssetPathsBetter;

namespace LostInTransitLegacy
{
    // loads the mod's asset bundles and soundbank, and swaps stubbed material shaders for the game's own
    internal static class LITAssets
    {
        /// <summary>
        /// File name of the primary bundle, resolved next to the plugin assembly by AssetPath.
        /// </summary>
        public const string BundleName = "lostintransitlegacyassets";
        /// <summary>
        /// The second bundle is only searched when an asset is not found in the first.
        /// </summary>
        public const string Bundle047Name = "lostintransitlegacyassets2";
        /// <summary>
        /// Registered with SoundAPI only if the file exists beside the plugin.
        /// </summary>
        public const string SoundBankName = "LostInTransitLegacy.bnk";

        // materials can demand shaders with these names; remapped to the host game's shaders
        private static readonly Dictionary<string, string> stubbedShaders = new Dictionary<string, string>
        {
            { "StubbedShader/deferred/hgstandard", GameAssetPathsBetter.RoR2_Base_Shaders.HGStandard_shader },
            { "StubbedShader/fx/hgcloudremap", GameAssetPathsBetter.RoR2_Base_Shaders.HGCloudRemap_shader },
            { "StubbedShader/fx/hgintersectioncloudremap", GameAssetPathsBetter.RoR2_Base_Shaders.HGIntersectionCloudRemap_shader },
            { "StubbedRoR2/Base/Shaders/HGStandard", GameAssetPathsBetter.RoR2_Base_Shaders.HGStandard_shader }
        };

        // materials replaced wholesale with a copy of an equivalent vanilla material
        private static readonly Dictionary<string, string> copiedMaterials = new Dictionary<string, string>
        {
            { "copyMatTimeCrystalSolid", GameAssetPathsBetter.RoR2_Base_crystalworld.matTimeCrystalSolid_mat },
            { "matCopyCaptainTazerCore", GameAssetPathsBetter.RoR2_Base_Captain.matCaptainTazerCore_mat },
            { "matCopyInverseDistortion", GameAssetPathsBetter.RoR2_Base_Common_VFX.matInverseDistortion_mat },
            { "matCopyJellyfishLightningLarge", GameAssetPathsBetter.RoR2_Base_Common_VFX.matJellyfishLightningLarge_mat },
            { "matInfusionGlass", GameAssetPathsBetter.RoR2_Base_Infusion.matInfusionGlass_mat },
            { "matMitosisInner", GameAssetPathsBetter.RoR2_Junk_Incubator.matParentPod_mat },
            { "matMitosisOut", GameAssetPathsBetter.RoR2_DLC1_Gup.matGupBodySimple_mat },
            { "matOpaqueDustCopier", GameAssetPathsBetter.RoR2_Base_Common_VFX.matOpaqueDust_mat }
        };

        // stubbed shader to use for a material, by material name, when its own shader is not a known stub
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
            { "matCellEnergy", "StubbedShader/fx/hgcloudremap" }
        };

        /// <summary>
        /// Cache keyed by stub shader name. A failed load stores null, so later materials needing
        /// that stub log a warning without loading it again.
        /// </summary>
        private static readonly Dictionary<string, Shader> loadedShaders = new Dictionary<string, Shader>();
        /// <summary>
        /// A material is recorded before any work is done on it. A material shared by several
        /// prefabs, or loaded again, is processed once, and one whose replacement failed is not
        /// retried.
        /// </summary>
        private static readonly HashSet<Material> swappedMaterials = new HashSet<Material>();

        /// <summary>
        /// Null until Init loads it, and stays null if the file is missing or fails to load.
        /// </summary>
        public static AssetBundle Bundle { get; private set; }
        public static AssetBundle Bundle047 { get; private set; }

        /// <summary>
        /// Reads Main.Instance, so this only works after Main.Awake has assigned it.
        /// </summary>
        private static string AssetPath(string name)
        {
            return Path.Combine(Path.GetDirectoryName(Main.Instance.Info.Location), name);
        }

        public static void Init()
        {
            string path = AssetPath(BundleName);
            // The existence check skips LoadFromFile on a missing path, leaving Bundle null.
            if (File.Exists(path))
            {
                Bundle = AssetBundle.LoadFromFile(path);
            }

            // Unity's bool conversion catches both a missing file and a LoadFromFile that returned
            // null.
            if (!Bundle)
            {
                Log.Error("Could not load the asset bundle at " + path + ", content will be missing its models and icons");
            }

            string path047 = AssetPath(Bundle047Name);
            if (File.Exists(path047))
            {
                Bundle047 = AssetBundle.LoadFromFile(path047);
            }

            if (!Bundle047)
            {
                Log.Error("Could not load the asset bundle at " + path047 + ", content will be missing its models and icons");
            }

            // A missing soundbank is only a warning, because the mod still runs and only its
            // sounds go missing.
            string sound = AssetPath(SoundBankName);
            if (File.Exists(sound))
            {
                SoundAPI.SoundBanks.Add(sound);
            }
            else
            {
                Log.Warning("Missing soundbank " + sound + ", some content will be silent (see docs/SOUNDBANK.md)");
            }
        }

        /// <summary>
        /// The first bundle takes priority, so a name present in both resolves to the first
        /// bundle's asset. If either bundle failed to load, that bundle is skipped. When neither
        /// has the asset, this logs and returns null, so callers must check the result.
        /// </summary>
        public static T Load<T>(string name) where T : Object
        {
            T asset = Bundle ? Bundle.LoadAsset<T>(name) : null;
            if (!asset && Bundle047)
            {
                asset = Bundle047.LoadAsset<T>(name);
            }

            if (!asset)
            {
                Log.Warning("Asset " + name + " (" + typeof(T).Name + ") is missing from the bundle");
                return null;
            }

            // The shader pass runs on every prefab load. Repeat loads cost only a set lookup per
            // material because of swappedMaterials.
            if (asset is GameObject prefab)
            {
                SwapShaders(prefab);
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
        /// A VFXAttributes is added only when the prefab lacks one, set to always play and never
        /// pool. The effect is registered with ContentAddition on every call, and a missing prefab
        /// returns null without registering.
        /// </summary>
        public static GameObject LoadEffect(string name)
        {
            GameObject effect = LoadPrefab(name);
            if (effect)
            {
                if (!effect.GetComponent<VFXAttributes>())
                {
                    VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
                    attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
                    attributes.DoNotPool = true;
                }

                ContentAddition.AddEffect(effect);
            }

            return effect;
        }

        /// <summary>
        /// The asset name is the event name with a fixed prefix, so "Play_x" becomes
        /// "nseLostInTransitLegacyPlay_x". The def is registered before it is returned.
        /// </summary>
        public static NetworkSoundEventDef CreateNetworkSound(string eventName)
        {
            NetworkSoundEventDef sound = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            sound.name = "nseLostInTransitLegacy" + eventName;
            sound.eventName = eventName;

            ContentAddition.AddNetworkSoundEventDef(sound);
            return sound;
        }

        internal static void SwapShaders(GameObject prefab)
        {
            // Passing true includes inactive children, so renderers on disabled sub-objects also
            // get fixed.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    SwapShader(material);
                }

                // A particle trail material is not part of sharedMaterials and needs its own pass.
                if (renderer is ParticleSystemRenderer particle)
                {
                    SwapShader(particle.trailMaterial);
                }
            }
        }

        private static void SwapShader(Material material)
        {
            if (!material || swappedMaterials.Contains(material))
            {
                return;
            }

            swappedMaterials.Add(material);

            // A whole-material copy takes precedence: a copied material never reaches the shader
            // remap below, even if its shader is a known stub.
            if (copiedMaterials.TryGetValue(material.name, out string copyPath))
            {
                Material copy = Addressables.LoadAssetAsync<Material>(copyPath).WaitForCompletion();
                if (copy)
                {
                    // The shader is set before the properties are copied, so the copied properties
                    // match the vanilla shader.
                    material.shader = copy.shader;
                    material.CopyPropertiesFromMaterial(copy);
                }
                else
                {
                    Log.Warning("Could not load the vanilla material " + material.name + " copies, it will render incorrectly");
                }

                return;
            }

            // The material's own shader name is used when it is a known stub. Otherwise the
            // material name picks one. For example, matCellEnergy with an unrecognised shader
            // falls back to "StubbedShader/fx/hgcloudremap", and a name in neither table is left
            // untouched.
            string requested = material.shader ? material.shader.name : null;
            if (requested == null || !stubbedShaders.ContainsKey(requested))
            {
                if (!materialShaders.TryGetValue(material.name, out requested))
                {
                    return;
                }
            }

            if (!loadedShaders.TryGetValue(requested, out Shader target))
            {
                // The indexer cannot throw here, because every value in materialShaders is also a
                // key of stubbedShaders.
                target = Addressables.LoadAssetAsync<Shader>(stubbedShaders[requested]).WaitForCompletion();
                loadedShaders[requested] = target;
            }

            if (target)
            {
                material.shader = target;
            }
            else
            {
                Log.Warning("Could not load the replacement for " + requested + ", " + material.name + " will render incorrectly");
            }
        }
    }
}
