/*
 * Defines a green elite with two effects. First, damage dealt by an aspect holder, as reported on
 * the server, heals that attacker by the damage times its proc coefficient times a lifesteal
 * fraction, which is lower for players. Second, on each aspect holder LeechingBehaviour runs a
 * server-side cycle: it waits, then charges a burst that weakens with every hit taken, then gives
 * hurt allies in range a timed regen buff. Each ally's regen strength is stored on a
 * LeechingRegenStrength component, and the stat hook turns it into per-second regeneration for the
 * buff's duration.
 */
using LostInTransitLegacy.Content;
using static LostInTransitLegacy.Content.ItemDisplays;
using R2API;
using RoR2;
using RoR2BepInExPack;
using GameAssetPathsBetter = RoR2BepInExPack.GameAssetPathsBetter;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Elites
{
    public class Leeching : EliteBase
    {
        public static Leeching instance;

        /// <summary>
        /// These are fractions of damage dealt that come back as healing; OnServerDamageDealt
        /// applies them.
        /// </summary>
        public float lifestealFraction;

        public float playerLifestealFraction;
        public float timeBetweenBursts;
        public float chargingTime;
        public float burstRadius;

        /// <summary>
        /// These are percentages of max health, not fractions; burstReductionPerHit is measured in
        /// percentage points.
        /// </summary>
        public float burstHealPercentage;
        public float minimumBurstHealPercentage;
        public float burstReductionPerHit;

        public float regenDuration;

        public BuffDef regenBuff;

        public GameObject prepBurstEffect;
        public GameObject burstEffect;
        public GameObject regenEffect;
        public GameObject tracerEffect;

        public override string Name => "Leeching";
        public override string Token => "LEECHING";
        public override Color32 EliteColor => new Color32(53, 138, 78, 255);
        public override Color BuffColor => new Color(0.4f, 0.694f, 0.38f);
        public override string EquipmentName => "Guttural Whimpers";
        public override string AspectWord => "parasitism";
        public override float EquipmentCooldown => 35f;
        public override Sprite BuffIcon => LITAssets.LoadSprite("texIconBuffAffixLeeching");
        public override Sprite EquipmentIcon => LITAssets.LoadSprite("texIconPickupAffixLeeching");
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupAffixLeeching");
        public override Texture2D EliteRamp => LITAssets.Load<Texture2D>("texRampEliteLeeching");
        public override GameObject DisplayPrefab => LITAssets.LoadPrefab("DisplayLeechingCrown");
        internal override Rule[] DisplayRules => LeechingRules;

        public override void Init()
        {
            instance = this;

            lifestealFraction = Bind("Lifesteal", 1f, "Fraction of damage dealt that Leeching monsters heal back, scaled by proc coefficient.");
            playerLifestealFraction = Bind("Player Lifesteal", 0.5f, "Fraction of damage dealt that players holding the aspect heal back, scaled by proc coefficient.");
            timeBetweenBursts = Bind("Time Between Bursts", 10f, "Seconds between healing bursts.");
            chargingTime = Bind("Burst Charge Time", 5f, "Seconds a healing burst charges for, during which damaging the elite weakens it.");
            burstRadius = Bind("Burst Radius", 25f, "Radius of the healing burst.");

            burstHealPercentage = Bind("Burst Heal Percentage", 10f, "Percentage of max health the burst regenerates on allies, over its duration.");
            minimumBurstHealPercentage = Bind("Minimum Burst Heal Percentage", 5f, "The burst heal can't be weakened below this percentage.");
            burstReductionPerHit = Bind("Burst Reduction per Hit", 0.5f, "Percentage points removed from the burst heal for every hit taken while it charges.");

            regenDuration = Bind("Regen Duration", 5f, "Seconds the burst's regeneration lasts.");

            CreateElite();

            // Loaded synchronously so the new buff can reuse the stock regen buff's icon and start
            // sound; if the load returns nothing, both stay null.
            BuffDef croco = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_Croco.bdCrocoRegen_asset).WaitForCompletion();

            regenBuff = ScriptableObject.CreateInstance<BuffDef>();
            regenBuff.name = "bdLITLegacyLeechingRegen";
            regenBuff.buffColor = new Color(0.208f, 0.541f, 0.306f);
            regenBuff.iconSprite = croco ? croco.iconSprite : null;
            regenBuff.startSfx = croco ? croco.startSfx : null;
            // The buff cannot stack, and Burst skips bodies that already have it, so each ally
            // gets one regen at a time and its stored strength is not overwritten mid-regen.
            regenBuff.canStack = false;
            regenBuff.isDebuff = false;
            ContentAddition.AddBuffDef(regenBuff);

            prepBurstEffect = LITAssets.LoadEffect("EffectLeechingPrepBurst");

            burstEffect = LITAssets.LoadEffect("EffectLeechingBurst");

            regenEffect = LITAssets.LoadEffect("EffectLeechingRegen");
            // The regen effect's lifetime is set to the buff duration so the visual ends when the
            // regeneration does.
            if (regenEffect && regenEffect.TryGetComponent(out DestroyOnTimer timer))
            {
                timer.duration = regenDuration;
            }

            tracerEffect = LITAssets.LoadEffect("TracerLeeching");

            BuffBehaviours.Register<LeechingBehaviour>(AffixBuff);

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;

            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;

            // Adds three nested child paths under the Grandparent body's Head, one per ring name,
            // each one transform level deeper than the last.
            ItemDisplays.BeforeApply(() =>
            {
                ItemDisplays.AddChild(GameAssetPathsBetter.RoR2_Base_Grandparent.GrandParentBody_prefab, "Head", "RingBottom", "head.2");
                ItemDisplays.AddChild(GameAssetPathsBetter.RoR2_Base_Grandparent.GrandParentBody_prefab, "Head", "RingMiddle", "head.2/head.3");
                ItemDisplays.AddChild(GameAssetPathsBetter.RoR2_Base_Grandparent.GrandParentBody_prefab, "Head", "RingTop", "head.2/head.3/head.4");
            });
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody attacker = report.attackerBody;
            if (attacker && attacker.HasBuff(AffixBuff) && attacker.healthComponent && report.damageInfo != null)
            {
                // Example: a monster dealing 200 damage with a proc coefficient of 0.5 heals 200 x
                // 0.5 x 1 = 100, while a player landing the same hit heals 50 at the default 0.5.
                float fraction = attacker.isPlayerControlled ? playerLifestealFraction : lifestealFraction;

                attacker.healthComponent.Heal(report.damageDealt * report.damageInfo.procCoefficient * fraction, default);
            }

            // Runs for every damage report, whether or not the attacker holds the aspect; a victim
            // carrying a LeechingBehaviour has its charging burst weakened.
            if (report.victimBody && report.victimBody.TryGetComponent(out LeechingBehaviour leeching))
            {
                leeching.OnDamagedServer();
            }
        }

        private void GetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (body.HasBuff(regenBuff) && body.TryGetComponent(out LeechingRegenStrength regenStrength))
            {
                // Spreads the stored percentage evenly over the buff's duration. Example: 1000 max
                // health at 10% over 5 seconds gives 1000 x 0.1 / 5 = 20 health per second, or 100
                // in total. A body with the buff but no strength component gets nothing.
                args.baseRegenAdd += body.maxHealth * (regenStrength.percentage / 100f) / regenDuration;
            }
        }
    }

    /// <summary>
    /// Holds each body's percentage from the last burst that healed it; the component is added the
    /// first time it is needed and reused afterwards.
    /// </summary>
    public class LeechingRegenStrength : MonoBehaviour
    {
        public float percentage;
    }

    public class LeechingBehaviour : BuffBehaviour
    {
        /// <summary>
        /// Shortcut to the configured elite; every behaviour relies on Leeching.Init having set it.
        /// </summary>
        private static Leeching Elite => Leeching.instance;

        /// <summary>
        /// Reused across bursts to avoid new allocations; FindHurtAllies clears them at the start
        /// of each call.
        /// </summary>
        private readonly SphereSearch search = new SphereSearch();
        private readonly List<HurtBox> hurtBoxes = new List<HurtBox>();
        private readonly List<HealthComponent> allies = new List<HealthComponent>();

        /// <summary>
        /// Only one of the two timers advances at a time, chosen by charging.
        /// </summary>
        private float burstStopwatch;
        private float chargeStopwatch;
        private bool charging;

        /// <summary>
        /// Set to the full burst percentage when charging starts, then lowered by each hit until
        /// the burst fires.
        /// </summary>
        private float healPercentage;

        private void FixedUpdate()
        {
            // The cycle, the hit penalties and the healing are all decided on the server only;
            // clients see the results through buffs and networked effects.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
                return;

            if (!charging)
            {
                burstStopwatch += Time.fixedDeltaTime;

                // With the defaults the cycle is 10 seconds idle then 5 seconds charging, so a
                // burst lands every 15 seconds of living time. Both timers stop while the body is
                // dead.
                if (burstStopwatch >= Elite.timeBetweenBursts)
                {
                    burstStopwatch = 0f;
                    StartCharging();
                }
            }
            else
            {
                chargeStopwatch += Time.fixedDeltaTime;

                if (chargeStopwatch >= Elite.chargingTime)
                {
                    chargeStopwatch = 0f;
                    Burst();
                }
            }
        }

        public void OnDamagedServer()
        {
            if (charging)
            {
                // The value is not floored here; Burst applies the minimum. Hits taken outside the
                // charging window have no effect.
                healPercentage -= Elite.burstReductionPerHit;
            }
        }

        private void StartCharging()
        {
            charging = true;
            healPercentage = Elite.burstHealPercentage;

            if (Elite.prepBurstEffect)
            {
                EffectData data = new EffectData()
                {
                    origin = body.corePosition
                };
                data.SetNetworkedObjectReference(body.gameObject);

                EffectManager.SpawnEffect(Elite.prepBurstEffect, data, true);
            }
        }

        private void Burst()
        {
            charging = false;

            // Example: a 10% charge hit 12 times at 0.5 points drops to 4%, which the floor raises
            // to the default minimum of 5%.
            float regenPercentage = Mathf.Max(Elite.minimumBurstHealPercentage, healPercentage);

            bool burstEffectSpawned = false;

            foreach (HealthComponent ally in FindHurtAllies())
            {
                CharacterBody allyBody = ally.body;

                // Skips the elite itself, allies already regenerating, and bodies carrying
                // buffDef.
                if (!allyBody || allyBody == body || allyBody.HasBuff(Elite.regenBuff) || allyBody.HasBuff(buffDef))
                    continue;

                if (!allyBody.TryGetComponent(out LeechingRegenStrength regen))
                {
                    regen = allyBody.gameObject.AddComponent<LeechingRegenStrength>();
                }

                // Written before the buff is added, so the strength is already in place whenever
                // stats are next recalculated.
                regen.percentage = regenPercentage;
                allyBody.AddTimedBuff(Elite.regenBuff, Elite.regenDuration);

                if (Elite.regenEffect)
                {
                    EffectData data = new EffectData
                    {
                        scale = allyBody.bestFitRadius / 10f,
                        origin = allyBody.aimOrigin
                    };

                    data.SetNetworkedObjectReference(allyBody.gameObject);
                    EffectManager.SpawnEffect(Elite.regenEffect, data, true);
                }

                if (Elite.tracerEffect)
                {
                    EffectData data = new EffectData
                    {
                        origin = allyBody.corePosition,
                        start = body.corePosition
                    };

                    // The tracer runs from the elite's core to each ally it heals.
                    EffectManager.SpawnEffect(Elite.tracerEffect, data, true);
                }

                // Spawns at most one burst effect per burst, and none at all when no ally
                // qualified.
                if (!burstEffectSpawned && Elite.burstEffect)
                {
                    burstEffectSpawned = true;

                    EffectData data = new EffectData
                    {
                        scale = body.radius,
                        origin = body.aimOrigin
                    };

                    EffectManager.SpawnEffect(Elite.burstEffect, data, true);
                }
            }
        }

        /// <summary>
        /// Returns the shared allies list, which the next call overwrites, so callers must use it
        /// straight away.
        /// </summary>
        private List<HealthComponent> FindHurtAllies()
        {
            hurtBoxes.Clear();
            allies.Clear();

            TeamMask mask = new TeamMask();
            // The mask holds only the elite's own team, so enemies are filtered out.
            mask.AddTeam(body.teamComponent.teamIndex);

            search.mask = LayerIndex.entityPrecise.mask;
            search.radius = Elite.burstRadius;
            search.origin = body.corePosition;

            search.RefreshCandidates();
            search.FilterCandidatesByHurtBoxTeam(mask);
            // Cuts the candidates down to one hurt box per entity; the Contains check below also
            // drops repeats of the same HealthComponent.
            search.FilterCandidatesByDistinctHurtBoxEntities();
            search.GetHurtBoxes(hurtBoxes);

            foreach (HurtBox hurtBox in hurtBoxes)
            {
                HealthComponent health = hurtBox.healthComponent;

                // Only living allies below full health count, so a burst with no one hurt heals
                // nobody and spawns no effects.
                if (health && health.alive && health.health < health.fullHealth && !allies.Contains(health))
                {
                    allies.Add(health);
                }
            }

            return allies;
        }
    }
}
