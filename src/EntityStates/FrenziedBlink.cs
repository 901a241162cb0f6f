using LostInTransitLegacy.Elites;
using UnityEngine;

namespace EntityStates.LostInTransitLegacy
{
    /// <summary>
    /// The Frenzying elites' blink. FrenzyingBehaviour puts it on the "Body" machine; it moves the
    /// body once and hands the machine straight back.
    /// </summary>
    public class FrenziedBlink : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (!isAuthority)
                return;

            // The blink follows the movement input. Standing still, it goes where the body looks,
            // kept level so it never dives into the ground or jumps into the sky.
            Vector3 direction = inputBank ? inputBank.moveVector : Vector3.zero;
            if (direction == Vector3.zero && inputBank)
            {
                direction = inputBank.aimDirection;
                direction.y = 0f;
            }
            if (direction == Vector3.zero)
                direction = transform.forward;

            Vector3 blink = direction.normalized * Frenzying.instance.blinkDistance;
            // The motor applies root motion on its next update, with collision, so a blink stops
            // at walls.
            if (characterMotor)
                characterMotor.rootMotion += blink;
            else
                transform.position += blink;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority)
                outer.SetNextStateToMain();
        }
    }
}
