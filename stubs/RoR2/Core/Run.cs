// Stand-in for RoR2's Run, Stage, difficulties (DifficultyIndex/DifficultyDef/DifficultyCatalog),
// Xoroshiro128Plus, CombatDirector's elite tiers and Language (token lookup).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Count }

    public partial class DifficultyDef
    {
        public readonly float scalingValue;
        public readonly string nameToken;
        public readonly bool countsAsHardMode;

        public DifficultyDef(float scalingValue, string nameToken, bool countsAsHardMode)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
            this.countsAsHardMode = countsAsHardMode;
        }
    }

    public static class DifficultyCatalog
    {
        internal static DifficultyDef[] difficultyDefs = Array.Empty<DifficultyDef>();

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) =>
            difficultyIndex >= 0 && (int)difficultyIndex < difficultyDefs.Length ? difficultyDefs[(int)difficultyIndex] : null;
    }

    public partial class Run : MonoBehaviour
    {
        public static Run instance;

        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public int stageClearCount;
        public float difficultyCoefficient = 1f;
        public float fixedTime;
        public Xoroshiro128Plus treasureRng = new Xoroshiro128Plus(0UL);
        public List<PickupIndex> availableTier1DropList = new List<PickupIndex>();
        public List<PickupIndex> availableTier2DropList = new List<PickupIndex>();
        public List<PickupIndex> availableTier3DropList = new List<PickupIndex>();

        private void Awake() => instance = this;

        private void FixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            RecalculateDifficultyCoefficent();
        }

        // Grows with each whole minute of the run (faster on harder difficulties) and by 15% per
        // cleared stage.
        public void RecalculateDifficultyCoefficent()
        {
            // This matches the game's formula for a single player. The game also scales the base
            // term and the time term by the number of players, which is not done here.
            DifficultyDef def = DifficultyCatalog.GetDifficultyDef(selectedDifficulty);
            float scaling = def != null ? def.scalingValue : 1f;
            float minutes = Mathf.Floor(fixedTime / 60f);
            difficultyCoefficient = (1f + 0.0506f * scaling * minutes) * Mathf.Pow(1.15f, stageClearCount);
        }

        public int GetDifficultyScaledCost(int baseCost, float difficultyCoefficient) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));

        /// <summary>
        /// Only the tier 1, 2 and 3 lists are built, from every item that is not hidden. The game's
        /// Run also keeps equipment, lunar, boss and void drop lists, and leaves out items not
        /// enabled for the run.
        /// </summary>
        internal void BuildDropLists()
        {
            availableTier1DropList.Clear();
            availableTier2DropList.Clear();
            availableTier3DropList.Clear();
            foreach (ItemDef item in ItemCatalog.itemDefs)
            {
                if (item.hidden) continue;
                List<PickupIndex> list = item.tier == ItemTier.Tier1 ? availableTier1DropList : item.tier == ItemTier.Tier2 ? availableTier2DropList : item.tier == ItemTier.Tier3 ? availableTier3DropList : null;
                list?.Add(PickupCatalog.FindPickupIndex(item.itemIndex));
            }
        }
    }

    public partial class Stage : MonoBehaviour
    {
        public static Stage instance;
        public static event Action<Stage> onServerStageBegin;

        public float entryDifficultyCoefficient = 1f;

        private void Awake() => instance = this;

        /// <summary>
        /// Here the event fires only when the host calls this, from HostGame.BeginStage, while the
        /// game's Stage raises it itself when a stage starts on the server.
        /// </summary>
        internal void BeginServer() => onServerStageBegin?.Invoke(this);
    }

    // The stage's scene info: its monster pool, by category ("Basic Monsters", "Minibosses",
    // "Champions"); R2API's DirectorAPI adds to it when the stage begins.
    public partial class ClassicStageInfo : MonoBehaviour
    {
        public static ClassicStageInfo instance;

        /// <summary>
        /// This is a plain dictionary of card lists, unlike the game, where monsterCategories is a
        /// DirectorCardCategorySelection.
        /// </summary>
        public readonly Dictionary<string, List<DirectorCard>> monsterCategories = new Dictionary<string, List<DirectorCard>>
        {
            { "Basic Monsters", new List<DirectorCard>() },
            { "Minibosses", new List<DirectorCard>() },
            { "Champions", new List<DirectorCard>() },
        };

        private void Awake() => instance = this;
    }

    // The game's random number generator (xoroshiro128+, seeded through splitmix64).
    public partial class Xoroshiro128Plus
    {
        private ulong state0, state1;

        public Xoroshiro128Plus(ulong seed)
        {
            state0 = SplitMix(ref seed);
            state1 = SplitMix(ref seed);
        }

        private static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        public ulong Next()
        {
            ulong s0 = state0, s1 = state1, result = s0 + s1;
            s1 ^= s0;
            state0 = ((s0 << 55) | (s0 >> 9)) ^ s1 ^ (s1 << 14);
            state1 = (s1 << 36) | (s1 >> 28);
            return result;
        }

        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(Next() % (ulong)Math.Max(1, maxExclusive - minInclusive));

        public T NextElementUniform<T>(List<T> list) => list[RangeInt(0, list.Count)];

    }

    public partial class CombatDirector : MonoBehaviour
    {
        public class EliteTierDef
        {
            public EliteDef[] eliteTypes = Array.Empty<EliteDef>();
            public float costMultiplier = 1f;
            public bool canSelectWithoutAvailableEliteDef;
        }

        // The game's tiers, set at boot: [0] no elites, [1] regular, [2] Honor, [3] regular on
        // Monsoon, [4] Honor on Monsoon.
        public static EliteTierDef[] eliteTiers = Array.Empty<EliteTierDef>();
    }

    public partial class Language
    {
        public static Language currentLanguage = new Language();

        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;

        // An unknown token shows as itself, as in the game.
        public string GetLocalizedStringByToken(string token) => token != null && stringsByToken.TryGetValue(token, out string text) ? text : token;

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
    }
}
