// Stand-ins for the game's enemies that the plug-in patches: each declares the method that its patch
// targets, with an empty body; the host calls it as the enemy's hit.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

/// <summary>
/// Empty here, so the collision harms nobody, unlike the game, where this method damages the player
/// it touches.
/// </summary>
public class BaboonBirdAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class BlobAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class ButlerBeesEnemyAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class ButlerEnemyAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class ClaySurgeonAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class CrawlerAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class HoarderBugAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class LassoManAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class PufferAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class PumaAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class SandSpiderAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class SpringManAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class BushWolfEnemy : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class CadaverBloomAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BurstForth(PlayerControllerB player) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class CaveDwellerAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayerAnimationClientRpc(int playerObjectId) { }
}

public class CentipedeAI : EnemyAI
{
    public PlayerControllerB clingingToPlayer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DamagePlayerOnIntervals() { }
}

public class DressGirlAI : EnemyAI
{
    public PlayerControllerB hauntingPlayer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class FlowermanAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayerAnimationClientRpc(int playerObjectId) { }
}

public class ForestGiantAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AnimationEventA() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginEatPlayer(PlayerControllerB playerBeingEaten) { }
}

public class GiantKiwiAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AnimationEventB() { }
}

public class JesterAI : EnemyAI
{
    /// <summary>
    /// Empty, so the player stays alive, unlike the game, where this call kills that player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayerClientRpc(int playerId) { }
}

public class MaskedPlayerEnemy : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayerAnimationClientRpc(int playerObjectId) { }
}

public class MouthDogAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayerClientRpc(int playerId) { }
}

public class NutcrackerEnemyAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LegKickPlayer(int playerId) { }
}

public class RadMechAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginTorchPlayer(PlayerControllerB playerBeingTorched) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stomp() { }
}

public class RedLocustBees : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeeKillPlayerOnLocalClient(int playerId) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other) { }
}

public class SandWormAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EatPlayer(PlayerControllerB playerScript) { }
}
