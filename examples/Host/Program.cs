// Starts the plugin on the stand-in host: dotnet run --project examples/Host -- <game folder> [--no-lookingglass]
using System;
using System.Linq;
using RoR2;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The first argument that does not start with "--" is taken as the game folder. With
            // none, the relative folder "game" is used, so the result depends on the working
            // directory.
            string gameDir = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "game";
            // The second argument is true unless "--no-lookingglass" appears anywhere in the
            // arguments, in any position.
            GameHost.LayOut(gameDir, !args.Contains("--no-lookingglass"));
            GameHost.Start(gameDir);

            foreach (ItemDef item in ItemCatalog.itemDefs)
                Console.WriteLine($"item {(int)item.itemIndex}: {item.name} = {Language.GetString(item.nameToken)}");
            foreach (EquipmentDef equipment in EquipmentCatalog.equipmentDefs)
                Console.WriteLine($"equipment {(int)equipment.equipmentIndex}: {equipment.name} = {Language.GetString(equipment.nameToken)}");
            foreach (EliteDef elite in EliteCatalog.eliteDefs)
                Console.WriteLine($"elite {(int)elite.eliteIndex}: {elite.name} = {Language.GetString(elite.modifierToken)}");
            foreach (BuffDef buff in BuffCatalog.buffDefs)
                Console.WriteLine($"buff {(int)buff.buffIndex}: {buff.name}");
            foreach (GameObject body in BodyCatalog.bodyPrefabs)
                Console.WriteLine($"body {(int)BodyCatalog.FindBodyIndex(body.name)}: {body.name}");
            Console.WriteLine("config: " + System.IO.Path.GetFullPath(GameHost.ConfigFile(gameDir)));
            return 0;
        }
    }
}
