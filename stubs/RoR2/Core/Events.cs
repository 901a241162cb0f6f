// Stand-in for RoR2's GlobalEventManager (the game's hit and death events) and DotController
// (damage over time: stacks tick on steps, credited to the attacker).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;

        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathServer;
        public static event Action<DamageReport> onDeathProcServer;

        private void Awake() => instance = this;

        public static void ServerDamageDealt(DamageReport damageReport) => onServerDamageDealt?.Invoke(damageReport);

        public void OnCharacterDeath(DamageReport damageReport)
        {
            onCharacterDeathServer?.Invoke(damageReport);
            // The on-kill item procs.
            onDeathProcServer?.Invoke(damageReport);
        }

        // What the game's attacks call after a hit on a character.
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => On.RoR2.GlobalEventManager.onHitEnemy.Invoke(this, damageInfo, victim);

        // No game item procs on hit here.
        internal void OnHitEnemyOrig(DamageInfo damageInfo, GameObject victim)
        {
        }

        // What the game's attacks call after any hit.
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) => On.RoR2.GlobalEventManager.onHitAll.Invoke(this, damageInfo, hitObject);

        /// <summary>
        /// This is empty in this stub, so a plain hit triggers no item effect. The game's version
        /// runs item effects for every hit here, whether or not a character was struck.
        /// </summary>
        internal void OnHitAllOrig(DamageInfo damageInfo, GameObject hitObject)
        {
        }
    }

    public partial class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1 }

        public class DotDef
        {
            public float interval;
            public float damageCoefficient;
            public DamageColorIndex damageColorIndex;
            public BuffDef associatedBuff;
        }

        public class DotStack
        {
            public DotIndex dotIndex;
            public DotDef dotDef;
            public GameObject attackerObject;
            public TeamIndex attackerTeam;
            public float timer;
            public float totalDuration;
            public float damage;
            public DamageType damageType;
            internal int ticksLeft;
            internal float tickTimer;
        }

        // Registered DoTs, indexed by DotIndex (R2API's DotAPI adds them).
        public static readonly List<DotDef> dotDefs = new List<DotDef>();
        // Called for each new stack, after its damage is set (R2API's custom DoT behaviours).
        public static Action<DotController, DotStack> onDotStackAdded;

        public readonly List<DotStack> dotStackList = new List<DotStack>();
        public GameObject victimObject;
        public CharacterBody victimBody;

        public static DotDef GetDotDef(DotIndex dotIndex) => dotIndex >= 0 && (int)dotIndex < dotDefs.Count ? dotDefs[(int)dotIndex] : null;

        public static void InflictDot(ref InflictDotInfo info)
        {
            if (!info.victimObject || GetDotDef(info.dotIndex) == null) return;
            HealthComponent health = info.victimObject.GetComponent<HealthComponent>();
            if (!health || !health.alive) return;
            // This stub adds the DotController to the victim's own object. The game instead spawns
            // a separate networked controller object that points at the victim.
            DotController controller = info.victimObject.GetComponent<DotController>();
            if (!controller)
            {
                controller = info.victimObject.AddComponent<DotController>();
                controller.victimObject = info.victimObject;
                controller.victimBody = info.victimObject.GetComponent<CharacterBody>();
            }
            controller.AddDot(info.attackerObject, info.duration, info.dotIndex, info.damageMultiplier, info.maxStacksFromAttacker, info.totalDamage);
        }

        public void AddDot(GameObject attackerObject, float duration, DotIndex dotIndex, float damageMultiplier, uint? maxStacksFromAttacker, float? totalDamage)
        {
            DotDef def = GetDotDef(dotIndex);
            if (def == null) return;
            CharacterBody attackerBody = attackerObject ? attackerObject.GetComponent<CharacterBody>() : null;
            int ticks = Mathf.Max(1, Mathf.RoundToInt(duration / def.interval));
            var stack = new DotStack
            {
                dotIndex = dotIndex,
                dotDef = def,
                attackerObject = attackerObject,
                attackerTeam = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None,
                timer = duration,
                totalDuration = duration,
                ticksLeft = ticks,
                damage = totalDamage.HasValue ? totalDamage.Value / ticks : (attackerBody ? attackerBody.damage : 0f) * def.damageCoefficient * damageMultiplier,
            };
            if (maxStacksFromAttacker.HasValue)
            {
                List<DotStack> own = dotStackList.FindAll(s => s.dotIndex == dotIndex && s.attackerObject == attackerObject);
                // The oldest stacks make room for the new one.
                for (int i = 0; i <= own.Count - (int)maxStacksFromAttacker.Value && i < own.Count; i++) dotStackList.Remove(own[i]);
            }
            onDotStackAdded?.Invoke(this, stack);
            dotStackList.Add(stack);
            UpdateBuff(def);
        }

        private void UpdateBuff(DotDef def)
        {
            if (victimBody && def.associatedBuff)
                victimBody.SetBuffCount(def.associatedBuff.buffIndex, dotStackList.FindAll(s => s.dotDef == def).Count);
        }

        private void FixedUpdate()
        {
            HealthComponent health = victimBody ? victimBody.healthComponent : null;
            foreach (DotStack stack in dotStackList.ToArray())
            {
                stack.timer -= Time.fixedDeltaTime;
                stack.tickTimer += Time.fixedDeltaTime;
                if (stack.tickTimer + 1e-4f < stack.dotDef.interval) continue;
                stack.tickTimer -= stack.dotDef.interval;
                stack.ticksLeft--;
                if (stack.ticksLeft <= 0)
                {
                    dotStackList.Remove(stack);
                    UpdateBuff(stack.dotDef);
                }
                if (!health || !health.alive) continue;
                health.TakeDamage(new DamageInfo
                {
                    damage = stack.damage,
                    attacker = stack.attackerObject,
                    crit = false,
                    procCoefficient = 0f,
                    damageType = stack.damageType | DamageType.DoT,
                    damageColorIndex = stack.dotDef.damageColorIndex,
                    dotIndex = stack.dotIndex,
                    position = victimBody.corePosition,
                });
            }
        }
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
        public float? totalDamage;
        public uint? maxStacksFromAttacker;
    }
}
