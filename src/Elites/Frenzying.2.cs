using EntityStates.LostInTransitLegacy;
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Elites
{
    /// <summary>
    /// Elite whose holders move and attack faster, have shorter skill cooldowns, and can blink. The
    /// single instance is kept in a static field so its behaviours can read the config.
    /// </summary>
    public class Frenzying : EliteBase
    {
        public static Frenzying instance;

        public float moveSpeedBonus;
        public float attackSpeedBonus;
        public float cooldownReduction;

        #region Non-legacy mechanics
        public float blinkCooldown;
        public float blinkDistance;
        public KeyCode blinkKey;
        #endregion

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
        internal override EliteDisplays.Rule[] DisplayRules => EliteDisplays.FrenziedRules;

        public override void Init()
        {
            instance = this;

            // Config values are read once here, so changing them later has no effect on elites
            // that already exist.
            moveSpeedBonus = Bind("Movement Speed Bonus", 1f, "Extra movement speed, 1 is +100%.");
            attackSpeedBonus = Bind("Attack Speed Bonus", 1f, "Extra attack speed, 1 is +100%.");
            cooldownReduction = Bind("Cooldown Reduction", .5f, "Skill cooldown reduction, 0.5 is -50%.");
            blinkCooldown = Bind("Blink Cooldown", 10f, "Seconds between blinks.");
            blinkDistance = Bind("Blink Distance", 25f, "How far a blink goes.");
            blinkKey = Bind("Player Blink Key", KeyCode.F, "The key a player holding the aspect presses to blink.");

            // CreateElite has to run before AffixBuff is used in the Register call below.
            CreateElite();

            blinkReadyEffect = LITAssets.LoadPrefab("EffectFrenziedTPReady");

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
                // Subtracting lowers the cooldown multiplier. With the default 0.5 the skill
                // cooldowns are halved.
                args.allSkills.cooldownMultAdd -= cooldownReduction;
            }
        }
    }

    /// <summary>
    /// Added to a body when it gains the Frenzying buff and destroyed when the buff is lost. It
    /// counts up to the next blink and shows an effect on the body once a blink is ready.
    /// </summary>
    public class FrenzyingBehaviour : BuffBehaviour
    {
        float stopwatch;
        GameObject readyEffectInstance;
        EntityStateMachine bodyMachine;

        /// <summary>
        /// Stays true from the moment the cooldown is reached until OnBlink resets the stopwatch.
        /// </summary>
        bool Ready => stopwatch >= Frenzying.instance.blinkCooldown;

        void Start()
        {
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
        }

        void FixedUpdate()
        {
            // A dead or half-built body neither charges the blink nor blinks.
            if (!(bool)body || !(bool)body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }

            // The stopwatch keeps counting past the cooldown. It only goes back to zero when a
            // blink actually starts.
            stopwatch += Time.fixedDeltaTime;
            if (!Ready)
            {
                return;
            }

            // The effect is created only once per ready period. It is sized by the body radius so
            // it fits large monsters too.
            if (!(bool)readyEffectInstance && (bool)Frenzying.instance.blinkReadyEffect)
            {
                Transform attachment = (bool)body.aimOriginTransform ? body.aimOriginTransform : body.transform;
                readyEffectInstance = Instantiate(Frenzying.instance.blinkReadyEffect, attachment);
                readyEffectInstance.transform.localScale *= body.radius;
            }

            // AI elites blink on their own whenever one is ready. Players blink with the key in
            // Update instead.
            if (!body.isPlayerControlled && body.hasEffectiveAuthority)
            {
                TryBlink();
            }
        }

        /// <summary>
        /// Key presses are read in Update because GetKeyDown would miss presses if it were checked
        /// in FixedUpdate.
        /// </summary>
        void Update()
        {
            if (body && body.isPlayerControlled && body.hasEffectiveAuthority && Ready && Input.GetKeyDown(Frenzying.instance.blinkKey) && !IsUIFocused())
            {
                TryBlink();
            }
        }

        bool IsUIFocused()
        {
            // Any missing link in the master, controller or network user chain leaves localUser
            // null. In that case the UI counts as not focused.
            LocalUser localUser = (body.master && body.master.playerCharacterMasterController && body.master.playerCharacterMasterController.networkUser)
                ? body.master.playerCharacterMasterController.networkUser.localUser
                : null;

            return localUser != null && localUser.isUIFocused;
        }

        void TryBlink()
        {
            // A blink starts only from the main state, so it never cuts into a skill or another
            // state. If it can't start, the cooldown stays ready and it will be tried again.
            if ((bool)bodyMachine && (bool)body.inputBank && bodyMachine.IsInMainState())
            {
                bodyMachine.SetNextState(new FrenziedBlink());
                OnBlink();
            }
        }

        public void OnBlink()
        {
            stopwatch = 0f;
            if ((bool)readyEffectInstance)
            {
                Destroy(readyEffectInstance);
            }
        }

        void OnDestroy()
        {
            if ((bool)readyEffectInstance)
            {
                Destroy(readyEffectInstance);
            }
        }
    }
}
