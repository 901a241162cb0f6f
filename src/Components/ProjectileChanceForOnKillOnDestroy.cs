/*
 * On the server, rolls once at start whether this projectile keeps its on-kill grant, and removes
 * the ProjectileGrantOnKillOnDestroy component when the roll fails.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Components
{
    [RequireComponent(typeof(ProjectileController))]
    [RequireComponent(typeof(ProjectileGrantOnKillOnDestroy))]
    public class ProjectileChanceForOnKillOnDestroy : MonoBehaviour
    {
        /// <summary>
        /// Percent chance given to Util.CheckRoll.
        /// </summary>
        public float chance;

        private void Start()
        {
            if (!NetworkServer.active)
                return;

            GameObject owner = GetComponent<ProjectileController>().owner;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // With no owner body, a null master goes into the roll.
            if (!Util.CheckRoll(chance, ownerBody ? ownerBody.master : null))
            {
                Destroy(GetComponent<ProjectileGrantOnKillOnDestroy>());
            }
        }
    }
}
