// Stand-in for RoR2's entity states (EntityStates.EntityState/BaseState, EntityStateMachine),
// SetStateOnHurt (stuns), InputBankTest and CharacterMotor (a simple gravity motor over the ground
// at y = 0).
using System;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }
    }

    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public RoR2.CharacterBody characterBody => gameObject ? gameObject.GetComponent<RoR2.CharacterBody>() : null;
        public RoR2.InputBankTest inputBank => characterBody ? characterBody.inputBank : null;
        public RoR2.CharacterMotor characterMotor => characterBody ? characterBody.characterMotor : null;
        /// <summary>
        /// Always true in this stub, so every state acts as the authority. In RoR2 it is true only
        /// where this client has authority over the object's network identity.
        /// </summary>
        public bool isAuthority => true;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f;
        protected float damageStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            moveSpeedStat = characterBody.moveSpeed;
        }
    }

    // A body's main state (no AI or player control is simulated).
    public class GenericCharacterMain : BaseState
    {
    }

    public class StunState : BaseState
    {
        public float stunDuration = 1f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace RoR2
{
    using EntityStates;

    public partial class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }

        private void Start()
        {
            if (state == null) SetState(EntityStateCatalog.InstantiateState(initialStateType.stateType != null ? initialStateType : mainStateType));
        }

        public void SetNextState(EntityState newNextState) => nextState = newNextState;

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));

        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;

        public void SetState(EntityState newState)
        {
            nextState = null;
            if (newState == null) return;
            state?.OnExit();
            state = newState;
            newState.outer = this;
            // Logs each entry into a state other than the main one, while RoR2's machine writes no
            // such line.
            if (newState.GetType() != mainStateType.stateType) GameLog.Info($"{name}'s {customName} machine entered {newState.GetType().Name}");
            newState.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();
    }

    public partial class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public bool canBeStunned = true;
        public bool canBeHitStunned = true;
        // The share of max health one hit must take to stagger.
        public float hitThreshold = 0.1f;

        public void OnTakeDamageServer(DamageReport damageReport)
        {
            // Only the Stun1s flag and hit stagger are handled here. RoR2's version also freezes
            // and shocks the victim on the matching damage types.
            if ((damageReport.damageInfo.damageType & DamageType.Stun1s) != 0) SetStun(1f);
            else if (canBeHitStunned && damageReport.victim && damageReport.damageDealt > damageReport.victim.fullCombinedHealth * hitThreshold) SetPain();
        }

        public void SetStun(float duration)
        {
            if (canBeStunned && targetStateMachine) targetStateMachine.SetNextState(new StunState { stunDuration = duration });
        }

        private void SetPain()
        {
            // Stagger here is a 0.3-second StunState, while RoR2 sets the body's configured hurt
            // state instead.
            if (targetStateMachine) targetStateMachine.SetNextState(new StunState { stunDuration = 0.3f });
        }
    }

    public partial class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
        }

        public CharacterBody body;
        public ButtonState jump;
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
    }

    public partial class CharacterMotor : MonoBehaviour
    {
        public CharacterBody body;
        public Vector3 velocity;
        // Movement applied once on the next update (blinks, dashes).
        public Vector3 rootMotion;

        public bool isGrounded => transform.position.y <= 0f && velocity.y <= 0f;

        // Gravity and movement; the ground is the plane y = 0.
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (!isGrounded) velocity.y += Physics.gravity.y * dt;
            Vector3 position = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            if (position.y <= 0f)
            {
                position.y = 0f;
                if (velocity.y < 0f) velocity.y = 0f;
            }
            transform.position = position;
        }
    }
}
