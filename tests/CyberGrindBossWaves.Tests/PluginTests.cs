/*
 * Checks the plug-in's start-up and settings: the loaded message, the BepInEx settings file it
 * writes and reads again on the next start, the configurator menu replacing that file, and where
 * the boss arena layout comes from. Passing the folder returned by Host.Start back to it reuses
 * the same settings file.
 */
using System.IO;
using System.Linq;
using PluginConfig.API;
using PluginConfig.API.Fields;
using Xunit;

namespace CyberGrindBossWaves.Tests
{
    public class PluginTests
    {
        [Fact]
        public void StartLogsWritesTheSettingsFileAndReadsTheEmbeddedLayout()
        {
            Host.Start();

            Assert.Contains("Cyber Grind Boss Waves loaded.", Host.Log.ToString());
            string settings = File.ReadAllText(Host.ConfigFile);
            string[] general = { "Enabled", "ChronologicalOrder", "BossWaveInterval", "FirstBossWave", "ShowBossHealthBar", "AllBossesJackpot", "AllowRadiantBosses", "RadiantStartWave" };
            Assert.Contains("[General]", settings);
            Assert.Contains("[BossPool]", settings);
            // Each key is looked for after a newline, so it must begin a line, as the stub
            // ConfigFile writes "key = value"; the pool keys are the roster ids.
            Assert.All(general.Concat(BossRoster.AllBosses.Select(boss => boss.Id)), key => Assert.Contains($"\n{key} = ", settings));
            Assert.Contains("## Spawn a boss wave every N waves", settings);

            ArenaPattern pattern = Host.FreshBossArena();
            Assert.Equal("BOSS_ARENA.cgp", pattern.name);
            // The embedded arena's heights and prefabs each split into exactly 16 rows, so neither
            // ends with a newline.
            Assert.Equal(16, pattern.heights.Split('\n').Length);
            Assert.Equal(16, pattern.prefabs.Split('\n').Length);
        }

        [Fact]
        public void ValuesEditedInTheSettingsFileHoldAfterTheNextStart()
        {
            string folder = Host.Start();
            File.WriteAllText(Host.ConfigFile, File.ReadAllText(Host.ConfigFile)
                .Replace("BossWaveInterval = 5", "BossWaveInterval = 0")
                .Replace("cerberus = True", "cerberus = False"));

            Host.Start(configFolder: folder);

            // The edited interval of 0 is read back as 1, and the disabled boss stays disabled and
            // is written back unchanged.
            Assert.Equal(1, ModConfig.WaveInterval);
            Assert.False(ModConfig.IsBossEnabled(Host.Roster("cerberus")));
            Assert.True(ModConfig.IsBossEnabled(Host.Roster("swordsmachine")));
            Assert.Contains("cerberus = False", File.ReadAllText(Host.ConfigFile));
        }

        [Fact]
        public void WithPluginConfiguratorItsMenuDrivesTheSettingsAndNoEntryIsBound()
        {
            Host.Start(withConfigurator: true);

            // The stub ConfigFile writes its file only on Bind, so a missing file shows that
            // nothing was bound.
            Assert.False(File.Exists(Host.ConfigFile));
            Assert.Equal(5, ModConfig.WaveInterval);
            Host.Menu.Find<IntField>("boss_wave_interval").value = 3;
            Host.Menu.Find<BoolField>("mod_enabled").value = false;
            Host.Menu.Find<ConfigPanel>("boss_pool_panel").Find<BoolField>("boss_cerberus").value = false;
            Assert.Equal(3, ModConfig.WaveInterval);
            Assert.False(ModConfig.ModEnabled);
            Assert.False(ModConfig.IsBossEnabled(Host.Roster("cerberus")));
        }

        [Fact]
        public void AnArenaOverrideReplacesTheLayoutABlankOneFallsBackAndAShortOneGivesNone()
        {
            Host.Start();
            string rows = string.Join("\n", Enumerable.Repeat("1111111111111111", 16));
            Directory.CreateDirectory(Path.GetDirectoryName(BossArenaLoader.CustomArenaFilePath));

            // An override is heights, a blank line, then prefabs: 16 + 1 + 16 = 33 lines. A blank
            // file falls back to the embedded layout, whose first row is zeros, and a file of only
            // 16 lines gives null and a log message.
            File.WriteAllText(BossArenaLoader.CustomArenaFilePath, rows + "\n\n" + rows);
            Assert.Equal(rows, Host.FreshBossArena().heights);

            File.WriteAllText(BossArenaLoader.CustomArenaFilePath, " \n");
            Assert.StartsWith("0000000000000000\n", Host.FreshBossArena().heights);

            File.WriteAllText(BossArenaLoader.CustomArenaFilePath, rows);
            Assert.Null(Host.FreshBossArena());
            Assert.Contains("BossArena.cgp has 16 lines instead of 33.", Host.Log.ToString());
        }
    }
}
