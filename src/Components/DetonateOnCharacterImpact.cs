/*
 * Makes a projectile explode early when, on the server, it hits a living character that is neither
 * its owner nor on its team. Awake caches the controller and explosion components, and the impact
 * callback filters each hit before calling Detonate once.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;

namespace LostInTransitLegacy.Components
{
    [RequireComponent(typeof(ProjectileController))]
    [RequireComponent(typeof(ProjectileImpactExplosion))]
    public class DetonateOnCharacterImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        private ProjectileController projectileController;
        private ProjectileImpactExplosion impactExplosion;

        /// <summary>
        /// Set before detonating so later impacts on the same projectile do nothing.
        /// </summary>
        private bool detonated;

        private void Awake()
        {
            projectileController = GetComponent<ProjectileController>();
            impactExplosion = GetComponent<ProjectileImpactExplosion>();
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            var collider = impactInfo.collider;
            if (detonated || !NetworkServer.active || !collider)
                return;

            // Searches parents so a hit on a child collider still finds its body.
            var characterBody = collider.GetComponentInParent<CharacterBody>();
            if (!characterBody || characterBody.gameObject == projectileController.owner || !characterBody.healthComponent || !characterBody.healthComponent.alive)
                return;

            // Without a team filter the projectile counts as TeamIndex.None, so only targets on
            // None are skipped as allies.
            TeamIndex teamIndex = projectileController.teamFilter ? projectileController.teamFilter.teamIndex : TeamIndex.None;
            if (characterBody.teamComponent && characterBody.teamComponent.teamIndex == teamIndex)
                return;

            detonated = true;
            impactExplosion.Detonate();
        }
    }
}
