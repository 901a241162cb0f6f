// Stand-in for RoR2's skills (GenericSkill, SkillLocator) and EquipmentSlot: stocks, cooldowns that
// tick on steps, equipment activation and its scaled cooldown.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public float baseRechargeInterval = 4f;
        public int maxStock = 1;
        public int rechargeStock = 1;
        public int stock = 1;
        public float rechargeStopwatch;
        public float cooldownScale = 1f;
        public float flatCooldownReduction;

        // The game never lets a cooldown drop below half a second.
        public float finalRechargeInterval => Mathf.Min(baseRechargeInterval, Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));
        public float cooldownRemaining => stock < maxStock ? Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch) : 0f;

        private void FixedUpdate()
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            CheckRecharge();
        }

        public void DeductStock(int count)
        {
            stock = Mathf.Max(0, stock - count);
        }

        public void RestockSteplike()
        {
            if (stock < maxStock) stock = Mathf.Min(maxStock, stock + rechargeStock);
        }

        public void ApplyAmmoPack()
        {
            RestockSteplike();
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        internal void CheckRecharge()
        {
            while (stock < maxStock && rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch -= finalRechargeInterval;
                RestockSteplike();
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;

        /// <summary>
        /// Only the four slot fields count here, with empty ones skipped, whereas the game's
        /// SkillLocator gathers every GenericSkill component on its object.
        /// </summary>
        public GenericSkill[] allSkills => Array.FindAll(new[] { primary, secondary, utility, special }, s => s);

        public void ApplyAmmoPack()
        {
            foreach (GenericSkill skill in allSkills) skill.ApplyAmmoPack();
        }

        public void DeductCooldownFromAllSkillsServer(float deduction)
        {
            foreach (GenericSkill skill in allSkills)
            {
                if (skill.stock >= skill.maxStock) continue;
                skill.rechargeStopwatch += deduction;
                skill.CheckRecharge();
            }
        }
    }

    public partial class EquipmentSlot : MonoBehaviour
    {
        public static event Action<EquipmentSlot, EquipmentIndex> onServerEquipmentActivated;

        public CharacterBody characterBody;
        public int stock = 1;
        public int maxStock = 1;
        public float cooldownTimer;

        public Inventory inventory => characterBody ? characterBody.inventory : null;
        public EquipmentIndex equipmentIndex => inventory ? inventory.currentEquipmentIndex : EquipmentIndex.None;

        private void FixedUpdate()
        {
            if (stock >= maxStock) return;
            cooldownTimer -= Time.fixedDeltaTime;
            if (cooldownTimer > 0f) return;
            stock++;
            cooldownTimer = stock < maxStock ? CurrentCooldown() : 0f;
        }

        // What pressing the equipment key does.
        public bool ExecuteIfReady()
        {
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(equipmentIndex);
            if (!def || stock <= 0) return false;
            if (!PerformEquipmentAction(def)) return false;
            stock--;
            cooldownTimer = CurrentCooldown();
            GameLog.Info($"{name} used {def.name}, cooldown {cooldownTimer}s");
            onServerEquipmentActivated?.Invoke(this, def.equipmentIndex);
            return true;
        }

        private float CurrentCooldown()
        {
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(equipmentIndex);
            return def ? def.cooldown * (inventory ? inventory.CalculateEquipmentCooldownScale() : 1f) : 0f;
        }

        private bool PerformEquipmentAction(EquipmentDef equipmentDef) => On.RoR2.EquipmentSlot.performEquipmentAction.Invoke(this, equipmentDef);

        // No game equipment has an action here (elite aspects have none in the game either).
        internal bool PerformEquipmentActionOrig(EquipmentDef equipmentDef) => false;
    }
}
