/*
 * Plays Cyber Grind runs on the stub scene with the plug-in loaded and checks its boss waves:
 * which waves become boss waves, the order of the bosses, the jackpot, when a boss wave ends, the
 * health bar and radiance. Each test calls Host.Start first, then changes fields of Host.Menu
 * before or during a run, and several asserts expect such a change to take effect from the next
 * wave on. The ordinary counts come from the stub EndlessGrid, whose wave holds one Filth, one
 * Stray and one Schism.
 */
using System.Collections.Generic;
using System.Linq;
using PluginConfig.API.Fields;
using UnityEngine;
using Xunit;

namespace CyberGrindBossWaves.Tests
{
    public class BossWaveTests
    {
        [Fact]
        public void WithTheDefaultsEveryFifthWaveIsABossWaveOnTheBossArena()
        {
            Host.Start(withConfigurator: true);
            EndlessGrid grid = Host.NewRun();
            for (int wave = 1; wave <= 10; wave++)
            {
                Host.PlayTo(grid, wave);
                // With the default interval of 5, only waves 5 and 10 are boss waves; they use the
                // boss arena and hold one enemy, while the others keep the three ordinary enemies.
                bool bossWave = wave % 5 == 0;
                Assert.Equal(bossWave, grid.currentPattern.name == "BOSS_ARENA.cgp");
                Assert.Equal(bossWave ? 1 : 0, Host.Bosses().Count);
                Assert.Equal(bossWave ? 1 : 3, grid.enemyAmount);
            }

            Assert.Contains("Boss wave 10: ", Host.Log.ToString());

            // Switching the mod off before a new run leaves wave 5 an ordinary wave on a stub
            // layout.
            Host.Menu.Find<BoolField>("mod_enabled").value = false;
            grid = Host.NewRun();
            Host.PlayTo(grid, 5);
            Assert.Empty(Host.Bosses());
            Assert.NotEqual("BOSS_ARENA.cgp", grid.currentPattern.name);
        }

        [Fact]
        public void InRandomOrderNoBossFollowsItselfAndDisabledBossesNeverCome()
        {
            Host.Start(withConfigurator: true);
            Host.EveryWaveABossWave("cerberus", "minos_prime");
            EndlessGrid grid = Host.NewRun();
            List<string> bosses = new List<string> { Host.Boss() };
            for (int wave = 2; wave <= 12; wave++)
            {
                Host.PlayTo(grid, wave);
                bosses.Add(Host.Boss());
            }

            Assert.Equal(new[] { "Cerberus", "Minos Prime" }, bosses.Distinct().OrderBy(name => name));
            // With only two bosses enabled, the no-repeat rule forces them to alternate over the
            // twelve waves; Zip pairs each boss with the one after it.
            Assert.All(bosses.Zip(bosses.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void ChronologicalOrderFollowsTheRosterAndANewRunRestartsIt()
        {
            Host.Start(withConfigurator: true);
            Host.EveryWaveABossWave("hideous_mass", "swordsmachine", "ferryman");
            Host.Menu.Find<BoolField>("chronological_order").value = true;
            EndlessGrid grid = Host.NewRun();
            List<string> bosses = new List<string> { Host.Boss() };
            for (int wave = 2; wave <= 4; wave++)
            {
                Host.PlayTo(grid, wave);
                bosses.Add(Host.Boss());
            }

            // The order follows the roster, not the order of the ids passed in: hideous_mass is
            // named first, yet Swordsmachine leads, and wave 4 wraps back to it in a pool of
            // three.
            Assert.Equal(new[] { "Swordsmachine", "Hideous Mass", "Ferryman", "Swordsmachine" }, bosses);
            // No PlayTo follows, so Boss reads the first wave of the new run.
            Host.NewRun();
            Assert.Equal("Swordsmachine", Host.Boss());
        }

        [Fact]
        public void AJackpotSpawnsThePoolOrEveryResolvableBossAndNeverWhenItIsOff()
        {
            Host.Start(withConfigurator: true);
            Host.CertainJackpot();
            Host.EveryWaveABossWave("cerberus", "geryon", "power");
            EndlessGrid grid = Host.NewRun();
            // A jackpot with three bosses in the pool spawns all three, and enemyAmount becomes 3,
            // so the wave waits for each of them.
            Assert.Equal(new[] { "Cerberus", "Geryon", "Power" }, Host.Bosses().Select(boss => boss.BossDisplayName).OrderBy(name => name));
            Assert.Equal(3, grid.enemyAmount);

            // An empty pool makes the jackpot spawn every boss in BossRoster.AllBosses.
            Host.EveryWaveABossWave();
            Host.PlayTo(grid, 2);
            Assert.Equal(BossRoster.AllBosses.Length, Host.Bosses().Count);
            Assert.Equal(BossRoster.AllBosses.Length, grid.enemyAmount);

            Host.Menu.Find<BoolField>("all_bosses_jackpot").value = false;
            Host.PlayTo(grid, 3);
            Assert.Single(Host.Bosses());
            Assert.Equal(1, grid.enemyAmount);
        }

        [Fact]
        public void ABossWaveEndsOnceEveryBossIsGoneWhetherItsDeathCountsOrNot()
        {
            Host.Start(withConfigurator: true);
            Host.CertainJackpot();
            Host.EveryWaveABossWave("cerberus", "minos_prime", "flesh_prison", "gabriel_1");
            EndlessGrid grid = Host.NewRun();
            ActivateNextWave anw = MonoSingleton<ActivateNextWave>.Instance;
            EnemyIdentifier[] bosses = Host.Bosses().Select(boss => boss.GetComponent<EnemyIdentifier>()).ToArray();

            Object.Destroy(bosses[0].GetComponent<Enemy>());
            // Death counts at once through the stub's AddDeadEnemy, and the long wait checks that
            // no second count follows, even with the Enemy component gone.
            bosses[0].Death();
            Host.Wait(7f);
            Assert.Equal(1, anw.deadEnemies);

            bosses[1].dontCountAsKills = true;
            // An uncounted death is still counted, but late: the count is still 1 after
            // Wait(1.25f) and 2 after a further Wait(0.25f).
            bosses[1].Death();
            Host.Wait(1.25f);
            Assert.Equal(1, anw.deadEnemies);
            Host.Wait(0.25f);
            Assert.Equal(2, anw.deadEnemies);

            bosses[2].dontCountAsKills = true;
            bosses[2].GetComponent<Enemy>().isMassDeath = true;
            // An uncounted mass death is counted after a longer delay, which falls between
            // Wait(5.75f) and a total of 6.
            bosses[2].Death();
            Host.Wait(5.75f);
            Assert.Equal(2, anw.deadEnemies);
            Host.Wait(0.25f);
            Assert.Equal(3, anw.deadEnemies);

            // The stub destroys at once, so destroying the fourth boss's object counts it, reaches
            // enemyAmount and starts wave 2 before Destroy returns.
            Object.Destroy(bosses[3].gameObject);
            Assert.Equal(2, grid.currentWave);
        }

        [Fact]
        public void TheHealthBarNamesTheBossAndIsHiddenWhenTurnedOff()
        {
            Host.Start(withConfigurator: true);
            Host.EveryWaveABossWave("cerberus");
            EndlessGrid grid = Host.NewRun();
            BossHealthBar bar = Host.Bosses().Single().GetComponent<BossHealthBar>();
            // The bar shows the roster's display name, not the stub prefab's upper-case CERBERUS.
            Assert.Equal("Cerberus", bar.bossName);
            Assert.True(bar.shown);
            bar.GetComponent<EnemyIdentifier>().dontCountAsKills = true;
            bar.GetComponent<EnemyIdentifier>().Death();
            Host.Wait(0.25f);
            Assert.False(bar.shown);

            // Turning the bar off takes effect on the next boss, whose BossHealthBar is disabled,
            // so shown is false from the start.
            Host.Menu.Find<BoolField>("show_boss_bar").value = false;
            Host.PlayTo(grid, 2);
            bar = Host.Bosses().Single().GetComponent<BossHealthBar>();
            Assert.False(bar.enabled);
            Assert.False(bar.shown);
        }

        [Fact]
        public void BossesTurnRadiantFromTheStartWaveOnlyWhenAllowed()
        {
            Host.Start(withConfigurator: true);
            Host.EveryWaveABossWave("cerberus");
            Host.Menu.Find<BoolField>("allow_radiant").value = true;
            Host.Menu.Find<IntField>("radiant_start_wave").value = 3;
            EndlessGrid grid = Host.NewRun();
            List<bool> radiant = new List<bool>();
            for (int wave = 1; wave <= 4; wave++)
            {
                Host.PlayTo(grid, wave);
                radiant.Add(Host.Bosses().Single().GetComponent<EnemyIdentifier>().healthBuff);
            }

            // With a start wave of 3, waves 1 and 2 give plain bosses and waves 3 and 4 radiant
            // ones; switching radiance off mid-run clears it from wave 5 on.
            Assert.Equal(new[] { false, false, true, true }, radiant);
            Host.Menu.Find<BoolField>("allow_radiant").value = false;
            Host.PlayTo(grid, 5);
            Assert.False(Host.Bosses().Single().GetComponent<EnemyIdentifier>().healthBuff);
        }
    }
}
