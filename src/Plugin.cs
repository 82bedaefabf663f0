using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;

namespace CyberGrindBossWaves
{
    /// <summary>
    /// The start: BepInEx loads this class, which reads the settings and the boss arena layout and
    /// hooks the boss waves into the game's waves.
    /// </summary>
    [BepInPlugin(PluginGuid, "Cyber Grind Boss Waves", "1.0.0")]
    [BepInDependency(PluginConfiguratorGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.brivinor.ultrakill.cybergrindbosswaves";
        public const string PluginConfiguratorGuid = "com.eternalUnion.pluginConfigurator";

        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            ModConfig.Initialize(Config, Chainloader.PluginInfos.ContainsKey(PluginConfiguratorGuid));
            BossArenaLoader.Initialize();
            new Harmony(PluginGuid).PatchAll();
            Log.LogInfo("Cyber Grind Boss Waves loaded.");
        }
    }
}
