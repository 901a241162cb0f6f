// Stand-in for RoR2's HealthComponent (the game's class): armor, shield, health, regen, rejected
// hits, damage reports and death; and its damage types (DamageInfo, DamageType, DamageReport,
// DamageColorIndex, ProcChainMask), HurtBox and LayerIndex.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        BypassArmor = 1 << 2,
        Stun1s = 1 << 5,
        BypassOneShotProtection = 1 << 9,
        DoT = 1 << 20,
    }

    public enum DamageColorIndex { Default, Poison, Heal, Bleed, Item, WeakPoint, DeathMark, CritHeal }

    /// <summary>
    /// This stub carries no state, so proc chains are never tracked. The game's ProcChainMask
    /// records which procs already fired in a chain, so that they do not trigger again.
    /// </summary>
    public struct ProcChainMask
    {
    }

    public partial class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public bool rejected;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        // R2API's DamageAPI keeps its modded damage types here, one bit each.
        public ulong moddedDamageTypes;
    }

    public partial class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly CharacterMaster victimMaster;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly CharacterMaster attackerMaster;
        public readonly float damageDealt;
        public readonly float combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            victimMaster = victimBody ? victimBody.master : null;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
        }
    }

    public partial class HealthComponent : MonoBehaviour
    {
        // Seconds without damage before the shield starts recharging, as in the game.
        private const float ShieldRechargeDelay = 7f;

        public CharacterBody body;
        public float health;
        public float shield;
        public bool godMode;
        private float lastHitTime = float.NegativeInfinity;

        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        private void FixedUpdate()
        {
            if (!alive || !body) return;
            float dt = Time.fixedDeltaTime;
            if (body.regen > 0f && health < fullHealth) Heal(body.regen * dt, default, false);
            if (shield < fullShield && Time.time - lastHitTime >= ShieldRechargeDelay)
                shield = Mathf.Min(fullShield, shield + fullShield * 0.5f * dt);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float old = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - old;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null) return;
            TakeDamageProcess(damageInfo);
        }

        private void TakeDamageProcess(DamageInfo damageInfo) => On.RoR2.HealthComponent.takeDamageProcess.Invoke(this, damageInfo);

        // The game's damage process. IL hooks edit this body: keep `damage -= shield` as written.
        internal void TakeDamageProcessOrig(DamageInfo damageInfo)
        {
            if (!CanTakeDamage(damageInfo)) return;
            float combinedBefore = combinedHealth;
            float damage = DamageAfterArmor(damageInfo);
            // This stub has neither barrier nor one-shot protection, so damage goes straight to
            // shield and then health. The game takes damage from barrier before shield, and limits
            // how much of a player's health a single hit can remove.
            if (shield > 0f)
            {
                if (damage > shield)
                {
                    damage -= shield;
                    shield = 0f;
                }
                else
                {
                    shield -= damage;
                    damage = 0f;
                }
            }
            health -= damage;
            OnDamageTaken(damageInfo, combinedBefore);
        }

        private bool CanTakeDamage(DamageInfo damageInfo)
        {
            if (!alive) return false;
            if (godMode) damageInfo.rejected = true;
            return !damageInfo.rejected;
        }

        private float DamageAfterArmor(DamageInfo damageInfo)
        {
            float damage = damageInfo.damage;
            if (damageInfo.crit) damage *= 2f;
            if ((damageInfo.damageType & DamageType.BypassArmor) == 0 && body)
            {
                float armor = body.armor;
                damage *= armor >= 0f ? 1f - armor / (armor + 100f) : 2f - 100f / (100f - armor);
            }
            return Mathf.Max(0f, damage);
        }

        private void OnDamageTaken(DamageInfo damageInfo, float combinedBefore)
        {
            lastHitTime = Time.time;
            float dealt = combinedBefore - combinedHealth;
            bool died = health <= 0f;
            if (died) health = 0f;
            var report = new DamageReport(damageInfo, this, dealt, combinedBefore);
            SetStateOnHurt stateOnHurt = GetComponent<SetStateOnHurt>();
            if (stateOnHurt && !died) stateOnHurt.OnTakeDamageServer(report);
            if (dealt > 0f) GlobalEventManager.ServerDamageDealt(report);
            if (died) Die(report);
        }

        private void Die(DamageReport report)
        {
            GameLog.Info($"{name} was killed by {(report.attacker ? report.attacker.name : "nothing")}");
            DeathRewards rewards = GetComponent<DeathRewards>();
            if (rewards) rewards.OnKilledServer(report);
            if (GlobalEventManager.instance) GlobalEventManager.instance.OnCharacterDeath(report);
            CharacterMaster master = body ? body.master : null;
            if (master && master.bodyInstanceObject == gameObject) master.bodyInstanceObject = null;
            // This stub destroys the body on the frame it dies. In the game, a dead body first
            // plays its death state instead of being destroyed at once.
            Destroy(gameObject);
        }
    }

    public partial class HurtBox : MonoBehaviour
    {
        private static readonly List<HurtBox> bullseyesList = new List<HurtBox>();
        public static readonly ReadOnlyCollection<HurtBox> readOnlyBullseyesList = bullseyesList.AsReadOnly();

        public HealthComponent healthComponent;
        public bool isBullseye = true;

        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;

        private void OnEnable()
        {
            if (isBullseye) bullseyesList.Add(this);
        }

        private void OnDisable() => bullseyesList.Remove(this);
    }

    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex body = new LayerIndex(8);
        public static readonly LayerIndex entityPrecise = new LayerIndex(22);
        public static readonly LayerIndex projectile = new LayerIndex(14);

        public readonly int intVal;

        public LayerIndex(int intVal)
        {
            this.intVal = intVal;
        }

        public LayerMask mask => 1 << intVal;
    }
}
