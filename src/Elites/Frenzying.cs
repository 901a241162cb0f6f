/*
 * Defines a yellow elite whose aspect buff adds movement speed, attack speed and cooldown
 * reduction through a stat hook, and attaches FrenzyingBehaviour to bodies carrying that buff. The
 * behaviour counts up a blink timer, shows a ready effect once the timer passes the configured
 * cooldown, and queues a FrenziedBlink state on the body's "Body" state machine. AI bodies blink
 * automatically from FixedUpdate, while players blink by pressing the bound key, polled in Update.
 * While the behaviour exists it turns off stun and hit-stun, and it restores the previous flags
 * when destroyed. The static instance holds the configured values the behaviour reads.
 */
using EntityStates.LostInTransitLegacy;
using LostInTransitLegacy.Content;
using static LostInTransitLegacy.Content.ItemDisplays;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Elites
{
    public class Frenzying : EliteBase
    {
        /// <summary>
        /// Set in Init and read by every FrenzyingBehaviour for its cooldown, key and effect, so
        /// Init must run before any behaviour ticks.
        /// </summary>
        public static Frenzying instance;

        public float moveSpeedBonus;
        public float attackSpeedBonus;
        public float cooldownReduction;

        public float blinkCooldown;
        public float blinkDistance;
        public KeyCode blinkKey;

        public GameObject blinkReadyEffect;

        public override string Name => "Frenzying";
        public override string Token => "FRENZIED";
        public override Color32 EliteColor => new Color32(199, 199, 28, 255);
        public override Color BuffColor => new Color(1f, 0.962f, 0f);
        public override string EquipmentName => "Primordial Rage";
        public override string AspectWord => "seething";
        public override float EquipmentCooldown => 25f;
        public override Sprite BuffIcon => LITAssets.LoadSprite("texIconBuffAffixFrenzied");
        public override Sprite EquipmentIcon => LITAssets.LoadSprite("texIconPickupAffixFrenzied");
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupAffixFrenzied");
        public override Texture2D EliteRamp => LITAssets.Load<Texture2D>("texRampEliteFrenzied");
        public override GameObject DisplayPrefab => LITAssets.LoadPrefab("DisplayFrenzied");
        internal override Rule[] DisplayRules => FrenziedRules;

        public override void Init()
        {
            instance = this;

            moveSpeedBonus     = Bind("Movement Speed Bonus", 1f, "Extra movement speed, 1 is +100%.");
            attackSpeedBonus   = Bind("Attack Speed Bonus", 1f, "Extra attack speed, 1 is +100%.");
            cooldownReduction  = Bind("Cooldown Reduction", 0.5f, "Skill cooldown reduction, 0.5 is -50%.");

            blinkCooldown     = Bind("Blink Cooldown", 10f, "Seconds between blinks.");
            blinkDistance     = Bind("Blink Distance", 25f, "How far a blink goes.");
            blinkKey          = Bind("Player Blink Key", KeyCode.F, "The key a player holding the aspect presses to blink.");

            CreateElite();

            blinkReadyEffect = LITAssets.LoadPrefab("EffectFrenziedTPReady");
            // Registers the FrenziedBlink state type with the game's content; TryBlink later
            // creates instances of it.
            ContentAddition.AddEntityState<FrenziedBlink>(out _);

            BuffBehaviours.Register<FrenzyingBehaviour>(AffixBuff);

            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;
        }

        private void GetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (body.HasBuff(AffixBuff))
            {
                args.moveSpeedMultAdd += moveSpeedBonus;
                args.attackSpeedMultAdd += attackSpeedBonus;
                // These add to the multipliers. With the defaults, +1 takes speed and attack speed
                // from x1 to x2, and subtracting 0.5 from the cooldown multiplier halves every
                // skill cooldown.
                args.allSkills.cooldownMultAdd -= cooldownReduction;
            }
        }
    }

    public class FrenzyingBehaviour : BuffBehaviour
    {
        private float stopwatch;

        private GameObject readyEffectInstance;

        private EntityStateMachine bodyMachine;

        private SetStateOnHurt setStateOnHurt;
        /// <summary>
        /// The original flags are saved in Start so OnDestroy can put them back, together with
        /// couldBeStunned below.
        /// </summary>
        private bool couldBeHitStunned;

        private bool couldBeStunned;

        /// <summary>
        /// Becomes true once the timer reaches the configured cooldown; the timer keeps counting
        /// past it until a blink resets it.
        /// </summary>
        private bool Ready => stopwatch >= Frenzying.instance.blinkCooldown;

        private void Start()
        {
            // Looks up the state machine named "Body"; if there is none, TryBlink does nothing.
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            setStateOnHurt = GetComponent<SetStateOnHurt>();

            if (setStateOnHurt)
            {
                couldBeHitStunned = setStateOnHurt.canBeHitStunned;
                couldBeStunned = setStateOnHurt.canBeStunned;

                setStateOnHurt.canBeHitStunned = false;
                setStateOnHurt.canBeStunned = false;
            }
        }

        private void FixedUpdate()
        {
            // The timer only runs while the body is alive, so time spent dead does not count
            // toward the cooldown.
            if (!body || !body.healthComponent || !body.healthComponent.alive)
                return;

            stopwatch += Time.fixedDeltaTime;

            if (!Ready)
                return;

            // Spawned once per ready period. The null check stops a new effect appearing every
            // tick, and OnBlink destroys it so the next ready period makes a fresh one. The effect
            // is parented to the aim origin, or the body transform if there is none, and its scale
            // is multiplied by body radius.
            if (!readyEffectInstance && Frenzying.instance.blinkReadyEffect)
            {
                Transform parent = body.aimOriginTransform ? body.aimOriginTransform : body.transform;

                readyEffectInstance = Instantiate(Frenzying.instance.blinkReadyEffect, parent);
                readyEffectInstance.transform.localScale *= body.radius;
            }

            //can't see player input, so ai only
            if (!body.isPlayerControlled && body.hasEffectiveAuthority)
            {
                // Runs on every fixed tick while ready. If the body is not in its main state, the
                // attempt is dropped and retried on the next tick, so the AI blinks as soon as it
                // is free.
                TryBlink();
            }
        }

        private void Update()
        {
            // Key polling sits in Update because GetKeyDown is true only for the frame of the
            // press, and FixedUpdate can skip frames. The UI check stops the key firing while the
            // local user's UI has focus.
            if (body && body.isPlayerControlled && body.hasEffectiveAuthority && Ready && Input.GetKeyDown(Frenzying.instance.blinkKey) && !IsUIFocused())
            {
                TryBlink();
            }
        }

        private bool IsUIFocused()
        {
            // Walks master, player controller and network user, any of which may be missing; any
            // gap yields null, which counts as not focused.
            LocalUser user = body.master && body.master.playerCharacterMasterController && body.master.playerCharacterMasterController.networkUser ? body.master.playerCharacterMasterController.networkUser.localUser : null;

            return user != null && user.isUIFocused;
        }

        private void TryBlink()
        {
            if (!bodyMachine || !body.inputBank)
                return;

            // Blinking only from the main state avoids cutting off a skill or other state in
            // progress.
            if (!bodyMachine.IsInMainState())
                return;

            bodyMachine.SetNextState(new FrenziedBlink());

            // Resets the timer as soon as the next state is queued, not when the blink finishes.
            OnBlink();
        }

        public void OnBlink()
        {
            stopwatch = 0f;

            if (readyEffectInstance)
            {
                Destroy(readyEffectInstance);
            }
        }

        private void OnDestroy()
        {
            if (readyEffectInstance)
            {
                Destroy(readyEffectInstance);
            }

            if (setStateOnHurt)
            {
                setStateOnHurt.canBeHitStunned = couldBeHitStunned;
                setStateOnHurt.canBeStunned = couldBeStunned;
            }
        }
    }
}
