/*
 * Serves as the BepInEx entry point. On load it binds three config entries into static fields,
 * applies every Harmony patch in the assembly, runs the PlayerLifetimeStats migration calls, and
 * registers the entries with LethalConfig only when that plugin is installed. The static Spawn
 * methods build the long-lived heartbeat and overlay GameObjects. SpawnHeartbeat passes the
 * HeartbeatSeconds entry to the driver, so it must run after Awake has bound it, or the driver's
 * Update would dereference null.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;
using LiveStatsMod.Stats;
using Steamworks.Data;
using UnityEngine;

namespace LiveStatsMod
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(LethalConfigGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "torvovia.livestats";
        public const string Name = "LiveStats";
        public const string Version = "1.4.5";
        private const string LethalConfigGuid = "ainavt.lc.lethalconfig";

        /// <summary>
        /// Assigned first thing in Awake; the drivers call it as Log?. so a message before that
        /// point is dropped instead of throwing.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<float> HeartbeatSeconds;
        internal static ConfigEntry<bool> OverlayEnabled;
        internal static ConfigEntry<bool> ShowStreamSchedule;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            DontDestroyOnLoad(gameObject);

            // Bind returns the value already in the config file when present and writes the
            // default otherwise.
            HeartbeatSeconds = Config.Bind(
                "Overlay", "HeartbeatSeconds", 1f,
                "How often (seconds) to refresh live stats even without a discrete game event, so timers/quota countdowns stay live.");

            OverlayEnabled = Config.Bind(
                "Overlay", "Enabled", true,
                "Show the in-game HUD overlay (day, moon, weather, quota, average scrap per day, scrap on ship).");

            ShowStreamSchedule = Config.Bind(
                "PauseMenu", "ShowStreamSchedule", false,
                "Show a small \"STREAM SCHEDULE\" box in the pause menu's LiveStats tab. Off by default since the schedule text baked into the mod belongs to its original author - only turn this on if that's you.");

            // The Harmony id is the plugin Guid, and PatchAll applies every patch class in this
            // assembly.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll();

            PlayerLifetimeStats.ResetAllHighestQuotasOnce();
            PlayerLifetimeStats.ResetArchNemesisTallyOnce();
            PlayerLifetimeStats.ResetScrapTotalsOnce();
            PlayerLifetimeStats.RenameBlastToLandmineOnce();
            PlayerLifetimeStats.ResetSoloScrapIsSoloFixOnce();

            // LethalConfig types are only reached through SetupLethalConfig, so without that
            // plugin its assembly is never needed.
            if (Chainloader.PluginInfos.ContainsKey(LethalConfigGuid))
            {
                SetupLethalConfig();
            }

            Log.LogInfo($"{Name} v{Version} loaded.");
        }

        internal static void SpawnHeartbeat()
        {
            var go = new GameObject("LiveStats_Heartbeat");
            var driver = go.AddComponent<HeartbeatDriver>();
            driver.IntervalSeconds = HeartbeatSeconds;
        }

        internal static void SpawnOverlay()
        {
            var go = new GameObject("LiveStats_Overlay");
            go.AddComponent<LiveStatsMod.Overlay.OverlayDriver>();
        }

        /// <summary>
        /// NoInlining keeps this body, which references LethalConfig types, out of Awake so the JIT
        /// only resolves those types when the call actually happens.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetupLethalConfig()
        {
            // The slider spans 0.25 to 5 seconds, and no restart is needed because HeartbeatDriver
            // reads IntervalSeconds.Value on every frame.
            var slider = new FloatSliderOptions { Min = 0.25f, Max = 5f, RequiresRestart = false };
            LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(HeartbeatSeconds, slider));

            LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(OverlayEnabled, false));
            LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(ShowStreamSchedule, true));
        }
    }
}
