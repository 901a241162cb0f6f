/*
 * Tests more passive items in a sandboxed game: shield gating, attack speed slows, a fall-slowing
 * jetpack, marking on spawn, damage scaled by missing health, cooldown reduction, a
 * charge-then-reflect armor, poison and skill refunds. Tests use HostGame.Hit in both directions,
 * so a player can be attacker or victim. Damage types, a null attacker, self-hits, god mode and a
 * zero proc coefficient cover the cases an item must skip or still count. Poison is measured with
 * a server damage-dealt handler that adds up damage-over-time reports. Stats are read only after a
 * host step, and durations are checked by waiting just short of and just past the expected time.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace LostInTransitLegacy.Tests
{
    public class ItemTests2
    {
        [Fact]
        public void GuardiansHeart_gives_shield_and_gates_a_breaking_hit_with_timed_armor() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("GUARDIANSHEART", 2);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));
            // Each heart gives 60 shield, so two give 120.
            Assert.Equal(120f, player.maxShield);

            // 200 breaks the 120 shield; the 80 past it is blocked.
            HostGame.Hit(monster, player, 200f);
            Assert.Equal(0f, player.healthComponent.shield);
            Assert.Equal(100f, player.healthComponent.health);
            // A step is needed before the 40 armor from the buff shows in the stat.
            HostLoop.Step();
            Assert.Equal(40f, player.armor);

            // 3 s * (1 + 50% for the second heart) = 4.5 s.
            TestGame.Seconds(4.4f);
            Assert.True(player.HasBuff(TestGame.Buff("GuardiansHeartArmor")));
            TestGame.Seconds(0.2f);
            Assert.False(player.HasBuff(TestGame.Buff("GuardiansHeartArmor")));
            Assert.Equal(0f, player.armor);
        });

        [Fact]
        public void GuardiansHeart_lets_bypassing_hits_through_but_still_gives_armor() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var armorPiercing = TestGame.PlayerWith("GUARDIANSHEART", 1);
            var unstoppable = TestGame.PlayerWith("GUARDIANSHEART", 1);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));

            // BypassArmor and BypassOneShotProtection each let damage past the shield through, but
            // the armor buff is still granted.
            HostGame.Hit(monster, armorPiercing, 100f, 1f, DamageType.BypassArmor);
            HostGame.Hit(monster, unstoppable, 90f, 1f, DamageType.BypassOneShotProtection);

            // 60 shield each: 40 and 30 go on to health.
            Assert.Equal(60f, armorPiercing.healthComponent.health);
            Assert.Equal(70f, unstoppable.healthComponent.health);
            Assert.True(armorPiercing.HasBuff(TestGame.Buff("GuardiansHeartArmor")));
            Assert.True(unstoppable.HasBuff(TestGame.Buff("GuardiansHeartArmor")));
        });

        [Fact]
        public void GuardiansHeart_without_gating_passes_the_overflow() => Sandbox.Run(dir =>
        {
            // With gating off, 100 damage strips the 60 shield and the other 40 reaches health,
            // leaving 60.
            TestGame.Configure(dir, "Item: Guardians Heart", "Shield Gating", "false");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("GUARDIANSHEART", 1);

            HostGame.Hit(TestGame.Monster(new Vector3(5f, 0f, 0f)), player, 100f);

            Assert.Equal(60f, player.healthComponent.health);
            Assert.True(player.HasBuff(TestGame.Buff("GuardiansHeartArmor")));
        });

        [Fact]
        public void PrisonShackles_slows_the_victims_attack_speed_for_the_stacked_duration() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("PRISONSHACKLES", 2);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));

            HostGame.Hit(player, monster, 1f);
            HostLoop.Step();
            // Two stacks slow the victim's attack speed by 30%, to 0.7.
            Assert.Equal(0.7f, monster.attackSpeed, 4);

            // 2 s + 2 s for the second stack.
            TestGame.Seconds(3.9f);
            // At 3.9 s the 4 s shackle is still on; at 4.1 s it is gone and attack speed is back
            // to 1.
            Assert.True(monster.HasBuff(TestGame.Buff("Shackled")));
            TestGame.Seconds(0.2f);
            Assert.False(monster.HasBuff(TestGame.Buff("Shackled")));
            Assert.Equal(1f, monster.attackSpeed, 4);
        });

        [Fact]
        public void PrisonShackles_slow_is_capped_and_procless_hits_never_shackle() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Prison Shackles", "Attack Speed Slow", "100");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("PRISONSHACKLES", 1);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));

            // A hit with proc coefficient 0 does not shackle.
            HostGame.Hit(player, monster, 1f, 0f);
            Assert.False(monster.HasBuff(TestGame.Buff("Shackled")));

            HostGame.Hit(player, monster, 1f);
            HostLoop.Step();
            // 100% is held at 95%.
            Assert.Equal(0.05f, monster.attackSpeed, 4);
        });

        [Fact]
        public void RustyJetpack_raises_jump_power_and_slows_a_held_fall() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("RUSTYJETPACK", 3);
            // Three stacks raise jump power to 19.5.
            Assert.Equal(19.5f, player.jumpPower, 4);

            // Lifted off the ground and moving downward, so the body is falling with jump held.
            player.transform.position = new Vector3(0f, 10f, 0f);
            player.characterMotor.velocity = new Vector3(0f, -1f, 0f);
            player.inputBank.jump.down = true;
            HostLoop.Step();
            // Gravity's 9.81 * 0.02 s step, half of it cancelled.
            Assert.Equal(-1f - 0.5f * 9.81f * 0.02f, player.characterMotor.velocity.y, 4);
        });

        [Fact]
        public void RustyJetpack_only_acts_while_falling_with_jump_held_and_never_lifts() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Rusty Jetpack", "Fall Speed Reduction", "300");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("RUSTYJETPACK", 1);
            CharacterMotor motor = player.characterMotor;
            player.transform.position = new Vector3(0f, 10f, 0f);
            const float gravityStep = 9.81f * 0.02f;

            player.inputBank.jump.down = true;
            motor.velocity = new Vector3(0f, -1f, 0f);
            HostLoop.Step();
            // A 300% reduction only cancels gravity, holding -1. It never adds upward speed.
            Assert.Equal(-1f, motor.velocity.y, 4);

            // While rising, the jetpack does nothing, and the full gravity step applies.
            motor.velocity = new Vector3(0f, 5f, 0f);
            HostLoop.Step();
            Assert.Equal(5f - gravityStep, motor.velocity.y, 4);

            // With jump released, a falling body takes the full gravity step.
            player.inputBank.jump.down = false;
            motor.velocity = new Vector3(0f, -1f, 0f);
            HostLoop.Step();
            Assert.Equal(-1f - gravityStep, motor.velocity.y, 4);
        });

        [Fact]
        public void HitList_marks_spawning_enemies_and_each_marked_kill_adds_timed_damage() => Sandbox.Run(dir =>
        {
            // A 100% chance marks every monster as it spawns.
            TestGame.Configure(dir, "Item: The Hit List", "Chance to Mark Enemies", "100");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("HITLIST", 1);

            for (int i = 0; i < 2; i++)
            {
                var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));
                Assert.True(monster.HasBuff(TestGame.Buff("HitListMarked")));
                HostGame.Hit(player, monster, 1000f);
            }
            HostLoop.Step();
            // Each kill of a marked monster adds one damage stack, and two stacks double the base
            // 12 to 24.
            Assert.Equal(2, player.GetBuffCount(TestGame.Buff("HitListDamage")));
            Assert.Equal(24f, player.damage, 4);

            // After 20.1 s the stacks have expired and damage is back to 12.
            TestGame.Seconds(20.1f);
            Assert.Equal(12f, player.damage, 4);
        });

        [Fact]
        public void HitList_chance_counts_enemy_stacks_at_spawn_and_unmarked_kills_give_nothing() => Sandbox.Run(dir =>
        {
            // 0% for the first stack, +100% per extra: 1 stack never marks, 2 always do.
            TestGame.Configure(dir, "Item: The Hit List", "Chance to Mark Enemies", "0");
            TestGame.Configure(dir, "Item: The Hit List", "Chance to Mark Enemies per Stack", "100");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("HITLIST", 1);
            var early = TestGame.Monster(new Vector3(5f, 0f, 0f));
            // Spawned while the player held one stack, which at 0% never marks.
            Assert.False(early.HasBuff(TestGame.Buff("HitListMarked")));

            player.inventory.GiveItemPermanent(TestGame.Item("HITLIST"));
            // A monster that already exists is not rolled again when a stack is added. A newly
            // made player is never marked, while a new monster now is.
            Assert.False(early.HasBuff(TestGame.Buff("HitListMarked")));
            Assert.False(TestGame.Player().HasBuff(TestGame.Buff("HitListMarked")));
            Assert.True(TestGame.Monster(new Vector3(5f, 0f, 0f)).HasBuff(TestGame.Buff("HitListMarked")));

            // Killing the unmarked monster gives no damage buff.
            HostGame.Hit(player, early, 1000f);
            Assert.False(player.HasBuff(TestGame.Buff("HitListDamage")));
        });

        [Fact]
        public void Lopper_scales_damage_with_missing_health_up_to_the_cap() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("LOPPER", 2);
            HealthComponent health = TestGame.Monster(new Vector3(5f, 0f, 0f)).healthComponent;

            // 2% per missing percent per stack, capped at 50% per stack.
            HostGame.Hit(player, health.body, 10f);
            // The first hit lands at full health, so no bonus applies: 100 to 90.
            Assert.Equal(90f, health.health, 3);
            HostGame.Hit(player, health.body, 10f);
            // 10% missing times 2% times 2 stacks gives +40%, so 14 damage and 76 left. At 24%
            // missing it is +96%, so 19.6 damage.
            Assert.Equal(90f - 10f * (1f + 2f * 0.2f), health.health, 3);
            HostGame.Hit(player, health.body, 10f);
            Assert.Equal(76f - 10f * (1f + 2f * 0.48f), health.health, 3);
            HostGame.Hit(player, health.body, 10f);
            // 43.6% missing would give +174%, but the cap of 50% per stack limits it to +100%.
            Assert.Equal(56.4f - 10f * (1f + 2f * 0.5f), health.health, 3);
        });

        [Fact]
        public void Lopper_leaves_self_inflicted_and_attackerless_hits_alone() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("LOPPER", 2);

            HostGame.Hit(player, player, 50f);
            HostGame.Hit(player, player, 10f);
            HostGame.Hit(null, player, 10f);

            // Self-hits and an attackerless hit take plain damage: 100 - 50 - 10 - 10 = 30.
            Assert.Equal(30f, player.healthComponent.health, 3);
        });

        [Fact]
        public void RapidMitosis_cuts_equipment_cooldown_and_gives_timed_skill_cooldown_reduction() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("RAPIDMITOSIS", 1);
            // Amethyst is given here so its 18 s cooldown can show the reduction.
            TestGame.Equip(player, "GIGANTICAMETHYST");

            Assert.True(player.equipmentSlot.ExecuteIfReady());
            // Amethyst's 18 s, 30% off.
            Assert.Equal(12.6f, player.equipmentSlot.cooldownTimer, 3);
            HostLoop.Step();
            // The buff cuts the secondary's 4 s recharge by 40%, to 2.4 s.
            Assert.Equal(4f * 0.6f, player.skillLocator.secondary.finalRechargeInterval, 4);

            // After 6 s the buff is gone and the recharge is back to 4 s.
            TestGame.Seconds(6f);
            Assert.False(player.HasBuff(TestGame.Buff("RapidMitosis")));
            Assert.Equal(4f, player.skillLocator.secondary.finalRechargeInterval, 4);
        });

        [Fact]
        public void RapidMitosis_extra_stacks_diminish_toward_the_cap() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("RAPIDMITOSIS", 1);
            Inventory inventory = player.inventory;
            ItemDef item = TestGame.Item("RAPIDMITOSIS");

            // 0.3 + (0.7 - 0.3) * (1 - 1 / (1 + 0.3 * (n - 1))).
            Assert.Equal(0.7f, inventory.CalculateEquipmentCooldownScale(), 4);
            inventory.GiveItemPermanent(item);
            Assert.Equal(1f - (0.3f + 0.4f * (1f - 1f / 1.3f)), inventory.CalculateEquipmentCooldownScale(), 4);
            inventory.GiveItemTemp(item);
            // The temporary third stack counts: n = 3 gives 0.3 + 0.4 x 0.375 = 0.45 off, a scale
            // of 0.55.
            Assert.Equal(0.55f, inventory.CalculateEquipmentCooldownScale(), 4);
        });

        [Fact]
        public void RepulsionArmor_activates_after_the_hits_needed_and_recharges_when_it_ends() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("REPULSIONARMOR", 1);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));
            BuffDef charging = TestGame.Buff("RepulsionArmorCharging"), active = TestGame.Buff("RepulsionArmorActive");
            // A fresh holder starts with 6 charging stacks, one for each hit still needed.
            Assert.Equal(6, player.GetBuffCount(charging));

            for (int i = 0; i < 5; i++) HostGame.Hit(monster, player, 1f);
            // Each hit removes one stack; the sixth hit triggers activation.
            Assert.Equal(1, player.GetBuffCount(charging));
            Assert.False(player.HasBuff(active));
            HostGame.Hit(monster, player, 1f);
            Assert.True(player.HasBuff(active));
            HostLoop.Step();
            // While active, armor is 500.
            Assert.Equal(500f, player.armor);
            HostGame.Hit(monster, player, 1f);
            Assert.Equal(0, player.GetBuffCount(charging));

            // Activation lasts 3 s. When it ends, charging goes back to 6 stacks and armor back to
            // 0.
            TestGame.Seconds(2.9f);
            Assert.True(player.HasBuff(active));
            TestGame.Seconds(0.2f);
            Assert.False(player.HasBuff(active));
            Assert.Equal(6, player.GetBuffCount(charging));
            Assert.Equal(0f, player.armor);
        });

        [Fact]
        public void RepulsionArmor_counts_no_rejected_self_or_poison_hits() => Sandbox.Run(dir =>
        {
            // The monster carries Thallium at 100% so its hit is sure to poison the holder.
            TestGame.Configure(dir, "Item: Thallium", "Proc Chance", "100");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("REPULSIONARMOR", 1);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));
            monster.inventory.GiveItemPermanent(TestGame.Item("THALLIUM"));
            BuffDef charging = TestGame.Buff("RepulsionArmorCharging");

            // A self-hit and a hit taken in god mode leave the charge count at 6.
            HostGame.Hit(player, player, 1f);
            player.healthComponent.godMode = true;
            HostGame.Hit(monster, player, 1f);
            player.healthComponent.godMode = false;
            Assert.Equal(6, player.GetBuffCount(charging));

            // The hit counts; the poison it starts ticks 6 times without counting.
            HostGame.Hit(monster, player, 1f);
            TestGame.Seconds(3.1f);
            // Health below 80 shows the poison ticks landed, yet only the direct hit used a
            // charge.
            Assert.True(player.healthComponent.health < 80f);
            Assert.Equal(5, player.GetBuffCount(charging));
        });

        [Fact]
        public void RepulsionArmor_sends_enemy_projectiles_back_at_the_shooter_as_crits() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("REPULSIONARMOR", 1);
            var ally = TestGame.Player(new Vector3(-5f, 0f, 0f));
            var monster = TestGame.Monster(new Vector3(10f, 0f, 0f));
            // Six hits activate the armor before projectiles are fired.
            for (int i = 0; i < 6; i++) HostGame.Hit(monster, player, 1f);

            GameObject prefab = Enumerable.Range(0, ProjectileCatalog.projectilePrefabCount)
                .Select(ProjectileCatalog.GetProjectilePrefab).First(p => p.name == "MissileProjectile");
            // Fires a missile just beside the holder and returns the last network-spawned object
            // as that missile.
            GameObject Fire(CharacterBody owner)
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = player.corePosition + new Vector3(1f, 0f, 0f),
                    owner = owner.gameObject,
                    damage = 5f,
                });
                return NetworkServer.Spawned.Last();
            }
            // One shot from an enemy and one from an ally, so only the enemy's shot is reflected.
            GameObject enemyShot = Fire(monster), allyShot = Fire(ally);
            HostLoop.Step(2);

            // The enemy shot is destroyed and the ally's shot is left alone.
            Assert.True(!enemyShot);
            Assert.False(!allyShot);
            // The reflected copy is found as the spawned object whose projectile owner is the
            // holder.
            var reflected = NetworkServer.Spawned.Where(o => o && o.GetComponent<ProjectileController>().owner == player.gameObject).ToList();
            Assert.Single(reflected);
            // The holder's 12 damage at 500%, aimed at the shooter.
            Assert.Equal(60f, reflected[0].GetComponent<ProjectileDamage>().damage, 4);
            Assert.True(reflected[0].GetComponent<ProjectileDamage>().crit);
            // The shooter stands along +x, so the reflected missile points almost straight along
            // x.
            Assert.True(reflected[0].transform.forward.x > 0.99f);
        });

        [Fact]
        public void Thallium_poisons_for_a_share_of_the_victims_damage_credited_to_the_holder() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Thallium", "Proc Chance", "100");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("THALLIUM", 2);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));
            // Setting the victim's damage to 10 gives the poison a fixed base to scale from.
            monster.baseDamage = 10f;
            monster.RecalculateStats();
            float poison = 0f;
            bool credited = true;
            // Adds up only damage-over-time reports and checks that each one credits the holder.
            GlobalEventManager.onServerDamageDealt += report =>
            {
                if (report.damageInfo.dotIndex == DotController.DotIndex.None) return;
                poison += report.damageDealt;
                credited &= report.attackerBody == player;
            };

            HostGame.Hit(player, monster, 1f);
            Assert.True(monster.HasBuff(TestGame.Buff("Thallium")));
            // The victim's 10 damage * 500% * (1 + 50% for the second stack) = 75, over 3 + 2 s
            // in ticks of 0.5 s.
            TestGame.Seconds(4.9f);
            // Ten 7.5 ticks over 5 s: nine have landed by 4.9 s (67.5), and the tenth by 5.1 s
            // (75).
            Assert.Equal(67.5f, poison, 3);
            TestGame.Seconds(0.2f);
            Assert.Equal(75f, poison, 3);
            Assert.True(credited);
            Assert.False(monster.HasBuff(TestGame.Buff("Thallium")));
        });

        [Fact]
        public void Thallium_fixed_duration_is_at_least_a_second_and_procless_hits_never_poison() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Thallium", "Proc Chance", "100");
            // With fixed duration on, the 0.2 s setting is raised to the 1 s minimum.
            TestGame.Configure(dir, "Item: Thallium", "Poison Duration", "0.2");
            TestGame.Configure(dir, "Item: Thallium", "Fixed Duration", "true");
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("THALLIUM", 2);
            var monster = TestGame.Monster(new Vector3(5f, 0f, 0f));
            monster.baseDamage = 10f;
            monster.RecalculateStats();
            float poison = 0f;
            GlobalEventManager.onServerDamageDealt += report => poison += report.damageInfo.dotIndex == DotController.DotIndex.None ? 0f : report.damageDealt;

            // A hit with proc coefficient 0 gives no poison.
            HostGame.Hit(player, monster, 1f, 0f);
            Assert.False(monster.HasBuff(TestGame.Buff("Thallium")));

            // 75 over 1 s: two ticks of 37.5.
            HostGame.Hit(player, monster, 1f);
            TestGame.Seconds(0.9f);
            // One 37.5 tick has landed by 0.9 s, and the second by 1.1 s.
            Assert.Equal(37.5f, poison, 3);
            TestGame.Seconds(0.2f);
            Assert.Equal(75f, poison, 3);
            Assert.False(monster.HasBuff(TestGame.Buff("Thallium")));
        });

        [Fact]
        public void WickedRing_kills_take_seconds_per_stack_off_every_recharging_skill() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var player = TestGame.PlayerWith("WICKEDRING", 2);
            SkillLocator skills = player.skillLocator;
            // Both skills are put on cooldown so the refund can be measured.
            skills.secondary.DeductStock(1);
            skills.special.DeductStock(1);

            // The kill takes 2 s off each recharging skill, 1 s for each of the 2 stacks.
            HostGame.Hit(player, TestGame.Monster(new Vector3(5f, 0f, 0f)), 1000f);

            // 1 s per stack off the 4 s and 10 s cooldowns.
            Assert.Equal(2f, skills.secondary.cooldownRemaining, 4);
            Assert.Equal(8f, skills.special.cooldownRemaining, 4);
        });
    }
}
