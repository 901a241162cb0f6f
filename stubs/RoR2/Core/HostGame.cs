// Host-side entry points (not game API): boot the game, run the content load, begin a stage,
// spawn bodies and land hits, as the game itself would. World parts: BootWorld/LoadContentWorld.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    // The game's log lines, in the loader's format.
    internal static class GameLog
    {
        internal static void Info(string message) => Console.Out.WriteLine($"[Info   :{"RoR2",10}] {message}");
    }

    public static partial class HostGame
    {
        private static bool stageBegun;

        // Before the chainloader: difficulties, elite tiers, the game's event manager, the vanilla
        // item display rule sets, a Run and a Stage.
        public static void Boot()
        {
            DifficultyCatalog.difficultyDefs = new[]
            {
                new DifficultyDef(1f, "DIFFICULTY_EASY_NAME", false),
                new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME", false),
                new DifficultyDef(3f, "DIFFICULTY_HARD_NAME", true),
            };
            CombatDirector.eliteTiers = new[]
            {
                new CombatDirector.EliteTierDef { costMultiplier = 1f, canSelectWithoutAvailableEliteDef = true },
                new CombatDirector.EliteTierDef { costMultiplier = 6f },
                new CombatDirector.EliteTierDef { costMultiplier = 3.5f },
                new CombatDirector.EliteTierDef { costMultiplier = 6f },
                new CombatDirector.EliteTierDef { costMultiplier = 3.5f },
            };
            new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
            BootWorld();
            // Every vanilla rule set named by an idrs<Name>_asset address constant.
            foreach (Type type in typeof(HostGame).Assembly.GetTypes().Where(t => t.Namespace == "RoR2BepInExPack.GameAssetPathsBetter"))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType != typeof(string) || !field.Name.StartsWith("idrs") || !field.Name.EndsWith("_asset")) continue;
                    ItemDisplayRuleSet set = Addressables.LoadAssetAsync<ItemDisplayRuleSet>((string)field.GetValue(null)).WaitForCompletion();
                    if (set && !ItemDisplayRuleSet.instancesList.Contains(set)) ItemDisplayRuleSet.instancesList.Add(set);
                }
            }
            new GameObject("Run").AddComponent<Run>();
            NewStage();
        }

        private static void NewStage()
        {
            var stage = new GameObject("Stage");
            stage.AddComponent<ClassicStageInfo>();
            stage.AddComponent<Stage>();
        }

        static partial void BootWorld();

        static partial void LoadContentWorld();

        // After the chainloader: catalog indices for all registered content, then the catalogs'
        // availability callbacks, then ItemDisplayRuleSet.Init over the loaded rule sets.
        public static void LoadContent()
        {
            List<ContentPack> packs = ContentManager.contentPacks;
            ItemCatalog.SetItemDefs(packs.SelectMany(p => p.itemDefs).Distinct().ToList());
            EquipmentCatalog.SetEquipmentDefs(packs.SelectMany(p => p.equipmentDefs).Distinct().ToList());
            BuffCatalog.SetBuffDefs(packs.SelectMany(p => p.buffDefs).Distinct().ToList());
            EliteCatalog.SetEliteDefs(packs.SelectMany(p => p.eliteDefs).Distinct().ToList());
            BodyCatalog.bodyPrefabs = packs.SelectMany(p => p.bodyPrefabs).Distinct().ToArray();
            MasterCatalog.masterPrefabs = packs.SelectMany(p => p.masterPrefabs).Distinct().ToArray();
            EntityStateCatalog.stateTypes = packs.SelectMany(p => p.entityStateTypes).Distinct().ToArray();
            LoadContentWorld();
            PickupCatalog.Build();
            if (Run.instance) Run.instance.BuildDropLists();
            GameLog.Info($"Content loaded: {ItemCatalog.itemCount} items, {EquipmentCatalog.equipmentCount} equipment, {BuffCatalog.buffCount} buffs, {EliteCatalog.eliteDefs.Length} elites");

            ItemCatalog.availability.MakeAvailable();
            EquipmentCatalog.availability.MakeAvailable();
            Drive(ItemDisplayRuleSet.Init());
        }

        /// <summary>
        /// Runs the routine to its end at once, in the calling frame. A yielded IEnumerator is run
        /// through first, as Unity runs a nested coroutine. Any other yielded value is simply
        /// stepped past, whereas Unity's coroutine scheduler would wait on it, for example for a
        /// frame, a WaitForSeconds or an async operation.
        /// </summary>
        private static void Drive(IEnumerator routine)
        {
            while (routine != null && routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner) Drive(inner);
            }
        }

        // A new stage: the first call begins the Run's first stage, each later one follows a
        // cleared stage.
        public static void BeginStage()
        {
            Run run = Run.instance;
            if (stageBegun)
            {
                run.stageClearCount++;
                if (Stage.instance) UnityEngine.Object.Destroy(Stage.instance.gameObject);
                NewStage();
            }
            stageBegun = true;
            run.RecalculateDifficultyCoefficent();
            Stage.instance.entryDifficultyCoefficient = run.difficultyCoefficient;
            Stage.instance.BeginServer();
        }

        public static CharacterBody SpawnBody(Vector3 position, TeamIndex team, bool playerControlled, string name = "TestBody")
        {
            var masterObject = new GameObject(name + "Master");
            masterObject.AddComponent<Inventory>();
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = team;
            if (playerControlled)
            {
                NetworkUser user = new GameObject(name + "User").AddComponent<NetworkUser>();
                user.localUser = new LocalUser();
                masterObject.AddComponent<PlayerCharacterMasterController>().networkUser = user;
            }

            var bodyObject = new GameObject(name);
            bodyObject.layer = LayerIndex.body.intVal;
            bodyObject.transform.position = position;
            bodyObject.AddComponent<CapsuleCollider>();
            bodyObject.AddComponent<TeamComponent>().teamIndex = team;
            HealthComponent health = bodyObject.AddComponent<HealthComponent>();
            bodyObject.AddComponent<CharacterMotor>();
            bodyObject.AddComponent<InputBankTest>();
            SkillLocator skills = bodyObject.AddComponent<SkillLocator>();
            skills.primary = AddSkill(bodyObject, "Primary", 1f);
            skills.secondary = AddSkill(bodyObject, "Secondary", 4f);
            skills.utility = AddSkill(bodyObject, "Utility", 6f);
            skills.special = AddSkill(bodyObject, "Special", 10f);
            bodyObject.AddComponent<EquipmentSlot>();
            EntityStateMachine machine = bodyObject.AddComponent<EntityStateMachine>();
            machine.customName = "Body";
            machine.mainStateType = machine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            machine.SetState(new GenericCharacterMain());
            SetStateOnHurt stateOnHurt = bodyObject.AddComponent<SetStateOnHurt>();
            stateOnHurt.targetStateMachine = machine;
            stateOnHurt.canBeHitStunned = !playerControlled;
            bodyObject.AddComponent<DeathRewards>().goldReward = playerControlled ? 0u : 20u;

            // The model: a ChildLocator with a few named points, and the hurt box with its collider.
            Transform model = AddChild(bodyObject.transform, "Model", Vector3.zero);
            var pairs = new[] { "Head", "Chest", "Base" }.Select((child, i) => new ChildLocator.NameTransformPair { name = child, transform = AddChild(model, child, new Vector3(0f, 1.5f - 0.75f * i, 0f)) });
            model.gameObject.AddComponent<ChildLocator>().transformPairs = pairs.ToArray();
            bodyObject.AddComponent<ModelLocator>().modelTransform = model;
            Transform hurtBoxTransform = AddChild(model, "HurtBox", new Vector3(0f, 1f, 0f));
            hurtBoxTransform.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBoxTransform.gameObject.AddComponent<SphereCollider>();
            hurtBoxTransform.gameObject.AddComponent<HurtBox>().healthComponent = health;

            CharacterBody body = bodyObject.AddComponent<CharacterBody>();
            body.master = master;
            // Test bodies never crit unless the host raises this.
            body.baseCrit = 0f;
            body.aimOriginTransform = AddChild(bodyObject.transform, "AimOrigin", new Vector3(0f, 1f, 0f));
            body.coreTransform = AddChild(bodyObject.transform, "Core", new Vector3(0f, 1f, 0f));
            body.Start();
            return body;
        }

        private static GenericSkill AddSkill(GameObject bodyObject, string skillName, float cooldown)
        {
            GenericSkill skill = bodyObject.AddComponent<GenericSkill>();
            skill.skillName = skillName;
            skill.baseRechargeInterval = cooldown;
            return skill;
        }

        private static Transform AddChild(Transform parent, string name, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        // A hit as the game's attacks land it: the damage, then the on-hit events.
        public static DamageInfo Hit(CharacterBody attacker, CharacterBody victim, float damage, float procCoefficient = 1f, DamageType type = 0)
        {
            GameObject victimObject = victim.gameObject;
            // The hit here never crits: crit is always false and the attacker's crit chance is
            // never rolled, while in the game a hit's crit comes from the attacker's crit roll.
            var damageInfo = new DamageInfo
            {
                attacker = attacker ? attacker.gameObject : null,
                inflictor = attacker ? attacker.gameObject : null,
                damage = damage,
                procCoefficient = procCoefficient,
                damageType = type,
                position = victim.corePosition,
                crit = false,
            };
            victim.healthComponent.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, victimObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, victimObject);
            return damageInfo;
        }
    }
}
