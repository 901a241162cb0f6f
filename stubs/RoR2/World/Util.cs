// Stand-in for RoR2's Util (the game's helpers src/ calls: luck rolls, on-hit proc damage, safe look
// rotation), HG's ArrayUtils, and the namespaces src/ imports without using anything from them.
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        // Rolls once, plus once per point of luck (rounded up): positive luck keeps the best roll,
        // negative luck the worst.
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f)
            {
                return false;
            }
            float roll = Random.Range(0f, 100f);
            int extraRolls = Mathf.CeilToInt(Mathf.Abs(luck));
            for (int i = 0; i < extraRolls; i++)
            {
                float next = Random.Range(0f, 100f);
                roll = luck > 0f ? Mathf.Min(roll, next) : Mathf.Max(roll, next);
            }
            return roll <= percentChance;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster)
        {
            return CheckRoll(percentChance, effectOriginMaster ? effectOriginMaster.luck : 0f, effectOriginMaster);
        }

        // The damage of a proc: the hit's damage scaled by the coefficient, capped so a weak hit
        // does not gain more than the coefficient's share of the damage stat; at least 1.
        public static float OnHitProcDamage(float damageThatProccedIt, float damageStat, float damageCoefficient)
        {
            float capped = damageThatProccedIt + (damageCoefficient - 1f) * damageStat;
            return Mathf.Max(1f, Mathf.Min(capped, damageThatProccedIt * damageCoefficient));
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > float.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }
    }
}

namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, in T value)
        {
            array = array ?? new T[0];
            System.Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }
    }
}

namespace HGCSharpUtils
{
    internal static class Placeholder
    {
    }
}

namespace RoR2.ExpansionManagement
{
    internal static class Placeholder
    {
    }
}
