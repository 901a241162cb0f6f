using RoR2;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace LostInTransitLegacy.Content
{
    /// <summary>
    /// Links each buff to a component type. The component is added when the buff's first stack is
    /// gained and removed when its last stack is lost.
    /// </summary>
    public static class BuffBehaviours
    {
        private static readonly Dictionary<BuffDef, Type> behaviours = new Dictionary<BuffDef, Type>();

        public static void Register<T>(BuffDef buffDef) where T : BuffBehaviour
        {
            // The hooks are attached only on the first registration, so they never run twice.
            if (behaviours.Count == 0)
            {
                On.RoR2.CharacterBody.OnBuffFirstStackGained += CharacterBody_OnBuffFirstStackGained;
                On.RoR2.CharacterBody.OnBuffFinalStackLost += CharacterBody_OnBuffFinalStackLost;
            }

            // Registering the same buff again replaces the earlier type.
            behaviours[buffDef] = typeof(T);
        }

        private static void CharacterBody_OnBuffFirstStackGained(On.RoR2.CharacterBody.orig_OnBuffFirstStackGained orig, CharacterBody self, BuffDef buffDef)
        {
            orig(self, buffDef);

            // A body that already has the component doesn't get a second one.
            if (buffDef && behaviours.TryGetValue(buffDef, out Type type) && !self.GetComponent(type))
            {
                BuffBehaviour behaviour = (BuffBehaviour)self.gameObject.AddComponent(type);
                // Body and buffDef are set right after AddComponent. Start and FixedUpdate run
                // later, so they see both.
                behaviour.body = self;
                behaviour.buffDef = buffDef;
            }
        }

        private static void CharacterBody_OnBuffFinalStackLost(On.RoR2.CharacterBody.orig_OnBuffFinalStackLost orig, CharacterBody self, BuffDef buffDef)
        {
            orig(self, buffDef);

            if (buffDef && behaviours.TryGetValue(buffDef, out Type type) && self.TryGetComponent(type, out var component))
            {
                Object.Destroy(component);
            }
        }
    }
}
