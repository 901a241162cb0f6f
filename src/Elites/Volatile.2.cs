using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Elites
{
    /// <summary>
    /// Elite whose every hit causes an extra explosion. After it has taken enough damage it drops
    /// Spite bombs.
    /// </summary>
    public class Volatile : EliteBase
    {
        public static Volatile instance;

        private const int SpiteMaxBombCount = 30;
        private const float SpiteExtraBombPerRadius = 4f;
        private const float SpiteBombSpawnBaseRadius = 3f;
        private const float SpiteBombSpawnRadiusCoefficient = 4f;
        private const float SpiteBombBlastRadius = 7f;
        private const float SpiteBombFuseTimeout = 8f;
        private const float SpiteMaxBombStepUpDistance = 8f;
        private const float SpiteMaxBombFallDistance = 60f;

        public float explosionDamageCoefficient;
        public float explosionBaseRadius;
        public float explosionRadiusPerProc;
        public bool enableBombs;
        public float bombHealthFraction;
        public float bombCooldown;
        public float bombDamageCoefficient;

        public DamageAPI.ModdedDamageType volatileDamageType;

        GameObject explosionEffect;
        GameObject bombPrefab;

        public override string Name => "Volatile";
        public override string Token => "VOLATILE";
        public override Color32 EliteColor => new Color32(255, 152, 0, 255);
        public override Color BuffColor => new Color(1f, 0.595f, 0f);
        public override string EquipmentName => "Lingering Torment";
        public override string AspectWord => "instability";
        public override float EquipmentCooldown => 40f;

        public override Sprite BuffIcon => LITAssets.LoadSprite("texIconBuffAffixVolatile");
        public override Sprite EquipmentIcon => LITAssets.LoadSprite("texIconPickupAffixVolatile");
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupAffixVolatile");
        public override Texture2D EliteRamp => LITAssets.Load<Texture2D>("texRampEliteVolatile");

        public override GameObject DisplayPrefab => LITAssets.LoadPrefab("DisplayWick");
        internal override EliteDisplays.Rule[] DisplayRules => EliteDisplays.VolatileRules;

        public override void Init()
        {
            instance = this;

            explosionDamageCoefficient = Bind("Explosion Damage", .3f, "Damage of the on-hit explosions, as a fraction of the hit's damage.");
            explosionBaseRadius = Bind("Explosion Base Radius", 1.5f, "Radius of the on-hit explosions.");
            explosionRadiusPerProc = Bind("Explosion Radius per Proc Coefficient", 2.5f, "Extra radius of the on-hit explosions, multiplied by the hit's proc coefficient.");

            enableBombs = Bind("Spite Bombs", true, "Whether Volatile elites drop Spite bombs when damaged.");
            // With the default 2/3 and a difficulty scaling of 2, the elite drops bombs after
            // losing about a third of its max health.
            bombHealthFraction = Bind("Bomb Damage Threshold", 2f / 3f, "Fraction of max health (divided by the difficulty's scaling) a Volatile elite has to lose to drop bombs.");
            bombCooldown = Bind("Bomb Cooldown", 3f, "Minimum seconds between two waves of bombs.");
            bombDamageCoefficient = Bind("Bomb Damage", 1f, "Damage of each bomb, as a multiple of the elite's damage.");

            CreateElite();

            // This damage type tags Volatile's own blasts so they don't trigger further
            // explosions.
            volatileDamageType = DamageAPI.ReserveDamageType();

            explosionEffect = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Common_VFX.OmniExplosionVFXQuick_prefab).WaitForCompletion();
            if (enableBombs)
            {
                bombPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Bomb.SpiteBomb_prefab).WaitForCompletion();
            }

            BuffBehaviours.Register<VolatileBehaviour>(AffixBuff);
            On.RoR2.GlobalEventManager.OnHitAll += GlobalEventManager_OnHitAll;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private void GlobalEventManager_OnHitAll(On.RoR2.GlobalEventManager.orig_OnHitAll orig, GlobalEventManager self, DamageInfo damageInfo, GameObject hitObject)
        {
            // The original hit logic runs first. The explosion is only added afterwards.
            orig.Invoke(self, damageInfo, hitObject);

            // Server only. Hits that were rejected, have zero proc, or come from a Volatile blast
            // do nothing, which stops explosions from chaining into each other.
            if (!NetworkServer.active || damageInfo == null || !damageInfo.attacker || damageInfo.procCoefficient <= 0f || damageInfo.rejected || damageInfo.HasModdedDamageType(volatileDamageType))
            {
                return;
            }

            CharacterBody body = damageInfo.attacker.GetComponent<CharacterBody>();
            if (!body || !body.HasBuff(AffixBuff))
            {
                return;
            }

            // With the defaults, a proc 1.0 hit makes a blast of radius 1.5 + 2.5 = 4. A proc 0.5
            // hit makes one of radius 2.75.
            float baseRadius = explosionBaseRadius + (explosionRadiusPerProc * damageInfo.procCoefficient);
            if ((bool)explosionEffect)
            {
                EffectManager.SpawnEffect(explosionEffect, new EffectData
                {
                    origin = damageInfo.position,
                    scale = baseRadius,
                    rotation = Util.QuaternionSafeLookRotation(damageInfo.force)
                }, transmit: true);
            }

            BlastAttack blastAttack = new BlastAttack
            {
                position = damageInfo.position,
                baseDamage = Util.OnHitProcDamage(damageInfo.damage, body.damage, explosionDamageCoefficient),
                baseForce = 0f,
                radius = baseRadius,
                attacker = damageInfo.attacker,
                inflictor = null,
                teamIndex = TeamComponent.GetObjectTeam(damageInfo.attacker),
                crit = damageInfo.crit,
                procChainMask = damageInfo.procChainMask,
                damageColorIndex = DamageColorIndex.WeakPoint,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = damageInfo.damageType
            };
            blastAttack.AddModdedDamageType(volatileDamageType);
            blastAttack.Fire();
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            if ((bool)report.victimBody && report.victimBody.TryGetComponent(out VolatileBehaviour volatileBehaviour))
            {
                volatileBehaviour.OnDamagedServer(report.damageDealt);
            }
        }

        internal void SpawnBombs(CharacterBody body)
        {
            if (!bombPrefab)
            {
                return;
            }

            // The bomb count is capped at 15, not the SpiteMaxBombCount constant. A radius of 2
            // gives 8 bombs.
            int bombCount = Mathf.Min(15, Mathf.CeilToInt(body.bestFitRadius * Volatile.SpiteExtraBombPerRadius));
            for (int i = 0; i < bombCount; i++)
            {
                Vector3 vector = Random.insideUnitSphere * (Volatile.SpiteBombSpawnBaseRadius + (body.bestFitRadius * Volatile.SpiteBombSpawnRadiusCoefficient));
                Vector3 vector2 = body.corePosition + vector;
                // The ray starts above the chosen point and checks for ground underneath. A bomb
                // is spawned only where ground is found within the fall distance.
                if (Physics.Raycast(new Ray(vector2 + new Vector3(0f, Volatile.SpiteMaxBombStepUpDistance, 0f), Vector3.down), out RaycastHit raycastHit, Volatile.SpiteMaxBombFallDistance + Volatile.SpiteMaxBombStepUpDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    float y = raycastHit.point.y;
                    Vector3 vector3 = body.corePosition;
                    // The bomb starts at the elite's core, raised so it is at least that
                    // coefficient above the ground it hit. The landing point is placed on that
                    // ground.
                    if (vector3.y < y + Volatile.SpiteBombSpawnRadiusCoefficient)
                    {
                        vector3.y = y + Volatile.SpiteBombSpawnRadiusCoefficient;
                    }
                    vector2.y = y;

                    GameObject gameObject = Object.Instantiate(bombPrefab, vector3, Random.rotation);
                    SpiteBombController spiteBomb = gameObject.GetComponent<SpiteBombController>();
                    DelayBlast delayBlast = spiteBomb.delayBlast;

                    spiteBomb.bouncePosition = vector2;
                    spiteBomb.initialVelocityY = Random.Range(5f, 25f);

                    delayBlast.position = vector3;
                    delayBlast.baseDamage = body.damage * bombDamageCoefficient;
                    delayBlast.baseForce = 2300f;
                    delayBlast.attacker = body.gameObject;
                    delayBlast.radius = Volatile.SpiteBombBlastRadius;
                    delayBlast.crit = false;
                    delayBlast.procCoefficient = .75f;
                    delayBlast.maxTimer = Volatile.SpiteBombFuseTimeout;
                    delayBlast.timerStagger = 0f;
                    delayBlast.falloffModel = BlastAttack.FalloffModel.None;

                    gameObject.GetComponent<TeamFilter>().teamIndex = body.teamComponent.teamIndex;
                    NetworkServer.Spawn(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server only. It adds up the damage taken and drops bombs once the total passes
    /// the threshold, with a cooldown between waves.
    /// </summary>
    public class VolatileBehaviour : BuffBehaviour
    {
        private static Volatile Elite => Volatile.instance;

        float tankedDamage;
        float timeSinceBombs;

        private float DamageThreshold
        {
            get
            {
                DifficultyDef difficultyDef = Run.instance ? DifficultyCatalog.GetDifficultyDef(Run.instance.selectedDifficulty) : null;
                // A missing run, or a scaling value that isn't positive, falls back to 1 so the
                // division never goes by zero.
                float scaling = ((difficultyDef != null && difficultyDef.scalingValue > 0f) ? difficultyDef.scalingValue : 1);
                return body.maxHealth * Elite.bombHealthFraction / scaling;
            }
        }

        public void OnDamagedServer(float damage)
        {
            if (Elite.enableBombs)
            {
                tankedDamage += damage;
            }
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !Elite.enableBombs || !(bool)body || !(bool)body.healthComponent)
            {
                return;
            }

            timeSinceBombs += Time.fixedDeltaTime;

            // Damage at or below the threshold is carried over to the next tick unchanged.
            if (tankedDamage <= DamageThreshold)
            {
                return;
            }

            if (timeSinceBombs > Elite.bombCooldown)
            {
                tankedDamage = 0f;
                timeSinceBombs = 0f;
                Elite.SpawnBombs(body);
                return;
            }

            // Above the threshold but still on cooldown, the total is halved each tick. So, after
            // the cooldown, bombs drop only if the damage keeps coming.
            tankedDamage /= 2f;
        }
    }
}
