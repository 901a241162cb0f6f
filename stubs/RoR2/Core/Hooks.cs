// Stand-in for the hook classes MonoMod's HookGen makes from the game (On.RoR2.*, IL.RoR2.*): each
// hooked game method runs its handlers, the last added outermost, each given `orig`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MonoMod.Cil;
using UnityEngine;

namespace RoR2
{
    // Host-side chaining helper shared by every On.* event.
    public sealed class HookChain<TOrig, THook> where TOrig : Delegate where THook : Delegate
    {
        private readonly List<THook> hooks = new List<THook>();
        private readonly Func<THook, TOrig, TOrig> wrap;
        private TOrig inner, chain;

        public HookChain(TOrig inner, Func<THook, TOrig, TOrig> wrap)
        {
            this.inner = inner;
            this.wrap = wrap;
        }

        public void Add(THook hook)
        {
            if (hook == null) return;
            hooks.Add(hook);
            chain = null;
        }

        public void Remove(THook hook)
        {
            int i = hooks.LastIndexOf(hook);
            if (i < 0) return;
            hooks.RemoveAt(i);
            chain = null;
        }

        // The innermost `orig`: the game method's body (an IL hook replaces it).
        public TOrig Inner
        {
            set { inner = value; chain = null; }
        }

        /// <summary>
        /// In the game, HookGen's On events detour the method itself, so every call to it runs the
        /// hooks; here the chain runs only where code calls Invoke, as ItemDisplayRuleSet.Init
        /// does, and a direct call to the matching Orig method skips every hook.
        /// </summary>
        public TOrig Invoke
        {
            get
            {
                if (chain == null)
                {
                    TOrig o = inner;
                    foreach (THook hook in hooks) o = wrap(hook, o);
                    chain = o;
                }
                return chain;
            }
        }
    }
}

namespace On.RoR2
{
    using B = global::RoR2.CharacterBody;

    public static class CharacterBody
    {
        public delegate void orig_OnInventoryChanged(B self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, B self);
        public delegate void orig_OnBuffFirstStackGained(B self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFirstStackGained(orig_OnBuffFirstStackGained orig, B self, global::RoR2.BuffDef buffDef);
        public delegate void orig_OnBuffFinalStackLost(B self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFinalStackLost(orig_OnBuffFinalStackLost orig, B self, global::RoR2.BuffDef buffDef);
        public delegate void orig_RecalculateStats(B self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, B self);

        internal static readonly global::RoR2.HookChain<orig_OnInventoryChanged, hook_OnInventoryChanged> onInventoryChanged =
            new global::RoR2.HookChain<orig_OnInventoryChanged, hook_OnInventoryChanged>(s => s.OnInventoryChangedOrig(), (h, o) => s => h(o, s));
        internal static readonly global::RoR2.HookChain<orig_OnBuffFirstStackGained, hook_OnBuffFirstStackGained> onBuffFirstStackGained =
            new global::RoR2.HookChain<orig_OnBuffFirstStackGained, hook_OnBuffFirstStackGained>((s, b) => s.OnBuffFirstStackGainedOrig(b), (h, o) => (s, b) => h(o, s, b));
        internal static readonly global::RoR2.HookChain<orig_OnBuffFinalStackLost, hook_OnBuffFinalStackLost> onBuffFinalStackLost =
            new global::RoR2.HookChain<orig_OnBuffFinalStackLost, hook_OnBuffFinalStackLost>((s, b) => s.OnBuffFinalStackLostOrig(b), (h, o) => (s, b) => h(o, s, b));
        internal static readonly global::RoR2.HookChain<orig_RecalculateStats, hook_RecalculateStats> recalculateStats =
            new global::RoR2.HookChain<orig_RecalculateStats, hook_RecalculateStats>(s => s.RecalculateStatsOrig(), (h, o) => s => h(o, s));

        public static event hook_OnInventoryChanged OnInventoryChanged { add => onInventoryChanged.Add(value); remove => onInventoryChanged.Remove(value); }
        public static event hook_OnBuffFirstStackGained OnBuffFirstStackGained { add => onBuffFirstStackGained.Add(value); remove => onBuffFirstStackGained.Remove(value); }
        public static event hook_OnBuffFinalStackLost OnBuffFinalStackLost { add => onBuffFinalStackLost.Add(value); remove => onBuffFinalStackLost.Remove(value); }
        public static event hook_RecalculateStats RecalculateStats { add => recalculateStats.Add(value); remove => recalculateStats.Remove(value); }
    }

    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);

        internal static readonly global::RoR2.HookChain<orig_PerformEquipmentAction, hook_PerformEquipmentAction> performEquipmentAction =
            new global::RoR2.HookChain<orig_PerformEquipmentAction, hook_PerformEquipmentAction>((s, d) => s.PerformEquipmentActionOrig(d), (h, o) => (s, d) => h(o, s, d));

        public static event hook_PerformEquipmentAction PerformEquipmentAction { add => performEquipmentAction.Add(value); remove => performEquipmentAction.Remove(value); }
    }

    public static class Inventory
    {
        public delegate float orig_CalculateEquipmentCooldownScale(global::RoR2.Inventory self);
        public delegate float hook_CalculateEquipmentCooldownScale(orig_CalculateEquipmentCooldownScale orig, global::RoR2.Inventory self);

        internal static readonly global::RoR2.HookChain<orig_CalculateEquipmentCooldownScale, hook_CalculateEquipmentCooldownScale> calculateEquipmentCooldownScale =
            new global::RoR2.HookChain<orig_CalculateEquipmentCooldownScale, hook_CalculateEquipmentCooldownScale>(s => s.CalculateEquipmentCooldownScaleOrig(), (h, o) => s => h(o, s));

        public static event hook_CalculateEquipmentCooldownScale CalculateEquipmentCooldownScale { add => calculateEquipmentCooldownScale.Add(value); remove => calculateEquipmentCooldownScale.Remove(value); }
    }

    public static class ItemDisplayRuleSet
    {
        public delegate IEnumerator orig_Init();
        public delegate IEnumerator hook_Init(orig_Init orig);

        internal static readonly global::RoR2.HookChain<orig_Init, hook_Init> init =
            new global::RoR2.HookChain<orig_Init, hook_Init>(global::RoR2.ItemDisplayRuleSet.InitOrig, (h, o) => () => h(o));

        public static event hook_Init Init { add => init.Add(value); remove => init.Remove(value); }
    }

    public static class GlobalEventManager
    {
        public delegate void orig_OnHitAll(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject hitObject);
        public delegate void hook_OnHitAll(orig_OnHitAll orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject hitObject);
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);

        internal static readonly global::RoR2.HookChain<orig_OnHitAll, hook_OnHitAll> onHitAll =
            new global::RoR2.HookChain<orig_OnHitAll, hook_OnHitAll>((s, d, g) => s.OnHitAllOrig(d, g), (h, o) => (s, d, g) => h(o, s, d, g));
        internal static readonly global::RoR2.HookChain<orig_OnHitEnemy, hook_OnHitEnemy> onHitEnemy =
            new global::RoR2.HookChain<orig_OnHitEnemy, hook_OnHitEnemy>((s, d, g) => s.OnHitEnemyOrig(d, g), (h, o) => (s, d, g) => h(o, s, d, g));

        public static event hook_OnHitAll OnHitAll { add => onHitAll.Add(value); remove => onHitAll.Remove(value); }
        public static event hook_OnHitEnemy OnHitEnemy { add => onHitEnemy.Add(value); remove => onHitEnemy.Remove(value); }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        internal static readonly global::RoR2.HookChain<orig_TakeDamageProcess, hook_TakeDamageProcess> takeDamageProcess =
            new global::RoR2.HookChain<orig_TakeDamageProcess, hook_TakeDamageProcess>((s, d) => s.TakeDamageProcessOrig(d), (h, o) => (s, d) => h(o, s, d));

        public static event hook_TakeDamageProcess TakeDamageProcess { add => takeDamageProcess.Add(value); remove => takeDamageProcess.Remove(value); }
    }
}

namespace IL.RoR2
{
    public static class HealthComponent
    {
        private static readonly List<ILContext.Manipulator> manipulators = new List<ILContext.Manipulator>();

        // Each change rebuilds the method body from its real IL with every manipulator applied;
        // the On chain's innermost `orig` then runs the rebuilt body.
        public static event ILContext.Manipulator TakeDamageProcess
        {
            add { manipulators.Add(value); Rebuild(); }
            remove { manipulators.Remove(value); Rebuild(); }
        }

        /// <summary>
        /// MonoMod's ILHook edits the game method in place; this rebuild compiles a separate copy
        /// from the assembly file and sets it only as the On chain's innermost orig, so the edits
        /// take effect only through takeDamageProcess.Invoke, and with no manipulators left Build
        /// hands back the unedited TakeDamageProcessOrig.
        /// </summary>
        private static void Rebuild()
        {
            MethodInfo body = typeof(global::RoR2.HealthComponent).GetMethod("TakeDamageProcessOrig", BindingFlags.Instance | BindingFlags.NonPublic);
            On.RoR2.HealthComponent.takeDamageProcess.Inner =
                ILHookBuilder.Build<On.RoR2.HealthComponent.orig_TakeDamageProcess>(body, manipulators.ToArray());
        }
    }
}
