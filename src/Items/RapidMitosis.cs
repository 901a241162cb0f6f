/*
 * Shortens equipment cooldowns with diminishing returns across stacks, and after each equipment
 * use briefly shortens all skill cooldowns. The inventory's cooldown scale hook folds in the
 * stack-based reduction. The server's equipment activation event gives the user a timed buff, and
 * the stat coefficient hook lowers skill cooldowns while that buff is present. The buff definition
 * created in Init is what links the last two hooks.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class RapidMitosis : ItemBase
    {
        internal float equipmentReduction;
        /// <summary>
        /// Limit for the stacked equipment reduction, in percent; if it is set below
        /// equipmentReduction, EquipmentReduction uses equipmentReduction as the limit instead.
        /// </summary>
        internal float equipmentReductionCap;
        internal float skillReduction;
        internal float duration;

        /// <summary>
        /// Created in Init before the handlers that read it are attached.
        /// </summary>
        private BuffDef mitosisBuff;

        public override string Name => "Rapid Mitosis";
        public override string Token => "RAPIDMITOSIS";
        public override ItemTier Tier => ItemTier.Tier3;

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupRapidMitosis");
        public override Sprite Icon => LITAssets.LoadSprite("texIconRapidMitosisN");

        public override string PickupText => "Decrease equipment cooldown. Using equipment grants temporary skill cooldown reduction.";
        public override string DescriptionText => $"Decrease <style=cIsUtility>equipment cooldown</style> by <style=cIsUtility>{equipmentReduction}%</style> <style=cStack>(+{equipmentReduction}% per stack, diminishing up to {equipmentReductionCap}%)</style>. " +
            $"Using your <style=cIsUtility>equipment</style> reduces <style=cIsUtility>skill cooldowns</style> by <style=cIsUtility>{skillReduction}%</style> for <style=cIsUtility>{duration}</style> seconds.";
        public override string LoreText => @"<style=cMono>Security footage /7.14.010957-7.16.010957/ recovered from the Cellular Research Center, Bay C-3.

Playing...</style>

[PANTING] ""Doctor Messer, sir! Something's gone wrong with the cold storage!""

""Lee! Slow down. What's happening?""

""I was doing the check on the cold storage units, and the temperature reading on unit B was seven degrees higher than normal.""

""Wh- why didn't you just correct it then and there?!""

""I tried! The interface wasn't working! It must have malfunctioned during the outage last night.""

""...Must have. Has anything been damaged?""

""I-I can't tell, the door wouldn't open, either. I don't know why.""

""The door wouldn't open?... Hold on. Which unit was it, again?""

""Uh, unit B, sir.""

""...Oh, [REDACTED]! Lee, run with me! Get in touch with the sector manager and tell them to put the lab on ice until we can fix this.""

""I- what? Isn't that a bit extreme for a single cold storage malfunction?""

""Not at all, I assure you.""

<style=cMono>End of recording.

Replay?</style>";

        public override void Init()
        {
            equipmentReduction = Bind("Equipment Cooldown Reduction", 30f, "Equipment cooldown reduction of the first stack, in percent. Extra stacks add this much again, with diminishing returns.");
            equipmentReductionCap = Bind("Equipment Cooldown Reduction Cap", 70f, "Equipment cooldown reduction that stacks approach but never reach, in percent.");
            skillReduction = Bind("Skill Cooldown Reduction", 40f, "Skill cooldown reduction after using equipment, in percent.");
            duration = Bind("Skill Cooldown Reduction Duration", 6f, "Seconds the skill cooldown reduction lasts.");

            CreateItem();

            mitosisBuff = CreateBuff("RapidMitosis", LITAssets.LoadSprite("texBuffMItosis"), new Color(0.858f, 0.787f, 0.49f), false, false, false);
            
            On.RoR2.Inventory.CalculateEquipmentCooldownScale += Inventory_CalculateEquipmentCooldownScale;
            EquipmentSlot.onServerEquipmentActivated += OnServerEquipmentActivated;
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private float Inventory_CalculateEquipmentCooldownScale(On.RoR2.Inventory.orig_CalculateEquipmentCooldownScale orig, Inventory self)
        {
            // The reduction multiplies whatever scale the original calculation returns, so it
            // combines multiplicatively with other cooldown sources.
            float value = orig(self);
            var stack = self.GetItemCountEffective(ItemDef);
            // With no stacks the original scale is returned untouched, which also keeps
            // EquipmentReduction from being called with zero.
            if (stack > 0)
            {
                value *= 1 - EquipmentReduction(stack);
            }
            return value;
        }

        /// <summary>
        /// Returns the reduction fraction for one or more stacks: the first stack gives the base
        /// value, and later stacks close a shrinking share of the gap to the limit. With defaults,
        /// 1 stack gives 0.3, 2 give 0.3 + 0.4 × (1 − 1/1.3) ≈ 0.39, 3 give 0.3 + 0.4 × 0.375 =
        /// 0.45, and the value tends toward 0.7 without reaching it.
        /// </summary>
        internal float EquipmentReduction(int stack)
        {
            float reduction = equipmentReduction * 0.01f;
            float reductionLimit = Mathf.Max(reduction, equipmentReductionCap * 0.01f);
            return reduction + ((reductionLimit - reduction) * (1 - (1 / (1 + reduction * (stack - 1)))));
        }

        private void OnServerEquipmentActivated(EquipmentSlot slot, EquipmentIndex equipmentIndex)
        {
            var body = slot.characterBody;
            var count = GetCount(body);
            if (count > 0)
            {
                // Only bodies that hold the item get the buff, for the configured number of
                // seconds.
                body.AddTimedBuff(mitosisBuff, duration);
            }
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(mitosisBuff))
            {
                // While the buff lasts, lowers every skill's cooldown multiplier by the configured
                // fraction; with 40%, a multiplier that is otherwise 1 becomes 0.6.
                args.allSkills.cooldownMultAdd -= skillReduction * 0.01f;
            }
        }
    }
}
