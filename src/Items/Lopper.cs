/*
 * Raises each hit's damage according to how much of the victim's health is already gone, scaled by
 * the attacker's stack count. Init binds both config values, registers the item and then hooks the
 * health component's damage processing. The hook edits the damage info in place before passing it
 * to the original method, so everything downstream sees the boosted amount.
 */
using LostInTransitLegacy.Content;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class Lopper : ItemBase
    {
        /// <summary>
        /// Both are percents read from config in Init and also interpolated into DescriptionText
        /// whenever it is read.
        /// </summary>
        internal float bonusPerPercent;
        internal float maxBonus;

        public override string Name => "Ol' Lopper";
        public override string Token => "LOPPER";
        public override ItemTier Tier => ItemTier.Tier3;
        public override ItemTag[] Tags => new[] { ItemTag.Damage };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupLopper");
        public override Sprite Icon => LITAssets.LoadSprite("texIconLopperGroove");

        public override string PickupText => "Deal more damage to injured victims.";
        public override string DescriptionText => $"Deal <style=cIsDamage>{bonusPerPercent}%</style> <style=cStack>(+{bonusPerPercent}% per stack)</style> more damage for every <style=cIsHealth>1% health</style> missing from enemies, up to <style=cIsDamage>{maxBonus}%</style> <style=cStack>(+{maxBonus}% per stack)</style> damage.";
        public override string LoreText => @"<style=cMono>// --AUTO-TRANSCRIPTION FROM EVIDENCE STORAGE OF [Redacted] PRECINCT-- //

</style>A shuttered gate closes as two men walk in the room. ""We have it in our possession, yes?""

The younger of the two hoists a fairly large crate in his hands. ""Yes, sir, I have it right here.""

The grizzled veteran grins as he strokes his beard. ""Perfect. This should be easy, then.""

A large thud echoes throughout the room as the case is set on an inspection table. ""Do you think it'll work?""

The clacking of metal is heard as the veteran inspects and opens the case. ""No reason it shouldn't. He's defenseless now, so either he comes to us, or we go to him.""

The youth shifts from one foot to the other anxiously. ""But don't you think it's strange, sir?""

""In what way?""

The shuffling of papers can be heard, as the youth's tone shifts to being more professional. ""They say he was inseperable from his axe, and yet he sent it to someone for repairs. It just doesn't seem right.""

The veteran merely grunts and waves dismissively at his claim. ""As you said, he needed it repaired. It's simple as that. Don't think about it too much.""

The youth sighs as the shuttered gate opens again. ""Sorry, sir. I just feel uneasy about this...""";

        public override void Init()
        {
            bonusPerPercent = Bind("Damage per Missing Health Percent", 2f, "Extra damage per percent of missing health, per stack, in percent.");
            maxBonus = Bind("Maximum Extra Damage", 50f, "Maximum extra damage per stack, in percent.");

            CreateItem();

            // Subscribed only after both fields are bound, so the handler never runs with them
            // unset.
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
        }

        private void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Needs an attacker that exists, isn't the victim itself and carries a CharacterBody,
            // so self-damage and damage without a body attacker pass through unchanged.
            if (damageInfo.attacker && damageInfo.attacker != self.gameObject && damageInfo.attacker.TryGetComponent<CharacterBody>(out var attacker))
            {
                var count = GetCount(attacker);
                if (count > 0)
                {
                    // Missing health as a percent: a combined health fraction of 0.6 gives 40, and
                    // a full-health victim gives 0, which leaves the multiplier at 1.
                    var missingHealth = (1 - self.combinedHealthFraction) * 100;
                    // The cap applies to one stack's bonus before it is multiplied by the count,
                    // so stacks also raise the ceiling: with defaults at 40 missing, 40 × 2 = 80
                    // is capped to 50, giving ×1.5 for one stack and ×2.0 for two.
                    damageInfo.damage *= 1f + count * Mathf.Min(missingHealth * bonusPerPercent, maxBonus) * 0.01f;
                }
            }
            // The original always runs, whether or not the damage was boosted.
            orig(self, damageInfo);
        }
    }
}
