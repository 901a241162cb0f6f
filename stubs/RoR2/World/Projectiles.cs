// Stand-in for RoR2's projectiles (RoR2.Projectile: ProjectileManager, FireProjectileInfo,
// ProjectileCatalog, ProjectileController, ProjectileDamage, the impact behaviours, explosions and
// on-kill grants): projectiles do not fly; the host reports an impact with ProjectileManager.ReportImpact.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        // Spawns a copy of the prefab owned by owner, on owner's team, with the given damage.
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            // This spawns the copy directly with no server check, whereas RoR2's ProjectileManager
            // sends the request to the server when it is called on a client.
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.owner = fireProjectileInfo.owner;
            controller.procChainMask = fireProjectileInfo.procChainMask;
            projectile.GetComponent<TeamFilter>().teamIndex = TeamComponent.GetObjectTeam(fireProjectileInfo.owner);
            if (fireProjectileInfo.target && projectile.TryGetComponent(out ProjectileTargetComponent targetComponent))
            {
                targetComponent.target = fireProjectileInfo.target.transform;
            }
            if (projectile.TryGetComponent(out ProjectileDamage projectileDamage))
            {
                projectileDamage.damage = fireProjectileInfo.damage;
                projectileDamage.force = fireProjectileInfo.force;
                projectileDamage.crit = fireProjectileInfo.crit;
                projectileDamage.damageColorIndex = fireProjectileInfo.damageColorIndex;
            }
            NetworkServer.Spawn(projectile);
        }

        // Host side: the projectile has reached the collider; every impact behaviour on it runs.
        public static void ReportImpact(GameObject projectile, Collider hit)
        {
            if (!projectile || !hit)
            {
                return;
            }
            projectile.transform.position = hit.transform.position;
            var info = new ProjectileImpactInfo
            {
                collider = hit,
                estimatedPointOfImpact = hit.transform.position,
                estimatedImpactNormal = -projectile.transform.forward
            };
            foreach (IProjectileImpactBehavior behavior in projectile.GetComponents<IProjectileImpactBehavior>())
            {
                if (!projectile)
                {
                    break;
                }
                behavior.OnProjectileImpact(info);
            }
        }
    }

    public static class ProjectileCatalog
    {
        private static GameObject[] projectilePrefabs = new GameObject[0];

        public static int projectilePrefabCount => projectilePrefabs.Length;

        public static GameObject GetProjectilePrefab(int projectileIndex) => projectileIndex >= 0 && projectileIndex < projectilePrefabs.Length ? projectilePrefabs[projectileIndex] : null;

        internal static void SetProjectilePrefabs(IEnumerable<GameObject> prefabs)
        {
            projectilePrefabs = prefabs.ToArray();
            for (int i = 0; i < projectilePrefabs.Length; i++)
            {
                projectilePrefabs[i].GetComponent<ProjectileController>().catalogIndex = i;
            }
        }
    }

    [RequireComponent(typeof(TeamFilter))]
    public class ProjectileController : MonoBehaviour
    {
        public int catalogIndex = -1;
        public GameObject ghostPrefab;
        public GameObject owner;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;

        public TeamFilter teamFilter { get; private set; }

        private void Awake() => teamFilter = GetComponent<TeamFilter>();
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;

        internal DamageInfo ToDamageInfo(ProjectileController controller, Vector3 position) => new DamageInfo
        {
            attacker = controller.owner,
            inflictor = gameObject,
            damage = damage,
            crit = crit,
            procCoefficient = controller.procCoefficient,
            procChainMask = controller.procChainMask,
            damageType = damageType,
            damageColorIndex = damageColorIndex,
            position = position
        };
    }

    /// <summary>
    /// The body is empty here, and nothing ever instantiates ghostPrefab. In RoR2, clients spawn
    /// the ghost and it follows the projectile's transform.
    /// </summary>
    public class ProjectileGhostController : MonoBehaviour
    {
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    // Blasts from the projectile's damage and owner, then destroys the projectile.
    [RequireComponent(typeof(ProjectileController))]
    [RequireComponent(typeof(ProjectileDamage))]
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;

        /// <summary>
        /// This stub does not implement IProjectileImpactBehavior, so ReportImpact never sets it
        /// off and it blasts only when Detonate is called. In RoR2, an impact can trigger the
        /// explosion.
        /// </summary>
        public void Detonate()
        {
            if (NetworkServer.active)
            {
                ProjectileController controller = GetComponent<ProjectileController>();
                ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
                new BlastAttack
                {
                    position = transform.position,
                    radius = blastRadius,
                    attacker = controller.owner,
                    inflictor = gameObject,
                    teamIndex = controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                    baseDamage = projectileDamage.damage * blastDamageCoefficient,
                    baseForce = projectileDamage.force * blastDamageCoefficient,
                    crit = projectileDamage.crit,
                    damageType = projectileDamage.damageType,
                    damageColorIndex = projectileDamage.damageColorIndex,
                    procChainMask = controller.procChainMask,
                    procCoefficient = controller.procCoefficient * blastProcCoefficient,
                    falloffModel = falloffModel
                }.Fire();
            }
            Destroy(gameObject);
        }
    }

    // The missile's impact: damages the enemy whose hurt box it touched, then is gone; the world
    // also stops it.
    [RequireComponent(typeof(ProjectileController))]
    [RequireComponent(typeof(ProjectileDamage))]
    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        private bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
            if (!alive || (health && (health.gameObject == controller.owner || hurtBox.teamIndex == controller.teamFilter.teamIndex)))
            {
                return;
            }
            alive = false;
            if (health && NetworkServer.active)
            {
                DamageInfo damageInfo = GetComponent<ProjectileDamage>().ToDamageInfo(controller, impactInfo.estimatedPointOfImpact);
                GameObject victim = health.gameObject;
                health.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim);
            }
            Destroy(gameObject);
        }
    }

    // When the projectile is destroyed, its owner gets the on-kill effects, as though the
    // projectile had killed something where it was.
    [RequireComponent(typeof(ProjectileController))]
    [RequireComponent(typeof(ProjectileDamage))]
    public class ProjectileGrantOnKillOnDestroy : MonoBehaviour
    {
        private ProjectileController controller;

        private void Awake() => controller = GetComponent<ProjectileController>();

        private void OnDestroy()
        {
            // Destroying the whole object disables every component first (the controller may already
            // be destroyed too); a still-enabled controller means only this component was removed.
            if (!NetworkServer.active || (object)controller == null || controller.isActiveAndEnabled || !controller.owner || !GlobalEventManager.instance)
            {
                return;
            }
            DamageInfo damageInfo = GetComponent<ProjectileDamage>().ToDamageInfo(controller, transform.position);
            HealthComponent victim = GetComponent<HealthComponent>();
            GlobalEventManager.instance.OnCharacterDeath(new DamageReport(damageInfo, victim, damageInfo.damage, victim ? victim.combinedHealth : 0f));
        }
    }
}
