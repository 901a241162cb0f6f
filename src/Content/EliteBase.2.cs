using static LostInTransitLegacy.Elites.EliteDisplays;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using static RoR2.CombatDirector;

namespace LostInTransitLegacy.Content {
  public abstract class EliteBase : ContentBase {
    /// <summary>
    /// Identifier of this elite type. Each elite adds two EliteDefs: one targeted at the
    /// regular elites and one at the artifact ones, so make sure the tokens don't overlap.
    /// </summary>
    public abstract string Token { get; }
    public abstract Color32 EliteColor { get; }
    public abstract Color BuffColor { get; }
    public abstract string EquipmentName { get; }
    public abstract string AspectWord { get; }
    public abstract float EquipmentCooldown { get; }
    public abstract Sprite BuffIcon { get; }
    public abstract Sprite EquipmentIcon { get; }
    public abstract GameObject PickupModel { get; }
    public abstract Texture2D EliteRamp { get; }
    public abstract GameObject DisplayPrefab { get; }
    internal abstract Rule[] DisplayRules { get; }

    public BuffDef AffixBuff { get; private set; }
    public EquipmentDef AffixEquipment { get; private set; }
    public List<EliteDef> EliteDefs { get; } = new List<EliteDef>();

    public override string ConfigSection => "Elite: " + Name;

    /// <summary>
    /// Health and damage multipliers come from config, so a value of 1 leaves that stat unscaled
    /// for the variant.
    /// </summary>
    protected void CreateElite() {
      float healthMultiplier = Bind("Health Multiplier", 4f, "Health multiplier of the regular (stages 1+) variant.");
      float damageMultiplier = Bind("Damage Multiplier", 2f, "Damage multiplier of the regular (stages 1+) variant.");
      float honorHealthMultiplier = Bind("Honor Health Multiplier", 2.5f, "Health multiplier of the variant used with the Artifact of Honor.");
      float honorDamageMultiplier = Bind("Honor Damage Multiplier", 1.5f, "Damage multiplier of the variant used with the Artifact of Honor.");

      string modifierToken = "LITLEGACY_ELITE_MODIFIER_" + Token;
      // No underscore joins the prefix and Token here, unlike the modifier token, so "X" gives
      // "LITLEGACY_EQUIP_AFFIXX".
      string affixToken = "LITLEGACY_EQUIP_AFFIX" + Token;

      // The "{0}" placeholder is where the base character name goes, so the name reads as Name
      // followed by it.
      LanguageAPI.Add(modifierToken, Name + " {0}");
      LanguageAPI.Add(affixToken + "_NAME", EquipmentName);
      LanguageAPI.Add(affixToken + "_PICKUP", "Become an aspect of " + AspectWord + ".");
      LanguageAPI.Add(affixToken + "_DESC", "Become an aspect of " + AspectWord + ".");
      LanguageAPI.Add(affixToken + "_LORE", "");

      // The buff is built first because the equipment below links it as its passive buff.
      AffixBuff = ScriptableObject.CreateInstance<BuffDef>();
      AffixBuff.name = "bdLITLegacyAffix" + Token;
      AffixBuff.buffColor = BuffColor;
      AffixBuff.iconSprite = BuffIcon;
      AffixBuff.canStack = false;
      AffixBuff.isDebuff = false;
      AffixBuff.isCooldown = false;

      AffixEquipment = ScriptableObject.CreateInstance<EquipmentDef>();
      AffixEquipment.name = "LITLegacyAffix" + Token;
      AffixEquipment.nameToken = affixToken + "_NAME";
      AffixEquipment.pickupToken = affixToken + "_PICKUP";
      AffixEquipment.descriptionToken = affixToken + "_DESC";
      AffixEquipment.loreToken = affixToken + "_LORE";
      AffixEquipment.pickupModelPrefab = PickupModel;
      AffixEquipment.pickupIconSprite = EquipmentIcon;
      AffixEquipment.cooldown = EquipmentCooldown;
      AffixEquipment.passiveBuffDef = AffixBuff;
      AffixEquipment.colorIndex = ColorCatalog.ColorIndex.Equipment;
      AffixEquipment.canDrop = false;
      AffixEquipment.enigmaCompatible = false;
      AffixEquipment.canBeRandomlyTriggered = false;
      AffixEquipment.isBoss = false;
      AffixEquipment.isLunar = false;
      AffixEquipment.appearsInSinglePlayer = true;
      AffixEquipment.appearsInMultiPlayer = true;
      // A tiny drop chance, 0.00025, comes to about one drop per 4000 deaths of this elite.
      AffixEquipment.dropOnDeathChance = 0.00025f;
      ItemAPI.Add(new CustomEquipment(AffixEquipment, new ItemDisplayRuleDict(Array.Empty<ItemDisplayRule>())));

      // Runs after the equipment exists, since the displays are keyed to that definition.
      Elites.EliteDisplays.Register(AffixEquipment, DisplayPrefab, DisplayRules);

      // The regular variant spans Tier1 and Tier2Lunar; the empty suffix keeps its name as
      // "edLITLegacy" plus Token.
      EliteDef regularElite = AddEliteDef("", modifierToken, healthMultiplier, damageMultiplier,
        VanillaEliteTier.Tier1, VanillaEliteTier.Tier2Lunar);
      // The Honor variant shares the modifier token, so both show the same name in game.
      AddEliteDef("Honor", modifierToken, honorHealthMultiplier, honorDamageMultiplier,
        VanillaEliteTier.Tier1H, VanillaEliteTier.Tier2H);

      // Only the regular variant is linked back from the buff, even though the Honor one also
      // exists.
      AffixBuff.eliteDef = regularElite;
      // The buff is registered last, after eliteDef is set, so it is added with the link already
      // in place.
      ContentAddition.AddBuffDef(AffixBuff);
    }

    private EliteDef AddEliteDef(string suffix, string modifierToken, float health, float damage, params VanillaEliteTier[] tiers) {
      EliteDef eliteDef = ScriptableObject.CreateInstance<EliteDef>();
      eliteDef.name = "edLITLegacy" + Token + suffix;
      eliteDef.modifierToken = modifierToken;
      eliteDef.color = EliteColor;
      eliteDef.eliteEquipmentDef = AffixEquipment;
      eliteDef.healthBoostCoefficient = health;
      eliteDef.damageBoostCoefficient = damage;
      // The tier list is built lazily from TierDefs, so each tier is resolved when the list is
      // read.
      EliteAPI.Add(new CustomElite(eliteDef, TierDefs(tiers), EliteRamp));
      EliteDefs.Add(eliteDef);
      return eliteDef;
    }

    private static IEnumerable<EliteTierDef> TierDefs(VanillaEliteTier[] tiers) {
      foreach (VanillaEliteTier tier in tiers) {
        foreach (EliteTierDef tierDef in EliteAPI.GetEliteTierEnumerable(tier)) {
          // Tier entries can be null; they are dropped so no null tier is handed on.
          if (tierDef != null) {
            yield return tierDef;
          }
        }
      }
    }
  }
}
