// Stand-in for R2API's gameplay modules: EliteAPI (CustomElite, the vanilla elite tiers), DamageAPI
// (modded damage types on DamageInfo and BlastAttack), RecalculateStatsAPI (the stat hook run inside
// the game's RecalculateStats) and DotAPI (custom damage over time).
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public enum VanillaEliteTier { None, Regular, Honor, Monsoon, HonorMonsoon }

    public class CustomElite
    {
        public EliteDef EliteDef;
        public IEnumerable<CombatDirector.EliteTierDef> EliteTierDefs;
        public Texture2D EliteRamp;

        public CustomElite(EliteDef eliteDef, IEnumerable<CombatDirector.EliteTierDef> eliteTierDefs, Texture2D eliteRamp)
        {
            EliteDef = eliteDef;
            EliteTierDefs = eliteTierDefs;
            EliteRamp = eliteRamp;
        }
    }

    public static class EliteAPI
    {
        public static readonly List<CustomElite> customElites = new List<CustomElite>();

        // The elite joins the content load and each tier it names.
        public static bool Add(CustomElite elite)
        {
            // EliteRamp is kept on the CustomElite but never applied, whereas EliteAPI sets it as
            // the elite's colour ramp.
            if (elite == null || !R2APIContent.Add(R2APIContent.pack.eliteDefs, elite.EliteDef, "elite")) return false;
            customElites.Add(elite);
            foreach (CombatDirector.EliteTierDef tier in elite.EliteTierDefs ?? Array.Empty<CombatDirector.EliteTierDef>())
            {
                if (tier == null || Array.IndexOf(tier.eliteTypes, elite.EliteDef) >= 0) continue;
                Array.Resize(ref tier.eliteTypes, tier.eliteTypes.Length + 1);
                tier.eliteTypes[tier.eliteTypes.Length - 1] = elite.EliteDef;
            }
            return true;
        }

        // The game's tier for each value (CombatDirector.eliteTiers is laid out in this order).
        public static IEnumerable<CombatDirector.EliteTierDef> GetEliteTierEnumerable(VanillaEliteTier tier)
        {
            CombatDirector.EliteTierDef[] tiers = CombatDirector.eliteTiers;
            if (tier != VanillaEliteTier.None && (int)tier < tiers.Length) yield return tiers[(int)tier];
        }
    }

    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        private static int reserved;

        public static ModdedDamageType ReserveDamageType()
        {
            if (reserved >= 64) throw new InvalidOperationException("No modded damage type left");
            return (ModdedDamageType)reserved++;
        }

        private static ulong Bit(ModdedDamageType type) => 1UL << (int)type;

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => (damageInfo.moddedDamageTypes & Bit(type)) != 0;
        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType type) => blastAttack.moddedDamageTypes |= Bit(type);
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public class StatHookEventArgs
        {
            public class SkillArgs
            {
                public float cooldownMultAdd;
            }

            public float baseHealthAdd;
            public float baseShieldAdd;
            public float baseRegenAdd;
            public float levelRegenAdd;
            public float regenMultAdd;
            public float moveSpeedMultAdd;
            public float attackSpeedMultAdd;
            // Attack speed is divided by 1 plus this sum.
            public float attackSpeedReductionMultAdd;
            public float damageMultAdd;
            public float armorAdd;
            public float jumpPowerMultAdd;
            // Multiplies skill cooldowns by 1 plus the sum of this and allSkills.cooldownMultAdd.
            public float cooldownMultAdd;
            public readonly SkillArgs allSkills = new SkillArgs();
        }

        private static StatHookEventHandler getStatCoefficients;
        private static bool hooked;

        public static event StatHookEventHandler GetStatCoefficients
        {
            add
            {
                if (!hooked)
                {
                    hooked = true;
                    On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
                }
                getStatCoefficients += value;
            }
            remove => getStatCoefficients -= value;
        }

        // The game's stats come first; each handler's additions are then applied to them.
        private static void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            var args = new StatHookEventArgs();
            if (getStatCoefficients != null)
            {
                foreach (StatHookEventHandler handler in getStatCoefficients.GetInvocationList())
                {
                    try
                    {
                        handler(self, args);
                    }
                    catch (Exception e)
                    {
                        R2APIContent.Log("Error", e);
                    }
                }
            }
            float levels = self.level - 1f;
            self.maxHealth += args.baseHealthAdd;
            self.maxShield += args.baseShieldAdd;
            self.regen = (self.regen + args.baseRegenAdd + args.levelRegenAdd * levels) * Mathf.Max(0f, 1f + args.regenMultAdd);
            self.moveSpeed *= Mathf.Max(0f, 1f + args.moveSpeedMultAdd);
            self.attackSpeed *= Mathf.Max(0f, 1f + args.attackSpeedMultAdd) / (1f + args.attackSpeedReductionMultAdd);
            self.damage *= Mathf.Max(0f, 1f + args.damageMultAdd);
            self.armor += args.armorAdd;
            self.jumpPower *= Mathf.Max(0f, 1f + args.jumpPowerMultAdd);
            if (self.skillLocator)
            {
                float cooldownScale = Mathf.Max(0f, 1f + args.cooldownMultAdd + args.allSkills.cooldownMultAdd);
                foreach (GenericSkill skill in self.skillLocator.allSkills) skill.cooldownScale *= cooldownScale;
            }
        }
    }

    public static class DotAPI
    {
        public delegate void CustomDotBehaviour(DotController self, DotController.DotStack dotStack);
        public delegate void CustomDotVisual(DotController self);

        private static readonly Dictionary<DotController.DotIndex, CustomDotBehaviour> behaviours = new Dictionary<DotController.DotIndex, CustomDotBehaviour>();

        public static DotController.DotIndex RegisterDotDef(float interval, float damageCoefficient, DamageColorIndex colorIndex, BuffDef associatedBuff,
            CustomDotBehaviour customDotBehaviour = null, CustomDotVisual customDotVisual = null)
        {
            return RegisterDotDef(new DotController.DotDef
            {
                interval = interval,
                damageCoefficient = damageCoefficient,
                damageColorIndex = colorIndex,
                associatedBuff = associatedBuff,
            }, customDotBehaviour, customDotVisual);
        }

        /// <summary>
        /// customDotVisual is accepted but never stored or called, whereas DotAPI runs it on the
        /// DotController's visual update.
        /// </summary>
        public static DotController.DotIndex RegisterDotDef(DotController.DotDef dotDef, CustomDotBehaviour customDotBehaviour = null, CustomDotVisual customDotVisual = null)
        {
            var index = (DotController.DotIndex)DotController.dotDefs.Count;
            DotController.dotDefs.Add(dotDef);
            if (customDotBehaviour != null)
            {
                if (behaviours.Count == 0) DotController.onDotStackAdded += OnDotStackAdded;
                behaviours[index] = customDotBehaviour;
            }
            return index;
        }

        private static void OnDotStackAdded(DotController self, DotController.DotStack dotStack)
        {
            if (behaviours.TryGetValue(dotStack.dotIndex, out CustomDotBehaviour behaviour)) behaviour(self, dotStack);
        }
    }
}

namespace R2API
{
    // Stand-in for R2API's DirectorAPI: monsters added here join each stage's monster pool when the
    // stage begins.
    public static class DirectorAPI
    {
        public enum MonsterCategory { Invalid, BasicMonsters, Minibosses, Champions, Special }

        public class DirectorCardHolder
        {
            public DirectorCard Card;
            public MonsterCategory MonsterCategory;
        }

        private static readonly List<DirectorCardHolder> monsters = new List<DirectorCardHolder>();

        public static class Helpers
        {
            public static void AddNewMonster(DirectorCard monsterCard, MonsterCategory monsterCategory) =>
                AddNewMonster(new DirectorCardHolder { Card = monsterCard, MonsterCategory = monsterCategory });

            /// <summary>
            /// addToFamilies is ignored here, whereas DirectorAPI would also add the card to the
            /// monster family pools.
            /// </summary>
            public static void AddNewMonster(DirectorCardHolder monsterCardHolder, bool addToFamilies = false)
            {
                if (monsterCardHolder?.Card == null) return;
                if (monsters.Count == 0) Stage.onServerStageBegin += OnStageBegin;
                monsters.Add(monsterCardHolder);
            }
        }

        private static void OnStageBegin(Stage stage)
        {
            ClassicStageInfo info = ClassicStageInfo.instance;
            if (!info) return;
            foreach (DirectorCardHolder holder in monsters)
            {
                string category = holder.MonsterCategory == MonsterCategory.BasicMonsters ? "Basic Monsters" : holder.MonsterCategory == MonsterCategory.Minibosses ? "Minibosses" : holder.MonsterCategory == MonsterCategory.Champions ? "Champions" : holder.MonsterCategory.ToString();
                if (!info.monsterCategories.TryGetValue(category, out List<DirectorCard> cards)) info.monsterCategories[category] = cards = new List<DirectorCard>();
                if (!cards.Contains(holder.Card)) cards.Add(holder.Card);
            }
        }
    }
}
