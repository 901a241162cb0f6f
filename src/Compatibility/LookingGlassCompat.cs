/*
 * Registers stat readouts for this mod's items and equipment with the LookingGlass stats display.
 * Init defers the work until the item and equipment catalogs are available. Each register method
 * then looks up the enabled content object, builds an ItemStatsDef from Line triples, and attaches
 * a delegate that computes the numbers. The def is stored in LookingGlass's definition arrays at
 * the content's catalog index. Each delegate must return its values in the same order and count as
 * its Lines, and percentages are returned as fractions, so 25 percent becomes 0.25.
 */
using BepInEx.Bootstrap;
using LookingGlass.ItemStatsNameSpace;
using LostInTransitLegacy.Content;
using LostInTransitLegacy.Equipment;
using LostInTransitLegacy.Items;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;

namespace LostInTransitLegacy.Compatibility
{
    internal static class LookingGlassCompat
    {
        /// <summary>
        /// Plugin key looked up in the BepInEx chainloader's loaded-plugin table.
        /// </summary>
        public const string GUID = "droppod.lookingglass";

        /// <summary>
        /// Touches no LookingGlass type, so it can be evaluated whether or not that plugin is
        /// present.
        /// </summary>
        public static bool IsLookingGlassInstalled => Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// NoInlining keeps the LookingGlass type references inside these methods, so they are
        /// resolved only when the methods actually run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init()
        {
            // CallWhenAvailable runs the callback once the catalog is built, or right away if it
            // already is. Item indices are only assigned at that point, and registering earlier
            // would hit the ItemIndex.None check and skip every item.
            ItemCatalog.availability.CallWhenAvailable(RegisterItemStats);
            EquipmentCatalog.availability.CallWhenAvailable(RegisterEquipmentStats);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ItemStatsDef Create(Line[] lines)
        {
            // Fills three parallel lists with one entry per Line, in order. LookingGlass pairs
            // these by position with the values the delegate returns.
            var stats = new ItemStatsDef();
            foreach (var line in lines)
            {
                stats.descriptions.Add(line.description);
                stats.valueTypes.Add(line.valueType);
                stats.measurementUnits.Add(line.units);
            }
            return stats;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddProcItem(ItemBase item, Func<float, int, float, List<float>> values, params Line[] lines)
        {
            var stats = Create(lines);
            // Marks the first returned value as a chance that LookingGlass scales by the hit's
            // proc coefficient. The delegate receives luck, stack count and proc coefficient, in
            // that order.
            stats.hasChance = true;
            stats.chanceScaling = ItemStatsDef.ChanceScaling.ProcCoefficient;
            stats.calculateValuesNew = values;
            Register(item, stats);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddItem(ItemBase item, Func<int, List<float>> values, params Line[] lines)
        {
            var stats = Create(lines);
            stats.calculateValuesFlat = values;
            Register(item, stats);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddEquipment(EquipmentBase equipment, Func<List<float>> values, params Line[] lines)
        {
            // The same guard as Register: a null, destroyed or uncatalogued equipment is skipped,
            // so a lambda capturing a null lookup is never stored.
            if (equipment == null || !equipment.EquipmentDef || equipment.EquipmentDef.equipmentIndex == EquipmentIndex.None)
                return;
            var stats = Create(lines);
            // Equipment has no stack count, so the count argument LookingGlass passes is
            // discarded.
            stats.calculateValuesFlat = _ => values();
            // Plain assignment, so an existing definition at this index is replaced.
            ItemDefinitions.allEquipmentDefinitions[(int)equipment.EquipmentDef.equipmentIndex] = stats;
        }

        /// <summary>
        /// Returns the first enabled content object of type T, or null when that content is
        /// disabled. Every caller passes the result through a null-checking registration path.
        /// </summary>
        private static T Find<T>() where T : ContentBase => Main.EnabledContent.OfType<T>().FirstOrDefault();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddMasterItem(ItemBase item, Func<CharacterMaster, int, List<float>> values, params Line[] lines)
        {
            var stats = Create(lines);
            stats.calculateValues = values;
            Register(item, stats);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Register(ItemBase item, ItemStatsDef def)
        {
            // The implicit Unity bool check also rejects an ItemDef that is null or destroyed. Any
            // skipped item simply gets no stats, with no error.
            if (item == null || !item.ItemDef || item.ItemDef.itemIndex == ItemIndex.None)
                return;
            ItemDefinitions.allItemDefinitions[(int)item.ItemDef.itemIndex] = def;
        }

        /// <summary>
        /// Linear stacking, where the first copy gives initial and each extra copy adds additional.
        /// For example, initial 10, additional 5 and count 3 give 10 + 5×2 = 20, and count 1 gives
        /// 10.
        /// </summary>
        private static float Stack(float initial, float additional, int count) => initial + additional * (count - 1);

        /// <summary>
        /// Treats luck as rerolls. Positive luck succeeds if any of luck+1 rolls does, and negative
        /// luck needs all |luck|+1 rolls to succeed. For example, with p = 0.1, luck 1 gives 1 −
        /// 0.9² = 0.19 and luck −1 gives 0.1² = 0.01.
        /// </summary>
        private static float ChanceWithLuck(float chance, float luck)
        {
            // Clamps the chance into 0..1 so the powers below stay within 0..1.
            chance = Math.Max(0f, Math.Min(chance, 1f));
            // Rounds luck up, so 0.5 counts as one extra roll while −0.5 becomes 0 and leaves the
            // chance unchanged.
            int luckAttemps = (int)Math.Ceiling(luck);
            if (luckAttemps > 0)
                return 1f - (float)(Math.Pow(1f - chance, luckAttemps + 1));
            if (luckAttemps < 0)
                return (float)Math.Pow(chance, -luckAttemps + 1);
            return chance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterItemStats()
        {
            // The batches run in sequence, so an exception in one stops every registration after
            // it. The error is only logged.
            try
            {
                // These two items are found through their static Instance rather than Find, and
                // each returns early on its own when that Instance is null.
                RegisterBeckoningCat();
                RegisterTelescopicSight();
                RegisterTier1();
                RegisterTier2();
                RegisterTier3();
            }
            catch (Exception e)
            {
                Log.Error("Failed to register LookingGlass item stats: " + e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterEquipmentStats()
        {
            try
            {
                var meds = Find<Prescriptions>();
                // The lambda reads the equipment's fields each time it is called, not once at
                // registration.
                AddEquipment(meds, () => new List<float>
                {
                    meds.attackSpeed * 0.01f,
                    meds.damage * 0.01f,
                    meds.armor,
                    meds.duration
                },
                new Line("Attack Speed: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Damage: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Armor: ", ItemStatsDef.ValueType.Armor, ItemStatsDef.MeasurementUnits.Number),
                new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

                var thqwib = Find<Thqwib>();
                AddEquipment(thqwib, () => new List<float>
                {
                    thqwib.amount,
                    thqwib.damage * 0.01f,
                    thqwib.onKillChance * 0.01f
                },
                new Line("Thqwibs: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Number),
                new Line("Damage per Thqwib: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("On-Kill Chance per Thqwib: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage));
            }
            catch (Exception e)
            {
                Log.Error("Failed to register LookingGlass equipment stats: " + e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterTier1()
        {
            var root = Find<BitterRoot>();
            // Regen is a flat value per kill, while the duration grows linearly with stacks.
            AddItem(root, count => new List<float>
            {
                root.regen,
                root.duration * count
            },
            new Line("Regen per Kill: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.FlatHealing),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var savings = Find<LifeSavings>();
            // The second value is the raw stack count, displayed as stages left.
            AddItem(savings, count => new List<float>
            {
                savings.ScaledMoney(),
                count
            },
            new Line("Gold per Stage: ", ItemStatsDef.ValueType.Gold, ItemStatsDef.MeasurementUnits.Money),
            new Line("Stages Left: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Number));

            var nugget = Find<MeatNugget>();
            // The chance is scaled by the proc coefficient and converted to a fraction before luck
            // is applied. The last value is the stack count only when regenStacks is set,
            // otherwise 1.
            AddProcItem(nugget, (luck, count, procCoefficient) => new List<float>
            {
                ChanceWithLuck(nugget.procChance * procCoefficient * 0.01f, luck),
                nugget.regen,
                Stack(nugget.duration, nugget.durationStack, count),
                nugget.regenStacks ? count : 1
            },
            new Line("Nugget Chance: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Regen per Nugget: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.FlatHealing),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds),
            new Line("Max Nugget Stacks: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Number));

            var vial = Find<MysteriousVial>();
            AddItem(vial, count => new List<float> { vial.regen * count },
            new Line("Regen: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.FlatHealing));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterTier2()
        {
            var cell = Find<EnergyCell>();
            // Only the maximum attack speed stacks, and the health threshold stays fixed.
            AddItem(cell, count => new List<float>
            {
                Stack(cell.maxBonus, cell.maxBonusStack, count) * 0.01f,
                cell.fullBonusHealth * 0.01f
            },
            new Line("Max Attack Speed: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Full Bonus Below: ", ItemStatsDef.ValueType.Health, ItemStatsDef.MeasurementUnits.PercentHealth));

            var gun = Find<GoldenGun>();
            AddMasterItem(gun, (master, count) =>
            {
                float cap = gun.GoldCap(count);
                float max = gun.MaxBonus(count) * 0.01f;
                // The bonus grows with the fraction of the gold cap held, capped at 1, and is
                // floored to a whole percent before conversion. For example, MaxBonus 40, money 50
                // and cap 100 give floor(20) = 20, so 0.20. Without a master the value is 0.
                float current = master ? (float)Math.Floor(gun.MaxBonus(count) * Math.Min(master.money / cap, 1f)) * 0.01f : 0f;
                return new List<float> { current, max, cap };
            },
            new Line("Current Damage: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Max Damage: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Gold for Max: ", ItemStatsDef.ValueType.Gold, ItemStatsDef.MeasurementUnits.Money));

            var heart = Find<GuardiansHeart>();
            AddItem(heart, count => new List<float>
            {
                heart.shield * count,
                heart.armor,
                heart.armorDuration * (1f + heart.armorDurationStack * 0.01f * (count - 1))
            },
            new Line("Shield: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.FlatHealth),
            new Line("Armor on Shield Break: ", ItemStatsDef.ValueType.Armor, ItemStatsDef.MeasurementUnits.Number),
            new Line("Armor Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var shackles = Find<PrisonShackles>();
            AddItem(shackles, count => new List<float>
            {
                shackles.slow * 0.01f,
                Stack(shackles.duration, shackles.durationStack, count)
            },
            new Line("Attack Speed Slow: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var jetpack = Find<RustyJetpack>();
            AddItem(jetpack, count => new List<float>
            {
                jetpack.jumpPower * 0.01f * count,
                Math.Min(jetpack.fallReduction, 100f) * 0.01f
            },
            new Line("Jump Height: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Gravity Cancelled: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage));

            var shopper = Find<SmartShopper>();
            AddItem(shopper, count => new List<float>
            {
                shopper.goldBonus * 0.01f * count
            },
            new Line("Bonus Gold: ", ItemStatsDef.ValueType.Gold, ItemStatsDef.MeasurementUnits.Percentage));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterTier3()
        {
            var lopper = Find<Lopper>();
            // Both the per-percent bonus and its cap scale linearly with stacks.
            AddItem(lopper, count => new List<float>
            {
                lopper.bonusPerPercent * 0.01f * count,
                lopper.maxBonus * 0.01f * count
            },
            new Line("Damage per 1% Missing Health: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Max Damage: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage));

            var mitosis = Find<RapidMitosis>();
            AddItem(mitosis, count => new List<float>
            {
                mitosis.EquipmentReduction(count),
                mitosis.skillReduction * 0.01f,
                mitosis.duration
            },
            new Line("Equipment Cooldown Reduction: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Skill Cooldown Reduction: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var armor = Find<RepulsionArmor>();
            // Only the duration stacks here. The hit threshold and armor are fixed.
            AddItem(armor, count => new List<float>
            {
                armor.hitsNeeded,
                armor.armor,
                Stack(armor.duration, armor.durationStack, count)
            },
            new Line("Hits to Activate: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Number),
            new Line("Armor: ", ItemStatsDef.ValueType.Armor, ItemStatsDef.MeasurementUnits.Number),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var thallium = Find<Thallium>();
            AddProcItem(thallium, (luck, count, procCoefficient) =>
            {
                // The base duration is at least 1 second. Unless fixedDuration is set, 2 seconds
                // are added per extra stack, so poisonDuration 0.5 at count 3 gives 1 + 4 = 5.
                float duration = Math.Max(thallium.poisonDuration, 1f) + (thallium.fixedDuration ? 0f : 2f * (count - 1));
                return new List<float>
                {
                    ChanceWithLuck(thallium.procChance * procCoefficient * 0.01f, luck),
                    thallium.totalDamage * 0.01f * (1f + 0.5f * (count - 1)),
                    duration
                };
            },
            new Line("Poison Chance: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Poison Damage (of Victim Damage): ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var ring = Find<WickedRing>();
            // The cooldown reduction per kill is linear in stacks.
            AddItem(ring, count => new List<float>
            {
                ring.seconds * count
            },
            new Line("Cooldown Reduction per Kill: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));

            var hitList = Find<HitList>();
            AddItem(hitList, count => new List<float>
            {
                Stack(hitList.markChance, hitList.markChanceStack, count) * 0.01f,
                hitList.damageBonus * 0.01f,
                hitList.duration
            },
            new Line("Mark Chance: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Damage per Marked Kill: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Duration: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterBeckoningCat()
        {
            var cat = BeckoningCat.Instance;
            if (cat == null)
                return;
            AddMasterItem(cat, (master, count) =>
            {
                // Luck applies only when the item is configured to use it and a master is present,
                // otherwise it is 0.
                float luck = cat.usesLuck && master ? master.luck : 0f;
                // The stacked chance is capped by capChance before luck. For example, base 5,
                // stack 5, cap 12 and count 3 give min(15, 12) = 12, so 0.12.
                float chance = ChanceWithLuck(Math.Min(Stack(cat.baseChance, cat.stackChance, count), cat.capChance) * 0.01f, luck);
                float rare = ChanceWithLuck(Stack(cat.redChance, cat.redStack, count) * 0.01f, luck);
                // The uncommon roll only matters when the rare roll fails, hence the (1 − rare)
                // factor. For example, rare 0.1 and green 0.3 give 0.9 × 0.3 = 0.27.
                float uncommon = (1 - rare) * ChanceWithLuck(Stack(cat.greenChance, cat.greenStack, count) * 0.01f, luck);
                // Clamps the drop chance to 0..1 again for display.
                return new List<float> { Math.Max(0, Math.Min(chance, 1)), uncommon, rare };
            },
            new Line("Drop Chance (per elite affix): ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Uncommon Chance: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Rare Chance: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterTelescopicSight()
        {
            var sight = TelescopicSight.Instance;
            if (sight == null)
                return;
            AddProcItem(sight, (luck, count, procCoefficient) => new List<float>
            {
                ChanceWithLuck(Stack(sight.baseChance, sight.stackChance, count) * procCoefficient * 0.01f, luck),
                (float)Math.Ceiling(Math.Max(sight.minimumCooldown, Stack(sight.cooldown, -sight.cooldownStack, count))),
                sight.exceptionHealthPercentage * 0.01f
            },
            new Line("Instakill Chance: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Cooldown: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Seconds),
            new Line("Damage to Exceptions: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.PercentHealth));
        }

        /// <summary>
        /// One displayed stat row, whose three fields become one entry in each of the def's
        /// parallel lists.
        /// </summary>
        private struct Line
        {
            public string description;
            public ItemStatsDef.ValueType valueType;
            public ItemStatsDef.MeasurementUnits units;

            public Line(string description, ItemStatsDef.ValueType valueType, ItemStatsDef.MeasurementUnits units)
            {
                this.description = description;
                this.valueType = valueType;
                this.units = units;
            }
        }
    }
}
