/*
 * On each server-side death, reduces every skill cooldown on the killer's body by the configured
 * seconds times the killer's stack count.
 */
using LostInTransitLegacy.Content;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class WickedRing : ItemBase
    {
        public override string Name => "Wicked Ring";

        public override string Token => "WICKEDRING";

        public override ItemTier Tier => ItemTier.Tier3;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Utility, ItemTag.SprintRelated };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupWickedRing");

        public override Sprite Icon => LITAssets.LoadSprite("texIconWickedRingGroove");

        public override string PickupText => "Killing enemies decreases skill cooldowns.";

        /// <summary>
        /// Writes "second" without an "s" only when the value is exactly 1.
        /// </summary>
        public override string DescriptionText => $"Killing enemies <style=cIsUtility>decreases all skill cooldowns</style> by <style=cIsUtility>{seconds}</style> <style=cStack>(+{seconds} per stack)</style> second{(seconds == 1f ? "" : "s")}.";

        public override string LoreText =>
@"A ring of the late King. The last of many cursed artifacts from a forgotten kingdom.

Empowered by the very souls of his progeny, he sacrificed the future of his kin for the future of his subjects. The King used the strength of his rings to protect and rule for generations.

The King had sacrificed much, all for the sake of those who would worship him. Worship, however, is a dangerous resource. A resource deserved of deities, not of mere mortals. A simple trugh he had forgotten.

The King had believed too much in his own people, his own strength, his own rings. The King had defied death for generations. Much longer than any man should live, much less rule. The King felt he'd overcome death. he'd thought he had ascended to a figure worthy of his people's worship.

Alas, his infinite wisdom gave way to hubris. He thought he could challenge <style=cDeath>Her</style>, and allow his kingdom to prosper under his rule for eons to come. But death is something no one can escape, and delivers all to the same end. He was punished with the loss of what he'd sacrificed so much for, before sacrificing himself for one last hope. His soul never escaping the same torment he'd bestowed unto his sons.

~Memento Mori";

        /// <summary>
        /// Seconds removed per stack. Each kill applies seconds * stack to every skill at once.
        /// </summary>
        internal float seconds;

        public override void Init()
        {
            seconds = Bind("Seconds Removed per Kill", 1f, "Seconds removed from every skill cooldown on kill, per stack.");

            CreateItem();

            GlobalEventManager.onDeathProcServer += OnKill;
        }

        private void OnKill(DamageReport report)
        {
            int stack = GetCount(report.attackerBody);
            // The stack check comes first, and a killer without a skill locator is skipped.
            if (stack > 0 && report.attackerBody.skillLocator)
            {
                // For example, 1 second with 3 stacks takes 3 seconds off every skill's cooldown
                // per kill.
                report.attackerBody.skillLocator.DeductCooldownFromAllSkillsServer(seconds * stack);
            }
        }
    }
}
