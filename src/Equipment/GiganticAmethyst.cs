/*
 * Equipment that, on use, refills the user's skills through the skill locator's ammo pack routine
 * and plays a networked proc sound at the user. Init creates the equipment and the sound event
 * that Activate later plays.
 */
using LostInTransitLegacy.Content;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Equipment
{
    public class GiganticAmethyst : EquipmentBase
    {
        private NetworkSoundEventDef procSound;

        public override string Name => "Gigantic Amethyst";
        public override string Token => "GIGANTICAMETHYST";
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupGiganticAmethyst");
        public override Sprite Icon => LITAssets.LoadSprite("texIconAmethyst");
        public override string PickupText => "Reset skill cooldowns on use.";
        public override string DescriptionText => "<style=cIsUtility>Reset all skill cooldowns</style> on use.";
        public override string LoreText => "Rich! Rich I am!\nJealous, jealous they were.\nIt's mine! All mine!\n\nBarry wanted to return it.\nBut we were never returning!\nSo I returned him to the soil.\n\nSamantha wanted to share it.\nBut breaking would ruin its luster!\nSo I broke her.\n\nI told them we weren't going back.\nThey didn't believe me!\nNow we're all here, forever.\n\nMe, my friends, and my crystal.";

        public override void Init()
        {
            CreateEquipment(18f);

            procSound = LITAssets.CreateNetworkSound("AmethystProc");
        }

        protected override bool Activate(EquipmentSlot slot)
        {
            CharacterBody body = slot.characterBody;
            // Without a body or a skill locator it returns false, marking the use as failed and
            // playing no sound.
            if (!body || !body.skillLocator)
                return false;

            // ApplyAmmoPack restores the skills' stocks, which is what produces the reset promised
            // in the description.
            body.skillLocator.ApplyAmmoPack();

            EffectManager.SimpleSoundEffect(procSound.index, body.corePosition, true);
            return true;
        }
    }
}
