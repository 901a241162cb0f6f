/*
 * Init binds the two director settings, loads the body and master prefabs, then registers in order
 * the display name, the body, the master and a spawn card for the director, stopping before any
 * registration when either prefab is missing.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace LostInTransitLegacy.Monsters
{
    /// <summary>
    /// A small ground monster. Its body and master come from the asset bundle, and a spawn card
    /// for the master joins the stages' basic monster pools.
    /// </summary>
    public class MechanicalSpider : ContentBase
    {
        /// <summary>
        /// Credits per spawn, copied into the spawn card's directorCreditCost; default 30.
        /// </summary>
        internal int directorCost;
        /// <summary>
        /// Weight relative to the other cards in the basic monster category; default 1.
        /// </summary>
        internal int selectionWeight;

        /// <summary>
        /// Set in Init and checked straight after loading; either one missing means nothing at all
        /// is registered.
        /// </summary>
        public GameObject BodyPrefab { get; private set; }
        public GameObject MasterPrefab { get; private set; }

        public override string Name => "Mechanical Spider";
        public override string ConfigSection => "Monster: " + ConfigName;

        private const string NameToken = "LITLEGACY_MECHANICALSPIDER_BODY_NAME";

        public override void Init()
        {
            directorCost = Bind("Director Cost", 30, "Credits the director spends to spawn one.");
            selectionWeight = Bind("Selection Weight", 1, "How often it is picked from the monster pool, compared with other monsters.");

            BodyPrefab = LITAssets.LoadPrefab("MechanicalSpiderBody");
            MasterPrefab = LITAssets.LoadPrefab("MechanicalSpiderMaster");
            // LITAssets has already warned about the missing name. Half a monster is worse than
            // none, so nothing is registered.
            if (!BodyPrefab || !MasterPrefab)
            {
                Log.Error(Name + " is missing its body or master prefab, it won't spawn");
                return;
            }

            LanguageAPI.Add(NameToken, Name);
            // Without a CharacterBody on the prefab the token is still added but the body keeps
            // its own name token.
            if (BodyPrefab.TryGetComponent(out CharacterBody body))
                body.baseNameToken = NameToken;

            ContentAddition.AddBody(BodyPrefab);
            ContentAddition.AddMaster(MasterPrefab);

            // The card spawns the master prefab, which brings its body; it uses the human hull on
            // the ground node graph and skips nodes flagged NoCharacterSpawn.
            CharacterSpawnCard spawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            spawnCard.name = "cscLITLegacyMechanicalSpider";
            spawnCard.prefab = MasterPrefab;
            spawnCard.sendOverNetwork = true;
            spawnCard.hullSize = HullClassification.Human;
            spawnCard.nodeGraphType = MapNodeGroup.GraphType.Ground;
            spawnCard.forbiddenFlags = NodeFlags.NoCharacterSpawn;
            spawnCard.directorCreditCost = directorCost;

            DirectorAPI.Helpers.AddNewMonster(new DirectorCard
            {
                spawnCard = spawnCard,
                selectionWeight = selectionWeight,
                spawnDistance = DirectorCore.MonsterSpawnDistance.Standard
            }, DirectorAPI.MonsterCategory.BasicMonsters);
        }
    }
}
