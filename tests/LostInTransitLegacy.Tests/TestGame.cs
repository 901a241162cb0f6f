/*
 * Test helpers that start the host, look up registered entries by short name, spawn bodies and
 * advance the host loop. Catalog lookups add "LITLegacy" (buffs use "bdLITLegacy"), so tests pass
 * only the suffix. Configure must be called before Start, and lookups and spawns only work after
 * Start.
 */
using System.IO;
using System.Linq;
using Host;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Tests
{
    /// <summary>What the tests do in a game, through the host's own start and the game's lookups.</summary>
    public static class TestGame
    {
        /// <summary>Writes config values before the start, as a user editing the file would.</summary>
        public static void Configure(string gameDir, string section, string key, string value)
        {
            // Each call writes its own section header and ends with a blank line, so two keys for
            // one section produce the header twice.
            File.AppendAllText(GameHost.ConfigFile(gameDir), $"[{section}]\n{key} = {value}\n\n");
        }

        public static void Start(string gameDir) => GameHost.Start(gameDir);

        /// <summary>
        /// Converts seconds into fixed steps, rounding up: 0.5 s with a 0.02 s fixed step gives 25
        /// steps.
        /// </summary>
        public static void Seconds(float seconds) => HostLoop.Step(Mathf.CeilToInt(seconds / Time.fixedDeltaTime));

        public static ItemDef Item(string token) => ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("LITLegacy" + token));
        public static EquipmentDef Equipment(string name) => EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("LITLegacy" + name));
        public static BuffDef Buff(string name) => BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex("bdLITLegacy" + name));

        public static CharacterBody Player(Vector3 position = default) => HostGame.SpawnBody(position, TeamIndex.Player, true, "Player");
        public static CharacterBody Monster(Vector3 position) => HostGame.SpawnBody(position, TeamIndex.Monster, false, "Monster");

        public static CharacterBody Equip(CharacterBody body, string name)
        {
            body.inventory.SetEquipmentIndex(Equipment(name).equipmentIndex);
            return body;
        }

        /// <summary>
        /// The `o &amp;&amp;` test uses Unity's object truth check, so destroyed objects still in
        /// the list are skipped.
        /// </summary>
        public static GameObject[] Spawned(string prefix) => NetworkServer.Spawned.Where(o => o && o.name.StartsWith(prefix)).ToArray();

        public static CharacterBody PlayerWith(string token, int count)
        {
            CharacterBody body = Player();
            body.inventory.GiveItemPermanent(Item(token), count);
            // One loop step runs before the body is returned, so the test sees it after the items
            // are given and a frame has run.
            HostLoop.Step();
            return body;
        }
    }
}
