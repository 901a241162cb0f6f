// Host-side world parts of the game's boot and content load (not game API): the game prefabs whose
// parts src/ reads, built when Addressables first loads them, and the projectile, effect and network
// sound catalogs.
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static partial class HostGame
    {
        private static readonly string[] vanillaProjectiles = { RoR2_Base_Commando.CommandoGrenadeProjectile_prefab, RoR2_Base_Common.MissileProjectile_prefab };
        private static readonly string[] vanillaEffects = { RoR2_Base_Common_VFX.OmniExplosionVFXQuick_prefab };

        static partial void BootWorld()
        {
            Addressables.Builders[RoR2_Base_Bomb.SpiteBomb_prefab] = SpiteBomb;
            Addressables.Builders[RoR2_Base_Common.MissileProjectile_prefab] = Missile;
            Addressables.Builders[RoR2_Base_Commando.CommandoGrenadeProjectile_prefab] = Grenade;
            Addressables.Builders[RoR2_Base_Grandparent.GrandParentBody_prefab] = GrandparentBody;
        }

        static partial void LoadContentWorld()
        {
            List<ContentPack> packs = ContentManager.contentPacks;
            ProjectileCatalog.SetProjectilePrefabs(vanillaProjectiles.Select(Load).Concat(packs.SelectMany(p => p.projectilePrefabs)).Distinct());
            EffectCatalog.SetEffectPrefabs(vanillaEffects.Select(Load).Concat(packs.SelectMany(p => p.effectPrefabs)).Distinct());
            NetworkSoundEventCatalog.SetNetworkSoundEventDefs(packs.SelectMany(p => p.networkSoundEventDefs).OfType<NetworkSoundEventDef>().Distinct());
        }

        private static GameObject Load(string key) => Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();

        private static Object SpiteBomb()
        {
            var bomb = new GameObject("SpiteBomb");
            // The bomb gets only SpiteBombController and its DelayBlast, with no Rigidbody or
            // collider, unlike the game's spite bomb prefab.
            bomb.AddComponent<SpiteBombController>().delayBlast = bomb.AddComponent<DelayBlast>();
            return bomb;
        }

        private static GameObject Projectile(string name)
        {
            // A bare projectile: a small sphere collider, a ProjectileController and a
            // ProjectileDamage, with no Rigidbody or NetworkIdentity, both of which the game's
            // projectile prefabs carry.
            var projectile = new GameObject(name) { layer = LayerIndex.projectile.intVal };
            projectile.AddComponent<SphereCollider>().radius = 0.25f;
            projectile.AddComponent<ProjectileController>();
            projectile.AddComponent<ProjectileDamage>();
            return projectile;
        }

        private static Object Missile()
        {
            GameObject missile = Projectile("MissileProjectile");
            missile.AddComponent<ProjectileTargetComponent>();
            missile.AddComponent<ProjectileSingleTargetImpact>();
            return missile;
        }

        private static Object Grenade()
        {
            GameObject grenade = Projectile("CommandoGrenadeProjectile");
            grenade.GetComponent<ProjectileController>().ghostPrefab = new GameObject("CommandoGrenadeGhost", typeof(ProjectileGhostController));
            ProjectileImpactExplosion explosion = grenade.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = 11f;
            explosion.falloffModel = BlastAttack.FalloffModel.None;
            return grenade;
        }

        // The model's "Head" child holds the head.2/head.3/head.4 chain the display rules hang on.
        private static Object GrandparentBody()
        {
            // The body holds only a ModelLocator and the model's head chain, with no CharacterBody
            // or health components, unlike the game's GrandParentBody.
            var body = new GameObject("GrandParentBody");
            Transform model = new GameObject("mdlGrandparent").transform;
            model.SetParent(body.transform, false);
            Transform head = model;
            foreach (string part in new[] { "head", "head.2", "head.3", "head.4" })
            {
                Transform next = new GameObject(part).transform;
                next.SetParent(head, false);
                next.localPosition = new Vector3(0f, head == model ? 8f : 1f, 0f);
                head = next;
            }
            model.gameObject.AddComponent<ChildLocator>().transformPairs = new[] { new ChildLocator.NameTransformPair { name = "Head", transform = model.Find("head") } };
            body.AddComponent<ModelLocator>().modelTransform = model;
            return body;
        }
    }
}
