/*
 * Adds flat shield per stack and reacts to a hit that breaks the shield. When that happens, the
 * holder gets a timed armor buff and, with gating on, the damage left over after the shield is
 * dropped. The stat hook supplies the shield and, while the buff is active, the armor. The break
 * reaction comes from an IL patch on HealthComponent.TakeDamageProcess. The patch finds where the
 * leftover damage is stored and routes that value through OnShieldBroken, whose return value
 * replaces it.
 */
using LostInTransitLegacy.Content;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class GuardiansHeart : ItemBase
    {
        /// <summary>
        /// Config values: shield and armor are flat amounts, armorDuration is in seconds, and
        /// armorDurationStack is a percent of the base duration per extra stack.
        /// </summary>
        internal float shield;
        internal float armor;
        internal float armorDuration;
        internal float armorDurationStack;
        /// <summary>
        /// Controls both whether leftover damage is zeroed in OnShieldBroken and which wording the
        /// description uses.
        /// </summary>
        internal bool shieldGating;

        private BuffDef armorBuff;

        public override string Name => "Guardian's Heart";

        public override string Token => "GUARDIANSHEART";

        public override ItemTier Tier => ItemTier.Tier2;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Healing };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupGuardiansHeart");

        public override Sprite Icon => LITAssets.LoadSprite("texIconGuardiansHeartGroove");

        public override string PickupText => "All shields become gated, blocking excess damage.";

        /// <summary>
        /// The middle clause switches on shieldGating, so the description only mentions gating when
        /// it is enabled.
        /// </summary>
        public override string DescriptionText => $"Gain <style=cIsHealing>{shield} shield</style> <style=cStack>(+{shield} per stack)</style>. " +
            (shieldGating ? "All shields become <style=cIsUtility>gated</style>, <style=cIsHealing>blocking</style> any damage exceeding your current amount of shield. Breaking your shield" : "Breaking your shield") +
            $" gives <style=cIsUtility>{armor} armor</style> for <style=cIsUtility>{armorDuration}</style> <style=cStack>(+{armorDurationStack}% per stack)</style> seconds.";

        public override string LoreText => "========================================\n====   MyBabel Machine Translator   ====\n====     [Version 12.45.1.009 ]   ======\n========================================\nTraining… <100000000 cycles>\nTraining… <100000000 cycles>\nTraining… <100000000 cycles>\nTraining… <9023657 cycles>\nPaused…\nDisplay partial result? Y/N\nY\n========================================\n\nFirst cycle. <His> offering has been planted in both [Dex] and [Mozu]. No immediate changes, but we will keep track of them.\n\nThird cycle. Already, the subjects show signs of growth and both are bursting with energy. [Dex] struggles to bring himself to slumber, but <He> has reassured us that the excitement will abate.\n\nSeventh cycle. [Mozu] claims to feel uneasy, but otherwise no lingering negative effects are appearing. Both subjects are growing at a spectacular rate.\n\nFourteenth cycle. [Mozu] has collapsed, and does not respond. <He> told us that such a thing is to be expected among the weak. Her heart still beats, even after we removed it from her body. [Dex] lives, and has continued to grow rapidly.\n\nTwenty-eighth cycle. [Dex]'s growth has been tremendous. He has grown the same amount in one moon that others would grow in several hundred. <He> is satisfied with the work we have done. <He> tells us to discard the body of [Mozu], but to keep her heart. It is still beating.";

        public override void Init()
        {
            shield = Bind("Shield per Heart", 60f,
                "Shield given per stack.");
            armor = Bind("Bonus Armor", 40f,
                "Armor given when the shield breaks.");
            armorDuration = Bind("Bonus Armor Duration", 3f,
                "Seconds the armor lasts.");
            armorDurationStack = Bind("Bonus Armor Duration per Stack", 50f,
                "Extra armor duration per extra stack, in percent of the base duration.");
            shieldGating = Bind("Shield Gating", true, "Whether a hit that breaks the shield deals no damage past it. Attacks that bypass armor or one-shot protection go through anyway.");

            CreateItem();
           
            armorBuff = CreateBuff("GuardiansHeartArmor",
                LITAssets.LoadSprite("texBuffGenericShield"), new Color(0.166f, 0.487f, 0.821f), false, false, false);

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            // Both hooks are needed: the stat hook alone still grants shield if the IL patch below
            // fails to find its target.
            IL.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Example: 3 stacks give 3 × 60 = 180 base shield.
            args.baseShieldAdd += shield * GetCount(sender);

            if (sender.HasBuff(armorBuff))
            {
                // Flat armor that does not grow with stacks. Stacks only lengthen the buff.
                args.armorAdd += armor;
            }
        }

        /// <summary>
        /// Tries three progressively looser instruction patterns to find where damage beyond the
        /// shield is stored in a local. The first match wins, and the cursor ends just after that
        /// store.
        /// </summary>
        private void HealthComponent_TakeDamageProcess(ILContext il)
        {
            var c = new ILCursor(il);
            // Filled in by whichever pattern matches, so the emitted code reads and writes the
            // same local the game uses.
            int damageLocal = -1;
            // Strictest form: local = local − this.shield, stored back into the same local that
            // was loaded.
            bool succeeded = c.TryGotoNext(MoveType.After,
                x => x.MatchLdloc(out damageLocal),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<HealthComponent>("shield"),
                x => x.MatchSub(),
                x => x.MatchStloc(damageLocal)
                );
            if (!succeeded)
            {
                // Restarts from the beginning and accepts any local stored after a subtraction of
                // the shield field.
                c.Index = 0;
                succeeded = c.TryGotoNext(MoveType.After,
                    x => x.MatchLdfld<HealthComponent>("shield"),
                    x => x.MatchSub(),
                    x => x.MatchStloc(out damageLocal)
                    );
            }
            if (!succeeded)
            {
                // Last pattern: the store that directly precedes setting the shield to zero
                // through the networked setter.
                c.Index = 0;
                succeeded = c.TryGotoNext(MoveType.Before,
                    x => x.MatchStloc(out damageLocal),
                    x => x.MatchLdarg(0),
                    x => x.MatchLdcR4(0f),
                    x => x.MatchCallOrCallvirt<HealthComponent>("set_Networkshield")
                    );
                if (succeeded)
                {
                    // This pattern was matched with the cursor before the store, so stepping one
                    // instruction places the inserted code after it, as in the other two patterns.
                    c.Index++;
                }
            }
            if (!succeeded)
            {
                // Without a match nothing is emitted, so the item gives shield but no armor or
                // gating.
                Log.Error("Guardian's Heart could not find where shields break (another mod probably rewrote that code), it will only give shield");
                return;
            }
            // Pushes the health component, the DamageInfo and the leftover damage, calls
            // OnShieldBroken, and writes its result back into the same local.
            c.Emit(OpCodes.Ldarg_0);
            c.Emit(OpCodes.Ldarg_1);
            c.Emit(OpCodes.Ldloc, damageLocal);
            c.EmitDelegate<Func<HealthComponent, DamageInfo, float, float>>(OnShieldBroken);
            c.Emit(OpCodes.Stloc, damageLocal);
        }

        /// <summary>
        /// Runs inside the patched damage code with the damage left after the shield. Its return
        /// value becomes the new leftover damage.
        /// </summary>
        private float OnShieldBroken(HealthComponent healthComponent, DamageInfo damageInfo, float remainingDamage)
        {
            CharacterBody body = healthComponent.body;
            int itemCount = GetCount(body);
            // Holders without the item pass the damage through unchanged, and no buff is granted.
            if (itemCount <= 0)
                return remainingDamage;

            // Example: with 3 stacks and the defaults, 3 × (1 + 0.5 × 2) = 6 seconds of armor.
            body.AddTimedBuff(armorBuff, armorDuration * (1f + armorDurationStack * 0.01f * (itemCount - 1)));

            // Gating zeroes the leftover damage unless the hit's damage type carries BypassArmor
            // or BypassOneShotProtection. Those hits keep their full leftover damage.
            if (shieldGating && (ulong)(damageInfo.damageType & (DamageType.BypassArmor | DamageType.BypassOneShotProtection)) == 0)
                return 0f;
            return remainingDamage;
        }
    }
}
