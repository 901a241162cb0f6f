/*
 * Equipment that gives its user a timed buff, which a stat hook turns into extra attack speed,
 * damage and armor. The bonuses and duration are configured in Init and also fill the description
 * text, so the numbers shown follow the settings. Activate fails only when the slot has no body.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Equipment
{
    public class Prescriptions : EquipmentBase
    {
        /// <summary>
        /// Attack speed and damage are in percent, armor is a flat amount, and duration is in
        /// seconds.
        /// </summary>
        internal float attackSpeed;
        internal float damage;
        internal float armor;
        internal float duration;

        private BuffDef medsBuff;

        public override string Name => "Prescriptions";
        public override string Token => "PRESCRIPTIONS";
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupPrescriptions");
        public override Sprite Icon => LITAssets.LoadSprite("texIconPrescriptionsPickup");

        public override string PickupText => "Increase damage, attack speed, and armor.";
        /// <summary>
        /// Expression-bodied, so the string is rebuilt from the current field values each time it
        /// is read.
        /// </summary>
        public override string DescriptionText => $"Increase <style=cIsDamage>attack speed</style> by <style=cIsDamage>{attackSpeed}%</style>, <style=cIsDamage>damage</style> by <style=cIsDamage>{damage}%</style>, and <style=cIsUtility>armor</style> by <style=cIsUtility>{armor}</style> for <style=cIsUtility>{duration}</style> seconds.";
        public override string LoreText => "Order: C. Licht's Medicine for 4/56\nTracking Number: 643*******\nEstimated Delivery: 04/03/2056\nShipping Method: High Priority\nShipping Address: 554 Washington St., Corydon, Earth\nShipping Details: \n\nCalvin Lichgt's monthly prescriptions. Should not be left unrefrigerated for more than 6 hours.\n\nTake one tablet daily with your evening meal. If you take more than one, you may suffer negative side effects.\n\nI mean it. Do NOT take more thna one per day. Neither of us want a repeat of last month.";

        public override void Init()
        {
            attackSpeed = Bind("Attack Speed", 70f, "Attack speed bonus, in percent.");
            damage = Bind("Damage", 20f, "Damage bonus, in percent.");
            armor = Bind("Armor", 20f, "Armor bonus.");
            duration = Bind("Duration", 12f, "Seconds the bonus lasts.");

            CreateEquipment(45f);

            medsBuff = ContentBase.CreateBuff("Prescriptions", LITAssets.LoadSprite("texIconMedsBUff"), Color.white, false, false, false);

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        protected override bool Activate(EquipmentSlot slot)
        {
            CharacterBody body = slot.characterBody;
            if (!body)
                return false;

            body.AddTimedBuff(medsBuff, duration);
            return true;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(medsBuff))
            {
                // The percent settings are scaled into multiplier terms. The default 70 becomes
                // +0.7, which on its own lifts attack speed to 1.7 times, and the default damage
                // of 20 becomes +0.2. Armor is added as a flat 20.
                args.attackSpeedMultAdd += attackSpeed * 0.01f;
                args.damageMultAdd += damage * 0.01f;
                args.armorAdd += armor;
            }
        }
    }
}
