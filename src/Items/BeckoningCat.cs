using LostInTransitLegacy.Content;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Items
{
    /// <summary>
    /// Elites killed by a holder may drop items, with one roll per elite affix the victim carries.
    /// Each drop rolls rare first, then uncommon, and falls back to common.
    /// </summary>
    public class BeckoningCat : ItemBase
    {
        internal bool usesLuck;
        internal float baseChance;
        internal float stackChance;
        internal float capChance;
        internal float redChance;
        internal float redStack;
        internal float greenChance;
        internal float greenStack;

        private NetworkSoundEventDef procSound;

        public override string Name => "Beckoning Cat";
        public override string Token => "BECKONINGCAT";
        public override ItemTier Tier => ItemTier.Tier1;
        public override ItemTag[] Tags => new[] { ItemTag.Utility, ItemTag.OnKillEffect };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupBeckoningCat");
        public override Sprite Icon => LITAssets.LoadSprite("texIconBeckoningCat");

        public override string PickupText => "Elite monsters have a chance to drop items on death.";
        public override string DescriptionText =>
            $"Killing an <style=cIsDamage>elite monster</style> has a <style=cIsUtility>{baseChance}%</style> <style=cStack>(+{stackChance}% per stack, up to {capChance}%)</style> chance per <style=cIsDamage>elite aspect</style> to <style=cIsUtility>drop an item</style>. " +
            $"Dropped items are <style=cIsHealth>legendary</style> <style=cIsUtility>{redChance}%</style> <style=cStack>(+{redStack}% per stack)</style> or <style=cIsHealing>uncommon</style> <style=cIsUtility>{greenChance}%</style> <style=cStack>(+{greenStack}% per stack)</style> of the time, otherwise common." +
            (usesLuck ? " <style=cIsUtility>Affected by luck.</style>" : "");
        public override string LoreText => "";

        internal static BeckoningCat Instance { get; private set; }

        public override void Init()
        {
            usesLuck = Bind("Uses Luck", true, "Whether the killer's luck affects the drop, uncommon and legendary rolls.");
            baseChance = Bind("Base Drop Chance", 4.5f, "Chance per elite aspect for an elite to drop an item, in percent.");
            stackChance = Bind("Drop Chance per Stack", 1.5f, "Extra drop chance per extra stack, in percent.");
            capChance = Bind("Maximum Drop Chance", 50f, "The drop chance never goes above this, however many stacks you have, in percent.");
            redChance = Bind("Legendary Chance", 1f, "Chance for a dropped item to be legendary, in percent.");
            redStack = Bind("Legendary Chance per Stack", 0.5f, "Extra legendary chance per extra stack, in percent.");
            greenChance = Bind("Uncommon Chance", 20f, "Chance for a dropped item that is not legendary to be uncommon, in percent.");
            greenStack = Bind("Uncommon Chance per Stack", 5f, "Extra uncommon chance per extra stack, in percent.");

            CreateItem();
            Instance = this;

            procSound = LITAssets.CreateNetworkSound("BeckoningCatProc");

            GlobalEventManager.onCharacterDeathServer += OnCharacterDeath;
        }

        private void OnCharacterDeath(DamageReport report)
        {
            // Drops are server-side and need a run for its drop lists and a master for the count
            // and the luck.
            if (!NetworkServer.active || !Run.instance || !report.victimBody || !report.victimBody.isElite)
                return;
            int stacks = GetCount(report.attackerMaster);
            if (stacks <= 0)
                return;

            // A null master rolls without luck.
            CharacterMaster luckMaster = usesLuck ? report.attackerMaster : null;
            // With defaults and 3 stacks: min(4.5 + 1.5 * 2, 50) = 7.5 percent per aspect.
            float chance = Mathf.Min(baseChance + stackChance * (stacks - 1), capChance);
            int drops = 0;
            foreach (BuffIndex affix in BuffCatalog.eliteBuffIndices)
            {
                // One roll per elite aspect the victim carries, so a two-aspect elite rolls twice.
                if (!report.victimBody.HasBuff(affix) || !Util.CheckRoll(chance, luckMaster))
                    continue;

                // Rare is rolled first; uncommon only when rare failed; common otherwise.
                List<PickupIndex> dropList =
                    Util.CheckRoll(redChance + redStack * (stacks - 1), luckMaster) ? Run.instance.availableTier3DropList :
                    Util.CheckRoll(greenChance + greenStack * (stacks - 1), luckMaster) ? Run.instance.availableTier2DropList :
                    Run.instance.availableTier1DropList;
                if (dropList.Count == 0)
                    continue;

                PickupIndex pickup = Run.instance.treasureRng.NextElementUniform(dropList);
                // Each drop is launched a quarter turn from the last so several drops spread out.
                Vector3 velocity = Vector3.up * 20f + Quaternion.AngleAxis(90f * drops, Vector3.up) * Vector3.forward * 5f;
                PickupDropletController.CreatePickupDroplet(pickup, report.victimBody.corePosition, velocity);
                EffectManager.SimpleSoundEffect(procSound.index, report.victimBody.corePosition, true);
                drops++;
            }
        }
    }
}
