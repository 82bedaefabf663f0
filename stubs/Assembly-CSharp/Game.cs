// Stand-in for the host game's code (Assembly-CSharp.dll), which can't be had here. It holds only
// the members that the plug-in and the host's part call: the Cyber Grind wave loop, the enemies,
// the boss health bar, the three places an enemy prefab is found, and the scene of a run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public enum EnemyType
{
    MaliciousFace,
    Swordsmachine,
    Cerberus,
    CancerousRodent,
    VeryCancerousRodent,
    HideousMass,
    V2,
    Gabriel,
    Sisyphus,
    Mandalore,
    V2Second,
    Ferryman,
    Gabriel2,
    Minotaur,
    BigJohnator,
    Providence,
    MirrorReaper,
    Power,
    Geryon,
    FleshPrison,
    MinosPrime,
    FleshPanopticon,
    SisyphusPrime,
    Filth,
    Stray,
    Schism,
}

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        Instance = (T)this;
    }
}

public class ArenaPattern : ScriptableObject
{
    public string heights;
    public string prefabs;
}

public class EndlessEnemy
{
    public EnemyType enemyType;
    public GameObject prefab;
}

public class PrefabDatabase : ScriptableObject
{
    public EndlessEnemy[] meleeEnemies;
    public EndlessEnemy[] projectileEnemies;
    public EndlessEnemy[] uncommonEnemies;
    public EndlessEnemy[] specialEnemies;
}

/// <summary>
/// Runs the waves of a Cyber Grind run.
/// </summary>
public class EndlessGrid : MonoSingleton<EndlessGrid>
{
    public int currentWave;
    public int enemyAmount;
    public ArenaPattern currentPattern;
    private ArenaPattern[] patterns;
    private PrefabDatabase prefabs;
    private ActivateNextWave anw;

    private void Start()
    {
        currentWave = 0;
        NextWave();
    }

    public void NextWave()
    {
        currentWave++;
        anw.deadEnemies = 0;
        LoadPattern(patterns[(currentWave - 1) % patterns.Length]);
        SpawnEnemies();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadPattern(ArenaPattern pattern)
    {
        currentPattern = pattern;
        Console.WriteLine($"Loaded layout {pattern.name}");
    }

    /// <summary>
    /// One of each ordinary enemy.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnEnemies()
    {
        // Spawns one of each melee, projectile and uncommon enemy on every wave and never a
        // special one, so every wave holds the same three enemies; this is unlike the game, where
        // Cyber Grind waves grow in the number and kind of enemies as the wave count rises.
        EndlessEnemy[] ordinary = prefabs.meleeEnemies.Concat(prefabs.projectileEnemies).Concat(prefabs.uncommonEnemies).ToArray();
        foreach (EndlessEnemy enemy in ordinary)
        {
            Instantiate(enemy.prefab, transform.position, Quaternion.identity);
        }

        enemyAmount = ordinary.Length;
    }
}

public class ActivateNextWave : MonoSingleton<ActivateNextWave>
{
    public int deadEnemies;

    public void AddDeadEnemy()
    {
        deadEnemies++;
        EndlessGrid grid = MonoSingleton<EndlessGrid>.Instance;
        if (deadEnemies == grid.enemyAmount)
        {
            grid.NextWave();
        }
    }
}

public class EnemyIdentifier : MonoBehaviour
{
    public EnemyType enemyType;
    public UnityEvent onDeath = new UnityEvent();
    public bool dead;
    public bool dontCountAsKills;

    /// <summary>
    /// Radiant.
    /// </summary>
    public bool healthBuff;

    public void Death()
    {
        dead = true;
        onDeath.Invoke();
        if (!dontCountAsKills)
        {
            MonoSingleton<ActivateNextWave>.Instance.AddDeadEnemy();
        }
    }
}

public class Enemy : MonoBehaviour
{
    public bool isMassDeath;
}

/// <summary>
/// Shows bossName while enabled, until DisappearBar hides it.
/// </summary>
public class BossHealthBar : MonoBehaviour
{
    public string bossName;
    private bool hidden;

    public bool shown => enabled && !hidden;

    public void DisappearBar()
    {
        hidden = true;
    }
}

public class DefaultReferenceManager : MonoSingleton<DefaultReferenceManager>
{
    internal Dictionary<EnemyType, GameObject> enemyPrefabs;

    public GameObject GetEnemyPrefab(EnemyType type) =>
        enemyPrefabs.TryGetValue(type, out GameObject prefab) ? prefab : null;
}

public class CanvasController : MonoSingleton<CanvasController>
{
}

public class SpawnMenu : MonoBehaviour
{
    private SpawnableObjectsDatabase objects;
}

public class SpawnableObjectsDatabase : ScriptableObject
{
    public SpawnableObject[] enemies;
}

public class SpawnableObject : ScriptableObject
{
    public EnemyType enemyType;
    public GameObject gameObject;
}

/// <summary>
/// The scene of a Cyber Grind run. Loading it destroys the last one's objects; the enemy prefabs
/// are assets and stay.
/// </summary>
public static class CyberGrindScene
{
    private static readonly Dictionary<EnemyType, GameObject> Prefabs = new Dictionary<EnemyType, GameObject>();

    public static EndlessGrid Load()
    {
        foreach (GameObject old in Resources.FindObjectsOfTypeAll<GameObject>().Except(Prefabs.Values))
        {
            UnityEngine.Object.Destroy(old);
        }

        foreach (EnemyType type in Enum.GetValues(typeof(EnemyType)))
        {
            if (!Prefabs.ContainsKey(type))
            {
                GameObject prefab = new GameObject(type.ToString());
                prefab.AddComponent<EnemyIdentifier>().enemyType = type;
                prefab.AddComponent<Enemy>();
                if (type < EnemyType.Filth)
                {
                    prefab.AddComponent<BossHealthBar>().bossName = type.ToString().ToUpperInvariant();
                }

                Prefabs[type] = prefab;
            }
        }

        new GameObject("DefaultReferenceManager").AddComponent<DefaultReferenceManager>().enemyPrefabs = Prefabs;

        GameObject gridObject = new GameObject("EndlessGrid");
        ActivateNextWave anw = gridObject.AddComponent<ActivateNextWave>();
        EndlessGrid grid = gridObject.AddComponent<EndlessGrid>();
        PrefabDatabase database = ScriptableObject.CreateInstance<PrefabDatabase>();
        database.meleeEnemies = new[] { Endless(EnemyType.Filth) };
        database.projectileEnemies = new[] { Endless(EnemyType.Stray) };
        database.uncommonEnemies = new[] { Endless(EnemyType.Schism) };
        database.specialEnemies = new[] { Endless(EnemyType.Power) };
        SetPrivate(grid, "prefabs", database);
        SetPrivate(grid, "anw", anw);
        SetPrivate(grid, "patterns", new[] { Pattern("Layout 1"), Pattern("Layout 2"), Pattern("Layout 3") });

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<CanvasController>();
        GameObject spawnMenu = new GameObject("SpawnMenu");
        spawnMenu.transform.parent = canvas.transform;
        SpawnableObjectsDatabase spawnables = ScriptableObject.CreateInstance<SpawnableObjectsDatabase>();
        spawnables.enemies = Prefabs.Select(pair =>
        {
            SpawnableObject spawnable = ScriptableObject.CreateInstance<SpawnableObject>();
            spawnable.enemyType = pair.Key;
            spawnable.gameObject = pair.Value;
            return spawnable;
        }).ToArray();
        SetPrivate(spawnMenu.AddComponent<SpawnMenu>(), "objects", spawnables);
        Addressables.Assets["SpawnableObjectsDatabase"] = spawnables;
        return grid;
    }

    /// <summary>
    /// The enemies spawned in the run that are not dead.
    /// </summary>
    public static EnemyIdentifier[] LivingEnemies() =>
        Resources.FindObjectsOfTypeAll<EnemyIdentifier>().Where(eid => !eid.dead && !Prefabs.ContainsValue(eid.gameObject)).ToArray();

    private static EndlessEnemy Endless(EnemyType type) => new EndlessEnemy { enemyType = type, prefab = Prefabs[type] };

    private static ArenaPattern Pattern(string name)
    {
        ArenaPattern pattern = ScriptableObject.CreateInstance<ArenaPattern>();
        pattern.name = name;
        return pattern;
    }

    private static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
