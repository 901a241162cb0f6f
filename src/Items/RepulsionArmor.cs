/*
 * Gives the holder a hit counter, kept as the stack count of a charging buff. Each qualifying hit
 * removes one stack, and removing the last stack applies a timed active buff. While that buff
 * lasts, the stat hook adds flat armor. If reflection is enabled, a per-buff behaviour also sends
 * nearby enemy projectiles back at their owners. The item behaviour refills the counter on the
 * server whenever the body has neither buff, so charging restarts once the active buff runs out.
 * Init must run first, because both nested behaviours read settings and buff definitions through
 * the static Instance.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Items
{
    public class RepulsionArmor : ItemBase
    {
        public override string Name => "Repulsion Armor";

        public override string Token => "REPULSIONARMOR";

        public override ItemTier Tier => ItemTier.Tier3;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Utility };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupRepulsionChestplate");

        public override Sprite Icon => LITAssets.LoadSprite("texIconArmorGroove");

        public override string PickupText => $"Gain a massive armor increase every {hitsNeeded} hits.";

        public override string DescriptionText =>
            $"Getting hit <style=cIsUtility>{hitsNeeded}</style> times activates the repulsion armor, giving <style=cIsUtility>{armor} armor</style>"
            + (reflectProjectiles ? $" and <style=cIsUtility>reflecting projectiles</style> for <style=cIsDamage>{reflectDamage}% damage</style>" : "")
            + $" for <style=cIsUtility>{duration}</style> <style=cStack>(+{durationStack} per stack)</style> seconds.";

        public override string LoreText =>
@"The survivor sat hunched behind a rock. His route took him through a snow-swept valley, and he had already pissed off more than enough of those animals to make it a trick. " +
@"It seemed almost hopeless. Only thing he had going for him was this faulty suit of repulsion armor and a couple syringes of adrenaline he'd been saving for emergencies.

" +
@"Screw it. He jabbed one of the syringes, and started sprinting through the valley.

A fireball collides with his back, stifling his stride. He keeps running.

" +
@"Two bolts aimed for his legs halted him, if just briefly. Just keep running.

One of those fiends got a hold of him, and left a pair of festering scratches down his side. Keep running.

" +
@"He was almost there. His sprint breaks out into a mad dash. He was focused. Determined. And failing to notice the bison charging into him from behind.

" +
@"He was sent sailing through the air, and right onto his back. C'mon, just get up and keep running. He recognized the distinct green glow of a large wisp lighting up the snow around him. Dammit. Looks like his luck's finally up.

" +
@"It launched two green orbs of flame directly at him as he returned to his feet. " +
@"Much to his surprise, the fireballs were sent directly back at the wisp, engulfing it in a brilliant green pyre. He took the opportunity granted to him by the armor, and finished his escape. The rallypoint was just a few miles away now.";

        /// <summary>
        /// Size of the charge counter. The refill uses Mathf.Max(1, hitsNeeded), so a value of 0 or
        /// below still needs one hit.
        /// </summary>
        internal int hitsNeeded;

        /// <summary>
        /// Active time is duration + durationStack * (stack - 1). With the defaults 3 and 1.5,
        /// three stacks give 3 + 1.5 * 2 = 6 seconds.
        /// </summary>
        internal float duration;

        internal float durationStack;

        internal float armor;

        internal bool reflectProjectiles;

        /// <summary>
        /// Percent of the holder's damage. The default 500 becomes a multiplier of 5 through the
        /// 0.01 factor in Reflect.
        /// </summary>
        internal float reflectDamage;

        /// <summary>
        /// Added to body.radius to give the overlap sphere's radius, so larger bodies reflect from
        /// farther out.
        /// </summary>
        internal float reflectRadius;

        internal BuffDef activeBuff;

        internal BuffDef chargingBuff;

        private NetworkSoundEventDef procSound;

        /// <summary>
        /// Set in Init and read by the nested behaviours for every setting and buff, so they only
        /// work after Init has run.
        /// </summary>
        internal static RepulsionArmor Instance { get; private set; }

        public override void Init()
        {
            hitsNeeded = Bind("Hits Needed to Activate", 6, "Hits taken before the armor activates.");
            duration = Bind("Duration", 3f, "Seconds the armor lasts.");
            durationStack = Bind("Duration per Stack", 1.5f, "Extra seconds per extra stack.");
            armor = Bind("Armor", 500f, "Armor while active.");
            reflectProjectiles = Bind("Reflect Projectiles", true, "Whether enemy projectiles that come close are sent back while active.");
            reflectDamage = Bind("Reflected Projectile Damage", 500f, "Damage of reflected projectiles, in percent of the holder's damage. Reflected projectiles always crit, like in 0.4.7.");
            reflectRadius = Bind("Reflect Radius", 2f, "Distance from the holder's center at which projectiles get reflected, in meters, on top of the holder's own radius.");

            CreateItem();
            Instance = this;

            activeBuff = CreateBuff("RepulsionArmorActive", LITAssets.LoadSprite("texIconRepulsionActive"), new Color(0.915f, 0.787f, 0.091f), false);
            // The charging buff's stack count is the hit counter. It is set and decremented
            // directly with SetBuffCount, not added one by one.
            chargingBuff = CreateBuff("RepulsionArmorCharging", LITAssets.LoadSprite("texIconRepulsionCharging"), new Color(0.708f, 0.707f, 0.571f), true);

            procSound = LITAssets.CreateNetworkSound("RepulsionChestProc");

            AddBehaviour<RepulsionArmorBehaviour>();
            // Whether reflection exists is decided once, here. The reflect behaviour is tied to
            // the active buff, so it runs only while that buff is present.
            if (reflectProjectiles)
            {
                BuffBehaviours.Register<RepulsionReflectBehaviour>(activeBuff);
            }

            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // orig runs first, so rejected and alive reflect this hit's outcome. Blocked hits,
            // damage-over-time ticks, self-damage and the killing blow never consume a charge.
            orig(self, damageInfo);

            if (damageInfo.rejected || damageInfo.dotIndex != DotController.DotIndex.None || damageInfo.attacker == self.gameObject || !self.alive)
            {
                return;
            }

            CharacterBody body = self.body;
            if (GetCount(body) <= 0)
            {
                return;
            }

            // A count of 0 means the armor is active or the counter has not been refilled yet, so
            // hits in that window are ignored.
            int count = body.GetBuffCount(chargingBuff);
            if (count <= 0)
            {
                return;
            }

            body.SetBuffCount(chargingBuff.buffIndex, count - 1);
            // With hitsNeeded 6, the sixth hit sees count 1, sets the counter to 0 and activates
            // the armor. The counter stays at 0 until the active buff expires and FixedUpdate
            // refills it.
            if (count == 1)
            {
                int stack = GetCount(body);
                body.AddTimedBuff(activeBuff, duration + durationStack * (stack - 1));
                EffectManager.SimpleSoundEffect(procSound.index, body.corePosition, true);
            }
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Armor applies only while the active buff is on the body. It uses the flat value and
            // ignores the stack count.
            if (sender.HasBuff(activeBuff))
            {
                args.armorAdd += armor;
            }
        }

        private class RepulsionArmorBehaviour : CharacterBody.ItemBehavior
        {
            private void FixedUpdate()
            {
                // Runs only on the server. Checking both buffs means the counter is refilled on
                // first pickup and after the active buff ends, but never while charging is still
                // under way.
                if (NetworkServer.active && !body.HasBuff(Instance.activeBuff) && !body.HasBuff(Instance.chargingBuff))
                {
                    body.SetBuffCount(Instance.chargingBuff.buffIndex, Mathf.Max(1, Instance.hitsNeeded));
                }
            }

            private void OnDisable()
            {
                // Clears the counter when the behaviour is disabled. The body check covers a body
                // that is already gone.
                if (NetworkServer.active && body)
                {
                    body.SetBuffCount(Instance.chargingBuff.buffIndex, 0);
                }
            }
        }

        private class RepulsionReflectBehaviour : BuffBehaviour
        {
            /// <summary>
            /// One shared buffer for every instance. It is used only within a single FixedUpdate
            /// call, and at most 32 colliders are seen per step.
            /// </summary>
            private static readonly Collider[] colliders = new Collider[32];

            /// <summary>
            /// Guards against reflecting the same projectile twice when several of its colliders
            /// fall inside the sphere. It is cleared every step.
            /// </summary>
            private readonly HashSet<ProjectileController> reflected = new HashSet<ProjectileController>();

            private void FixedUpdate()
            {
                // server-only, projectile deletion and firing must stay there
                if (!NetworkServer.active || !body)
                {
                    return;
                }

                RepulsionArmor item = Instance;
                TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
                // QueryTriggerInteraction.Collide also returns trigger colliders on the projectile
                // layer, not just solid ones.
                int hits = Physics.OverlapSphereNonAlloc(body.corePosition, body.radius + item.reflectRadius, colliders, LayerIndex.projectile.mask, QueryTriggerInteraction.Collide);
                reflected.Clear();
                for (int i = 0; i < hits; i++)
                {
                    ProjectileController projectile = colliders[i].GetComponentInParent<ProjectileController>();
                    // Skips the holder's own projectiles and any projectile whose team filter
                    // matches the holder's team. A projectile without a team filter is treated as
                    // hostile.
                    if (!projectile || reflected.Contains(projectile) || projectile.owner == gameObject || (projectile.teamFilter && projectile.teamFilter.teamIndex == team))
                    {
                        continue;
                    }

                    reflected.Add(projectile);
                    Reflect(projectile, item);
                }
            }

            private void Reflect(ProjectileController projectile, RepulsionArmor item)
            {
                // The prefab and position are read before the original is destroyed. The default
                // direction is straight back along the projectile's path, and it is replaced with
                // a line to the owner's core when the owner has a CharacterBody.
                GameObject prefab = ProjectileCatalog.GetProjectilePrefab(projectile.catalogIndex);
                Vector3 position = projectile.transform.position;
                Vector3 direction = -projectile.transform.forward;
                if (projectile.owner && projectile.owner.TryGetComponent(out CharacterBody ownerBody))
                {
                    direction = ownerBody.corePosition - position;
                }

                Object.Destroy(projectile.gameObject);
                if (!prefab)
                {
                    return;
                }

                // The new projectile belongs to the holder and always crits. Its damage is
                // body.damage * reflectDamage * 0.01, for example 20 * 500 * 0.01 = 100.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = position,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = body.damage * item.reflectDamage * 0.01f,
                    force = 200f,
                    crit = true,
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }
    }
}
