using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    /// <summary>
    /// Every kill gives the killer a timed regen stack. Each kill adds its own stack, and each
    /// stack adds the same flat regen.
    /// </summary>
    public class BitterRoot : ItemBase
    {
        internal float regen;
        internal float duration;

        private BuffDef regenBuff;

        public override string Name => "Bitter Root";
        public override string Token => "BITTERROOT";
        public override ItemTier Tier => ItemTier.Tier1;
        public override ItemTag[] Tags => new[] { ItemTag.Healing, ItemTag.OnKillEffect };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupBitterRoot");
        public override Sprite Icon => LITAssets.LoadSprite("texIconBitterRoot");

        public override string PickupText => "Killing enemies temporarily increases health regeneration.";
        public override string DescriptionText => $"Killing an enemy increases <style=cIsHealing>base health regeneration</style> by <style=cIsHealing>+{regen} hp/s</style> for <style=cIsUtility>{duration}s</style> <style=cStack>(+{duration}s per stack)</style>. Each kill adds its own bonus.";
        public override string LoreText => "";

        public override void Init()
        {
            // Bound before CreateItem; the description string reads these fields.
            regen = Bind("Regen per Kill", 1f, "Base health regeneration, in hp/s, each kill adds while its bonus lasts.");
            duration = Bind("Duration", 3f, "Seconds each kill's bonus lasts, per stack.");

            CreateItem();

            // The item icon doubles as the buff icon. The stack count is the number of kills
            // whose bonus is still running.
            regenBuff = CreateBuff("BitterRoot", Icon, new Color(0.608f, 0.753f, 0.357f), true);

            GlobalEventManager.onCharacterDeathServer += OnCharacterDeath;
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void OnCharacterDeath(DamageReport report)
        {
            int count = GetCount(report.attackerBody);
            if (count > 0)
            {
                // Each stack lengthens the bonus: 3 stacks at the default 3 s give 9 s.
                report.attackerBody.AddTimedBuff(regenBuff, duration * count);
            }
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Two running kills at the default 1 hp/s give +2 hp/s.
            args.baseRegenAdd += regen * sender.GetBuffCount(regenBuff);
        }
    }
}
