// Stand-in for RoR2's item display parts (ItemDisplayRuleSet, DisplayRuleGroup, ItemDisplayRule)
// and model parts (ModelLocator, ChildLocator).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    [Flags]
    public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16 }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public AssetReferenceGameObject followerPrefabAddress;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;

        public void AddDisplayRule(ItemDisplayRule rule)
        {
            rules = rules ?? Array.Empty<ItemDisplayRule>();
            Array.Resize(ref rules, rules.Length + 1);
            rules[rules.Length - 1] = rule;
        }
    }

    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        // The rule sets the game has loaded (Boot fills it).
        public static readonly List<ItemDisplayRuleSet> instancesList = new List<ItemDisplayRuleSet>();

        public KeyAssetRuleGroup[] keyAssetRuleGroups = Array.Empty<KeyAssetRuleGroup>();

        public DisplayRuleGroup FindDisplayRuleGroup(UnityEngine.Object keyAsset)
        {
            foreach (KeyAssetRuleGroup group in keyAssetRuleGroups)
                if (group.keyAsset == keyAsset) return group.displayRuleGroup;
            return new DisplayRuleGroup { rules = Array.Empty<ItemDisplayRule>() };
        }

        public void SetDisplayRuleGroup(UnityEngine.Object keyAsset, DisplayRuleGroup displayRuleGroup)
        {
            for (int i = 0; i < keyAssetRuleGroups.Length; i++)
            {
                if (keyAssetRuleGroups[i].keyAsset == keyAsset)
                {
                    keyAssetRuleGroups[i].displayRuleGroup = displayRuleGroup;
                    return;
                }
            }
            Array.Resize(ref keyAssetRuleGroups, keyAssetRuleGroups.Length + 1);
            keyAssetRuleGroups[keyAssetRuleGroups.Length - 1] = new KeyAssetRuleGroup { keyAsset = keyAsset, displayRuleGroup = displayRuleGroup };
        }

        public static IEnumerator Init() => On.RoR2.ItemDisplayRuleSet.init.Invoke();

        // The game's Init: prepares each loaded set, one per frame.
        internal static IEnumerator InitOrig()
        {
            foreach (ItemDisplayRuleSet set in instancesList.ToArray())
            {
                if (set) set.runtimeReady = true;
                yield return null;
            }
        }

        public bool runtimeReady { get; private set; }
    }

    public partial class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public partial class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        // Set in the editor in the game; the host's builders fill it.
        internal NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);

        public Transform FindChild(string childName)
        {
            int i = FindChildIndex(childName);
            return i >= 0 ? transformPairs[i].transform : null;
        }
    }
}
