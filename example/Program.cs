// The host's part: loads the plug-in as BepInEx does and, given a number of waves, plays a Cyber
// Grind run on the stand-in game, killing every living enemy of each wave.
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using CyberGrindBossWaves;
using UnityEngine;

if (args.Length == 0)
{
    Console.WriteLine("usage: <config folder> [waves] [--plugin-configurator]");
    return 2;
}

Paths.ConfigPath = args[0];
if (args.Contains("--plugin-configurator"))
{
    Chainloader.PluginInfos[Plugin.PluginConfiguratorGuid] = new PluginInfo();
}

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
int waves = args.Length > 1 && int.TryParse(args[1], out int count) ? count : 0;
if (waves == 0)
{
    return 0;
}

EndlessGrid grid = CyberGrindScene.Load();
while (true)
{
    Engine.Step(0.1f);
    Console.WriteLine($"Wave {grid.currentWave} on {grid.currentPattern.name}:");
    EnemyIdentifier[] enemies = CyberGrindScene.LivingEnemies();
    foreach (EnemyIdentifier enemy in enemies)
    {
        BossHealthBar bar = enemy.GetComponent<BossHealthBar>();
        Console.WriteLine(bar == null
            ? $"  {enemy.enemyType}"
            : $"  {enemy.enemyType}: boss, bar \"{bar.bossName}\" {(bar.shown ? "shown" : "hidden")}, radiant {(enemy.healthBuff ? "yes" : "no")}");
    }

    if (grid.currentWave >= waves)
    {
        return 0;
    }

    int wave = grid.currentWave;
    foreach (EnemyIdentifier enemy in enemies)
    {
        enemy.Death();
    }

    while (grid.currentWave == wave)
    {
        Engine.Step(0.1f);
    }
}
