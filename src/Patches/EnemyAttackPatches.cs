/*
 * Hooks enemy attack and kill methods with Harmony prefixes so that, just before the original
 * method runs, EnemyAttackTracker.Record is given the victim player and the enemy instance.
 * Enemies expose their victim in different ways, so each patch uses one route: a collider run
 * through the game's standard player-collision check, a player index into StartOfRound's player
 * list, a field the enemy already holds, a method argument, or the local player for animation
 * events and stomps that carry no victim. PlayerDeathPatch later reads the recorded attacker back
 * by player id through EnemyAttackTracker.TryGetAttacker, and DayChangedPatch clears the tracker
 * on each new day.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LiveStatsMod.Stats;
using UnityEngine;

namespace LiveStatsMod.Patches
{
    // Attributes each player death to its killer via EnemyAttackTracker.
    internal static class EnemyAttackHelpers
    {
        /// <summary>
        /// Runs the collider through the game's own MeetsStandardPlayerCollisionConditions with
        /// both flags false and passes the result to Record without a null check, so whatever the
        /// game returns for a non-qualifying hit is what gets recorded.
        /// </summary>
        public static void FromCollision(EnemyAI instance, Collider other)
        {
            EnemyAttackTracker.Record(instance.MeetsStandardPlayerCollisionConditions(other, false, false), instance);
        }

        /// <summary>
        /// Turns a player index sent with a kill or kick call into the player script. A missing
        /// StartOfRound, a missing player list or an index outside 0..Length-1 records nothing:
        /// playerId 4 with four slots returns early instead of throwing.
        /// </summary>
        public static void FromPlayerId(EnemyAI instance, int playerId)
        {
            var playersManager = StartOfRound.Instance;
            if (playersManager == null || playersManager.allPlayerScripts == null ||
                playerId < 0 || playerId >= playersManager.allPlayerScripts.Length) return;
            EnemyAttackTracker.Record(playersManager.allPlayerScripts[playerId], instance);
        }

        /// <summary>
        /// Used where the patched method has no victim parameter, so the hit is credited to this
        /// client's own player. If GameNetworkManager is not up yet, Record receives null.
        /// </summary>
        public static void FromLocalPlayer(EnemyAI instance)
        {
            EnemyAttackTracker.Record(GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null, instance);
        }
    }

    [HarmonyPatch(typeof(BaboonBirdAI), "OnCollideWithPlayer")]
    internal static class BaboonBirdAttackPatch
    {
        static void Prefix(BaboonBirdAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(BlobAI), "OnCollideWithPlayer")]
    internal static class BlobAttackPatch
    {
        static void Prefix(BlobAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(BushWolfEnemy), "OnCollideWithPlayer")]
    internal static class BushWolfAttackPatch
    {
        /// <summary>
        /// This prefix takes no collider, so the victim is the wolf's current targetPlayer, read
        /// before the original collision handler runs.
        /// </summary>
        static void Prefix(BushWolfEnemy __instance)
        {
            EnemyAttackTracker.Record(__instance.targetPlayer, __instance);
        }
    }

    [HarmonyPatch(typeof(ButlerBeesEnemyAI), "OnCollideWithPlayer")]
    internal static class ButlerBeesAttackPatch
    {
        static void Prefix(ButlerBeesEnemyAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(ButlerEnemyAI), "OnCollideWithPlayer")]
    internal static class ButlerAttackPatch
    {
        static void Prefix(ButlerEnemyAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(CadaverBloomAI))]
    internal static class CadaverBloomAttackPatch
    {
        /// <summary>
        /// One class carries two patches. BurstForth names its victim as an argument, while plain
        /// collisions go through the shared collider check.
        /// </summary>
        [HarmonyPatch("BurstForth"), HarmonyPrefix]
        static void BurstForthPrefix(CadaverBloomAI __instance, PlayerControllerB player)
        {
            EnemyAttackTracker.Record(player, __instance);
        }

        [HarmonyPatch("OnCollideWithPlayer"), HarmonyPrefix]
        static void CollidePrefix(CadaverBloomAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(CaveDwellerAI), "KillPlayerAnimationClientRpc")]
    internal static class CaveDwellerAttackPatch
    {
        static void Prefix(CaveDwellerAI __instance, int playerObjectId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerObjectId);
        }
    }

    [HarmonyPatch(typeof(CentipedeAI), "DamagePlayerOnIntervals")]
    internal static class CentipedeAttackPatch
    {
        static void Prefix(CentipedeAI __instance)
        {
            // clingingToPlayer is read before the original damage tick runs, so it reflects the
            // state at the start of that tick.
            EnemyAttackTracker.Record(__instance.clingingToPlayer, __instance);
        }
    }

    [HarmonyPatch(typeof(ClaySurgeonAI), "OnCollideWithPlayer")]
    internal static class ClaySurgeonAttackPatch
    {
        static void Prefix(ClaySurgeonAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(CrawlerAI), "OnCollideWithPlayer")]
    internal static class CrawlerAttackPatch
    {
        static void Prefix(CrawlerAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(DressGirlAI), "OnCollideWithPlayer")]
    internal static class DressGirlAttackPatch
    {
        static void Prefix(DressGirlAI __instance)
        {
            // The collider is ignored; the recorded victim is the enemy's hauntingPlayer.
            EnemyAttackTracker.Record(__instance.hauntingPlayer, __instance);
        }
    }

    [HarmonyPatch(typeof(FlowermanAI), "KillPlayerAnimationClientRpc")]
    internal static class FlowermanAttackPatch
    {
        static void Prefix(FlowermanAI __instance, int playerObjectId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerObjectId);
        }
    }

    [HarmonyPatch(typeof(ForestGiantAI))]
    internal static class ForestGiantAttackPatch
    {
        /// <summary>
        /// AnimationEventA carries no player, so the giant is credited against the local player.
        /// The eating path below records the named victim instead.
        /// </summary>
        [HarmonyPatch("AnimationEventA"), HarmonyPrefix]
        static void AnimationEventAPrefix(ForestGiantAI __instance)
        {
            EnemyAttackHelpers.FromLocalPlayer(__instance);
        }

        [HarmonyPatch("BeginEatPlayer"), HarmonyPrefix]
        static void BeginEatPlayerPrefix(ForestGiantAI __instance, PlayerControllerB playerBeingEaten)
        {
            EnemyAttackTracker.Record(playerBeingEaten, __instance);
        }
    }

    [HarmonyPatch(typeof(GiantKiwiAI), "AnimationEventB")]
    internal static class GiantKiwiAttackPatch
    {
        static void Prefix(GiantKiwiAI __instance)
        {
            EnemyAttackHelpers.FromLocalPlayer(__instance);
        }
    }

    [HarmonyPatch(typeof(HoarderBugAI), "OnCollideWithPlayer")]
    internal static class HoarderBugAttackPatch
    {
        static void Prefix(HoarderBugAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(JesterAI), "KillPlayerClientRpc")]
    internal static class JesterAttackPatch
    {
        static void Prefix(JesterAI __instance, int playerId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerId);
        }
    }

    [HarmonyPatch(typeof(LassoManAI), "OnCollideWithPlayer")]
    internal static class LassoManAttackPatch
    {
        static void Prefix(LassoManAI __instance, Collider other)
        {
            // Skips the standard collision check and takes PlayerControllerB straight off the
            // collider's GameObject. GetComponent yields null when the component is absent, and
            // that null is passed to Record.
            EnemyAttackTracker.Record(other.gameObject.GetComponent<PlayerControllerB>(), __instance);
        }
    }

    [HarmonyPatch(typeof(MaskedPlayerEnemy), "KillPlayerAnimationClientRpc")]
    internal static class MaskedAttackPatch
    {
        static void Prefix(MaskedPlayerEnemy __instance, int playerObjectId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerObjectId);
        }
    }

    [HarmonyPatch(typeof(MouthDogAI), "KillPlayerClientRpc")]
    internal static class MouthDogAttackPatch
    {
        static void Prefix(MouthDogAI __instance, int playerId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerId);
        }
    }

    /// <summary>
    /// LegKickPlayer takes a player index, so it uses the same bounds-checked lookup as the kill
    /// RPCs.
    /// </summary>
    [HarmonyPatch(typeof(NutcrackerEnemyAI), "LegKickPlayer")]
    internal static class NutcrackerAttackPatch
    {
        static void Prefix(NutcrackerEnemyAI __instance, int playerId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerId);
        }
    }

    [HarmonyPatch(typeof(PufferAI), "OnCollideWithPlayer")]
    internal static class PufferAttackPatch
    {
        static void Prefix(PufferAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(PumaAI), "OnCollideWithPlayer")]
    internal static class PumaAttackPatch
    {
        static void Prefix(PumaAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(RadMechAI))]
    internal static class RadMechAttackPatch
    {
        /// <summary>
        /// Torching names its victim as an argument, while Stomp does not and falls back to the
        /// local player.
        /// </summary>
        [HarmonyPatch("BeginTorchPlayer"), HarmonyPrefix]
        static void BeginTorchPlayerPrefix(RadMechAI __instance, PlayerControllerB playerBeingTorched)
        {
            EnemyAttackTracker.Record(playerBeingTorched, __instance);
        }

        [HarmonyPatch("Stomp"), HarmonyPrefix]
        static void StompPrefix(RadMechAI __instance)
        {
            EnemyAttackHelpers.FromLocalPlayer(__instance);
        }
    }

    [HarmonyPatch(typeof(RedLocustBees))]
    internal static class RedLocustBeesAttackPatch
    {
        /// <summary>
        /// The local-kill method carries a player id. Collisions go through the collider check as
        /// with other enemies.
        /// </summary>
        [HarmonyPatch("BeeKillPlayerOnLocalClient"), HarmonyPrefix]
        static void BeeKillPrefix(RedLocustBees __instance, int playerId)
        {
            EnemyAttackHelpers.FromPlayerId(__instance, playerId);
        }

        [HarmonyPatch("OnCollideWithPlayer"), HarmonyPrefix]
        static void CollidePrefix(RedLocustBees __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(SandSpiderAI), "OnCollideWithPlayer")]
    internal static class SandSpiderAttackPatch
    {
        static void Prefix(SandSpiderAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }

    [HarmonyPatch(typeof(SandWormAI), "EatPlayer")]
    internal static class SandWormAttackPatch
    {
        /// <summary>
        /// EatPlayer passes the player script directly, so no lookup is needed.
        /// </summary>
        static void Prefix(SandWormAI __instance, PlayerControllerB playerScript)
        {
            EnemyAttackTracker.Record(playerScript, __instance);
        }
    }

    [HarmonyPatch(typeof(SpringManAI), "OnCollideWithPlayer")]
    internal static class SpringManAttackPatch
    {
        static void Prefix(SpringManAI __instance, Collider other)
        {
            EnemyAttackHelpers.FromCollision(__instance, other);
        }
    }
}
