// Stand-in for RoR2's CharacterBody (the game's class): components, buffs (timed too), item
// behaviours, elite state and stats with level growth (RecalculateStats, hooked by R2API).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterBody : MonoBehaviour
    {
        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        private struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public static event Action<CharacterBody> onBodyStartGlobal;

        public CharacterMaster master;
        public HealthComponent healthComponent;
        public TeamComponent teamComponent;
        public SkillLocator skillLocator;
        public InputBankTest inputBank;
        public CharacterMotor characterMotor;
        public EquipmentSlot equipmentSlot;
        public ModelLocator modelLocator;
        public Transform aimOriginTransform;
        public Transform coreTransform;
        public string baseNameToken;
        public float radius = 1f;
        public float bestFitRadius = 1f;
        public bool isChampion;

        public float baseMaxHealth = 100f, levelMaxHealth = 30f;
        public float baseRegen = 1f, levelRegen = 0.2f;
        public float baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseDamage = 12f, levelDamage = 2.4f;
        public float baseArmor, levelArmor;
        public float baseCrit = 1f, levelCrit;
        public float baseJumpPower = 15f, levelJumpPower;
        public float level = 1f;

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float maxShield { get; set; }
        public float moveSpeed { get; set; }
        public float attackSpeed { get; set; }
        public float damage { get; set; }
        public float armor { get; set; }
        public float crit { get; set; }
        public float jumpPower { get; set; }

        public bool statsDirty;
        private int[] buffs = Array.Empty<int>();
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private BuffDef activePassiveBuff;
        private Inventory subscribedInventory;
        private bool started;

        public int eliteBuffCount { get; private set; }
        public bool isElite => eliteBuffCount > 0;
        public Inventory inventory => master ? master.inventory : null;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        /// <summary>
        /// Always true here, whereas the game's body has it only where it holds network authority
        /// over that body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        private void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            skillLocator = GetComponent<SkillLocator>();
            inputBank = GetComponent<InputBankTest>();
            characterMotor = GetComponent<CharacterMotor>();
            equipmentSlot = GetComponent<EquipmentSlot>();
            modelLocator = GetComponent<ModelLocator>();
            if (healthComponent) healthComponent.body = this;
            if (equipmentSlot) equipmentSlot.characterBody = this;
            if (characterMotor) characterMotor.body = this;
            if (inputBank) inputBank.body = this;
        }

        // The host calls this right after spawning, so the body is ready at once; Unity's own call
        // on the next step does nothing more.
        internal void Start()
        {
            if (started) return;
            started = true;
            if (master)
            {
                master.bodyInstanceObject = gameObject;
                if (teamComponent) teamComponent.teamIndex = master.teamIndex;
                subscribedInventory = master.inventory;
                if (subscribedInventory) subscribedInventory.onInventoryChanged += OnInventoryChanged;
            }
            OnInventoryChanged();
            RecalculateStats();
            if (healthComponent)
            {
                healthComponent.health = maxHealth;
                healthComponent.shield = maxShield;
            }
            onBodyStartGlobal?.Invoke(this);
        }

        private void OnDestroy()
        {
            if (subscribedInventory) subscribedInventory.onInventoryChanged -= OnInventoryChanged;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var expired = new List<BuffIndex>();
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff buff = timedBuffs[i];
                buff.timer -= dt;
                timedBuffs[i] = buff;
                if (buff.timer > 0f) continue;
                timedBuffs.RemoveAt(i);
                expired.Add(buff.buffIndex);
            }
            foreach (BuffIndex buffIndex in expired) RemoveBuff(buffIndex);
            if (statsDirty) RecalculateStats();
        }

        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            T behavior = GetComponent<T>();
            if (stack > 0)
            {
                if (!behavior)
                {
                    behavior = gameObject.AddComponent<T>();
                    behavior.body = this;
                }
                behavior.stack = stack;
                return behavior;
            }
            if (behavior) Destroy(behavior);
            return null;
        }

        public void OnInventoryChanged() => On.RoR2.CharacterBody.onInventoryChanged.Invoke(this);

        /// <summary>
        /// Only the equipment's passive buff is handled here; the game's body also adds and removes
        /// its vanilla item behaviours here as item counts change.
        /// </summary>
        internal void OnInventoryChangedOrig()
        {
            // The held equipment's passive buff (an elite aspect's affix) lasts while it is held.
            EquipmentDef equipment = inventory ? EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex) : null;
            BuffDef passive = equipment ? equipment.passiveBuffDef : null;
            if (passive != activePassiveBuff)
            {
                if (activePassiveBuff) RemoveBuff(activePassiveBuff);
                activePassiveBuff = passive;
                if (passive) AddBuff(passive);
            }
            statsDirty = true;
        }

        // Buffs

        public int GetBuffCount(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef) AddBuff(buffDef.buffIndex);
        }

        public void AddBuff(BuffIndex buffIndex)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (!def || (!def.canStack && GetBuffCount(buffIndex) > 0)) return;
            SetBuffCount(buffIndex, GetBuffCount(buffIndex) + 1);
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef) RemoveBuff(buffDef.buffIndex);
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            if (GetBuffCount(buffIndex) > 0) SetBuffCount(buffIndex, GetBuffCount(buffIndex) - 1);
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None) return;
            if (!buffDef.canStack && HasBuff(buffDef))
            {
                // A non-stacking buff keeps its one stack; its timer is raised to the new duration.
                for (int i = 0; i < timedBuffs.Count; i++)
                {
                    if (timedBuffs[i].buffIndex == buffDef.buffIndex)
                    {
                        timedBuffs[i] = new TimedBuff { buffIndex = buffDef.buffIndex, timer = Mathf.Max(timedBuffs[i].timer, duration) };
                        return;
                    }
                }
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration });
            AddBuff(buffDef);
        }

        // At maxStacks the stack closest to running out is refreshed instead of adding one.
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            if (!buffDef || GetBuffCount(buffDef) < maxStacks)
            {
                AddTimedBuff(buffDef, duration);
                return;
            }
            int oldest = -1;
            for (int i = 0; i < timedBuffs.Count; i++)
                if (timedBuffs[i].buffIndex == buffDef.buffIndex && (oldest < 0 || timedBuffs[i].timer < timedBuffs[oldest].timer)) oldest = i;
            if (oldest >= 0) timedBuffs[oldest] = new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration };
        }

        public void SetBuffCount(BuffIndex buffIndex, int newCount)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (!def) return;
            if (buffs.Length < BuffCatalog.buffCount) Array.Resize(ref buffs, BuffCatalog.buffCount);
            int old = buffs[(int)buffIndex];
            newCount = Mathf.Max(0, newCount);
            if (old == newCount) return;
            buffs[(int)buffIndex] = newCount;
            if (newCount == 0) timedBuffs.RemoveAll(b => b.buffIndex == buffIndex);
            if (old == 0) OnBuffFirstStackGained(def);
            else if (newCount == 0) OnBuffFinalStackLost(def);
            statsDirty = true;
        }

        private void OnBuffFirstStackGained(BuffDef buffDef) => On.RoR2.CharacterBody.onBuffFirstStackGained.Invoke(this, buffDef);

        internal void OnBuffFirstStackGainedOrig(BuffDef buffDef)
        {
            if (buffDef.isElite) eliteBuffCount++;
        }

        private void OnBuffFinalStackLost(BuffDef buffDef) => On.RoR2.CharacterBody.onBuffFinalStackLost.Invoke(this, buffDef);

        internal void OnBuffFinalStackLostOrig(BuffDef buffDef)
        {
            if (buffDef.isElite) eliteBuffCount--;
        }

        // Stats

        public void MarkAllStatsDirty() => statsDirty = true;

        public bool RollCrit() => Util.CheckRoll(crit, master);

        public void RecalculateStats()
        {
            float oldMaxHealth = maxHealth, oldMaxShield = maxShield;
            On.RoR2.CharacterBody.recalculateStats.Invoke(this);
            statsDirty = false;
            // A raised maximum raises the current value with it, as in the game.
            HealthComponent health = healthComponent;
            if (health && health.alive)
            {
                if (maxHealth > oldMaxHealth) health.health += maxHealth - oldMaxHealth;
                if (maxShield > oldMaxShield) health.shield += maxShield - oldMaxShield;
                health.health = Mathf.Min(health.health, maxHealth);
                health.shield = Mathf.Min(health.shield, maxShield);
            }
        }

        // The game's own stats: base values plus growth per level above 1.
        internal void RecalculateStatsOrig()
        {
            float levels = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levels;
            regen = baseRegen + levelRegen * levels;
            maxShield = baseMaxShield + levelMaxShield * levels;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * levels;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levels;
            damage = baseDamage + levelDamage * levels;
            armor = baseArmor + levelArmor * levels;
            crit = baseCrit + levelCrit * levels;
            jumpPower = baseJumpPower + levelJumpPower * levels;
            if (skillLocator)
            {
                foreach (GenericSkill skill in skillLocator.allSkills)
                {
                    skill.cooldownScale = 1f;
                    skill.flatCooldownReduction = 0f;
                }
            }
        }
    }
}
