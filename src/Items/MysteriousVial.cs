/*
 * Grants flat health regeneration per stack that also grows with the holder's level. Init binds
 * the per-stack amount, registers the item with its display prefab and rules, and subscribes to
 * R2API's stat coefficient event. That event runs for a body each time its stats are recalculated,
 * so the bonus tracks stack changes without extra bookkeeping.
 */
using RoR2;
using UnityEngine;
using R2API;
using LostInTransitLegacy.Content;
using static LostInTransitLegacy.Content.ItemDisplays;

namespace LostInTransitLegacy.Items
{
    public class MysteriousVial : ItemBase
    {
        /// <summary>
        /// Regen in hp/s per stack, shown in DescriptionText and read on every stat recalculation.
        /// </summary>
        internal float regen;

        public override string Name => "Mysterious Vial";
        public override string Token => "MYSTERIOUSVIAL";
        public override ItemTier Tier => ItemTier.Tier1;
        public override ItemTag[] Tags => new[] { ItemTag.Healing };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupMysteriousVial");
        public override Sprite Icon => LITAssets.LoadSprite("mysteriousvial");
        public override GameObject DisplayPrefab => LITAssets.LoadPrefab("DisplayMysteriousVial");
        internal override Rule[] DisplayRules => MysteriousVialRules;

        public override string PickupText => "Increased health regeneration.";
        public override string DescriptionText => $"Increase <style=cIsHealing>base health regeneration</style> by <style=cIsHealing>+{regen} hp/s</style> <style=cStack>(+{regen} hp/s per stack)</style>.";
        public override string LoreText => @"Order: case of Vials, Filled
Tracking Number: 888******
Estimated Delivery: 04/13/2056
Shipping Method: Standard
Shipping Address: C-A Chemical Testing, Acpo, Venus
Shipping Details:

Recovered from a lab bust due to biohazard suspicions surrounding the place. The substance in the vial seems to bear unnatural regenerative properties, both to whatever it's applied to and itself. The glass vials containing the gel have proven indestructible, and the substance itself regenerates whenever a bit is taken out. It's some real fascinating stuff, quite frankly.

...Oh, yeah, and be careful about getting it on your skin. One of our workers got a bit of it on his arm, and it seems to have directly melded with his flesh. Jury's still out on if it technically counts as tumorous.";

        public override void Init()
        {
            regen = Bind("Regen per Vial", 0.8f, "Base health regeneration, in hp/s, per stack. Like vanilla regen it grows 20% per level.");

            CreateItem();

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // A count of zero makes both additions zero, so no separate item check is needed.
            var count = GetCount(sender);
            args.baseRegenAdd += regen * count;
            // Level regen is a fifth of the base bonus, as the config text says: with 0.8 hp/s and
            // 2 stacks, base regen gains 1.6 and each level adds 0.32 more.
            args.levelRegenAdd += regen * 0.2f * count;
        }
    }
}
