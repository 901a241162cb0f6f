// Stand-in for RoR2's spawn cards and director cards (SpawnCard, CharacterSpawnCard, DirectorCard,
// DirectorCore's spawn distances, hull and node graph kinds) and PickupDropletController, which
// records each pickup dropped into the world.
using System.Collections.Generic;
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen }

    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;
        public bool sendOverNetwork;
        public HullClassification hullSize;
        public MapNodeGroup.GraphType nodeGraphType;
        public NodeFlags forbiddenFlags;
        public int directorCreditCost;
    }

    public class CharacterSpawnCard : SpawnCard
    {
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight;
        public DirectorCore.MonsterSpawnDistance spawnDistance;
    }

    public class DirectorCore : MonoBehaviour
    {
        public enum MonsterSpawnDistance { Standard, Close, Far }
    }

    public class PickupDropletController : MonoBehaviour
    {
        // Host side: every pickup dropped so far, with where it was dropped.
        public static readonly List<(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)> dropped = new List<(PickupIndex, Vector3, Vector3)>();

        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            dropped.Add((pickupIndex, position, velocity));
            GameLog.Info($"Pickup droplet {pickupIndex} at {position}, velocity {velocity}");
        }
    }
}

namespace RoR2.Navigation
{
    public class MapNodeGroup : MonoBehaviour
    {
        public enum GraphType { Ground, Air, Rail }
    }

    [System.Flags]
    public enum NodeFlags : byte { None = 0, NoCeiling = 1, TeleporterOK = 2, NoCharacterSpawn = 4, NoChestSpawn = 8, NoShrineSpawn = 16 }
}
