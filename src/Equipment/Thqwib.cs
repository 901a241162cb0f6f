using LostInTransitLegacy.Components;
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LostInTransitLegacy.Equipment
{
    /// <summary>
    /// Throws a bloom of thqwibs from the user's aim. Each one detonates on the first enemy
    /// character it touches, and only some of them grant on-kill effects.
    /// </summary>
    public class Thqwib : EquipmentBase
    {
        internal int amount;
        internal float damage;
        internal float onKillChance;

        private GameObject projectilePrefab;

        public override string Name => "Thqwib";
        public override string Token => "THQWIB";
        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupThqwib");
        public override Sprite Icon => LITAssets.LoadSprite("texIconThqwib");

        public override string PickupText => "Throw a bloom of exploding thqwibs.";
        public override string DescriptionText => $"Throw <style=cIsDamage>{amount}</style> thqwibs that <style=cIsDamage>explode</style> on contact with enemies for <style=cIsDamage>{damage}% damage</style> each. Each thqwib has a <style=cIsDamage>{onKillChance}%</style> chance to trigger <style=cIsDamage>on-kill effects</style>.";
        public override string LoreText => "";

        /// <summary>
        /// DescriptionText and the projectile read these fields, so they are bound before anything
        /// else.
        /// </summary>
        public override void Init()
        {
            amount = Bind("Thqwibs", 30, "Number of thqwibs thrown per use.");
            damage = Bind("Damage", 200f, "Damage of each thqwib, in percent of the user's damage.");
            onKillChance = Bind("On-Kill Chance", 10f, "Chance for each thqwib to trigger on-kill effects when it explodes, in percent.");

            CreateEquipment(45f);

            projectilePrefab = CreateProjectile();
        }

        /// <summary>
        /// Made once: a clone of the Commando's grenade that detonates on the first enemy character
        /// it touches, and keeps its on-kill reward only when the chance roll succeeds.
        /// </summary>
        private GameObject CreateProjectile()
        {
            GameObject original = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Commando.CommandoGrenadeProjectile_prefab).WaitForCompletion();
            if (!original)
            {
                Log.Error("Could not load the vanilla grenade projectile, Thqwib will do nothing");
                return null;
            }

            GameObject prefab = PrefabAPI.InstantiateClone(original, "LITLegacyThqwibProjectile", true);

            // The ghost is only the look of the projectile. Without it the grenade's own ghost is
            // kept.
            GameObject ghost = LITAssets.LoadPrefab("ThqwibProjectile");
            if (ghost)
            {
                if (!ghost.GetComponent<ProjectileGhostController>())
                    ghost.AddComponent<ProjectileGhostController>();
                prefab.GetComponent<ProjectileController>().ghostPrefab = ghost;
            }

            // The blast deals exactly the damage the projectile is fired with.
            ProjectileImpactExplosion explosion = prefab.GetComponent<ProjectileImpactExplosion>();
            if (!explosion)
                explosion = prefab.AddComponent<ProjectileImpactExplosion>();
            explosion.blastDamageCoefficient = 1f;

            prefab.AddComponent<DetonateOnCharacterImpact>();
            // RequireComponent adds the ProjectileGrantOnKillOnDestroy this removes on a failed
            // roll.
            prefab.AddComponent<ProjectileChanceForOnKillOnDestroy>().chance = onKillChance;

            ContentAddition.AddProjectile(prefab);
            return prefab;
        }

        protected override bool Activate(EquipmentSlot slot)
        {
            CharacterBody body = slot.characterBody;
            if (!body || !projectilePrefab)
                return false;

            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;

            for (int i = 0; i < amount; i++)
            {
                // Each thqwib leaves in its own direction around the aim, so they spread into a
                // bloom instead of one line.
                Vector3 direction = (aim + Random.insideUnitSphere * 0.3f).normalized;

                // With the default of 200 and body damage 12, each thqwib deals 24.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = projectilePrefab,
                    position = body.aimOrigin,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = body.gameObject,
                    damage = body.damage * damage * 0.01f,
                    force = 0f,
                    // Each thqwib rolls its own crit.
                    crit = body.RollCrit(),
                    damageColorIndex = DamageColorIndex.Item
                });
            }

            return true;
        }
    }
}
