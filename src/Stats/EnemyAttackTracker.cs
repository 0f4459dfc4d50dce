/*
 * Remembers, per player client id, the name of the enemy that last attacked that player and when,
 * so a caller can ask which enemy hit a player within the last 15 seconds.
 */
using System;
using System.Collections.Concurrent;
using GameNetcodeStuff;

namespace LiveStatsMod.Stats
{
    internal static class EnemyAttackTracker
    {
        /// <summary>
        /// Holds one entry per player; each Record overwrites the previous attacker for that id.
        /// </summary>
        private static readonly ConcurrentDictionary<int, (string Enemy, DateTime At)> LastAttacker =
            new ConcurrentDictionary<int, (string Enemy, DateTime At)>();

        // Attacks older than this are ignored.
        private static readonly TimeSpan FreshWindow = TimeSpan.FromSeconds(15);

        public static void Record(PlayerControllerB player, EnemyAI enemy)
        {
            if (player == null || enemy == null || enemy.enemyType == null)
            {
                return;
            }

            // UtcNow keeps the age comparison immune to local clock offset changes.
            LastAttacker[(int)player.playerClientId] = (enemy.enemyType.enemyName, DateTime.UtcNow);
        }

        public static bool TryGetAttacker(int playerClientId, out string enemyName)
        {
            // A hit recorded at time t is returned at t+15 but not at t+16; the stale entry stays
            // in the map and is simply ignored.
            if (LastAttacker.TryGetValue(playerClientId, out var entry)
                && DateTime.UtcNow - entry.At <= FreshWindow)
            {
                enemyName = entry.Enemy;
                return true;
            }
            enemyName = null;
            return false;
        }

        public static void ClearAll()
        {
            LastAttacker.Clear();
        }
    }
}
