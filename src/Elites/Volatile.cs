/*
 * Defines the Volatile elite. Init reads config, creates the elite through CreateElite, reserves a
 * damage type, loads effect and projectile prefabs and installs its hooks. Hits from a body
 * holding the affix buff set off a small blast at the hit point. Each VolatileBehaviour, added and
 * removed with the buff by BuffBehaviours, tallies the damage its body takes and on the server
 * calls back into the shared instance to drop Spite bombs or fire homing missiles. Those
 * behaviours reach config and spawning code through the static instance that Init sets.
 */
using BepInEx.Configuration;
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using RoR2BepInExPack.GameAssetPathsBetter;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Elites
{
    public class Volatile : EliteBase
    {
        public static Volatile instance;

        public override string Name => "Volatile";
        public override string Token => "VOLATILE";

        public override Color32 EliteColor => new Color32(255, 152, 0, 255);
        public override Color BuffColor => new Color(1f, .595f, 0f);

        public override string EquipmentName => "Lingering Torment";
        public override string AspectWord => "instability";
        public override float EquipmentCooldown => 40f;

        public override Sprite BuffIcon => LITAssets.LoadSprite("texIconBuffAffixVolatile");
        public override Sprite EquipmentIcon => LITAssets.LoadSprite("texIconPickupAffixVolatile");
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupAffixVolatile");
        public override Texture2D EliteRamp => LITAssets.Load<Texture2D>("texRampEliteVolatile");

        public override GameObject DisplayPrefab => LITAssets.LoadPrefab("DisplayWick");
        internal override ItemDisplays.Rule[] DisplayRules => ItemDisplays.VolatileRules;

        // Config:

        public float explosionDamageCoefficient;
        public float explosionBaseRadius;
        public float explosionRadiusPerProc;

        public bool enableBombs;
        public float bombHealthFraction;
        public float bombCooldown;
        public float bombDamageCoefficient;

        public bool enableMissiles;
        public float missileInterval;
        public float missileDamageCoefficient;
        public float missileRange;

        /// <summary>
        /// SpawnBombs caps each wave at half of this, 15 bombs.
        /// </summary>
        private const int SpiteMaxBombCount = 30;
        private const float SpiteExtraBombPerRadius = 4f;
        private const float SpiteBombSpawnBaseRadius = 3f;
        private const float SpiteBombSpawnRadiusCoefficient = 4f;
        private const float SpiteBombBlastRadius = 7f;
        private const float SpiteBombFuseTimeout = 8f;
        /// <summary>
        /// Rays start this far above each spawn point, and bombs launch from at least half this
        /// height above the ground.
        /// </summary>
        private const float SpiteMaxBombStepUpDistance = 8f;
        /// <summary>
        /// Added to the step-up distance this gives a 68-unit ray; it is also the default missile
        /// range.
        /// </summary>
        private const float SpiteMaxBombFallDistance = 60f;

        public DamageAPI.ModdedDamageType volatileDamageType;

        private GameObject explosionEffect;
        private GameObject bombPrefab;
        private GameObject missilePrefab;

        public override void Init()
        {
            instance = this;

            explosionDamageCoefficient = Bind("Explosion Damage", 0.3f, "Damage of the on-hit explosions, as a fraction of the hit's damage.");
            explosionBaseRadius = Bind("Explosion Base Radius", 1.5f, "Radius of the on-hit explosions.");
            explosionRadiusPerProc = Bind("Explosion Radius per Proc Coefficient", 2.5f, "Extra radius of the on-hit explosions, multiplied by the hit's proc coefficient.");

            enableBombs = Bind("Spite Bombs", true, "Whether Volatile elites drop Spite bombs when damaged.");
            bombHealthFraction = Bind("Bomb Damage Threshold", 2f / 3f, "Fraction of max health (divided by the difficulty's scaling) a Volatile elite has to lose to drop bombs.");
            bombCooldown = Bind("Bomb Cooldown", 3f, "Minimum seconds between two waves of bombs.");
            bombDamageCoefficient = Bind("Bomb Damage", 1f, "Damage of each bomb, as a multiple of the elite's damage.");

            enableMissiles = Bind("Missiles", false, "Whether Volatile elites occasionally fire a homing missile at the closest enemy, like in Risk of Rain 1.");
            missileInterval = Bind("Missile Interval", 6f, "Average seconds between two missiles.");
            missileDamageCoefficient = Bind("Missile Damage", 1f, "Damage of each missile, as a multiple of the elite's damage.");
            missileRange = Bind("Missile Range", SpiteMaxBombFallDistance, "How close an enemy has to be for a missile to be fired at it.");

            CreateElite();

            // Explosions are tagged with this type, and the on-hit handler skips tagged hits so
            // blasts do not chain.
            volatileDamageType = DamageAPI.ReserveDamageType();
            explosionEffect = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Common_VFX.OmniExplosionVFXQuick_prefab).WaitForCompletion();
            // Prefabs load only for enabled features; SpawnBombs and FireMissile return early when
            // theirs was not loaded.
            if (enableBombs) bombPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Bomb.SpiteBomb_prefab).WaitForCompletion();
            if (enableMissiles) missilePrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Common.MissileProjectile_prefab).WaitForCompletion();

            BuffBehaviours.Register<VolatileBehaviour>(AffixBuff);
            On.RoR2.GlobalEventManager.OnHitAll += GlobalEventManager_OnHitAll;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private void GlobalEventManager_OnHitAll(On.RoR2.GlobalEventManager.orig_OnHitAll orig, GlobalEventManager self, DamageInfo damageInfo, GameObject hitObject)
        {
            orig(self, damageInfo, hitObject);
            // Only server-side, unrejected hits with a positive proc coefficient and an attacker
            // that still exists qualify, and hits already carrying volatileDamageType are ignored.
            if (NetworkServer.active && damageInfo != null && damageInfo.attacker && damageInfo.procCoefficient > 0 && !damageInfo.rejected && !damageInfo.HasModdedDamageType(volatileDamageType))
            {
                var body = damageInfo.attacker.GetComponent<CharacterBody>();
                if (!body || !body.HasBuff(AffixBuff)) return;

                // With the defaults a hit of proc coefficient 1 gives 1.5 + 2.5 × 1 = 4 units, and
                // one of 0.5 gives 2.75.
                var radius = explosionBaseRadius + explosionRadiusPerProc * damageInfo.procCoefficient;
                if (explosionEffect)
                {
                    EffectManager.SpawnEffect(explosionEffect, new EffectData
                    {
                        origin = damageInfo.position,
                        scale = radius,
                        rotation = Util.QuaternionSafeLookRotation(damageInfo.force)
                    }, true);
                }

                // Damage is the hit's damage scaled by explosionDamageCoefficient through
                // Util.OnHitProcDamage, with no force or falloff; crit, proc chain and damage type
                // are copied from the hit.
                var blast = new BlastAttack
                {
                    position = damageInfo.position,
                    baseDamage = Util.OnHitProcDamage(damageInfo.damage, body.damage, explosionDamageCoefficient),
                    baseForce = 0f,
                    radius = radius,
                    attacker = damageInfo.attacker,
                    inflictor = null,
                    teamIndex = TeamComponent.GetObjectTeam(damageInfo.attacker),
                    crit = damageInfo.crit,
                    procChainMask = damageInfo.procChainMask,
                    damageColorIndex = DamageColorIndex.WeakPoint,
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageType = damageInfo.damageType
                };
                blast.AddModdedDamageType(volatileDamageType);
                blast.Fire();
            }
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            // Only bodies carrying a VolatileBehaviour, which exists while the affix buff is held,
            // pass their damage on.
            if (report.victimBody && report.victimBody.TryGetComponent<VolatileBehaviour>(out var elite))
            {
                elite.OnDamagedServer(report.damageDealt);
            }
        }

        internal void SpawnBombs(CharacterBody body)
        {
            if (!bombPrefab) return;
            // Four bombs per unit of bestFitRadius, rounded up: a radius of 1 gives 4, 2.5 gives
            // 10, and 5 would give 20 but is capped at 15.
            var count = Mathf.Min(SpiteMaxBombCount / 2, Mathf.CeilToInt(body.bestFitRadius * SpiteExtraBombPerRadius));
            for (var i = 0; i < count; i++)
            {
                // Points fall inside a sphere of radius 3 + 4 × bestFitRadius around the body's
                // core.
                var offset = UnityEngine.Random.insideUnitSphere * (SpiteBombSpawnBaseRadius + body.bestFitRadius * SpiteBombSpawnRadiusCoefficient);
                var raw = body.corePosition + offset;

                // Fire at a location on the ground right under or over where the elite is
                var ray = new Ray(raw + new Vector3(0f, SpiteMaxBombStepUpDistance, 0f), Vector3.down);
                // A point with no world ground within 68 units below its raised start is dropped,
                // so a wave can have fewer bombs than count.
                if (!Physics.Raycast(ray, out var hit, SpiteMaxBombStepUpDistance + SpiteMaxBombFallDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;

                // Figure out where the bomb will stick to the ground
                var groundHeight = hit.point.y;

                // Spawn the bomb up in the air starting at the elite's position
                var start = body.corePosition;
                // Example: ground at y 10 and a core at y 12 give a start at y 14, while a core at
                // y 20 stays at 20.
                if (start.y < groundHeight + SpiteMaxBombStepUpDistance / 2f) start.y = groundHeight + SpiteMaxBombStepUpDistance / 2f;
                // The bomb bounces at the ground point under its random offset, not under the
                // elite.
                raw.y = groundHeight;

                var bomb = UnityEngine.Object.Instantiate(bombPrefab, start, UnityEngine.Random.rotation);
                var controller = bomb.GetComponent<SpiteBombController>();
                var blast = controller.delayBlast;

                controller.bouncePosition = raw;
                controller.initialVelocityY = UnityEngine.Random.Range(5f, 25f);
                blast.position = start;
                // Damage follows the elite's own damage, with no crit and a fixed 7-unit blast
                // without falloff.
                blast.baseDamage = body.damage * bombDamageCoefficient;
                blast.baseForce = 2300f;
                blast.attacker = body.gameObject;
                blast.radius = SpiteBombBlastRadius;
                blast.crit = false;
                blast.procCoefficient = 0.75f;
                blast.maxTimer = SpiteBombFuseTimeout;
                blast.timerStagger = 0f;
                blast.falloffModel = BlastAttack.FalloffModel.None;
                bomb.GetComponent<TeamFilter>().teamIndex = body.teamComponent.teamIndex;
                NetworkServer.Spawn(bomb);
            }
        }

        /// <summary>
        /// Returns true only when a missile was fired; false means no prefab, no team component or
        /// no visible enemy in range, and VolatileBehaviour then retries soon.
        /// </summary>
        internal bool FireMissile(CharacterBody body)
        {
            if (!missilePrefab || !body.teamComponent) return false;

            var search = new BullseyeSearch
            {
                searchOrigin = body.corePosition,
                maxDistanceFilter = missileRange,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                filterByLoS = true,
                sortMode = BullseyeSearch.SortMode.Distance
            };

            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);

            // Results are sorted by distance, so after removing the elite's own object the first
            // one is the closest enemy in line of sight.
            var target = search.GetResults().FirstOrDefault();
            if (!target || !target.healthComponent) return false;

            MissileUtils.FireMissile(
                body.corePosition, body,
                default, // Proc mask
                target.healthComponent.gameObject,
                body.damage * missileDamageCoefficient,
                body.RollCrit(),
                missilePrefab,
                DamageColorIndex.Default,
                false
            );
            return true;
        }
    }

    /// <summary>
    /// Added by BuffBehaviours while the body holds the Volatile affix buff. Its damage, bomb clock
    /// and missile timer advance only on the server.
    /// </summary>
    public class VolatileBehaviour : BuffBehaviour
    {
        // Server only
        private float tankedDamage;
        private float timeSinceBombs;
        private float missileTimer;

        private static Volatile Elite => Volatile.instance;
        /// <summary>
        /// Damage needed before a wave: max health × bombHealthFraction ÷ the run difficulty's
        /// scalingValue, using 1 when there is no run or the value is not positive. For example,
        /// 300 max health at 2/3 with a scaling of 2 gives 100.
        /// </summary>
        private float DamageThreshold
        {
            get
            {
                var difficultyDef = Run.instance ? DifficultyCatalog.GetDifficultyDef(Run.instance.selectedDifficulty) : null;

                var scaling = difficultyDef != null && difficultyDef.scalingValue > 0 ? difficultyDef.scalingValue : 1f;
                return body.maxHealth * Elite.bombHealthFraction / scaling;
            }
        }

        public void OnDamagedServer(float damage)
        {
            // With bombs disabled the tally stays at zero.
            if (Elite.enableBombs) tankedDamage += damage;
        }

        void Start()
        {
            // The first missile comes after 0.5 to 1.5 intervals, 3 to 9 seconds at the default of
            // 6.
            missileTimer = Elite.missileInterval * UnityEngine.Random.Range(0.5f, 1.5f);
        }

        void FixedUpdate()
        {
            // Clients and bodies without a health component do nothing; missiles stop once the
            // body is dead, but the bomb bookkeeping keeps running.
            if (!NetworkServer.active || !body || !body.healthComponent) return;

            if (Elite.enableMissiles && body.healthComponent.alive) UpdateMissiles();
            if (Elite.enableBombs) UpdateBombs();
        }

        void UpdateMissiles()
        {
            missileTimer -= Time.fixedDeltaTime;
            // After a shot the next wait is 0.75 to 1.25 intervals, 4.5 to 7.5 seconds at 6; with
            // no target it tries again in half a second.
            if (missileTimer > 0f) return;

            // Hit or miss (no target), we reset the timer
            missileTimer = Elite.FireMissile(body) ?
                Elite.missileInterval * UnityEngine.Random.Range(.75f, 1.25f) :
                .5f;
        }

        void UpdateBombs()
        {
            // The clock runs even below the threshold, so once the cooldown has passed a wave can
            // drop as soon as enough damage builds up.
            timeSinceBombs += Time.fixedDeltaTime;
            if (tankedDamage <= DamageThreshold) return;

            // If damage crosses the threshold during the cooldown, the halving below runs every
            // physics step, so without new damage the tally soon falls to or below the threshold
            // and stays there.
            if (timeSinceBombs > Elite.bombCooldown)
            {
                // Both counters reset together, so the next wave needs fresh damage over the
                // threshold and another full cooldown.
                tankedDamage = 0;
                timeSinceBombs = 0f;
                Elite.SpawnBombs(body);
            }
            else
            {
                // Keep the damage for more waves once we can, but start gradually forgetting about it
                tankedDamage /= 2f;
            }
        }
    }
}
