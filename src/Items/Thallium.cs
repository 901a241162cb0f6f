using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    /// <summary>
    /// Hits may poison the victim with a damage over time effect whose total is a share of the
    /// victim's own damage stat, credited to the holder.
    /// </summary>
    public class Thallium : ItemBase
    {
        internal float procChance;
        internal float totalDamage;
        internal float poisonDuration;
        internal bool fixedDuration;

        private BuffDef poisonBuff;
        private DotController.DotIndex poisonDot;

        public override string Name => "Thallium";
        public override string Token => "THALLIUM";
        public override ItemTier Tier => ItemTier.Tier3;
        public override ItemTag[] Tags => new[] { ItemTag.Damage };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupThallium");
        public override Sprite Icon => LITAssets.LoadSprite("texIconThallium");

        public override string PickupText => "Chance on hit to poison enemies with their own strength.";
        public override string DescriptionText => $"<style=cIsDamage>{procChance}%</style> chance on hit to <style=cIsDamage>poison</style> enemies for <style=cIsDamage>{totalDamage}%</style> <style=cStack>(+{totalDamage * 0.5f}% per stack)</style> of <style=cIsDamage>their own damage</style> over <style=cIsUtility>{Mathf.Max(poisonDuration, 1f)}</style>" +
            (fixedDuration ? "" : " <style=cStack>(+2 per stack)</style>") + " seconds.";
        public override string LoreText => "";

        public override void Init()
        {
            // Bound before CreateItem; the description string reads these fields.
            procChance = Bind("Proc Chance", 10f, "Chance on hit to poison, in percent, scaled by the hit's proc coefficient.");
            totalDamage = Bind("Poison Damage", 500f, "Total poison damage, in percent of the victim's own damage stat. Each extra stack adds half of this.");
            poisonDuration = Bind("Poison Duration", 3f, "Seconds the poison lasts, at least 1.");
            fixedDuration = Bind("Fixed Duration", false, "Whether the duration stays the same with more stacks. Otherwise each extra stack adds 2 seconds, spreading the same damage over longer.");

            CreateItem();

            // The item icon doubles as the debuff icon. The dot adds a stack of it per poison.
            poisonBuff = CreateBuff("Thallium", Icon, new Color(0.486f, 0.643f, 0.282f), true, true);
            // The coefficient only sets the damage when no total is given; every poison passes
            // its total, spread evenly over the ticks.
            poisonDot = DotAPI.RegisterDotDef(0.5f, 1f, DamageColorIndex.Poison, poisonBuff);

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            // Hits with a zero or negative proc coefficient, the poison's own ticks among them,
            // never roll.
            if (report.damageInfo.procCoefficient <= 0f || !report.victimBody || !report.attackerBody)
                return;
            int count = GetCount(report.attackerBody);
            // A 0.5 coefficient hit rolls at half the chance. The master's luck is passed in.
            if (count > 0 && Util.CheckRoll(procChance * report.damageInfo.procCoefficient, report.attackerMaster))
            {
                // With the defaults and 3 stacks: 500% * (1 + 0.5 * 2) = 1000% of the victim's
                // damage over max(3, 1) + 2 * 2 = 7 seconds.
                var info = new InflictDotInfo
                {
                    victimObject = report.victimBody.gameObject,
                    attackerObject = report.attackerBody.gameObject,
                    dotIndex = poisonDot,
                    duration = Mathf.Max(poisonDuration, 1f) + (fixedDuration ? 0f : 2f * (count - 1)),
                    damageMultiplier = 1f,
                    totalDamage = report.victimBody.damage * totalDamage * 0.01f * (1f + 0.5f * (count - 1))
                };
                DotController.InflictDot(ref info);
            }
        }
    }
}
