/*
 * Tests for the three elite types, Frenzying, Leeching and Volatile. Each test sets elite config
 * values, starts the game, makes a body elite by giving it the affix equipment, then advances time
 * with HostLoop.Step or TestGame.Seconds. It checks stats, entity states, positions, health and
 * buffs against numbers worked out from the config. Tough raises a player's health to 1000 so that
 * hits and blasts can be summed without killing anyone.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace LostInTransitLegacy.Tests
{
    public class EliteTests
    {
        // Holding the affix equipment makes the body that elite.
        private static CharacterBody Aspect(CharacterBody body, string token) => TestGame.Equip(body, "Affix" + token);

        /// <summary>
        /// The assertions start from 1000 health, so they rely on RecalculateStats bringing health
        /// up to the new maximum.
        /// </summary>
        private static CharacterBody Tough(CharacterBody body)
        {
            body.baseMaxHealth = 1000f;
            body.RecalculateStats();
            return body;
        }

        [Fact]
        public void Frenzying_raises_speeds_cuts_cooldowns_and_blocks_stuns_while_held() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Frenzying", "Movement Speed Bonus", "0.5");
            TestGame.Configure(dir, "Elite: Frenzying", "Attack Speed Bonus", "0.25");
            TestGame.Configure(dir, "Elite: Frenzying", "Cooldown Reduction", "0.25");
            TestGame.Start(dir);
            var player = TestGame.Player(new Vector3(10f, 0f, 0f));
            var monster = Aspect(TestGame.Monster(Vector3.zero), "FRENZIED");
            var machine = EntityStateMachine.FindByCustomName(monster.gameObject, "Body");
            // One step is needed before the elite's stat bonuses show in the checks below.
            HostLoop.Step();

            Assert.True(monster.isElite);
            // Base speed 7 × 1.5 = 10.5; attack speed 1 + 0.25 = 1.25; the special's 10 s recharge
            // × 0.75 = 7.5 s.
            Assert.Equal(7f * 1.5f, monster.moveSpeed, 3);
            Assert.Equal(1.25f, monster.attackSpeed, 3);
            Assert.Equal(10f * 0.75f, monster.skillLocator.special.finalRechargeInterval, 3);
            // A stunning hit, then one taking over 10% of max health (a hit stun).
            HostGame.Hit(player, monster, 1f, 1f, DamageType.Stun1s);
            HostGame.Hit(player, monster, 20f);
            HostLoop.Step();
            // Neither the Stun1s hit nor the heavy hit interrupts the Body state machine while the
            // affix is held.
            Assert.True(machine.IsInMainState());

            // Without the equipment the body is no longer elite; speed and cooldown return to
            // base, and the same 20-damage hit now stuns.
            monster.inventory.SetEquipmentIndex(EquipmentIndex.None);
            HostLoop.Step();
            Assert.False(monster.isElite);
            Assert.Equal(7f, monster.moveSpeed, 3);
            Assert.Equal(10f, monster.skillLocator.special.finalRechargeInterval, 3);
            HostGame.Hit(player, monster, 20f);
            HostLoop.Step();
            Assert.IsType<StunState>(machine.state);
            // Half a second into that stun, a Stun1s hit leaves a StunState with a full 1 s
            // duration.
            TestGame.Seconds(0.5f);
            HostGame.Hit(player, monster, 1f, 1f, DamageType.Stun1s);
            HostLoop.Step();
            Assert.Equal(1f, Assert.IsType<StunState>(machine.state).stunDuration);
        });

        [Fact]
        public void Frenzying_AI_blinks_its_distance_from_the_main_state_once_per_cooldown() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Frenzying", "Blink Cooldown", "1");
            TestGame.Configure(dir, "Elite: Frenzying", "Blink Distance", "10");
            TestGame.Start(dir);
            var monster = Aspect(TestGame.Monster(Vector3.zero), "FRENZIED");
            monster.inputBank.moveVector = Vector3.right;

            // At 0.9 s the 1 s blink cooldown has not run out, so no move yet.
            TestGame.Seconds(0.9f);
            Assert.Equal(0f, monster.transform.position.x, 3);
            // Busy in another state (stunned until 1.4 s) when the blink comes up at 1 s.
            EntityStateMachine.FindByCustomName(monster.gameObject, "Body").SetNextState(new StunState { stunDuration = 0.5f });
            // At 1.3 s the body is still stunned, so the blink that came due at 1 s waits.
            TestGame.Seconds(0.4f);
            Assert.Equal(0f, monster.transform.position.x, 3);
            // At 1.6 s the stun has ended at 1.4 s and the body has blinked 10 along its move
            // vector, +x.
            TestGame.Seconds(0.3f);
            Assert.Equal(10f, monster.transform.position.x, 3);
            // At 2.2 s there is no second blink: the next cooldown counts from the blink at about
            // 1.4 s, so it is due near 2.4 s; by 2.8 s it has happened.
            TestGame.Seconds(0.6f);
            Assert.Equal(10f, monster.transform.position.x, 3);
            TestGame.Seconds(0.6f);
            Assert.Equal(20f, monster.transform.position.x, 3);
            Assert.Equal(0f, monster.transform.position.y, 3);
        });

        [Fact]
        public void Frenzying_player_blinks_on_the_configured_key_along_move_input_or_level_aim() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Frenzying", "Blink Cooldown", "1");
            TestGame.Configure(dir, "Elite: Frenzying", "Blink Distance", "10");
            TestGame.Configure(dir, "Elite: Frenzying", "Player Blink Key", "G");
            TestGame.Start(dir);
            var player = Aspect(TestGame.Player(), "FRENZIED");
            player.inputBank.moveVector = Vector3.right;

            // The cooldown is ready, but a player blinks only on the key, so its position is
            // unchanged.
            TestGame.Seconds(1.1f);
            Assert.Equal(Vector3.zero, player.transform.position);
            // F is not the configured key, so nothing happens; G then blinks 10 along the move
            // input.
            HostLoop.PressKey(KeyCode.F);
            HostLoop.Step(3);
            Assert.Equal(Vector3.zero, player.transform.position);
            HostLoop.PressKey(KeyCode.G);
            HostLoop.Step(3);
            Assert.Equal(10f, player.transform.position.x, 3);

            player.inputBank.moveVector = Vector3.zero;
            // With no move input the aim is used, levelled: (0, 0.6, 0.8) drops its y and becomes
            // (0, 0, 1), so a blink adds 10 on z.
            player.inputBank.aimDirection = new Vector3(0f, 0.6f, 0.8f);
            TestGame.Seconds(1.1f);
            // While the UI has focus the G press is ignored and z stays 0; after focus is released
            // the same press blinks to (10, 0, 10).
            player.master.playerCharacterMasterController.networkUser.localUser.isUIFocused = true;
            HostLoop.PressKey(KeyCode.G);
            HostLoop.Step(3);
            Assert.Equal(0f, player.transform.position.z, 3);
            player.master.playerCharacterMasterController.networkUser.localUser.isUIFocused = false;
            HostLoop.PressKey(KeyCode.G);
            HostLoop.Step(3);
            Assert.Equal(new Vector3(10f, 0f, 10f), player.transform.position);
        });

        [Fact]
        public void Leeching_heals_by_damage_dealt_and_bursts_regen_on_hurt_allies_only() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Leeching", "Lifesteal", "0.5");
            TestGame.Configure(dir, "Elite: Leeching", "Player Lifesteal", "0.25");
            TestGame.Configure(dir, "Elite: Leeching", "Time Between Bursts", "1");
            TestGame.Configure(dir, "Elite: Leeching", "Burst Charge Time", "1");
            TestGame.Start(dir);
            var elite = Aspect(TestGame.Monster(Vector3.zero), "LEECHING");
            var player = Aspect(TestGame.Player(new Vector3(0f, 0f, 50f)), "LEECHING");
            var hurt = TestGame.Monster(new Vector3(5f, 0f, 0f));
            var full = TestGame.Monster(new Vector3(0f, 0f, -5f));
            var far = TestGame.Monster(new Vector3(40f, 0f, 0f));
            var otherElite = Aspect(TestGame.Monster(new Vector3(-5f, 0f, 0f)), "LEECHING");
            // Hurt, far and the other elite lose 50 health; full stays at full health.
            foreach (var body in new[] { hurt, far, otherElite }) HostGame.Hit(null, body, 50f);

            HostGame.Hit(elite, player, 40f);
            HostGame.Hit(player, elite, 40f);
            // The player, at 60 after the elite's hit, heals 40 × 0.25 from the player lifesteal.
            Assert.Equal(60f + 40f * 0.25f, player.healthComponent.health, 3);
            HostGame.Hit(elite, player, 20f, 0.5f);
            // The elite, at 60 after the player's hit, heals 20 damage × 0.5 lifesteal × 0.5 proc
            // coefficient = 5.
            Assert.Equal(60f + 20f * 0.5f * 0.5f, elite.healthComponent.health, 3);

            // 1 s idle, 1 s charging, then the burst: 10% of max health over 5 s on top of regen 1.
            TestGame.Seconds(2.5f);
            var regen = TestGame.Buff("LeechingRegen");
            Assert.True(hurt.HasBuff(regen));
            // 1 + 100 × 0.10 ÷ 5 = 3 regen on the hurt ally 5 away. Full is not hurt, far is out
            // of reach, and another Leeching elite never gets the buff.
            Assert.Equal(1f + 100f * 0.10f / 5f, hurt.regen, 3);
            Assert.False(full.HasBuff(regen));
            Assert.False(far.HasBuff(regen));
            Assert.False(otherElite.HasBuff(regen));
        });

        [Fact]
        public void Leeching_burst_is_weakened_only_by_hits_while_charging_down_to_its_minimum() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Leeching", "Time Between Bursts", "1");
            TestGame.Configure(dir, "Elite: Leeching", "Burst Charge Time", "1");
            TestGame.Configure(dir, "Elite: Leeching", "Burst Reduction per Hit", "2");
            TestGame.Configure(dir, "Elite: Leeching", "Regen Duration", "1");
            TestGame.Start(dir);
            var elite = Aspect(TestGame.Monster(Vector3.zero), "LEECHING");
            var ally = TestGame.Monster(new Vector3(5f, 0f, 0f));
            HostGame.Hit(null, ally, 50f);

            // The hit at 0.5 s lands during the idle second, so it does not weaken the burst.
            TestGame.Seconds(0.5f);
            HostGame.Hit(null, elite, 1f);
            TestGame.Seconds(1f);
            // These two hits at 1.5 s fall in the charge from 1 s to 2 s, so each costs 2
            // percentage points.
            for (int i = 0; i < 2; i++) HostGame.Hit(null, elite, 1f);
            // Burst at 2 s: 10% - 2 hits × 2 = 6% of 100 over 1 s, plus regen 1.
            TestGame.Seconds(0.8f);
            // Checked at 2.3 s, inside the 1 s regen duration.
            Assert.Equal(1f + 6f, ally.regen, 3);

            // The next charge runs from 3 s to 4 s; 5 hits would leave 0%, raised to the 5% minimum.
            TestGame.Seconds(1.2f);
            for (int i = 0; i < 5; i++) HostGame.Hit(null, elite, 1f);
            TestGame.Seconds(1f);
            // The 5 hits cost 10 points, which leaves 0; the burst is raised to 5% of 100 = 5
            // regen, checked at 4.5 s.
            Assert.Equal(1f + 5f, ally.regen, 3);
        });

        [Fact]
        public void Volatile_hit_adds_a_blast_that_does_not_chain() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            var elite = Aspect(TestGame.Monster(Vector3.zero), "VOLATILE");
            var victim = Tough(TestGame.Player(new Vector3(2f, 0f, 0f)));
            var near = Tough(TestGame.Player(new Vector3(5.5f, 0f, 0f)));
            var far = Tough(TestGame.Player(new Vector3(8f, 0f, 0f)));
            var monster = TestGame.Monster(new Vector3(2f, 0f, 2f));

            // Blast: 30% of the hit, radius 1.5 + 2.5 × proc 1 = 4 around the victim (hurt boxes reach 0.5 further).
            HostGame.Hit(elite, victim, 100f);
            // The victim takes the 100 hit plus its own 30 blast. Near, 3.5 from the victim, is
            // within 4 + 0.5 and takes 30; far, 6 away, does not. The monster on the elite's side
            // takes nothing.
            Assert.Equal(1000f - 100f - 30f, victim.healthComponent.health, 3);
            Assert.Equal(1000f - 30f, near.healthComponent.health, 3);
            Assert.Equal(1000f, far.healthComponent.health, 3);
            Assert.Equal(100f, monster.healthComponent.health, 3);

            // A half proc: radius 1.5 + 2.5 × 0.5 = 2.75, short of the near player.
            HostGame.Hit(elite, victim, 100f, 0.5f);
            // From 870, the victim takes 100 + 30; the near player, 3.5 away, is past 2.75 + 0.5 =
            // 3.25 and stays at 970.
            Assert.Equal(870f - 130f, victim.healthComponent.health, 3);
            Assert.Equal(970f, near.healthComponent.health, 3);
            // No blast from a hit without proc coefficient or a rejected hit.
            HostGame.Hit(elite, victim, 10f, 0f);
            // With a proc coefficient of 0 only the 10 damage lands: 740 − 10 = 730.
            Assert.Equal(740f - 10f, victim.healthComponent.health, 3);
            victim.healthComponent.godMode = true;
            HostGame.Hit(elite, victim, 10f);
            // In god mode the hit is rejected, so no blast reaches near, which a proc-1 blast
            // would have hit at 3.5.
            Assert.Equal(970f, near.healthComponent.health, 3);
        });

        [Fact]
        public void Volatile_drops_spite_bombs_past_the_scaled_threshold_and_fires_no_missiles_by_default() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Volatile", "Bomb Damage Threshold", "0.6");
            TestGame.Configure(dir, "Elite: Volatile", "Bomb Damage", "2");
            TestGame.Start(dir);
            var elite = Aspect(TestGame.Monster(Vector3.zero), "VOLATILE");
            var player = TestGame.Player(Vector3.zero);
            player.baseRegen = 0f;
            Tough(player);
            TestGame.Seconds(3.1f);

            // Threshold: 100 max health × 0.6 ÷ 2 (Normal's scaling) = 30; tanked damage adds up.
            HostGame.Hit(player, elite, 29f);
            HostLoop.Step();
            Assert.Empty(TestGame.Spawned("SpiteBomb"));
            // 29 is under the threshold of 30; the next 2 bring the tanked total to 31 and drop a
            // wave of 4 bombs.
            HostGame.Hit(player, elite, 2f);
            HostLoop.Step();
            Assert.Equal(4, TestGame.Spawned("SpiteBomb").Length);
            // Within the 3 s cooldown the tanked damage fades instead of dropping another wave.
            HostGame.Hit(player, elite, 31f);
            TestGame.Seconds(1f);
            Assert.Equal(4, TestGame.Spawned("SpiteBomb").Length);

            // They land within 7 of the elite and blast 8 s after the drop: 2 × 12 (the elite's
            // damage) each, and each hit sets off the aspect's own blast (0.3 × 24 = 7.2).
            TestGame.Seconds(6.5f);
            // Now 7.5 s after the drop: no bomb has blown, and the player is still at full health.
            Assert.Equal(1000f, player.healthComponent.health, 3);
            TestGame.Seconds(1f);
            Assert.Empty(TestGame.Spawned("SpiteBomb"));
            // At 8.5 s all 4 bombs have blown: 1000 − 4 × 31.2 = 875.2.
            Assert.Equal(1000f - 4 * (24f + 7.2f), player.healthComponent.health, 3);
            Assert.Empty(TestGame.Spawned("MissileProjectile"));
        });

        [Fact]
        public void Volatile_fires_missiles_at_enemies_in_range_when_enabled() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Elite: Volatile", "Missiles", "true");
            TestGame.Configure(dir, "Elite: Volatile", "Missile Interval", "2");
            TestGame.Configure(dir, "Elite: Volatile", "Missile Damage", "2");
            TestGame.Configure(dir, "Elite: Volatile", "Spite Bombs", "false");
            TestGame.Start(dir);
            var elite = Aspect(TestGame.Monster(Vector3.zero), "VOLATILE");
            var player = TestGame.Player(new Vector3(0f, 0f, 80f));
            HostGame.Hit(player, elite, 90f);

            // The first missile is due 1 to 3 s in, but the player is beyond the range of 60.
            TestGame.Seconds(3.1f);
            Assert.Empty(TestGame.Spawned("MissileProjectile"));
            // Moved to 20 away, inside the range; 0.6 s later exactly one missile aims at the
            // player.
            player.transform.position = new Vector3(0f, 0f, 20f);
            TestGame.Seconds(0.6f);
            var missile = Assert.Single(TestGame.Spawned("MissileProjectile"));
            Assert.Same(player.transform, missile.GetComponent<ProjectileTargetComponent>().target);
            // Missile Damage 2 times the elite's damage of 12.
            Assert.Equal(2f * 12f, missile.GetComponent<ProjectileDamage>().damage, 3);
            // The Spite Bombs setting is false, so the 90 damage dropped no bombs.
            Assert.Empty(TestGame.Spawned("SpiteBomb"));
        });
    }
}
