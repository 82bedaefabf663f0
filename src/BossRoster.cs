/*
 * Defines the fixed boss list and chooses which boss a wave gets. A boss joins the pool only if
 * its config toggle is on and a prefab for its enemy type can be found. Prefabs are looked up
 * first through the default reference manager, then in the grid's non-public prefab database, then
 * in a spawnable-objects database cached once per session. Selection either walks the pool in list
 * order or picks at random without repeating the previous index. That progress lives in static
 * fields, which ResetProgression clears.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace CyberGrindBossWaves
{
    /// <summary>
    /// Immutable description of one boss. Id is its config key, and ConfigLabel is the text shown
    /// next to its toggle.
    /// </summary>
    internal sealed class BossDefinition
    {
        public string Id { get; }
        public string LevelTag { get; }
        public string DisplayName { get; }
        public EnemyType EnemyType { get; }
        public float SpawnHeightOffset { get; }
        public bool DefaultEnabled { get; }
        public bool IsFloating { get; }

        /// <summary>
        /// For example, LevelTag "0-2" and DisplayName "Swordsmachine" give "[0-2] Swordsmachine".
        /// </summary>
        public string ConfigLabel => $"[{LevelTag}] {DisplayName}";

        public BossDefinition(
            string id,
            string levelTag,
            string displayName,
            EnemyType enemyType,
            float spawnHeightOffset = 0f,
            bool defaultEnabled = true,
            bool isFloating = false)
        {
            Id = id;
            LevelTag = levelTag;
            DisplayName = displayName;
            EnemyType = enemyType;
            SpawnHeightOffset = spawnHeightOffset;
            DefaultEnabled = defaultEnabled;
            IsFloating = isFloating;
        }
    }

    internal static class BossRoster
    {
        /// <summary>
        /// Order matters, because chronological mode and both config menus follow this array order.
        /// Each Id also becomes a config key, so renaming one starts that boss from its default
        /// again.
        /// </summary>
        public static readonly BossDefinition[] AllBosses =
        {
            new BossDefinition("malicious_face", "0-1", "Malicious Face (Maurice)", EnemyType.MaliciousFace, 5f, true, true),
            new BossDefinition("swordsmachine", "0-2", "Swordsmachine", EnemyType.Swordsmachine, 0f, true, false),
            new BossDefinition("cerberus", "0-5", "Cerberus", EnemyType.Cerberus, 0f, true, false),
            new BossDefinition("cancerous_rodent", "1-2S", "Cancerous Rodent", EnemyType.CancerousRodent, 0f, true, false),
            new BossDefinition("very_cancerous_rodent", "1-2S", "Very Cancerous Rodent", EnemyType.VeryCancerousRodent, 0f, true, false),
            new BossDefinition("hideous_mass", "1-3", "Hideous Mass", EnemyType.HideousMass, 0f, true, false),
            new BossDefinition("v2_1", "1-4", "V2 (1st Encounter)", EnemyType.V2, 0f, true, false),
            new BossDefinition("gabriel_1", "3-2", "Gabriel, Judge of Hell", EnemyType.Gabriel, 7f, true, true),
            new BossDefinition("sisyphus", "4-2", "Sisyphean Insurrectionist", EnemyType.Sisyphus, 0f, true, false),
            new BossDefinition("mandalore", "4-3S", "Mysterious Druid Knight (& Owl)", EnemyType.Mandalore, 8f, true, true),
            new BossDefinition("v2_2", "4-4", "V2 (2nd Encounter)", EnemyType.V2Second, 0f, true, false),
            new BossDefinition("ferryman", "5-2", "Ferryman", EnemyType.Ferryman, 0f, true, false),
            new BossDefinition("gabriel_2", "6-2", "Gabriel, Apostate of Hate", EnemyType.Gabriel2, 7f, true, true),
            new BossDefinition("minotaur", "7-1", "Minotaur", EnemyType.Minotaur, 0f, true, false),
            new BossDefinition("big_johnator", "7-1S", "Big Johnator", EnemyType.BigJohnator, 0f, true, false),
            new BossDefinition("providence", "8-1", "Providence", EnemyType.Providence, 6f, true, true),
            new BossDefinition("mirror_reaper", "8-1", "Mirror Reaper", EnemyType.MirrorReaper, 0f, true, false),
            new BossDefinition("power", "8-3", "Power", EnemyType.Power, 7f, true, true),
            new BossDefinition("geryon", "8-4", "Geryon", EnemyType.Geryon, 10f, true, true),
            new BossDefinition("flesh_prison", "P-1", "Flesh Prison", EnemyType.FleshPrison, 18f, true, true),
            new BossDefinition("minos_prime", "P-1", "Minos Prime", EnemyType.MinosPrime, 0f, true, false),
            new BossDefinition("flesh_panopticon", "P-2", "Flesh Panopticon", EnemyType.FleshPanopticon, 20f, true, true),
            new BossDefinition("sisyphus_prime", "P-2", "Sisyphus Prime", EnemyType.SisyphusPrime, 0f, true, false),
        };

        /// <summary>
        /// Accessor for EndlessGrid's non-public "prefabs" field, so it can be read without
        /// reflection on each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<EndlessGrid, PrefabDatabase> PrefabDbRef =
            AccessTools.FieldRefAccess<EndlessGrid, PrefabDatabase>("prefabs");

        /// <summary>
        /// This is separate from UnityEngine.Random, so the jackpot roll does not consume the
        /// sequence used for boss picks.
        /// </summary>
        private static readonly System.Random JackpotRng = new System.Random();

        private static Dictionary<EnemyType, GameObject> _spawnableCache;
        /// <summary>
        /// Pool index of the last random pick, with -1 meaning none. It is compared by position in
        /// the pool, not by boss.
        /// </summary>
        private static int _lastRandomIndex = -1;
        /// <summary>
        /// Counts chronological picks. It only grows until ResetProgression, and it is reduced
        /// modulo the pool size when used.
        /// </summary>
        private static int _chronologicalIndex = 0;

        public static void ResetProgression()
        {
            _lastRandomIndex = -1;
            _chronologicalIndex = 0;
        }

        public static bool RollAllBossesJackpot()
        {
            if (!ModConfig.EnableAllBossesJackpot)
            {
                return false;
            }

            // Rolled only when the toggle is on. 1e-05 is 0.001%, about one boss wave in 100,000.
            const double chance = 1e-05;
            return JackpotRng.NextDouble() < chance;
        }

        public static List<BossDefinition> GetAvailablePool(EndlessGrid grid)
        {
            List<BossDefinition> pool = new List<BossDefinition>();

            foreach (BossDefinition boss in AllBosses)
            {
                if (!ModConfig.IsBossEnabled(boss))
                {
                    continue;
                }

                // Bosses whose prefab cannot be resolved are skipped, so the pool may be smaller
                // than the enabled set.
                if (ResolveEnemyPrefab(grid, boss.EnemyType) == null)
                {
                    continue;
                }

                pool.Add(boss);
            }

            // If no enabled boss resolves, config is ignored and every resolvable boss is used.
            // The result is empty only when no boss resolves at all.
            if (pool.Count == 0)
            {
                foreach (BossDefinition boss in AllBosses)
                {
                    if (ResolveEnemyPrefab(grid, boss.EnemyType) != null)
                    {
                        pool.Add(boss);
                    }
                }
            }

            return pool;
        }

        public static BossDefinition PickBossForWave(EndlessGrid grid)
        {
            List<BossDefinition> pool = GetAvailablePool(grid);
            if (pool.Count == 0)
            {
                return null;
            }

            if (ModConfig.ChronologicalOrder)
            {
                // Modulo keeps the index valid as the pool grows or shrinks between waves. For
                // example, counter 7 with 5 bosses picks pool[2], and wrapping restarts from the
                // first boss.
                BossDefinition boss = pool[_chronologicalIndex % pool.Count];
                _chronologicalIndex++;
                return boss;
            }

            // With one boss a reroll is impossible, so that boss is returned and recorded as index
            // 0.
            if (pool.Count == 1)
            {
                _lastRandomIndex = 0;
                return pool[0];
            }

            int index = UnityEngine.Random.Range(0, pool.Count);
            if (index == _lastRandomIndex)
            {
                // Range(1, Count) gives 1 to Count-1, so the shifted index always differs from the
                // last one. For example, with Count 4, last 2, rolled 2 and a shift of 3, the
                // result is (2+3)%4 = 1.
                index = (index + UnityEngine.Random.Range(1, pool.Count)) % pool.Count;
            }

            _lastRandomIndex = index;
            return pool[index];
        }

        public static GameObject ResolveEnemyPrefab(EndlessGrid grid, EnemyType type)
        {
            // Sources are tried in a fixed order, and the first non-null prefab wins.
            DefaultReferenceManager drm = MonoSingleton<DefaultReferenceManager>.Instance;
            if (drm != null)
            {
                GameObject byDrm = TryGetFromDefaultReferenceManager(drm, type);
                if (byDrm != null)
                {
                    return byDrm;
                }
            }

            if (grid != null)
            {
                PrefabDatabase pdb = PrefabDbRef(grid);
                if (pdb != null)
                {
                    GameObject byDb = FindInPrefabDatabase(pdb, type);
                    if (byDb != null)
                    {
                        return byDb;
                    }
                }
            }

            EnsureSpawnableCache();
            // The cache is empty if no database was found, in which case this returns null.
            if (_spawnableCache != null && _spawnableCache.TryGetValue(type, out GameObject cached))
            {
                return cached;
            }

            return null;
        }

        private static GameObject TryGetFromDefaultReferenceManager(DefaultReferenceManager drm, EnemyType type)
        {
            // These three types are excluded from this source, so their prefab must come from the
            // prefab database or the spawnable cache.
            if (type == EnemyType.Geryon || type == EnemyType.MirrorReaper || type == EnemyType.Power)
            {
                return null;
            }

            return drm.GetEnemyPrefab(type);
        }

        private static GameObject FindInPrefabDatabase(PrefabDatabase pdb, EnemyType type)
        {
            // Pools are searched in this order, and the first entry with a matching type and a
            // non-null prefab wins. Null arrays and null entries are skipped.
            EndlessEnemy[][] pools =
            {
                pdb.specialEnemies,
                pdb.uncommonEnemies,
                pdb.meleeEnemies,
                pdb.projectileEnemies,
            };

            foreach (EndlessEnemy[] pool in pools)
            {
                if (pool == null)
                {
                    continue;
                }

                foreach (EndlessEnemy ee in pool)
                {
                    if (ee != null && ee.enemyType == type && ee.prefab != null)
                    {
                        return ee.prefab;
                    }
                }
            }

            return null;
        }

        private static void EnsureSpawnableCache()
        {
            if (_spawnableCache != null)
            {
                return;
            }

            // Assigned before the lookups, so an empty dictionary still counts as built and a
            // failed lookup is not repeated this session.
            _spawnableCache = new Dictionary<EnemyType, GameObject>();

            SpawnableObjectsDatabase database = null;

            if (MonoSingleton<CanvasController>.Instance != null)
            {
                SpawnMenu spawnMenu = MonoSingleton<CanvasController>.Instance.GetComponentInChildren<SpawnMenu>(true);
                if (spawnMenu != null)
                {
                    // Reads the spawn menu's non-public "objects" field by reflection. A missing
                    // field leaves database null, and the next source is tried.
                    System.Reflection.FieldInfo objectsField = AccessTools.Field(typeof(SpawnMenu), "objects");
                    database = objectsField?.GetValue(spawnMenu) as SpawnableObjectsDatabase;
                }
            }

            if (database == null)
            {
                SpawnableObjectsDatabase[] loaded = Resources.FindObjectsOfTypeAll<SpawnableObjectsDatabase>();
                if (loaded != null && loaded.Length > 0)
                {
                    // Takes the first loaded instance found.
                    database = loaded[0];
                }
            }

            if (database == null)
            {
                try
                {
                    // WaitForCompletion blocks until the addressable load finishes. Any exception
                    // is logged and leaves database null.
                    database = Addressables.LoadAssetAsync<SpawnableObjectsDatabase>("SpawnableObjectsDatabase").WaitForCompletion();
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"Could not load SpawnableObjectsDatabase via Addressables: {e.Message}");
                }
            }

            if (database == null || database.enemies == null)
            {
                return;
            }

            foreach (SpawnableObject spawnable in database.enemies)
            {
                if (spawnable == null || spawnable.gameObject == null)
                {
                    continue;
                }

                // The first spawnable for each enemy type wins, and later duplicates are ignored.
                if (!_spawnableCache.ContainsKey(spawnable.enemyType))
                {
                    _spawnableCache[spawnable.enemyType] = spawnable.gameObject;
                }
            }
        }
    }
}
