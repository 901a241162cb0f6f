using System.Collections.Generic;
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
    /// Elite that heals itself from the damage it deals. Every few seconds it charges a burst that
    /// gives regeneration to hurt allies nearby.
    /// </summary>
    public class Leeching : EliteBase
    {
        public static Leeching instance;

        public float lifestealFraction;
        public float playerLifestealFraction;

        #region Non-legacy mechanics
        public float timeBetweenBursts;
        public float chargingTime;
        public float burstRadius;
        public float burstHealPercentage;
        public float minimumBurstHealPercentage;
        public float burstReductionPerHit;
        public float regenDuration;

        public BuffDef regenBuff;
        #endregion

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
        internal override EliteDisplays.Rule[] DisplayRules => EliteDisplays.LeechingRules;

        public override void Init()
        {
            instance = this;

            lifestealFraction = Bind("Lifesteal", 1f, "Fraction of damage dealt that Leeching monsters heal back, scaled by proc coefficient.");
            playerLifestealFraction = Bind("Player Lifesteal", .5f, "Fraction of damage dealt that players holding the aspect heal back, scaled by proc coefficient.");
            timeBetweenBursts = Bind("Time Between Bursts", 10f, "Seconds between healing bursts.");
            chargingTime = Bind("Burst Charge Time", 5f, "Seconds a healing burst charges for, during which damaging the elite weakens it.");
            burstRadius = Bind("Burst Radius", 25f, "Radius of the healing burst.");
            burstHealPercentage = Bind("Burst Heal Percentage", 10f, "Percentage of max health the burst regenerates on allies, over its duration.");
            minimumBurstHealPercentage = Bind("Minimum Burst Heal Percentage", 5f, "The burst heal can't be weakened below this percentage.");
            burstReductionPerHit = Bind("Burst Reduction per Hit", .5f, "Percentage points removed from the burst heal for every hit taken while it charges.");
            regenDuration = Bind("Regen Duration", 5f, "Seconds the burst's regeneration lasts.");

            CreateElite();

            // The new regen buff borrows the icon and start sound of the Croco regen buff. It is
            // non-stacking, so a second burst can't refresh it while it is active.
            BuffDef crocoRegen = Addressables.LoadAssetAsync<BuffDef>(GameAssetPathsBetter.RoR2_Base_Croco.bdCrocoRegen_asset).WaitForCompletion();
            regenBuff = ScriptableObject.CreateInstance<BuffDef>();
            regenBuff.name = "bdLITLegacyLeechingRegen";
            regenBuff.buffColor = new Color(0.208f, 0.541f, 0.306f);
            regenBuff.iconSprite = crocoRegen ? crocoRegen.iconSprite : null;
            regenBuff.startSfx = crocoRegen ? crocoRegen.startSfx : null;
            regenBuff.canStack = false;
            regenBuff.isDebuff = false;
            ContentAddition.AddBuffDef(regenBuff);

            prepBurstEffect = LITAssets.LoadEffect("EffectLeechingPrepBurst");
            burstEffect = LITAssets.LoadEffect("EffectLeechingBurst");
            regenEffect = LITAssets.LoadEffect("EffectLeechingRegen");
            tracerEffect = LITAssets.LoadEffect("TracerLeeching");

            // The regen effect's lifetime is matched to the configured regen duration.
            if ((bool)regenEffect && regenEffect.TryGetComponent(out DestroyOnTimer destroyTimer))
            {
                destroyTimer.duration = regenDuration;
            }

            BuffBehaviours.Register<LeechingBehaviour>(AffixBuff);
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;

            // These are extra child transforms on the GrandParent head, presumably so the display
            // rules can attach the crown to its rings.
            EliteDisplays.BeforeApply(() =>
            {
                EliteDisplays.AddChild(GameAssetPathsBetter.RoR2_Base_Grandparent.GrandParentBody_prefab, "Head", "RingBottom", "head.2");
                EliteDisplays.AddChild(GameAssetPathsBetter.RoR2_Base_Grandparent.GrandParentBody_prefab, "Head", "RingMiddle", "head.2/head.3");
                EliteDisplays.AddChild(GameAssetPathsBetter.RoR2_Base_Grandparent.GrandParentBody_prefab, "Head", "RingTop", "head.2/head.3/head.4");
            });
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody attacker = report.attackerBody;
            // Lifesteal is the damage dealt times the proc coefficient times the fraction. For
            // example, 200 damage at proc 0.5 with the player fraction 0.5 heals 50.
            if ((bool)attacker && attacker.HasBuff(AffixBuff) && (bool)attacker.healthComponent && report.damageInfo != null)
            {
                float lifesteal = attacker.isPlayerControlled ? playerLifestealFraction : lifestealFraction;
                attacker.healthComponent.Heal(report.damageDealt * report.damageInfo.procCoefficient * lifesteal, default);
            }

            // Hits taken by a Leeching elite weaken the burst it is charging.
            if ((bool)report.victimBody && report.victimBody.TryGetComponent(out LeechingBehaviour leeching))
            {
                leeching.OnDamagedServer();
            }
        }

        private void GetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (body.HasBuff(regenBuff) && body.TryGetComponent(out LeechingRegenStrength regen))
            {
                // The percentage is spread evenly over the regen duration. With 1000 max health,
                // 10% and 5 s, that is 20 HP per second.
                args.baseRegenAdd += body.maxHealth * (regen.percentage / 100f) / regenDuration;
            }
        }
    }

    /// <summary>
    /// Holds the burst strength given to one recipient. The stat hook reads it because a buff alone
    /// can't carry a value.
    /// </summary>
    public class LeechingRegenStrength : MonoBehaviour
    {
        public float percentage;
    }

    /// <summary>
    /// Runs on the server only. It cycles between waiting timeBetweenBursts and charging for
    /// chargingTime, then releases the burst.
    /// </summary>
    public class LeechingBehaviour : BuffBehaviour
    {
        private static Leeching Elite => Leeching.instance;

        float burstStopwatch;
        float chargeStopwatch;
        bool charging;
        float healPercentage;

        void FixedUpdate()
        {
            if (!NetworkServer.active || !(bool)body || !(bool)body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }

            if (!charging)
            {
                burstStopwatch += Time.fixedDeltaTime;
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
                // Each hit during charging lowers the heal. At Burst it is clamped to the
                // configured minimum, so it can go negative here without harm.
                healPercentage -= Elite.burstReductionPerHit;
            }
        }

        private void StartCharging()
        {
            charging = true;
            // The heal strength resets to full at the start of every charge.
            healPercentage = Elite.burstHealPercentage;
            if ((bool)Elite.prepBurstEffect)
            {
                EffectData effectData = new EffectData
                {
                    origin = body.corePosition
                };
                effectData.SetNetworkedObjectReference(gameObject);
                EffectManager.SpawnEffect(Elite.prepBurstEffect, effectData, transmit: true);
            }
        }

        void Burst()
        {
            charging = false;
            // With the defaults, 10% minus 0.5 for each hit taken stops falling at 5% after 10
            // hits.
            float burstPercent = Mathf.Max(Elite.minimumBurstHealPercentage, healPercentage);
            bool burstPlayed = false;

            foreach (HealthComponent hc in FindHurtAllies())
            {
                CharacterBody cb = hc.body;
                // Other Leeching elites and bodies already regenerating are skipped. The elite
                // itself is also skipped.
                if (!cb || cb == body || cb.HasBuff(Elite.regenBuff) || cb.HasBuff(buffDef))
                {
                    continue;
                }

                if (!cb.TryGetComponent(out LeechingRegenStrength regen))
                {
                    regen = cb.gameObject.AddComponent<LeechingRegenStrength>();
                }

                regen.percentage = burstPercent;
                cb.AddTimedBuff(Elite.regenBuff, Elite.regenDuration);

                if ((bool)Elite.regenEffect)
                {
                    EffectData effectData = new EffectData
                    {
                        scale = cb.bestFitRadius / 10f,
                        origin = cb.aimOrigin
                    };
                    effectData.SetNetworkedObjectReference(cb.gameObject);
                    EffectManager.SpawnEffect(Elite.regenEffect, effectData, transmit: true);
                }

                if ((bool)Elite.tracerEffect)
                {
                    EffectManager.SpawnEffect(Elite.tracerEffect, new EffectData
                    {
                        origin = cb.corePosition,
                        start = body.corePosition
                    }, transmit: true);
                }

                // The burst effect plays only once, and only when at least one ally is healed.
                if (!burstPlayed && (bool)Elite.burstEffect)
                {
                    burstPlayed = true;
                    EffectManager.SpawnEffect(Elite.burstEffect, new EffectData
                    {
                        scale = body.radius,
                        origin = body.aimOrigin
                    }, transmit: true);
                }
            }
        }

        /// <summary>
        /// These are reused between bursts so no new lists are allocated each time. The returned
        /// list is cleared by the next call.
        /// </summary>
        readonly SphereSearch search = new SphereSearch();
        readonly List<HurtBox> hurtBoxes = new List<HurtBox>();
        readonly List<HealthComponent> allies = new List<HealthComponent>();

        private List<HealthComponent> FindHurtAllies()
        {
            hurtBoxes.Clear();
            allies.Clear();

            // Only hurtboxes on the elite's own team are found.
            TeamMask teamMask = default;
            teamMask.AddTeam(body.teamComponent.teamIndex);

            search.mask = LayerIndex.entityPrecise.mask;
            search.radius = Elite.burstRadius;
            search.origin = body.corePosition;
            search.RefreshCandidates();
            search.FilterCandidatesByHurtBoxTeam(teamMask);
            search.FilterCandidatesByDistinctHurtBoxEntities();
            search.GetHurtBoxes(hurtBoxes);

            foreach (HurtBox hb in hurtBoxes)
            {
                HealthComponent hc = hb.healthComponent;
                // Several hurtboxes can share one health component, so duplicates are dropped
                // here. Allies that are dead or at full health are left out.
                if ((bool)hc && hc.alive && hc.health < hc.fullHealth && !allies.Contains(hc))
                {
                    allies.Add(hc);
                }
            }

            return allies;
        }
    }
}
