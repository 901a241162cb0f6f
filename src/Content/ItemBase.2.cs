using R2API;
using RoR2;
using System;
using UnityEngine;

namespace LostInTransitLegacy.Content {
  public abstract class ItemBase : ContentBase {
    public abstract string Token { get; }
    public abstract ItemTier Tier { get; }
    public abstract string PickupText { get; }
    public abstract string DescriptionText { get; }
    public abstract string LoreText { get; }
    public abstract GameObject PickupModel { get; }
    public abstract Sprite Icon { get; }

    public ItemDef ItemDef { get; private set; }

    public override string ConfigSection => "Item: " + Name;
    public virtual ItemTag[] Tags => Array.Empty<ItemTag>();

    /// <summary>
    /// The token suffixes written here must match those passed to CustomItem below, or the texts
    /// will not resolve.
    /// </summary>
    protected void CreateItem() {
      string tokenPrefix = "LITLEGACY_ITEM_" + Token;
      LanguageAPI.Add(tokenPrefix + "_NAME", Name);
      LanguageAPI.Add(tokenPrefix + "_PICKUP", PickupText);
      LanguageAPI.Add(tokenPrefix + "_DESC", DescriptionText);
      LanguageAPI.Add(tokenPrefix + "_LORE", LoreText);

      CustomItem customItem = new CustomItem(
        "LITLegacy" + Token,
        tokenPrefix + "_NAME", tokenPrefix + "_DESC", tokenPrefix + "_LORE", tokenPrefix + "_PICKUP",
        Icon, PickupModel, Tier, Tags, true, false, (UnlockableDef)null,
        new ItemDisplayRuleDict(Array.Empty<ItemDisplayRule>()));
      // ItemDef is saved before registering so GetCount has it as soon as the item exists.
      ItemDef = customItem.ItemDef;
      ItemAPI.Add(customItem);
    }

    protected int GetCount(CharacterBody body) {
      // Unity's null check also catches destroyed bodies and bodies with no inventory; both count
      // as zero items.
      if (!body || !body.inventory) {
        return 0;
      }
      return body.inventory.GetItemCountEffective(ItemDef);
    }
  }
}
