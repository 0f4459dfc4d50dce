using Steamworks.Data;

namespace LiveStatsMod.Stats
{
    internal static class LobbyPrivacy
    {
        public const string PublicDataKey = "LiveStats_Public";

        // Safe to call before/outside a live lobby - returns false (private) in that case.
        public static bool IsCurrentLobbyPublic()
        {
            if (GameNetworkManager.Instance == null)
            {
                return false;
            }
            Lobby? lobby = GameNetworkManager.Instance.currentLobby;
            // currentLobby is a nullable struct; with no lobby the result is private.
            if (!lobby.HasValue)
            {
                return false;
            }
            // Only the exact string "1" counts as public; a missing key or any other value reads
            // as private.
            return lobby.Value.GetData(PublicDataKey) == "1";
        }
    }
}
