// Stand-in for RoR2's effects and network sounds (EffectManager, EffectData, EffectCatalog,
// NetworkSoundEventDef and its catalog, VFXAttributes, DestroyOnTimer, ObjectScaleCurve): nothing is
// drawn or played, each effect and sound is written to the log with what it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }

    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class EffectData
    {
        public Vector3 origin;
        public Vector3 start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        private GameObject networkedObject;

        public void SetNetworkedObjectReference(GameObject networkedObject) => this.networkedObject = networkedObject;

        public override string ToString() => $"origin {origin}, start {start}, scale {scale}" + (networkedObject ? ", on " + networkedObject.name : "");
    }

    public static class EffectCatalog
    {
        private static GameObject[] effectPrefabs = new GameObject[0];

        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab) => (EffectIndex)Array.IndexOf(effectPrefabs, prefab);

        internal static void SetEffectPrefabs(IEnumerable<GameObject> prefabs) => effectPrefabs = prefabs.ToArray();
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            string name = effectPrefab ? effectPrefab.name : "null";
            // The game's SpawnEffect reports an error and spawns nothing when the prefab is not in
            // EffectCatalog; this stub logs such a prefab like any other, with effect index -1.
            GameLog.Info($"EffectManager.SpawnEffect {name} (effect index {(int)EffectCatalog.FindEffectIndexFromPrefab(effectPrefab)}): {effectData}, transmit {transmit}");
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            NetworkSoundEventDef def = NetworkSoundEventCatalog.GetNetworkSoundEventDef(soundEventIndex);
            GameLog.Info($"EffectManager.SimpleSoundEffect {(def ? def.eventName : "none")} (sound index {(int)soundEventIndex}) at {soundPosition}, transmit {transmit}");
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
        public string eventName;
    }

    public static class NetworkSoundEventCatalog
    {
        private static NetworkSoundEventDef[] defs = new NetworkSoundEventDef[0];

        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index) => index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;

        internal static void SetNetworkSoundEventDefs(IEnumerable<NetworkSoundEventDef> newDefs)
        {
            defs = newDefs.ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].index = (NetworkSoundEventIndex)i;
            }
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }

        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    // Destroys its object once it has lived for duration seconds.
    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    // Scales its object along a curve over timeMax seconds (here a straight rise from 0 to 1).
    public class ObjectScaleCurve : MonoBehaviour
    {
        public float timeMax = 5f;
        public float time;
        private Vector3 baseScale;

        private void Awake() => baseScale = transform.localScale;

        public void Reset() => time = 0f;

        private void Update()
        {
            time += Time.deltaTime;
            transform.localScale = baseScale * Mathf.Clamp01(time / timeMax);
        }
    }
}
