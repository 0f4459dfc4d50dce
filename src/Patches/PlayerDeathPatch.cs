/*
 * Runs after each client's KillPlayerClientRpc and turns a confirmed death into stats. It marks
 * the player's live entry dead, bumps and persists the crew death count, records a lifetime death
 * with cause, moon and tracked attacker, then refreshes the broadcast.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LiveStatsMod.Stats;

namespace LiveStatsMod.Patches
{
    [HarmonyPatch(typeof(PlayerControllerB), "KillPlayerClientRpc")]
    internal static class PlayerDeathPatch
    {
        static void Postfix(int playerId, int causeOfDeath)
        {
            var playersManager = StartOfRound.Instance;

            if (playersManager == null || playerId < 0 || playerId >= playersManager.allPlayerScripts.Length)
                return;

            PlayerControllerB player = playersManager.allPlayerScripts[playerId];

            // Nothing is counted unless the game already shows the player dead after the original
            // RPC ran.
            if (!player.isPlayerDead) return;

            string cause = ((CauseOfDeath)causeOfDeath).ToString();
            if (cause == "Blast")
                cause = "Landmine";

            var playerStats = LiveStats.Players.GetOrAdd(player.playerClientId,
                _ => new Stats.PlayerStats { Name = player.playerUsername, DeathCount = LiveStats.GetPersistedDeathCount(player.playerUsername) });

            // An entry already marked dead returns here, so a repeated RPC for the same death is
            // not counted twice.
            if (!playerStats.Alive)
                return;

            playerStats.Alive = false;
            playerStats.CauseOfDeath = cause;
            playerStats.DeathCount += 1;

            LiveStats.PersistCrewDeath(player.playerUsername, playerStats.DeathCount, StatsBroadcaster.GetPersistenceSaveFileName());

            string moonName = playersManager.currentLevel != null ? playersManager.currentLevel.PlanetName : null;
            string attacker;
            // The attacker is whatever the enemy patches recorded for this player id. The boolean
            // result is ignored.
            EnemyAttackTracker.TryGetAttacker(playerId, out attacker);
            PlayerLifetimeStats.RecordDeath(player.playerUsername, cause, moonName, attacker);
            StatsBroadcaster.Refresh();
        }
    }
}
