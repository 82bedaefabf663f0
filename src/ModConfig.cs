/*
 * Holds every setting as a getter delegate, so callers read current values without knowing which
 * store backs them. Before Initialize, the delegates return built-in defaults and each boss falls
 * back to its DefaultEnabled. Initialize then rebinds all of them, either to BepInEx config
 * entries or to in-game configurator fields, and registers one toggle per boss in roster order.
 * Values are read on every property access, so a changed setting applies at the next read.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace CyberGrindBossWaves
{
    internal static class ModConfig
    {
        /// <summary>
        /// Keyed by BossDefinition.Id. It is filled only by Initialize, with one entry per roster
        /// boss.
        /// </summary>
        private static readonly Dictionary<string, Func<bool>> _bossEnabledGetters = new Dictionary<string, Func<bool>>();
        /// <summary>
        /// Defaults used until Initialize rebinds them. They match the defaults given to both
        /// config stores.
        /// </summary>
        private static Func<bool> _modEnabledGetter = () => true;
        private static Func<bool> _chronologicalOrderGetter = () => false;
        private static Func<int> _waveIntervalGetter = () => 5;
        private static Func<int> _firstBossWaveGetter = () => 5;
        private static Func<bool> _showBossBarGetter = () => true;
        private static Func<bool> _enableAllBossesJackpotGetter = () => true;
        private static Func<bool> _allowRadiantBossesGetter = () => false;
        private static Func<int> _radiantStartWaveGetter = () => 50;

        public static bool ModEnabled => _modEnabledGetter();
        public static bool ChronologicalOrder => _chronologicalOrderGetter();
        /// <summary>
        /// Clamped to at least 1 whatever the store holds. For example, a configured 0 or -3 reads
        /// as 1.
        /// </summary>
        public static int WaveInterval => Math.Max(1, _waveIntervalGetter());
        public static int FirstBossWave => Math.Max(1, _firstBossWaveGetter());
        public static bool ShowBossBar => _showBossBarGetter();
        public static bool EnableAllBossesJackpot => _enableAllBossesJackpotGetter();
        public static bool AllowRadiantBosses => _allowRadiantBossesGetter();
        public static int RadiantStartWave => Math.Max(1, _radiantStartWaveGetter());

        public static bool IsBossEnabled(BossDefinition boss)
        {
            // Without a registered getter, as before Initialize, the boss's own default decides.
            if (!_bossEnabledGetters.TryGetValue(boss.Id, out Func<bool> getter))
            {
                return boss.DefaultEnabled;
            }

            return getter();
        }

        public static void Initialize(ConfigFile bepInExConfig, bool usePluginConfigurator)
        {
            // The two stores are exclusive. Setup rebinds every getter itself, so returning here
            // binds no BepInEx entries.
            if (usePluginConfigurator)
            {
                PluginConfiguratorBridge.Setup();
                return;
            }

            // Section and key name the entry in the BepInEx config file. Renaming them makes it a
            // new setting that starts at its default.
            ConfigEntry<bool> modEnabled = bepInExConfig.Bind(
                "General",
                "Enabled",
                true,
                "Enable Cyber Grind boss waves.");

            // Off by default, which gives random selection with no immediate repeat.
            ConfigEntry<bool> chronologicalOrder = bepInExConfig.Bind(
                "General",
                "ChronologicalOrder",
                false,
                "Spawn bosses in campaign level order (Maurice -> Swordsmachine -> Cerberus -> ...).");

            // Interval and first wave are read through clamped properties, so stored values below
            // 1 still act as 1.
            ConfigEntry<int> waveInterval = bepInExConfig.Bind(
                "General",
                "BossWaveInterval",
                5,
                "Spawn a boss wave every N waves (e.g. 5 = waves 5, 10, 15...).");

            ConfigEntry<int> firstBossWave = bepInExConfig.Bind(
                "General",
                "FirstBossWave",
                5,
                "First wave number that can be a boss wave.");

            ConfigEntry<bool> showBossBar = bepInExConfig.Bind(
                "General",
                "ShowBossHealthBar",
                true,
                "Display a boss health bar during boss waves.");

            // The 0.001% in this description matches the 1e-05 chance used by the jackpot roll.
            ConfigEntry<bool> allBossesJackpot = bepInExConfig.Bind(
                "General",
                "AllBossesJackpot",
                true,
                "0.001% chance on a boss wave to spawn all enabled bosses at once.");

            ConfigEntry<bool> allowRadiant = bepInExConfig.Bind(
                "General",
                "AllowRadiantBosses",
                false,
                "Allow bosses to become Radiant on high waves.");

            ConfigEntry<int> radiantWave = bepInExConfig.Bind(
                "General",
                "RadiantStartWave",
                50,
                "Wave at which bosses can become Radiant (if enabled).");

            // Each lambda reads Value on every call, so any change to the entry is seen on the
            // next read.
            _modEnabledGetter = () => modEnabled.Value;
            _chronologicalOrderGetter = () => chronologicalOrder.Value;
            _waveIntervalGetter = () => waveInterval.Value;
            _firstBossWaveGetter = () => firstBossWave.Value;
            _showBossBarGetter = () => showBossBar.Value;
            _enableAllBossesJackpotGetter = () => allBossesJackpot.Value;
            _allowRadiantBossesGetter = () => allowRadiant.Value;
            _radiantStartWaveGetter = () => radiantWave.Value;

            foreach (BossDefinition boss in BossRoster.AllBosses)
            {
                // Uses section "BossPool" with the boss Id as key, defaulting to DefaultEnabled.
                ConfigEntry<bool> entry = bepInExConfig.Bind(
                    "BossPool",
                    boss.Id,
                    boss.DefaultEnabled,
                    $"Allow {boss.ConfigLabel} in Cyber Grind boss waves.");

                // entry is declared inside the loop, so each closure captures its own boss's
                // entry.
                _bossEnabledGetters[boss.Id] = () => entry.Value;
            }
        }

        /// <summary>
        /// PluginConfig types are referenced only inside Setup, so they are needed only when the
        /// configurator path is chosen.
        /// </summary>
        private static class PluginConfiguratorBridge
        {
            public static void Setup()
            {
                PluginConfig.API.PluginConfigurator configurator = PluginConfig.API.PluginConfigurator.Create(
                    "Cyber Grind Boss Waves",
                    "com.brivinor.ultrakill.cybergrindbosswaves");

                new PluginConfig.API.Decorators.ConfigHeader(
                    configurator.rootPanel,
                    "Cyber Grind Boss Waves",
                    20);

                PluginConfig.API.Fields.BoolField modEnabled = new PluginConfig.API.Fields.BoolField(
                    configurator.rootPanel,
                    "Enable Boss Waves",
                    "mod_enabled",
                    true);

                // Identifier strings such as "chronological_order" tell the fields apart, so each
                // one must stay unique within the panel.
                PluginConfig.API.Fields.BoolField chronologicalOrder = new PluginConfig.API.Fields.BoolField(
                    configurator.rootPanel,
                    "Chronological Order (Campaign Level Order)",
                    "chronological_order",
                    false);

                // Default is 5. Values read through WaveInterval are still clamped to at least 1.
                PluginConfig.API.Fields.IntField waveInterval = new PluginConfig.API.Fields.IntField(
                    configurator.rootPanel,
                    "Boss Wave Interval",
                    "boss_wave_interval",
                    5,
                    1,
                    100,
                    true);

                PluginConfig.API.Fields.IntField firstBossWave = new PluginConfig.API.Fields.IntField(
                    configurator.rootPanel,
                    "First Boss Wave",
                    "first_boss_wave",
                    5,
                    1,
                    100,
                    true);

                PluginConfig.API.Fields.BoolField showBossBar = new PluginConfig.API.Fields.BoolField(
                    configurator.rootPanel,
                    "Show Boss Health Bar",
                    "show_boss_bar",
                    true);

                PluginConfig.API.Fields.BoolField allBossesJackpot = new PluginConfig.API.Fields.BoolField(
                    configurator.rootPanel,
                    "0.001% All-Bosses-At-Once Jackpot",
                    "all_bosses_jackpot",
                    true);

                PluginConfig.API.Fields.BoolField allowRadiant = new PluginConfig.API.Fields.BoolField(
                    configurator.rootPanel,
                    "Allow Radiant Bosses",
                    "allow_radiant",
                    false);

                PluginConfig.API.Fields.IntField radiantWave = new PluginConfig.API.Fields.IntField(
                    configurator.rootPanel,
                    "Radiant Boss Start Wave",
                    "radiant_start_wave",
                    50,
                    1,
                    500,
                    true);

                // Same rebinding as the BepInEx path, reading each field's current value on every
                // access.
                _modEnabledGetter = () => modEnabled.value;
                _chronologicalOrderGetter = () => chronologicalOrder.value;
                _waveIntervalGetter = () => waveInterval.value;
                _firstBossWaveGetter = () => firstBossWave.value;
                _showBossBarGetter = () => showBossBar.value;
                _enableAllBossesJackpotGetter = () => allBossesJackpot.value;
                _allowRadiantBossesGetter = () => allowRadiant.value;
                _radiantStartWaveGetter = () => radiantWave.value;

                // Boss toggles live in a sub-panel, listed in roster order under the header.
                PluginConfig.API.ConfigPanel bossPanel = new PluginConfig.API.ConfigPanel(
                    configurator.rootPanel,
                    "Boss Pool",
                    "boss_pool_panel");

                new PluginConfig.API.Decorators.ConfigHeader(
                    bossPanel,
                    "Enabled Bosses (Chronological Order)",
                    18);

                foreach (BossDefinition boss in BossRoster.AllBosses)
                {
                    // The "boss_" prefix plus the Id identifies each toggle, so roster Ids must
                    // stay unique and stable.
                    PluginConfig.API.Fields.BoolField field = new PluginConfig.API.Fields.BoolField(
                        bossPanel,
                        boss.ConfigLabel,
                        $"boss_{boss.Id}",
                        boss.DefaultEnabled);

                    // field is declared inside the loop, so each getter reads its own toggle.
                    _bossEnabledGetters[boss.Id] = () => field.value;
                }
            }
        }
    }
}
