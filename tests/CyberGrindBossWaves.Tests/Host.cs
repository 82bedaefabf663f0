using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using CyberGrindBossWaves;
using HarmonyLib;
using PluginConfig.API;
using PluginConfig.API.Fields;
using UnityEngine;
using Xunit;

// The plug-in's state is static, as in the game: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyberGrindBossWaves.Tests
{
    /// <summary>
    /// Does the host's part: starts the plug-in as BepInEx does and plays the stand-in game.
    /// </summary>
    internal static class Host
    {
        public static readonly StringWriter Log = new StringWriter();

        static Host()
        {
            Console.SetOut(Log);
        }

        /// <summary>
        /// Starts the plug-in on a config folder, a new one unless given. A restart first removes
        /// the last start's patches, which a new game session wouldn't have.
        /// </summary>
        public static string Start(bool withConfigurator = false, string configFolder = null)
        {
            Log.GetStringBuilder().Clear();
            new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
            Paths.ConfigPath = configFolder ?? Directory.CreateTempSubdirectory().FullName;
            Chainloader.PluginInfos.Clear();
            if (withConfigurator)
            {
                Chainloader.PluginInfos[Plugin.PluginConfiguratorGuid] = new PluginInfo();
            }

            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            return Paths.ConfigPath;
        }

        public static string ConfigFile => Path.Combine(Paths.ConfigPath, Plugin.PluginGuid + ".cfg");

        public static ConfigPanel Menu => PluginConfigurator.All[Plugin.PluginGuid].rootPanel;

        /// <summary>
        /// Makes every wave a boss wave, with only the given bosses enabled.
        /// </summary>
        public static void EveryWaveABossWave(params string[] bossIds)
        {
            Menu.Find<IntField>("boss_wave_interval").value = 1;
            Menu.Find<IntField>("first_boss_wave").value = 1;
            foreach (BossDefinition boss in BossRoster.AllBosses)
            {
                Menu.Find<ConfigPanel>("boss_pool_panel").Find<BoolField>("boss_" + boss.Id).value = bossIds.Contains(boss.Id);
            }
        }

        /// <summary>
        /// The boss arena layout as read anew, past the loader's cache.
        /// </summary>
        public static ArenaPattern FreshBossArena()
        {
            typeof(BossArenaLoader).GetField("_cachedPattern", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return BossArenaLoader.GetBossArenaPattern();
        }

        /// <summary>
        /// Loads the run's scene and plays two frames: the grid starts wave 1, then its enemies start.
        /// </summary>
        public static EndlessGrid NewRun()
        {
            EndlessGrid grid = CyberGrindScene.Load();
            Wait(0.5f);
            return grid;
        }

        public static void Wait(float seconds)
        {
            for (float time = 0f; time < seconds; time += 0.25f)
            {
                Engine.Step(0.25f);
            }
        }

        /// <summary>
        /// Kills every living enemy until the run reaches the wave, then plays a frame in which its
        /// enemies start.
        /// </summary>
        public static void PlayTo(EndlessGrid grid, int wave)
        {
            while (grid.currentWave < wave)
            {
                foreach (EnemyIdentifier enemy in CyberGrindScene.LivingEnemies())
                {
                    enemy.Death();
                }

                Wait(0.25f);
            }

            Wait(0.25f);
        }

        public static List<BossWaveMarker> Bosses() =>
            CyberGrindScene.LivingEnemies().Select(enemy => enemy.GetComponent<BossWaveMarker>()).Where(boss => boss != null).ToList();

        public static string Boss() => Bosses().Single().BossDisplayName;

        public static BossDefinition Roster(string id) => BossRoster.AllBosses.Single(boss => boss.Id == id);

        /// <summary>
        /// Makes the jackpot's chance certain, so that only its setting decides, until the next start.
        /// </summary>
        public static void CertainJackpot()
        {
            new Harmony(Plugin.PluginGuid).Patch(
                AccessTools.Method(typeof(BossRoster), nameof(BossRoster.RollAllBossesJackpot)),
                transpiler: new HarmonyMethod(typeof(Host), nameof(ChanceOfOne)));
        }

        private static IEnumerable<CodeInstruction> ChanceOfOne(IEnumerable<CodeInstruction> code) =>
            code.Select(op => op.opcode == OpCodes.Ldc_R8 ? new CodeInstruction(OpCodes.Ldc_R8, 2.0) : op);
    }
}
