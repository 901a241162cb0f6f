using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    /// <summary>
    /// Hits may give the attacker a nugget: a timed regen stack. Without regenStacks only one
    /// nugget is held at a time; with it, one per item stack.
    /// </summary>
    public class MeatNugget : ItemBase
    {
        internal float procChance;
        internal float regen;
        internal float duration;
        internal float durationStack;
        internal bool regenStacks;

        private BuffDef nuggetBuff;

        public override string Name => "Meat Nugget";
        public override string Token => "MEATNUGGET";
        public override ItemTier Tier => ItemTier.Tier1;
        public override ItemTag[] Tags => new[] { ItemTag.Healing };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupMeatNugget");
        public override Sprite Icon => LITAssets.LoadSprite("texIconMeatNugget");

        public override string PickupText => "Chance on hit to gain temporary health regeneration.";
        public override string DescriptionText => $"<style=cIsHealing>{procChance}%</style> chance on hit to gain a nugget, increasing <style=cIsHealing>base health regeneration</style> by <style=cIsHealing>+{regen} hp/s</style> for <style=cIsUtility>{duration}s</style> <style=cStack>(+{durationStack}s per stack)</style>." +
            (regenStacks ? " Holds up to <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> nugget at once." : "");
        public override string LoreText => "";

        public override void Init()
        {
            // Bound before CreateItem; the description string reads these fields.
            procChance = Bind("Proc Chance", 8f, "Chance on hit to gain a nugget, in percent, scaled by the hit's proc coefficient.");
            regen = Bind("Regen per Nugget", 2f, "Base health regeneration, in hp/s, per nugget held.");
            duration = Bind("Duration", 3f, "Seconds a nugget lasts.");
            durationStack = Bind("Duration per Stack", 1.5f, "Extra seconds per extra stack.");
            regenStacks = Bind("Nuggets Stack", false, "Whether several nuggets can be held at once, up to one per stack. Otherwise only one is held at a time.");

            CreateItem();

            // The item icon doubles as the buff icon. The stack count is the nuggets held.
            nuggetBuff = CreateBuff("MeatNugget", Icon, new Color(0.839f, 0.510f, 0.404f), true);

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            // Hits with a zero or negative proc coefficient, damage over time ticks among them,
            // never roll.
            if (report.damageInfo.procCoefficient <= 0f)
                return;
            int count = GetCount(report.attackerBody);
            // A 0.5 coefficient hit rolls at half the chance. The master's luck is passed in.
            if (count > 0 && Util.CheckRoll(procChance * report.damageInfo.procCoefficient, report.attackerMaster))
            {
                // With 3 stacks at the defaults: 3 + 1.5 * 2 = 6 s. At the cap the oldest nugget
                // is refreshed instead of adding one.
                report.attackerBody.AddTimedBuff(nuggetBuff, duration + durationStack * (count - 1), regenStacks ? count : 1);
            }
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            args.baseRegenAdd += regen * sender.GetBuffCount(nuggetBuff);
        }
    }
}
