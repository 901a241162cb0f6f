/*
 * Raises jump power for each stack through the stat hook. On the side with effective authority
 * over the body, it also slows falling while jump is held by cancelling part of gravity each
 * physics step. The jump bonus scales with the stack count. The fall slowdown reads only the
 * setting, so extra stacks do not strengthen it.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Items
{
    public class RustyJetpack : ItemBase
    {
        public override string Name => "Rusty Jetpack";

        public override string Token => "RUSTYJETPACK";

        public override ItemTier Tier => ItemTier.Tier2;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Utility, (ItemTag)29 };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupRustyJetpack");

        public override Sprite Icon => LITAssets.LoadSprite("texIconRustyJetpack");

        public override string PickupText => "Increased jump height, reduced fall speed.";

        public override string DescriptionText => $"Jump <style=cIsUtility>{jumpPower}% higher</style> <style=cStack>(+{jumpPower}% per stack)</style> and <style=cIsUtility>fall {fallReduction}% slower</style> while holding jump.";
        public override string LoreText =>
@"<style=cMono>Recording from the Terran Museum of Technology and Science.</style>

Since its inception, mankind has always dreamed to fly. To be able to fly is to be able to travel freely; without the hassle of climbing, swimming, or running. While mankind has managed to navigate Earth without this ability, exploring space proves a much more difficult challenge.

The Brezhnev 1033-VZ-1 ""Tuscarora"" personal jetpack is an example of one of man's many first attempts to conquer all terrain. Despite its famous usage in the film ""Venusian V"", the Tuscarora is only capable of low altitude flight less than 1094 meters in Venusian atmosphere. This model mainly saw use assisting ship crews perform maintenance duties on the outer hulls of spacecraft while in space, though was sometimes used by UES drop squad units to navigate battlefields. This model served as a template for many innovations to personal flight technology, such as the Shinkawa Heavy Industries proton-based models which can be found in the Weapons and Tactics exhibit, as well as the ENV suits commonly worn by High Court officials while exploring deep space.";

        /// <summary>
        /// Percent added per stack. For example, 10 with three stacks adds 0.3 to jumpPowerMultAdd.
        /// </summary>
        internal float jumpPower;

        /// <summary>
        /// Percent of gravity cancelled. It is clamped to 0–1 when used, so values above 100 act as
        /// 100 and negative values act as 0.
        /// </summary>
        internal float fallReduction;

        internal static RustyJetpack Instance { get; private set; }

        public override void Init()
        {
            jumpPower = Bind("Jump Power", 10f, "Extra jump power per stack, in percent.");
            fallReduction = Bind("Fall Speed Reduction", 50f, "Gravity removed while falling and holding jump, in percent. Doesn't stack.");

            CreateItem();
            Instance = this;

            AddBehaviour<RustyJetpackBehaviour>();

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // With no stacks GetCount gives 0, which adds nothing, so no separate check is needed.
            args.jumpPowerMultAdd += jumpPower * 0.01f * GetCount(sender);
        }

        private class RustyJetpackBehaviour : CharacterBody.ItemBehavior
        {
            private void FixedUpdate()
            {
                CharacterMotor motor = body.characterMotor;
                // Runs only where the body has effective authority over its motor. It acts only
                // when the body is airborne, jump is held and velocity.y is below 0, so rising and
                // jump height are left untouched.
                if (!body.hasEffectiveAuthority || !motor || !body.inputBank || motor.isGrounded || !body.inputBank.jump.down || motor.velocity.y >= 0f)
                {
                    return;
                }

                // Physics.gravity.y is negative, so subtracting it pushes velocity upward. With a
                // 0.02 s step, gravity.y of -30 and fallReduction 50, y rises by 0.02 * 30 * 0.5 =
                // 0.3 each step.
                motor.velocity.y -= Time.fixedDeltaTime * Physics.gravity.y * Mathf.Clamp01(Instance.fallReduction * 0.01f);
            }
        }
    }
}
