using RoR2;
using System;
using System.Collections.Generic;

namespace LostInTransitLegacy.Content
{
    /// <summary>
    /// Maps each buff to a component type, which lives on a body only while that body has the buff.
    /// </summary>
    public static class BuffBehaviours
    {
        private static readonly Dictionary<BuffDef, Type> behaviours = new Dictionary<BuffDef, Type>();
        /// <summary>
        /// Fastest way to add a manager for a combination of buff + buff behaviour.
        /// Automatically adds and removes behaviours to its body, and offers members for the body and BuffDef.
        /// Make sure the BuffDef's canStack is false.
        /// Use with EliteBase.AffixBuff!
        /// </summary>
        public static void Register<T>(BuffDef buffDef) where T : BuffBehaviour
        {
            // The hooks are installed once, on the first registration.
            if (behaviours.Count == 0)
            {
                On.RoR2.CharacterBody.OnBuffFirstStackGained += CharacterBody_OnBuffFirstStackGained;
                On.RoR2.CharacterBody.OnBuffFinalStackLost += CharacterBody_OnBuffFinalStackLost;
            }
            // Registering the same buff again replaces its type.
            behaviours[buffDef] = typeof(T);
        }

        private static void CharacterBody_OnBuffFirstStackGained(On.RoR2.CharacterBody.orig_OnBuffFirstStackGained orig, CharacterBody self, BuffDef buffDef)
        {
            orig(self, buffDef);
            // The component check prevents a duplicate when the buff comes back before a pending
            // Destroy has run.
            if (buffDef && behaviours.TryGetValue(buffDef, out var type) && !self.GetComponent(type))
            {
                // Unity runs Awake and OnEnable inside AddComponent, before body and buffDef are
                // set. Any code that needs them has to run in Start or later.
                var behaviour = (BuffBehaviour) self.gameObject.AddComponent(type);
                behaviour.body = self;
                behaviour.buffDef = buffDef;
            }
        }

        private static void CharacterBody_OnBuffFinalStackLost(On.RoR2.CharacterBody.orig_OnBuffFinalStackLost orig, CharacterBody self, BuffDef buffDef)
        {
            orig(self, buffDef);
            // The component is removed only when the last stack is lost.
            if (buffDef && behaviours.TryGetValue(buffDef, out var type) && self.TryGetComponent(type, out var component))
            {
                UnityEngine.Object.Destroy(component);
            }
        }
    }
}
