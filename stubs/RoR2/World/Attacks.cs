// Stand-in for RoR2's area and target searches used by attacks (BlastAttack, BullseyeSearch,
// SphereSearch, MissileUtils): they find live hurt boxes by team and distance and deal damage as the
// game does, through HealthComponent.TakeDamage and then the on-hit events.
using System.Collections.Generic;
using System.Linq;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public partial class BlastAttack
    {
        /// <summary>
        /// This stub has no sweet-spot falloff, while RoR2's FalloffModel also offers SweetSpot.
        /// </summary>
        public enum FalloffModel { None, Linear }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;

        // Each health component in the radius is hit once, at its nearest hurt box, unless it is on
        // the blast's team (a blast of team None hits everyone).
        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, (HurtBox hurtBox, float distance)>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || !health.alive || (teamIndex != TeamIndex.None && hurtBox.teamIndex == teamIndex))
                {
                    continue;
                }
                float distance = Vector3.Distance(position, hurtBox.transform.position);
                if (!nearest.TryGetValue(health, out var found) || distance < found.distance)
                {
                    nearest[health] = (hurtBox, distance);
                }
            }

            foreach (var pair in nearest.OrderBy(p => p.Value.distance))
            {
                HealthComponent health = pair.Key;
                if (!health || !health.alive)
                {
                    continue;
                }
                float falloff = Falloff(pair.Value.distance);
                Vector3 hitPosition = pair.Value.hurtBox.transform.position;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    force = (hitPosition - position).normalized * baseForce * falloff,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    position = hitPosition,
                    moddedDamageTypes = moddedDamageTypes
                };
                GameObject victim = health.gameObject;
                health.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim);
            }
            return new Result { hitCount = nearest.Count };
        }

        private float Falloff(float distance) => falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(distance / radius) : 1f;
    }

    // Picks target hurt boxes among the live bullseyes by team, distance and angle; line of sight
    // is not checked.
    public class BullseyeSearch
    {
        /// <summary>
        /// RoR2 also offers a DistanceAndAngle sort, which this stub lacks.
        /// </summary>
        public enum SortMode { None, Distance, Angle }

        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        private List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            candidates = HurtBox.readOnlyBullseyesList.Where(h => h && h.healthComponent && h.healthComponent.alive && teamMaskFilter.HasTeam(h.teamIndex))
                .Where(h => Distance(h) <= maxDistanceFilter && Angle(h) <= maxAngleFilter).ToList();
            if (sortMode == SortMode.Distance)
            {
                candidates = candidates.OrderBy(Distance).ToList();
            }
            else if (sortMode == SortMode.Angle)
            {
                candidates = candidates.OrderBy(Angle).ToList();
            }
        }

        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates.Where(h => h);

        private float Distance(HurtBox hurtBox) => Vector3.Distance(searchOrigin, hurtBox.transform.position);

        private float Angle(HurtBox hurtBox)
        {
            Vector3 to = (hurtBox.transform.position - searchOrigin).normalized;
            Vector3 direction = searchDirection.normalized;
            if (to == Vector3.zero || direction == Vector3.zero)
            {
                return 0f;
            }
            return (float)System.Math.Acos(Mathf.Clamp(Vector3.Dot(to, direction), -1f, 1f)) / Mathf.Deg2Rad;
        }
    }

    // Collects the hurt boxes whose colliders overlap a sphere, then filters and orders them.
    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        private List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction)
                .Select(c => c.GetComponent<HurtBox>()).Where(h => h).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(h => !teamMask.HasTeam(h.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(candidates.Where(h => h));
    }

    public static class MissileUtils
    {
        // Launches the missile upward, homing on the victim (its ProjectileTargetComponent).
        // addMissileProc is not marked: this stand-in's ProcChainMask holds no proc types.
        public static void FireMissile(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, bool addMissileProc)
        {
            // Always fires one missile at the given damage. RoR2's version also counts the
            // attacker's extra-missile item, firing more missiles and raising their damage.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = position,
                rotation = Util.QuaternionSafeLookRotation(Vector3.up + Random.insideUnitSphere * 0.1f),
                procChainMask = procChainMask,
                target = victim,
                owner = attackerBody.gameObject,
                damage = missileDamage,
                crit = isCrit,
                force = 200f,
                damageColorIndex = damageColorIndex
            });
        }
    }
}
