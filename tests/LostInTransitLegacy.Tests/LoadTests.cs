/*
 * Checks that starting the host registers the expected catalog entries and writes a config file,
 * and that config edits made before the start disable entries and change values. Each test gets a
 * game directory from Sandbox.Run, hands it to TestGame, and then queries the game's catalogs and
 * the written config file.
 */
using System.IO;
using Host;
using RoR2;
using Xunit;

namespace LostInTransitLegacy.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Start_registers_every_entry_and_writes_the_config() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);

            Assert.Equal(19, ItemCatalog.itemCount);
            Assert.Equal(6, EquipmentCatalog.equipmentCount);
            Assert.Equal(6, EliteCatalog.eliteDefs.Length);
            Assert.Equal("Bitter Root", Language.GetString(TestGame.Item("BITTERROOT").nameToken));
            string config = File.ReadAllText(GameHost.ConfigFile(dir));
            Assert.Contains("[Item: Guardians Heart]", config);
            Assert.Contains("[Mod Compatibility: LookingGlass]", config);
        });

        [Fact]
        public void Disabled_entry_is_never_registered_and_edited_values_are_read_back() => Sandbox.Run(dir =>
        {
            // Configure appends to the config file, so it must run before Start, which reads the
            // values.
            TestGame.Configure(dir, "Item: Bitter Root", "Enabled", "false");
            TestGame.Configure(dir, "Elite: Volatile", "Enabled", "false");
            TestGame.Configure(dir, "Item: Guardians Heart", "Shield per Heart", "25");
            TestGame.Start(dir);

            // The lookup uses the full "LITLegacy" name that TestGame.Item would add, because Item
            // cannot be used on an entry that was never registered.
            Assert.Equal(ItemIndex.None, ItemCatalog.FindItemIndex("LITLegacyBITTERROOT"));
            Assert.Null(TestGame.Buff("BitterRoot"));
            Assert.Null(TestGame.Buff("AffixVOLATILE"));
            // Disabling Volatile leaves two fewer elite defs than the six counted after a default
            // start.
            Assert.Equal(4, EliteCatalog.eliteDefs.Length);
            Assert.Contains("Enabled = false", File.ReadAllText(GameHost.ConfigFile(dir)));

            var body = TestGame.PlayerWith("GUARDIANSHEART", 2);
            // Two hearts at the edited 25 shield each give 2 × 25 = 50.
            Assert.Equal(50f, body.maxShield);
        });
    }
}
