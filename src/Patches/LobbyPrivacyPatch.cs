/*
 * After the game creates a Steam lobby, tags it with the host's public or private choice so it can
 * be read back from lobby data.
 */
using HarmonyLib;
using LiveStatsMod.Stats;
using Steamworks.Data;

namespace LiveStatsMod.Patches
{
    [HarmonyPatch(typeof(GameNetworkManager), "SteamMatchmaking_OnLobbyCreated")]
    internal static class LobbyPrivacyPatch
    {
        static void Postfix(GameNetworkManager __instance, Lobby lobby)
        {
            // Missing host settings count as private.
            bool isPublic = __instance.lobbyHostSettings != null && __instance.lobbyHostSettings.isLobbyPublic;
            // Stored as lobby metadata under LobbyPrivacy.PublicDataKey with the value "1" or "0".
            lobby.SetData(LobbyPrivacy.PublicDataKey, isPublic ? "1" : "0");
        }
    }
}
