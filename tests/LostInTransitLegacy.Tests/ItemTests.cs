/*
 * Tests the passive items in a sandboxed game. Each test configures overrides, starts the game,
 * and creates players holding a given number of stacks. It then uses HostGame.Hit to deliver hits
 * or kills, HostGame.BeginStage to move between stages, and host steps or simulated seconds to let
 * timed buffs run out. Buff counts double as readable state: seconds of cooldown left, percent of
 * bonus, or number of active effects. Stat checks come after a step or a RecalculateStats call.
 * Item drops are read from PickupDropletController.dropped and checked against the run's tier drop
 * lists.
 */
using RoR2;
using UnityEngine;
using Xunit;

namespace LostInTransitLegacy.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Creates a monster and adds one "Affix" buff for each name given, so a body can carry
        /// several aspects at once.
        /// </summary>
        private static CharacterBody Elite(Vector3 position, params string[] affixes)
        {
            CharacterBody monster = TestGame.Monster(position);
            foreach (string affix in affixes) monster.AddBuff(TestGame.Buff("Affix" + affix));
            return monster;
        }

        /// <summary>
        /// Counts only permanent stacks, so temporary stacks given elsewhere are not included.
        /// </summary>
        private static int ItemCount(CharacterBody body, string token) => body.inventory.GetItemCountPermanent(TestGame.Item(token));

        [Fact]
        public void Beckoning_cat_elite_kill_drops_a_legendary() => Sandbox.Run(dir =>
        {
            // Every roll succeeds and every drop is legendary, so the result depends only on
            // whether the victim is elite.
            TestGame.Configure(dir, "Item: Beckoning Cat", "Base Drop Chance", "100");
            TestGame.Configure(dir, "Item: Beckoning Cat", "Maximum Drop Chance", "100");
            TestGame.Configure(dir, "Item: Beckoning Cat", "Legendary Chance", "100");
            TestGame.Start(dir);
            CharacterBody player = TestGame.PlayerWith("BECKONINGCAT", 1);

            // A kill of a non-elite monster drops nothing, even at a 100% chance.
            HostGame.Hit(player, TestGame.Monster(new Vector3(5, 0, 0)), 1000);
            Assert.Empty(PickupDropletController.dropped);

            CharacterBody elite = Elite(new Vector3(0, 0, 5), "VOLATILE");
            // The position is saved before the killing hit, because the drop is expected where the
            // elite was standing.
            Vector3 at = elite.corePosition;
            HostGame.Hit(player, elite, 1000);
            var drop = Assert.Single(PickupDropletController.dropped);
            Assert.Contains(drop.pickupIndex, Run.instance.availableTier3DropList);
            Assert.Equal(at, drop.position);
        });

        [Fact]
        public void Beckoning_cat_rolls_once_per_aspect_and_falls_back_to_uncommon() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Beckoning Cat", "Base Drop Chance", "100");
            TestGame.Configure(dir, "Item: Beckoning Cat", "Maximum Drop Chance", "100");
            // Legendary is set to 0 and uncommon to 100, so every successful roll falls back to
            // the uncommon tier.
            TestGame.Configure(dir, "Item: Beckoning Cat", "Legendary Chance", "0");
            TestGame.Configure(dir, "Item: Beckoning Cat", "Uncommon Chance", "100");
            TestGame.Start(dir);
            CharacterBody player = TestGame.PlayerWith("BECKONINGCAT", 1);

            // An elite with two aspects gets one roll per aspect, giving two drops from a single
            // kill.
            HostGame.Hit(player, Elite(new Vector3(0, 0, 5), "VOLATILE", "LEECHING"), 1000);

            Assert.Equal(2, PickupDropletController.dropped.Count);
            Assert.All(PickupDropletController.dropped, d => Assert.Contains(d.pickupIndex, Run.instance.availableTier2DropList));
            // Each drop is launched a quarter turn from the last.
            Assert.NotEqual(PickupDropletController.dropped[0].velocity, PickupDropletController.dropped[1].velocity);
        });

        [Fact]
        public void Beckoning_cat_chance_is_capped_and_rolled_with_the_killers_luck() => Sandbox.Run(dir =>
        {
            // 100% capped to 50%: luck -5000 keeps the worst of 5001 rolls (never under 50),
            // luck +5000 the best (always under 50, and under the 1% legendary chance too).
            TestGame.Configure(dir, "Item: Beckoning Cat", "Base Drop Chance", "100");
            TestGame.Configure(dir, "Item: Beckoning Cat", "Maximum Drop Chance", "50");
            TestGame.Start(dir);
            CharacterBody unlucky = TestGame.PlayerWith("BECKONINGCAT", 1);
            // Luck is pushed to extremes so the capped 50% roll is settled for certain in both
            // directions.
            unlucky.master.luck = -5000;
            CharacterBody lucky = TestGame.PlayerWith("BECKONINGCAT", 1);
            lucky.master.luck = 5000;

            HostGame.Hit(unlucky, Elite(new Vector3(0, 0, 5), "VOLATILE"), 1000);
            // The unlucky holder's kill drops nothing, which shows the 100% base chance was
            // capped.
            Assert.Empty(PickupDropletController.dropped);

            HostGame.Hit(lucky, Elite(new Vector3(0, 0, 10), "VOLATILE"), 1000);
            var drop = Assert.Single(PickupDropletController.dropped);
            Assert.Contains(drop.pickupIndex, Run.instance.availableTier3DropList);
        });

        [Fact]
        public void Telescopic_sight_instakills_and_takes_a_health_share_from_elites() => Sandbox.Run(dir =>
        {
            // A 100% proc chance makes every hit with a proc coefficient trigger.
            TestGame.Configure(dir, "Item: Telescopic Sight", "Base Proc Chance", "100");
            TestGame.Start(dir);
            BuffDef cooldown = TestGame.Buff("TeleSightCooldown");
            CharacterBody player = TestGame.PlayerWith("TELESCOPICSIGHT", 1);
            CharacterBody monster = TestGame.Monster(new Vector3(5, 0, 0));

            HostGame.Hit(player, monster, 1);
            // A 1-damage hit removes an ordinary monster outright, and the holder gets 20 cooldown
            // stacks.
            Assert.True(!monster);
            // The stack count is the seconds of cooldown left; the later test sees it fall by one
            // after a second.
            Assert.Equal(20, player.GetBuffCount(cooldown));

            // Elites take 20% of max health: 200 of 1000.
            CharacterBody elite = Elite(new Vector3(0, 0, 5), "VOLATILE");
            elite.baseMaxHealth = 1000;
            elite.RecalculateStats();
            // A second holder is used because the first is still on cooldown.
            HostGame.Hit(TestGame.PlayerWith("TELESCOPICSIGHT", 1), elite, 1);
            Assert.Equal(800f, elite.healthComponent.health, 3);
        });

        [Fact]
        public void Telescopic_sight_checks_bosses_before_the_elite_setting() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Telescopic Sight", "Base Proc Chance", "100");
            // With elite instakill turned on, a plain elite dies outright.
            TestGame.Configure(dir, "Item: Telescopic Sight", "Instakill Elites", "true");
            TestGame.Start(dir);

            CharacterBody elite = Elite(new Vector3(0, 0, 5), "VOLATILE");
            HostGame.Hit(TestGame.PlayerWith("TELESCOPICSIGHT", 1), elite, 1);
            Assert.True(!elite);

            CharacterBody eliteBoss = Elite(new Vector3(0, 0, 10), "VOLATILE");
            // Marking the same kind of elite as a champion makes the boss rule win. It takes 20%
            // of its 100 max health instead, leaving 80.
            eliteBoss.isChampion = true;
            HostGame.Hit(TestGame.PlayerWith("TELESCOPICSIGHT", 1), eliteBoss, 1);
            Assert.Equal(80f, eliteBoss.healthComponent.health, 3);
        });

        [Fact]
        public void Telescopic_sight_cooldown_shrinks_per_stack_to_the_minimum_and_blocks_procs() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Telescopic Sight", "Base Proc Chance", "100");
            TestGame.Start(dir);
            BuffDef cooldown = TestGame.Buff("TeleSightCooldown");
            // With 3 and 7 stacks, the cooldowns are 16 s and 10 s respectively.
            CharacterBody three = TestGame.PlayerWith("TELESCOPICSIGHT", 3);
            CharacterBody seven = TestGame.PlayerWith("TELESCOPICSIGHT", 7);

            // max(10, 20 - 2 * 2) = 16 and max(10, 20 - 2 * 6) = 10 seconds, one stack each.
            HostGame.Hit(three, TestGame.Monster(new Vector3(5, 0, 0)), 1);
            HostGame.Hit(seven, TestGame.Monster(new Vector3(0, 0, 5)), 1);
            Assert.Equal(16, three.GetBuffCount(cooldown));
            Assert.Equal(10, seven.GetBuffCount(cooldown));

            // A holder that has never procced, used below for the zero-coefficient hit.
            CharacterBody fresh = TestGame.PlayerWith("TELESCOPICSIGHT", 1);
            CharacterBody target = TestGame.Monster(new Vector3(-5, 0, 0));
            // While on cooldown, the holder deals only the plain 1 damage (100 to 99), and the
            // cooldown stays at 16.
            HostGame.Hit(three, target, 1);
            Assert.Equal(99f, target.healthComponent.health, 3);
            Assert.Equal(16, three.GetBuffCount(cooldown));

            // A zero proc coefficient hit never rolls.
            HostGame.Hit(fresh, target, 1, 0f);
            // Only the plain 1 damage lands (99 to 98), and no cooldown starts.
            Assert.Equal(98f, target.healthComponent.health, 3);
            Assert.Equal(0, fresh.GetBuffCount(cooldown));

            // 1.01 s removes one second of cooldown, from 16 to 15.
            TestGame.Seconds(1.01f);
            Assert.Equal(15, three.GetBuffCount(cooldown));
            // By now 10.11 s have passed, more than the 10 s cooldown of the 7-stack holder. That
            // holder can proc again and instakills the target.
            TestGame.Seconds(9.1f);
            Assert.Equal(0, seven.GetBuffCount(cooldown));
            HostGame.Hit(seven, target, 1);
            Assert.True(!target);
        });

        [Fact]
        public void Smart_shopper_adds_its_share_of_the_kill_gold_truncated() => Sandbox.Run(dir =>
        {
            // No overrides, so the default share is used: 25% of the victim's gold reward.
            TestGame.Start(dir);
            CharacterBody player = TestGame.PlayerWith("SMARTSHOPPER", 1);

            HostGame.Hit(player, TestGame.Monster(new Vector3(5, 0, 0)), 1000);
            Assert.Equal(25u, player.master.money); // 20 + 25% of 20

            CharacterBody poor = TestGame.Monster(new Vector3(0, 0, 5));
            // A 3-gold reward shows that the bonus is truncated, not rounded.
            poor.GetComponent<DeathRewards>().goldReward = 3;
            HostGame.Hit(player, poor, 1000);
            Assert.Equal(28u, player.master.money); // 25% of 3 = 0.75, truncated to 0
        });

        [Fact]
        public void Bitter_root_kills_give_regen_for_duration_times_stacks() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            BuffDef buff = TestGame.Buff("BitterRoot");
            // Three stacks give each kill's regen buff 3 x 3 = 9 s.
            CharacterBody player = TestGame.PlayerWith("BITTERROOT", 3);

            HostGame.Hit(player, TestGame.Monster(new Vector3(5, 0, 0)), 1000);
            HostGame.Hit(player, TestGame.Monster(new Vector3(0, 0, 5)), 1000);
            HostLoop.Step();
            // Each kill adds its own buff stack, and each stack adds 1 regen.
            Assert.Equal(2, player.GetBuffCount(buff));
            Assert.Equal(3f, player.regen, 3); // 1 base + 1 per kill

            // 3 s x 3 stacks = 9 s.
            TestGame.Seconds(8.8f);
            // At 8.8 s both kills' buffs are still active.
            Assert.Equal(2, player.GetBuffCount(buff));
            // The total reaches 9.0 s, and both stacks expire together because both kills happened
            // in the same instant.
            TestGame.Seconds(0.2f);
            Assert.Equal(0, player.GetBuffCount(buff));
            // Regen is read after a step, since stats update on the step after the buffs leave.
            HostLoop.Step();
            Assert.Equal(1f, player.regen, 3);
        });

        [Fact]
        public void Life_savings_breaks_one_stack_per_stage_for_scaled_gold() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            // Two stacks pay out over two stages, one stack per stage.
            CharacterBody player = TestGame.PlayerWith("LIFESAVINGS", 2);

            // The first stage entry pays 75 and turns one stack into a LifeSavingsUsed stack.
            HostGame.BeginStage();
            Assert.Equal(75u, player.master.money);
            Assert.Equal(1, ItemCount(player, "LIFESAVINGS"));
            Assert.Equal(1, ItemCount(player, "LifeSavingsUsed"));

            // One cleared stage: coefficient 1.15, 75 * 1.15^1.25 = 89.3.
            HostGame.BeginStage();
            Assert.Equal(75u + 89u, player.master.money);
            Assert.Equal(0, ItemCount(player, "LIFESAVINGS"));
            Assert.Equal(2, ItemCount(player, "LifeSavingsUsed"));

            // With no stacks left, later stages add no gold.
            HostGame.BeginStage();
            Assert.Equal(75u + 89u, player.master.money);
        });

        [Fact]
        public void Life_savings_temporary_stacks_never_pay_out() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            CharacterBody player = TestGame.Player();
            // Temporary stacks do not count toward the payout.
            player.inventory.GiveItemTemp(TestGame.Item("LIFESAVINGS"), 2);

            HostGame.BeginStage();

            Assert.Equal(0u, player.master.money);
            Assert.Equal(2, player.inventory.GetItemCountEffective(TestGame.Item("LIFESAVINGS")));
            // The temporary stacks are neither consumed nor turned into used stacks.
            Assert.Equal(0, player.inventory.GetItemCountEffective(TestGame.Item("LifeSavingsUsed")));
        });

        [Fact]
        public void Meat_nugget_hit_gives_one_timed_nugget_of_regen() => Sandbox.Run(dir =>
        {
            // A 100% proc chance makes every hit give a nugget.
            TestGame.Configure(dir, "Item: Meat Nugget", "Proc Chance", "100");
            TestGame.Start(dir);
            BuffDef nugget = TestGame.Buff("MeatNugget");
            CharacterBody player = TestGame.PlayerWith("MEATNUGGET", 3);
            CharacterBody monster = TestGame.Monster(new Vector3(5, 0, 0));

            // Two hits still leave one nugget, because nuggets do not stack by default.
            HostGame.Hit(player, monster, 1);
            HostGame.Hit(player, monster, 1);
            HostLoop.Step();
            Assert.Equal(1, player.GetBuffCount(nugget));
            Assert.Equal(3f, player.regen, 3); // 1 base + 2

            // 3 s + 1.5 s x 2 extra stacks = 6 s.
            TestGame.Seconds(5.8f);
            // At 5.8 s the 6 s nugget is still active; the extra 0.2 s ends it.
            Assert.Equal(1, player.GetBuffCount(nugget));
            TestGame.Seconds(0.2f);
            Assert.Equal(0, player.GetBuffCount(nugget));
        });

        [Fact]
        public void Meat_nugget_stacking_holds_one_per_stack_and_zero_coefficient_never_rolls() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Meat Nugget", "Proc Chance", "100");
            // With stacking on, the number of nuggets is capped at the holder's stack count.
            TestGame.Configure(dir, "Item: Meat Nugget", "Nuggets Stack", "true");
            TestGame.Start(dir);
            BuffDef nugget = TestGame.Buff("MeatNugget");
            CharacterBody player = TestGame.PlayerWith("MEATNUGGET", 2);
            CharacterBody monster = TestGame.Monster(new Vector3(5, 0, 0));

            // A hit with proc coefficient 0 gives no nugget.
            HostGame.Hit(player, monster, 1, 0f);
            Assert.Equal(0, player.GetBuffCount(nugget));

            // Three hits with 2 stacks leave 2 nuggets. Each nugget adds 2 regen here, the same as
            // with 3 stacks above.
            for (int i = 0; i < 3; i++) HostGame.Hit(player, monster, 1);
            HostLoop.Step();
            Assert.Equal(2, player.GetBuffCount(nugget));
            Assert.Equal(5f, player.regen, 3); // 1 base + 2 x 2
        });

        [Fact]
        public void Mysterious_vial_adds_regen_that_grows_with_level() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            CharacterBody player = TestGame.PlayerWith("MYSTERIOUSVIAL", 3);
            // Three vials add 2.4 regen on top of the base 1 at level 1.
            Assert.Equal(1f + 2.4f, player.regen, 3);

            // Level 3: base 1 + 0.2 x 2, vials 2.4 + 0.48 x 2.
            player.level = 3;
            // Stats are recalculated after the level is set so the level-scaled regen shows up.
            player.RecalculateStats();
            Assert.Equal(1.4f + 3.36f, player.regen, 3);
        });

        [Fact]
        public void Energy_cell_attack_speed_grows_with_missing_health() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            CharacterBody player = TestGame.PlayerWith("ENERGYCELL", 3);
            // At full health the bonus is zero, so attack speed stays at 1.
            HostLoop.Step(2);
            Assert.Equal(1f, player.attackSpeed, 3);

            // (1 - 0.55) / (1 - 0.1) = half of the 40 + 20 x 2 = 80% bonus.
            player.healthComponent.health = 55;
            HostLoop.Step(2);
            Assert.Equal(1.4f, player.attackSpeed, 3);

            // 5% health is below the 10% full-bonus threshold, so the whole 80% applies and attack
            // speed is 1.8.
            player.healthComponent.health = 5;
            HostLoop.Step(2);
            Assert.Equal(1.8f, player.attackSpeed, 3);
        });

        [Fact]
        public void Energy_cell_full_bonus_health_of_100_never_divides_by_zero() => Sandbox.Run(dir =>
        {
            // Sets the full-bonus threshold to 100%, the case where the usual denominator would be
            // 1 - 1 = 0.
            TestGame.Configure(dir, "Item: Energy Cell", "Full Bonus Health", "100");
            TestGame.Start(dir);
            CharacterBody player = TestGame.PlayerWith("ENERGYCELL", 1);
            HostLoop.Step(2);
            // At full health the bonus is still zero.
            Assert.Equal(1f, player.attackSpeed, 3);

            player.healthComponent.health = 90;
            HostLoop.Step(2);
            // At 90% health one stack gives its full 40%, since any missing health is already
            // under the 100% threshold.
            Assert.Equal(1.4f, player.attackSpeed, 3);
        });

        [Fact]
        public void Golden_gun_damage_grows_with_held_gold_up_to_the_cap() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            BuffDef buff = TestGame.Buff("GoldenGun");
            CharacterBody player = TestGame.PlayerWith("GOLDENGUN", 1);

            // 150 of 300 gold: half of 40%.
            player.master.money = 150;
            HostLoop.Step(2);
            // The buff count is the damage bonus in percent, so 20 stacks mean 12 x 1.2.
            Assert.Equal(20, player.GetBuffCount(buff));
            Assert.Equal(12f * 1.2f, player.damage, 3);

            // 1000 gold is over the 300 cap, so the bonus stays at the 40% maximum.
            player.master.money = 1000;
            HostLoop.Step(2);
            Assert.Equal(40, player.GetBuffCount(buff));
            Assert.Equal(12f * 1.4f, player.damage, 3);
        });

        [Fact]
        public void Golden_gun_cap_scales_with_the_stage_entry_and_bonus_clears_when_removed() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            BuffDef buff = TestGame.Buff("GoldenGun");
            CharacterBody player = TestGame.PlayerWith("GOLDENGUN", 1);
            // Two stage entries are needed for the cap to scale with one cleared stage.
            HostGame.BeginStage();
            HostGame.BeginStage();

            // One cleared stage: cap (int)(300 * 1.15^1.25) = 357; floor(40 * 300 / 357) = 33.
            player.master.money = 300;
            HostLoop.Step(2);
            Assert.Equal(33, player.GetBuffCount(buff));
            // The run's coefficient grows after a minute; the stage's entry value stays.
            TestGame.Seconds(61);
            Assert.Equal(33, player.GetBuffCount(buff));

            // When the item is removed, its buff and the damage bonus go back to zero.
            player.inventory.RemoveItemPermanent(TestGame.Item("GOLDENGUN"), 1);
            HostLoop.Step(2);
            Assert.Equal(0, player.GetBuffCount(buff));
            Assert.Equal(12f, player.damage, 3);
        });
    }
}
