// Stand-in for RoR2's TeamFilter, DelayBlast (a blast that goes off when its timer runs out) and
// SpiteBombController (the Spite bomb: flies to its bounce position, its DelayBlast then blasts there).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    [RequireComponent(typeof(TeamFilter))]
    public class DelayBlast : MonoBehaviour
    {
        public Vector3 position;
        public GameObject attacker;
        public GameObject inflictor;
        public float baseDamage;
        public bool crit;
        public float baseForce;
        public float radius;
        public float maxTimer;
        public float timerStagger;
        public float procCoefficient = 1f;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        private float timer;

        private void Start() => timer = -Random.Range(0f, timerStagger);

        private void FixedUpdate()
        {
            timer += Time.fixedDeltaTime;
            if (NetworkServer.active && timer >= maxTimer)
            {
                Detonate();
            }
        }

        public void Detonate()
        {
            // Writes each detonation to the log and spawns no explosion effect, while RoR2's
            // DelayBlast shows its explosion effect and writes no such line.
            GameLog.Info($"DelayBlast {name} detonates at {position}, radius {radius}, damage {baseDamage}");
            new BlastAttack
            {
                position = position,
                radius = radius,
                attacker = attacker,
                inflictor = inflictor ? inflictor : gameObject,
                teamIndex = GetComponent<TeamFilter>().teamIndex,
                baseDamage = baseDamage,
                baseForce = baseForce,
                crit = crit,
                procCoefficient = procCoefficient,
                damageType = damageType,
                damageColorIndex = damageColorIndex,
                falloffModel = falloffModel
            }.Fire();
            Destroy(gameObject);
        }
    }

    public class SpiteBombController : MonoBehaviour
    {
        public DelayBlast delayBlast;
        public Vector3 bouncePosition;
        public float initialVelocityY;
        private Vector3 velocity;
        private bool landed;

        // A ballistic arc from where it was spawned that comes down on bouncePosition.
        private void Start()
        {
            float gravity = -Physics.gravity.y;
            float drop = transform.position.y - bouncePosition.y;
            float flightTime = (initialVelocityY + Mathf.Sqrt(Mathf.Max(0f, initialVelocityY * initialVelocityY + 2f * gravity * drop))) / gravity;
            Vector3 across = bouncePosition - transform.position;
            velocity = new Vector3(across.x / flightTime, initialVelocityY, across.z / flightTime);
        }

        private void FixedUpdate()
        {
            if (landed)
            {
                return;
            }
            velocity += Physics.gravity * Time.fixedDeltaTime;
            Vector3 next = transform.position + velocity * Time.fixedDeltaTime;
            if (velocity.y < 0f && next.y <= bouncePosition.y)
            {
                landed = true;
                next = bouncePosition;
            }
            transform.position = next;
            if (delayBlast)
            {
                delayBlast.position = next;
            }
        }
    }
}
