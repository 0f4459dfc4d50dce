using BepInEx.Configuration;
using LiveStatsMod.Stats;
using UnityEngine;

namespace LiveStatsMod
{
    // DontDestroyOnLoad makes the GameObject survive scene changes (main menu -> in-game, new
    // round -> reload) instead of getting destroyed on scene unload.
    internal class HeartbeatDriver : MonoBehaviour
    {
        public ConfigEntry<float> IntervalSeconds;

        private float _timer;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            Plugin.Log?.LogWarning("HeartbeatDriver was destroyed - live stats will stop updating until relaunch.");
        }

        private void Update()
        {
            // Unscaled time keeps the refresh running while the game's time scale is slowed or
            // paused to zero.
            _timer += Time.unscaledDeltaTime;
            if (_timer >= IntervalSeconds.Value)
            {
                // Resetting to zero rather than subtracting the interval drops any overshoot, so a
                // long frame never causes back-to-back refreshes.
                _timer = 0f;
                StatsBroadcaster.Refresh();
            }
        }
    }
}
