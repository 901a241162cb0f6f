/*
 * Tests the equipment effects in a sandboxed game. Each test writes its config overrides into the
 * sandbox directory before Start, gives a player the equipment, and then drives time with single
 * host steps or simulated seconds. ExecuteIfReady returns whether the equipment actually fired,
 * and cooldownTimer shows the cooldown that use set. The Thqwib tests spawn the projectiles,
 * record server death reports in a list, and feed impacts to the projectile manager by hand. This
 * lets each hit and its on-kill roll be checked one at a time.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace LostInTransitLegacy.Tests
{
    public class EquipmentTests
    {
        /// <summary>
        /// Gives a new player the named equipment and runs one host step before returning the body.
        /// Tests therefore begin from a body that has already had a step with the equipment held.
        /// </summary>
        private static CharacterBody Holding(string token)
        {
            CharacterBody body = TestGame.Equip(TestGame.Player(), token);
            HostLoop.Step();
            return body;
        }

        [Fact]
        public void Gigantic_Amethyst_refreshes_every_skill_then_cools_down() => Sandbox.Run(dir =>
        {
            // Overrides the cooldown to 10, so the timer check and the 10.1 s wait below line up
            // with this value and not the default.
            TestGame.Configure(dir, "Equipment: Gigantic Amethyst", "Cooldown", "10");
            TestGame.Start(dir);
            var player = Holding("GIGANTICAMETHYST");
            // Spends one stock of every skill so the refresh can be seen: each skill must be back
            // to 1 after the use.
            foreach (var skill in player.skillLocator.allSkills) skill.DeductStock(1);
            HostLoop.Step();

            Assert.True(player.equipmentSlot.ExecuteIfReady());
            Assert.All(player.skillLocator.allSkills, skill => Assert.Equal(1, skill.stock));
            Assert.Equal(10f, player.equipmentSlot.cooldownTimer);
            // While the cooldown runs, the use is refused and the special spent here stays at 0.
            // This shows that nothing refreshes during the cooldown.
            player.skillLocator.special.DeductStock(1);
            Assert.False(player.equipmentSlot.ExecuteIfReady());
            Assert.Equal(0, player.skillLocator.special.stock);
            // 10.1 s is just past the configured 10 s cooldown, so the equipment is ready again.
            TestGame.Seconds(10.1f);
            Assert.True(player.equipmentSlot.ExecuteIfReady());
        });

        [Fact]
        public void Prescriptions_grant_their_stats_for_the_buff_duration() => Sandbox.Run(dir =>
        {
            // The overrides give attack speed 1 x 1.5 = 1.5, damage 12 x 1.25 = 15, flat armor 30,
            // and a buff that lasts 2 s.
            TestGame.Configure(dir, "Equipment: Prescriptions", "Attack Speed", "50");
            TestGame.Configure(dir, "Equipment: Prescriptions", "Damage", "25");
            TestGame.Configure(dir, "Equipment: Prescriptions", "Armor", "30");
            TestGame.Configure(dir, "Equipment: Prescriptions", "Duration", "2");
            TestGame.Start(dir);
            var player = Holding("PRESCRIPTIONS");

            Assert.True(player.equipmentSlot.ExecuteIfReady());
            // The cooldown is not configured, so 45 is the default.
            Assert.Equal(45f, player.equipmentSlot.cooldownTimer);
            // The buff and its stats are checked only after a host step, not right after the use.
            HostLoop.Step();
            Assert.True(player.HasBuff(TestGame.Buff("Prescriptions")));
            Assert.Equal(1.5f, player.attackSpeed, 3);
            Assert.Equal(12f * 1.25f, player.damage, 3);
            Assert.Equal(30f, player.armor, 3);

            // 2.1 s outlasts the 2 s buff, so the stats fall back to base: attack speed 1, damage
            // 12, armor 0.
            TestGame.Seconds(2.1f);
            Assert.False(player.HasBuff(TestGame.Buff("Prescriptions")));
            Assert.Equal(1f, player.attackSpeed, 3);
            Assert.Equal(12f, player.damage, 3);
            Assert.Equal(0f, player.armor, 3);
        });

        [Fact]
        public void Thqwib_throws_its_amount_at_its_damage_and_one_touching_an_enemy_detonates_with_on_kill() => Sandbox.Run(dir =>
        {
            // Five projectiles at 150% damage (12 x 1.5 = 18 each), and a 100% chance to trigger
            // on-kill effects.
            TestGame.Configure(dir, "Equipment: Thqwib", "Thqwibs", "5");
            TestGame.Configure(dir, "Equipment: Thqwib", "Damage", "150");
            TestGame.Configure(dir, "Equipment: Thqwib", "On-Kill Chance", "100");
            TestGame.Start(dir);
            var player = Holding("THQWIB");
            var monster = TestGame.Monster(new Vector3(0f, 0f, 30f));
            var kills = new List<DamageReport>();
            // Collects every server death report so the test can check that a thqwib's on-kill was
            // credited to the thrower.
            GlobalEventManager.onCharacterDeathServer += kills.Add;

            Assert.True(player.equipmentSlot.ExecuteIfReady());
            Assert.Equal(45f, player.equipmentSlot.cooldownTimer);
            GameObject[] thqwibs = TestGame.Spawned("LITLegacyThqwib");
            // One use spawns exactly the configured number of thqwibs.
            Assert.Equal(5, thqwibs.Length);
            Assert.All(thqwibs, t => Assert.Equal(12f * 1.5f, t.GetComponent<ProjectileDamage>().damage, 3));
            // Each thqwib rolls its on-kill chance on its first step.
            HostLoop.Step();

            // The impact is reported against the monster's own collider. The thqwib is destroyed
            // and deals 18, leaving 82 health.
            ProjectileManager.ReportImpact(thqwibs[0], monster.GetComponent<Collider>());
            Assert.False(thqwibs[0]);
            Assert.Equal(100f - 18f, monster.healthComponent.health, 3);
            // Exactly one death report names the player as attacker even though the monster
            // survives at 82. That report comes from the 100% on-kill roll, not a real death.
            Assert.Same(player.gameObject, Assert.Single(kills).attacker);
            // Only the thqwib that hit is removed; the other four are still in flight.
            Assert.Equal(4, TestGame.Spawned("LITLegacyThqwib").Length);
            // The game's projectiles touch a character's hurt box.
            ProjectileManager.ReportImpact(thqwibs[1], monster.gameObject.GetComponentInChildren<HurtBox>().GetComponent<Collider>());
            // A hit on the hurt box collider also detonates the thqwib.
            Assert.False(thqwibs[1]);
        });

        [Fact]
        public void Thqwib_spares_allies_and_grants_no_on_kill_at_zero_chance() => Sandbox.Run(dir =>
        {
            // Only the on-kill chance is overridden, so count and damage stay at their defaults.
            TestGame.Configure(dir, "Equipment: Thqwib", "On-Kill Chance", "0");
            TestGame.Start(dir);
            var player = Holding("THQWIB");
            // An ally player placed close to the thrower.
            var ally = TestGame.Player(new Vector3(3f, 0f, 0f));
            var monster = TestGame.Monster(new Vector3(0f, 0f, 30f));
            var kills = new List<DamageReport>();
            GlobalEventManager.onCharacterDeathServer += kills.Add;
            Assert.True(player.equipmentSlot.ExecuteIfReady());
            HostLoop.Step();
            GameObject thqwib = TestGame.Spawned("LITLegacyThqwib")[0];

            // Touching an ally's collider neither detonates the thqwib nor hurts the ally, who
            // stays at a full 100.
            ProjectileManager.ReportImpact(thqwib, ally.GetComponent<Collider>());
            Assert.True(thqwib);
            Assert.Equal(100f, ally.healthComponent.health);
            // The default damage: 200% of 12.
            ProjectileManager.ReportImpact(thqwib, monster.GetComponent<Collider>());
            // The same thqwib survived the ally contact, so it is still present to hit the
            // monster.
            Assert.False(thqwib);
            Assert.Equal(100f - 24f, monster.healthComponent.health, 3);
            // With a 0% chance, the hit produces no death report.
            Assert.Empty(kills);
        });
    }
}
