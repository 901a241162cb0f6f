/*
 * Lets holders' enemies spawn marked, and grants a timed damage buff to whoever kills a marked
 * body. On the server, each body that starts up rolls once against a chance built from the item
 * stacks held by every master on other teams. The death handler checks the victim for the mark and
 * gives the attacker a damage buff stack. The stat hook turns the attacker's damage buff count
 * into a damage multiplier.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Items
{
    public class HitList : ItemBase
    {
        /// <summary>
        /// Config values in percent, except duration, which is in seconds.
        /// </summary>
        internal float markChance;
        internal float markChanceStack;
        internal float damageBonus;
        internal float duration;

        /// <summary>
        /// markedBuff only flags a body for the death handler. damageBuff's stack count drives the
        /// stat hook.
        /// </summary>
        private BuffDef markedBuff;
        private BuffDef damageBuff;

        public override string Name => "The Hit List";

        public override string Token => "HITLIST";

        public override ItemTier Tier => ItemTier.Tier3;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Damage, ItemTag.SprintRelated };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupHitlist");

        public override Sprite Icon => LITAssets.LoadSprite("texIconHitList");

        public override string PickupText => "Enemies have a chance to be marked. Killing marked enemies temporarily increases damage.";

        public override string DescriptionText => $"Enemies have a <style=cIsDamage>{markChance}%</style> <style=cStack>(+{markChanceStack}% per stack)</style> chance to be <style=cIsDamage>marked</style> when spawning. "
            + $"Killing a <style=cIsDamage>marked</style> enemy increases damage by <style=cIsDamage>{damageBonus}%</style> for <style=cIsDamage>{duration} seconds</style>.";

        public override string LoreText => "<style=cMono>Subject: Re: Don't forget what they did\nSent from: Anonymous <aleph@pisces.serkta.net></style>\n\n...Listen, mate. I understand sending this back is a bad look for me, but I can't take this job. I got a few problems with the way you're playing this.\n\nFirst, you sent me a paper list. C'mon, it's 2056. Get with the bloody times, man.\n\nSecond, you're paying me too little for this many hits. You're practically giving me pocket change up front, and vague promises on fulfillment ain't gonna cut it for over a dozen names.\n\n...Oh, and those names. Now, I get specificity is important in something like this, but there's no way in hell you need \"Jugemu Jugemu Go-Ko-no-Suki\" er, \"-rikire Kaijari-sugiyo\"... You know who. No way you need that guy dead that bad.\n\nAll due respect, but I ain't your guy. Better luck elsewhere.";

        public override void Init()
        {
            markChance = Bind("Chance to Mark Enemies", 5f,
                "Chance for an enemy to spawn marked, in percent.");
            markChanceStack = Bind("Chance to Mark Enemies per Stack", 2.5f,
                "Extra chance per extra stack, counting every player's stacks, in percent.");
            damageBonus = Bind("Damage Bonus", 50f,
                "Damage bonus per marked kill, in percent. Every kill adds its own stack.");
            duration = Bind("Damage Bonus Duration", 20f,
                "Seconds the damage bonus lasts.");

            CreateItem();
    

            markedBuff = CreateBuff("HitListMarked", LITAssets.LoadSprite("texIconHitListMarked"), new Color(0.934f, 0.838f, 0.269f), false, false, false);
            damageBuff = CreateBuff("HitListDamage", LITAssets.LoadSprite("texIconHitListBuff"), new Color(0.937f, 0.839f, 0.271f), true, false, false);

            // The spawn and death hooks both use global events, so every body in the game is
            // checked, not only holders.
            CharacterBody.onBodyStartGlobal += OnBodyStart;
            GlobalEventManager.onCharacterDeathServer += OnCharacterDeath;

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void OnBodyStart(CharacterBody body)
        {
            // Marking is decided only on the server, and bodies without a team component are
            // skipped because the team comparison needs one.
            if (!NetworkServer.active || !body.teamComponent)
                return;
            int itemCount = 0;
            // Adds up stacks across every master on a different team that currently has a body. A
            // body is never marked by its own team's items.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                if (master.teamIndex != body.teamComponent.teamIndex && master.hasBody)
                    itemCount += GetCount(master);
            }
            // Example: 3 total stacks give a 5 + 2.5 × 2 = 10% chance. With no stacks, no roll is
            // made.
            if (itemCount > 0 && Util.CheckRoll(markChance + markChanceStack * (itemCount - 1)))
            {
                // The mark is added as a plain buff with no timer, so it stays until the body dies
                // or something else removes it.
                body.AddBuff(markedBuff);
            }
        }

        private void OnCharacterDeath(DamageReport report)
        {
            // Requires a living attacker body, so kills with no attacker body grant nothing.
            if (report.victimBody && report.victimBody.HasBuff(markedBuff) && report.attackerBody)
            {
                report.attackerBody.AddTimedBuff(damageBuff, duration);
            }
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Each damage buff stack adds damageBonus percent, so two active stacks at the default
            // 50 give +100% damage.
            args.damageMultAdd += damageBonus * 0.01f * sender.GetBuffCount(damageBuff);
        }
    }
}
