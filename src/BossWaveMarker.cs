/*
 * Component that only carries a boss display name on an object.
 */
using UnityEngine;

namespace CyberGrindBossWaves
{
    internal sealed class BossWaveMarker : MonoBehaviour
    {
        public string BossDisplayName;
    }
}
