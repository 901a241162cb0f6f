/*
 * Builds the content for one elite type from the abstract properties a subclass supplies.
 * CreateElite binds four config multipliers, registers language tokens, creates an affix buff and
 * an affix equipment that grants that buff passively, then makes two EliteDefs through AddEliteDef
 * and hands each to R2API with its tier defs. Subclasses call CreateElite from Init, so every
 * member it reads must be usable by then. Afterwards AffixBuff, AffixEquipment and EliteDefs hold
 * the created defs for the subclass to hook into.
 */
using R2API;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LostInTransitLegacy.Content
{
    public abstract class EliteBase : ContentBase
    {
        // Abstract:

        public abstract string Token { get; }

        /// <summary>The elite ring color.</summary>
        public abstract Color32 EliteColor { get; }
        /// <summary>The elite buff color.</summary>
        public abstract Color BuffColor { get; }

        /// <summary>Equipment display name</summary>
        public abstract string EquipmentName { get; }
        /// <summary> (instability, tar, etc)</summary>
        public abstract string AspectWord { get; }
        /// <summary>Affix cooldown (seconds)</summary>
        public abstract float EquipmentCooldown { get; }

        /// <summary>The icon of the affix buff.</summary>
        public abstract Sprite BuffIcon { get; }
        /// <summary>The icon of the affix equipment.</summary>
        public abstract Sprite EquipmentIcon { get; }
        /// <summary>The model of the affix equipment's pickup.</summary>
        public abstract GameObject PickupModel { get; }
        /// <summary>The color ramp applied to the elite's texture.</summary>
        public abstract Texture2D EliteRamp { get; }

        // Equipment

        public abstract GameObject DisplayPrefab { get; }
        /// <summary>
        /// Passed together with DisplayPrefab to ItemDisplays.Register for the affix equipment.
        /// </summary>
        internal abstract ItemDisplays.Rule[] DisplayRules { get; }

        // Elite:

        public BuffDef AffixBuff { get; private set; }
        /// <summary>
        /// Set by CreateElite before any EliteDef is made, because AddEliteDef reads it.
        /// </summary>
        public EquipmentDef AffixEquipment { get; private set; }
        /// <summary>
        /// The elite defs (2 of them, the first is the regular tier, the other is the Artifact of Honor tier)
        /// </summary>
        public List<EliteDef> EliteDefs { get; } = new List<EliteDef>();

        /// <summary>
        /// For a Name of Volatile this gives the section "Elite: Volatile"; ConfigName strips
        /// characters the config file can't hold.
        /// </summary>
        public override string ConfigSection => "Elite: " + ConfigName;

        protected void CreateElite()
        {
            // Bind returns the value once, so a later config change does not alter EliteDefs that
            // were already built.
            var health = Bind("Health Multiplier", 4f, "Health multiplier of the regular (stages 1+) variant.");
            var damage = Bind("Damage Multiplier", 2f, "Damage multiplier of the regular (stages 1+) variant.");
            var honorHealth = Bind("Honor Health Multiplier", 2.5f, "Health multiplier of the variant used with the Artifact of Honor.");
            var honorDamage = Bind("Honor Damage Multiplier", 1.5f, "Damage multiplier of the variant used with the Artifact of Honor.");

            // The modifier text is Name followed by {0}, the slot that the body's own name fills.
            var tokenElite = "LITLEGACY_ELITE_MODIFIER_" + Token;
            var tokenEquip = "LITLEGACY_EQUIP_AFFIX" + Token;
            LanguageAPI.Add(tokenElite, Name + " {0}");
            LanguageAPI.Add(tokenEquip + "_NAME", EquipmentName);
            LanguageAPI.Add(tokenEquip + "_PICKUP", $"Become an aspect of {AspectWord}.");
            LanguageAPI.Add(tokenEquip + "_DESC", $"Become an aspect of {AspectWord}.");
            LanguageAPI.Add(tokenEquip + "_LORE", "");

            // canStack stays false, as BuffBehaviours.Register requires for a buff that drives a
            // behaviour.
            AffixBuff = ScriptableObject.CreateInstance<BuffDef>();
            AffixBuff.name = "bdLITLegacyAffix" + Token;
            AffixBuff.buffColor = BuffColor;
            AffixBuff.iconSprite = BuffIcon;
            AffixBuff.canStack = false;
            AffixBuff.isDebuff = false;
            AffixBuff.isCooldown = false;

            AffixEquipment = ScriptableObject.CreateInstance<EquipmentDef>();
            AffixEquipment.name = "LITLegacyAffix" + Token;
            AffixEquipment.nameToken = tokenEquip + "_NAME";
            AffixEquipment.pickupToken = tokenEquip + "_PICKUP";
            AffixEquipment.descriptionToken = tokenEquip + "_DESC";
            AffixEquipment.loreToken = tokenEquip + "_LORE";
            AffixEquipment.pickupModelPrefab = PickupModel;
            AffixEquipment.pickupIconSprite = EquipmentIcon;
            AffixEquipment.cooldown = EquipmentCooldown;
            // Holding the equipment grants AffixBuff passively, which is how a body carrying it
            // gets this elite's buff.
            AffixEquipment.passiveBuffDef = AffixBuff;
            AffixEquipment.colorIndex = ColorCatalog.ColorIndex.Equipment;
            AffixEquipment.canDrop = false;
            AffixEquipment.enigmaCompatible = false;
            AffixEquipment.canBeRandomlyTriggered = false;
            AffixEquipment.isBoss = false;
            AffixEquipment.isLunar = false;
            AffixEquipment.appearsInSinglePlayer = true;
            AffixEquipment.appearsInMultiPlayer = true;
            // .00025 is a 0.025% chance per death.
            AffixEquipment.dropOnDeathChance = .00025f;
            // Registered with an empty display rule set; the visible display comes from
            // ItemDisplays.Register on the next line.
            ItemAPI.Add(new CustomEquipment(AffixEquipment, new ItemDisplayRuleDict(Array.Empty<ItemDisplayRule>())));
            ItemDisplays.Register(AffixEquipment, DisplayPrefab, DisplayRules);

            // The regular variant goes into the regular and monsoon tiers and the Honor variant
            // into the two Honor tiers; both share one modifier token and one equipment.
            var regular = AddEliteDef("", tokenElite, health, damage,
                VanillaEliteTier.Regular, VanillaEliteTier.Monsoon);
            AddEliteDef("Honor", tokenElite, honorHealth, honorDamage,
                VanillaEliteTier.Honor, VanillaEliteTier.HonorMonsoon);

            // The buff links back only to the regular EliteDef, and it is added to content only
            // after that link is set.
            AffixBuff.eliteDef = regular;
            ContentAddition.AddBuffDef(AffixBuff);
        }

        /// <summary>
        /// Names follow "edLITLegacy" + Token + suffix, so for VOLATILE the variants are
        /// edLITLegacyVOLATILE and edLITLegacyVOLATILEHonor. Each def is appended to EliteDefs in
        /// creation order, which puts the regular one first.
        /// </summary>
        private EliteDef AddEliteDef(string suffix, string modifierToken, float health, float damage, params VanillaEliteTier[] tiers)
        {
            var elite = ScriptableObject.CreateInstance<EliteDef>();
            elite.name = "edLITLegacy" + Token + suffix;
            elite.modifierToken = modifierToken;
            elite.color = EliteColor;
            elite.eliteEquipmentDef = AffixEquipment;
            elite.healthBoostCoefficient = health;
            elite.damageBoostCoefficient = damage;
            EliteAPI.Add(new CustomElite(elite, TierDefs(tiers), EliteRamp));
            EliteDefs.Add(elite);
            return elite;
        }

        /// <summary>
        /// Flattens the tier defs of every requested vanilla tier into one sequence, skipping any
        /// null entry.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<CombatDirector.EliteTierDef> TierDefs(VanillaEliteTier[] tiers)
        {
            foreach (var tier in tiers)
            foreach (var def in EliteAPI.GetEliteTierEnumerable(tier))
            {
                if (def == null) continue;
                yield return def;
            }
        }
    }
}
