/*
 * Hooks main-menu and pause-menu startup to start the mod's heartbeat and overlay once, and to add
 * and close a LiveStats tab in the pause menu. Tab failures are logged as warnings rather than
 * thrown into the game's menu code.
 */
using HarmonyLib;
using LiveStatsMod.Overlay;
using LiveStatsMod.Stats;

namespace LiveStatsMod.Patches
{
    [HarmonyPatch(typeof(MenuManager), "Start")]
    internal static class MenuManagerStartPatch
    {
        private static bool _spawned;

        static void Postfix(MenuManager __instance)
        {
            // The static flag limits spawning to once per game process even if MenuManager.Start
            // runs again later. The init scene never triggers it.
            if (_spawned || __instance.isInitScene) return;
            _spawned = true;
            Plugin.SpawnHeartbeat();
            Plugin.SpawnOverlay();
        }
    }

    [HarmonyPatch(typeof(QuickMenuManager), "Start")]
    internal static class QuickMenuStatsTabPatch
    {
        static void Postfix(QuickMenuManager __instance)
        {
            try { PauseMenuStatsPanel.Install(__instance); }
            catch (System.Exception e) { Plugin.Log.LogWarning($"Failed to install pause menu LiveStats tab: {e}"); }
        }
    }

    [HarmonyPatch(typeof(QuickMenuManager), "CloseQuickMenuPanels")]
    internal static class QuickMenuCloseStatsTabPatch
    {
        static void Postfix()
        {
            try { PauseMenuStatsPanel.Close(); }
            catch (System.Exception e) { Plugin.Log.LogWarning($"Failed to close pause menu LiveStats tab: {e}"); }
        }
    }
}
