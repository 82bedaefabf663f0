/*
 * Attached to a spawned boss, it keeps the endless-grid wave from stalling when the boss's death
 * is not counted as a kill. Initialize must run before Start so the display name reaches the
 * health bar. Initialize also subscribes to the enemy's death event, which records a counted kill.
 * If the boss dies without one, Update waits a grace period and then adds a single dead enemy to
 * the wave. OnDestroy does the same if the object goes away first, and it also destroys every
 * object registered through AddExtraCleanup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyberGrindBossWaves
{
    internal sealed class BossWaveTracker : MonoBehaviour
    {
        private readonly List<GameObject> _extraCleanupObjects = new List<GameObject>();

        private EndlessGrid _grid;
        private ActivateNextWave _anw;
        private EnemyIdentifier _eid;
        private Enemy _enemy;
        private BossHealthBar _bhb;
        private string _bossDisplayName;
        private int _waveNumber;

        private bool _deadObserved;
        private float _deadTimer;
        private bool _barDismissed;
        private bool _fallbackCounted;
        private bool _countedNormally;

        public void Initialize(EndlessGrid grid, ActivateNextWave anw, string bossDisplayName, int waveNumber)
        {
            _grid = grid;
            _anw = anw;
            _bossDisplayName = bossDisplayName;
            _waveNumber = waveNumber;

            // The identifier and the enemy may sit on a child object, and inactive children are
            // included in the search.
            _eid = GetComponent<EnemyIdentifier>() ?? GetComponentInChildren<EnemyIdentifier>(true);
            _enemy = GetComponent<Enemy>() ?? GetComponentInChildren<Enemy>(true);

            if (_eid != null)
            {
                _eid.onDeath.AddListener(OnEnemyIdentifierDeath);
            }
        }

        public void AddExtraCleanup(GameObject obj)
        {
            if (obj != null)
            {
                _extraCleanupObjects.Add(obj);
            }
        }

        private void OnEnemyIdentifierDeath()
        {
            // Deaths flagged not to count as kills leave _countedNormally false, so the fallback
            // still runs.
            if (!_eid.dontCountAsKills)
            {
                _countedNormally = true;
            }
        }

        private void Start()
        {
            _bhb = GetComponent<BossHealthBar>();
            if (ModConfig.ShowBossBar)
            {
                if (_bhb == null)
                {
                    _bhb = gameObject.AddComponent<BossHealthBar>();
                }

                if (_bhb != null && !string.IsNullOrEmpty(_bossDisplayName))
                {
                    _bhb.bossName = _bossDisplayName;
                }
            }
            else if (_bhb != null)
            {
                _bhb.DisappearBar();
                _bhb.enabled = false;
            }
        }

        private void Update()
        {
            if (_grid == null || _anw == null)
            {
                return;
            }

            // Only acts while the grid is still on this tracker's wave, so a late fallback never
            // counts toward a later wave.
            if (_grid.currentWave != _waveNumber)
            {
                return;
            }

            // Without an identifier, death cannot be observed, so the wave is completed right
            // away.
            if (_eid == null)
            {
                EnsureWaveCompletion();
                return;
            }

            if (_eid.dead)
            {
                if (!_deadObserved)
                {
                    _deadObserved = true;
                    _deadTimer = 0f;
                    DismissBossBar();
                }

                if (!_countedNormally)
                {
                    _deadTimer += Time.deltaTime;
                    // This is the grace period before completion is forced: 6 seconds for a mass
                    // death, 1.5 otherwise. A normal kill that lands during it cancels the
                    // fallback.
                    float waitSeconds = _enemy != null && _enemy.isMassDeath ? 6f : 1.5f;
                    if (_deadTimer >= waitSeconds)
                    {
                        EnsureWaveCompletion();
                    }
                }
            }
        }

        private void OnDisable()
        {
            DismissBossBar();
        }

        private void OnDestroy()
        {
            DismissBossBar();

            foreach (GameObject extra in _extraCleanupObjects)
            {
                if (extra != null)
                {
                    Destroy(extra);
                }
            }

            if (_grid != null && _anw != null && _grid.currentWave == _waveNumber && !_countedNormally)
            {
                EnsureWaveCompletion();
            }
        }

        private void DismissBossBar()
        {
            // Called from death, disable and destroy. The flag makes DisappearBar run at most
            // once, and any exception it throws is ignored.
            if (_barDismissed)
            {
                return;
            }

            _barDismissed = true;
            if (_bhb != null)
            {
                try
                {
                    _bhb.DisappearBar();
                }
                catch (System.Exception)
                {
                }
            }
        }

        private void EnsureWaveCompletion()
        {
            if (_fallbackCounted || _anw == null || _grid == null)
            {
                return;
            }

            if (_grid.currentWave != _waveNumber)
            {
                return;
            }

            // Adds one dead enemy at most once, and only while the count is still short. For
            // example, deadEnemies 3 of enemyAmount 4 becomes 4.
            if (_anw.deadEnemies < _grid.enemyAmount)
            {
                _fallbackCounted = true;
                Plugin.Log.LogInfo($"BossWaveTracker fallback completing wave {_waveNumber} for {_bossDisplayName}.");
                _anw.AddDeadEnemy();
            }
        }
    }
}
