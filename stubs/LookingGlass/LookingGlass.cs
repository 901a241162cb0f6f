// Stand-in for the LookingGlass mod (its own DLL): the plugin (GUID droppod.lookingglass) and its item
// stats definitions, registered by catalog index, which it turns into an item's tooltip stat lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using LookingGlass.ItemStatsNameSpace;
using RoR2;

namespace LookingGlass
{
    [BepInPlugin("droppod.lookingglass", "LookingGlass", "1.0.0")]
    public class LookingGlassPlugin : BaseUnityPlugin
    {
        // The stat lines of an item's or equipment's tooltip for a holder of count stacks.
        public static List<string> GetStatLines(ItemStatsDef stats, CharacterMaster master, int count, float procCoefficient = 1f)
        {
            List<float> values = stats.calculateValuesNew != null ? stats.calculateValuesNew(master ? master.luck : 0f, count, procCoefficient)
                : stats.calculateValues != null ? stats.calculateValues(master, count)
                : stats.calculateValuesFlat(count);
            var lines = new List<string>();
            for (int i = 0; i < stats.descriptions.Count; i++)
            {
                lines.Add(stats.descriptions[i] + Format(values[i], stats.measurementUnits[i]));
            }
            return lines;
        }

        private static string Format(float value, ItemStatsDef.MeasurementUnits units)
        {
            string Number(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
            switch (units)
            {
                case ItemStatsDef.MeasurementUnits.Percentage:
                    return Number(value * 100f) + "%";
                case ItemStatsDef.MeasurementUnits.PercentHealth:
                    return Number(value * 100f) + "% health";
                case ItemStatsDef.MeasurementUnits.FlatHealth:
                    return Number(value) + " HP";
                case ItemStatsDef.MeasurementUnits.FlatHealing:
                    return Number(value) + " HP/s";
                case ItemStatsDef.MeasurementUnits.Money:
                    return "$" + Number(value);
                case ItemStatsDef.MeasurementUnits.Seconds:
                    return Number(value) + "s";
                default:
                    return Number(value);
            }
        }

        private void Awake() => Logger.LogInfo("LookingGlass loaded");
    }
}

namespace LookingGlass.ItemStatsNameSpace
{
    public class ItemStatsDef
    {
        public enum ValueType { Healing, Damage, Utility, Health, Armor, Gold }

        public enum MeasurementUnits { Percentage, FlatHealth, PercentHealth, FlatHealing, Number, Money, Seconds }

        public enum ChanceScaling { Linear, ProcCoefficient }

        public List<string> descriptions = new List<string>();
        public List<ValueType> valueTypes = new List<ValueType>();
        public List<MeasurementUnits> measurementUnits = new List<MeasurementUnits>();
        public bool hasChance;
        public ChanceScaling chanceScaling;
        public Func<CharacterMaster, int, List<float>> calculateValues;
        public Func<int, List<float>> calculateValuesFlat;
        public Func<float, int, float, List<float>> calculateValuesNew;
    }

    // The registered stats, keyed by item or equipment catalog index.
    public static class ItemDefinitions
    {
        public static readonly Dictionary<int, ItemStatsDef> allItemDefinitions = new Dictionary<int, ItemStatsDef>();
        public static readonly Dictionary<int, ItemStatsDef> allEquipmentDefinitions = new Dictionary<int, ItemStatsDef>();
    }
}
