/*
 * Harmony prefixes on EndlessGrid turn some waves into boss waves. The Start prefix resets the
 * boss order for each new run. On a boss wave, the LoadPattern prefix swaps in the boss arena
 * layout, and the SpawnEnemies prefix spawns bosses in place of the game's own spawning. Both of
 * these read the grid's currentWave through IsBossWave.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CyberGrindBossWaves
{
    /// <summary>
    /// Hooks the boss waves into the grid's waves: a new run restarts the boss order, and a boss
    /// wave loads the boss arena and spawns bosses instead of the ordinary enemies.
    /// </summary>
    [HarmonyPatch(typeof(EndlessGrid))]
    internal static class BossWavePatches
    {
        /// <summary>
        /// Reads EndlessGrid's private "anw" field by name.
        /// </summary>
        private static readonly AccessTools.FieldRef<EndlessGrid, ActivateNextWave> AnwRef =
            AccessTools.FieldRefAccess<EndlessGrid, ActivateNextWave>("anw");

        private static bool IsBossWave(int wave)
        {
            // With a first boss wave of 10 and an interval of 5, wave 5 is too early, 10 and 15
            // qualify, and 12 does not.
            return ModConfig.ModEnabled && wave >= ModConfig.FirstBossWave && wave % ModConfig.WaveInterval == 0;
        }

        [HarmonyPatch("Start")]
        [HarmonyPrefix]
        private static void StartPrefix()
        {
            BossRoster.ResetProgression();
        }

        [HarmonyPatch("LoadPattern")]
        [HarmonyPrefix]
        private static void LoadPatternPrefix(EndlessGrid __instance, ref ArenaPattern pattern)
        {
            // A layout that fails to parse leaves the game's own.
            if (IsBossWave(__instance.currentWave))
            {
                pattern = BossArenaLoader.GetBossArenaPattern() ?? pattern;
            }
        }

        [HarmonyPatch("SpawnEnemies")]
        [HarmonyPrefix]
        private static bool SpawnEnemiesPrefix(EndlessGrid __instance)
        {
            int wave = __instance.currentWave;
            if (!IsBossWave(wave))
            {
                return true;
            }

            // A jackpot roll spawns every boss in the available pool. Otherwise the wave gets a
            // one-item list, whose pick may be null.
            List<BossDefinition> bosses = BossRoster.RollAllBossesJackpot()
                ? BossRoster.GetAvailablePool(__instance)
                : new List<BossDefinition> { BossRoster.PickBossForWave(__instance) };

            Vector3 gridPosition = __instance.transform.position;
            List<string> spawned = new List<string>();
            foreach (BossDefinition boss in bosses)
            {
                // A null pick, or a boss whose prefab can't be resolved, is skipped rather than
                // ending the wave.
                GameObject prefab = boss == null ? null : BossRoster.ResolveEnemyPrefab(__instance, boss.EnemyType);
                if (prefab == null)
                {
                    continue;
                }

                GameObject spawnedBoss = Object.Instantiate(
                    prefab,
                    new Vector3(gridPosition.x, gridPosition.y + boss.SpawnHeightOffset, gridPosition.z),
                    Quaternion.identity);
                spawnedBoss.AddComponent<BossWaveMarker>().BossDisplayName = boss.DisplayName;

                EnemyIdentifier eid = spawnedBoss.GetComponentInChildren<EnemyIdentifier>(true);
                // With a radiant start of 20, bosses on wave 20 and later are buffed, and those on
                // wave 15 are not.
                if (eid != null && ModConfig.AllowRadiantBosses && wave >= ModConfig.RadiantStartWave)
                {
                    eid.healthBuff = true;
                }

                spawnedBoss.AddComponent<BossWaveTracker>().Initialize(__instance, AnwRef(__instance), boss.DisplayName, wave);
                spawned.Add(boss.DisplayName);
            }

            // Where no boss can be spawned, the ordinary wave runs.
            if (spawned.Count == 0)
            {
                return true;
            }

            // Counts only the bosses actually spawned, so skipped ones aren't awaited. Returning
            // false stops the original SpawnEnemies from running.
            __instance.enemyAmount = spawned.Count;
            Plugin.Log.LogInfo($"Boss wave {wave}: {string.Join(", ", spawned.ToArray())}.");
            return false;
        }
    }
}
