/*
 * Gives an uncommon damage item a chance to replace a hit's damage with a lethal amount, or with a
 * set share of maximum health for bosses and elites that the config excludes. Init reads the
 * config, registers the item, builds a stacking cooldown buff and a networked sound, then hooks
 * damage processing. Each hit goes through TryProc before the game's own damage code, so a
 * rewritten damage value is what gets applied. While the attacker carries any cooldown buff stack,
 * the item cannot proc.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class TelescopicSight : ItemBase
    {
        public override string Name => "Telescopic Sight";
        public override string Token => "TELESCOPICSIGHT";
        public override ItemTier Tier => ItemTier.Tier2;
        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Damage };
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupTelescopicSight");
        public override Sprite Icon => LITAssets.LoadSprite("texIconPickupTelescopicSight");
        public override string PickupText => "Chance to instantly kill enemies.";
        public override string DescriptionText =>
            $"<style=cIsDamage>{baseChance}%</style> <style=cStack>(+{stackChance}% per stack)</style> chance to <style=cIsDamage>instakill monsters</style>. " +
            $"{ExceptionText} instead take <style=cIsDamage>{exceptionHealthPercentage}% of their maximum health</style> in damage. " +
            $"Recharges every <style=cIsUtility>{cooldown}</style> <style=cStack>(-{cooldownStack} per stack)</style> seconds.";
        /// <summary>
        /// When only bosses may be instakilled, elites are the exceptions; when only elites may be,
        /// bosses are; when neither may be, both are.
        /// </summary>
        private string ExceptionText => instakillBosses || instakillElites ?
            instakillBosses ? "Elite monsters" : "Boss monsters" :
            "Boss and elite monsters";
        public override string LoreText =>
            "\"The sight comes with infrared, night vision, onboard wind assesment, built in scope adjustments between five and twenty five times magnification, and adaptive smart fire technology to ensure the perfect shot. Bought it out of military surplus, but I've got no idea how it ended up there.\"\n\n" +
            "\"You make it sound like the gun itself is an attachment for the scope.\"\n\n" +
            "\"Ha! Well it is extra. But I'll give it to you at a discount! Friends and family.\"\n\n" +
            "\"Just one last question.\"\n\n" +
            "\"Shoot.\"\n\n" +
            "\"Do you have two more?\"";

        /// <summary>
        /// Set only after CreateItem succeeds in Init.
        /// </summary>
        internal static TelescopicSight Instance { get; private set; }

        internal float baseChance;
        internal float stackChance;
        internal float cooldown;
        internal float cooldownStack;
        internal float minimumCooldown;
        internal float exceptionHealthPercentage;
        private bool instakillElites;
        private bool instakillBosses;
        private BuffDef cooldownBuff;
        private NetworkSoundEventDef procSound;

        public override void Init()
        {
            // Chance and health values are in percent and are read once here, so config changes
            // take effect only on the next Init.
            baseChance = Bind("Base Proc Chance", 1f, "Base proc chance for Telescopic Sight, in percent.");
            stackChance = Bind("Proc Chance per Stack", 0.50f, "Extra proc chance per stack, in percent.");
            cooldown = Bind("Cooldown", 20f, "Seconds between Telescopic Sight activations.");
            cooldownStack = Bind("Cooldown Reduction per Stack", 2f, "Seconds removed from the cooldown per extra stack.");
            minimumCooldown = Bind("Minimum Cooldown", 10f, "The cooldown never goes below this, however many stacks you have.");
            exceptionHealthPercentage = Bind("Health Percentage Dealt to Exceptions", 20f, "Percentage of max health dealt to enemies that can't be instakilled.");
            instakillElites = Bind("Instakill Elites", false, "Whether Telescopic Sight should instakill elites.");
            instakillBosses = Bind("Instakill Bosses", false, "Whether Telescopic Sight should instakill boss monsters.");
            CreateItem();
            Instance = this;
            cooldownBuff = ScriptableObject.CreateInstance<BuffDef>();
            cooldownBuff.name = "bdLITLegacyTeleSightCooldown";
            cooldownBuff.iconSprite = LITAssets.LoadSprite("texIconTeleSightCD");
            cooldownBuff.buffColor = new Color(0.651f, 0.427f, 0.427f);
            // Stacking lets each stack carry its own timer, so the stack count shows the seconds
            // left.
            cooldownBuff.canStack = true;
            cooldownBuff.isCooldown = true;
            cooldownBuff.isDebuff = false;
            ContentAddition.AddBuffDef(cooldownBuff);
            procSound = LITAssets.CreateNetworkSound("TeleSightProc");
            // The hook is installed last, after the buff and sound it relies on exist.
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
        }

        private void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Must run before orig, because orig applies whatever damageInfo.damage holds at that
            // point.
            TryProc(self, damageInfo);
            orig(self, damageInfo);
        }

        private void TryProc(HealthComponent victim, DamageInfo damageInfo)
        {
            // Rejected hits, hits with zero proc coefficient, damage-over-time ticks, and hits
            // with no attacker or no victim body can never proc.
            if (!damageInfo.rejected &&
                damageInfo.procCoefficient > 0 &&
                damageInfo.dotIndex == DotController.DotIndex.None &&
                damageInfo.attacker &&
                victim.body)
            {
                CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                // Self-inflicted damage is skipped, and any remaining cooldown stack blocks the
                // roll.
                if (attacker && attacker != victim.body && !attacker.HasBuff(cooldownBuff))
                {
                    int stacks = GetCount(attacker);
                    // Chance grows linearly and is scaled by proc coefficient; with default
                    // settings, 3 stacks give 1 + 0.5 × 2 = 2%, and a 0.5 coefficient halves that
                    // to 1%. Passing the master lets the roll use the attacker's luck.
                    if (stacks > 0 && RoR2.Util.CheckRoll((baseChance + stackChance * (stacks - 1)) * damageInfo.procCoefficient, attacker.master))
                    {
                        // With default settings, 6 stacks give 20 − 2 × 5 = 10 seconds, and 8
                        // stacks would give 6, which is raised to the 10-second floor; fractional
                        // results round up.
                        int seconds = Mathf.CeilToInt(Mathf.Max(minimumCooldown, cooldown - cooldownStack * (stacks - 1)));
                        // Buffs lasting 1, 2, … seconds expire one per second, so the stack count
                        // counts down to zero.
                        for (int i = 1; i <= seconds; i++) attacker.AddTimedBuff(cooldownBuff, i);
                        CharacterBody targetBody = victim.body;
                        // The boss check wins, so an elite boss is judged only by the boss
                        // setting; ordinary monsters are never exceptions.
                        bool isException = targetBody.isChampion ? !instakillBosses : targetBody.isElite && !instakillElites;
                        // Exceptions take a share of maxHealth, which leaves out shields; 5000 max
                        // health at 20% gives 1000 damage. Other targets take four times their
                        // full combined health so the hit overshoots.
                        damageInfo.damage = isException ? targetBody.maxHealth * (exceptionHealthPercentage / 100) : victim.fullCombinedHealth * 4;
                        // The last argument sends the sound to clients as well.
                        EffectManager.SimpleSoundEffect(procSound.index, attacker.corePosition, true);
                    }
                }
            }
        }
    }
}
