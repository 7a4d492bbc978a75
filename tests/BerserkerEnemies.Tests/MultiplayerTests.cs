/*
 * Runs levels with multiplayer on and checks the RPCs the plugin sends as master, and how a
 * joining client applies what it receives. SentRpcs records each outgoing call with its method,
 * target and parameters. MonoBehaviour.RunFrame steps one frame so that deferred work runs.
 */
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using static BerserkerEnemies.Tests.World;
using static Photon.Pun.PhotonNetwork;

namespace BerserkerEnemies.Tests;

[Collection("plugin")]
public class MultiplayerTests
{
    public MultiplayerTests(PluginFixture plugin)
    {
        Reset();
        // This must come after Reset, which turns multiplayer off.
        GameManager.multiplayer = true;
    }

    [Fact]
    public void MasterSendsTheBerserkerAndItsValuesThenSyncsAJoiner()
    {
        ModPatch.enableHealthScaling = true;
        PlayerList = new[] { LocalPlayer, new Player(2, "Player 2"), new Player(3, "Player 3") };
        EnemyParent animal = Level(12, "Hidden", "Animal")[1];
        // Three players at level 12 give 2000 + 3 levels × 3 players × 10 = 2090.
        int health = 2000 + 3 * 3 * 10;
        Assert.Equal(health, Health(animal).health);
        Assert.Equal(new[] { ("StartBerserker", RpcTarget.All), ("GetCanBeStunnedFromMaster", RpcTarget.Others),
                ("GetUnkillableVariableFromMaster", RpcTarget.Others), ("GetOrbValuableFromMaster", RpcTarget.Others) },
            SentRpcs.Select(rpc => (rpc.method, rpc.target)));
        // The second parameter is the berserker's index: 1 for the Animal, which is listed after
        // Hidden.
        Assert.Equal(new object[] { health, 1 }, SentRpcs[0].parameters);

        BerserkerManager.instance.OnPlayerEnteredRoom(new Player(4, "Player 4"));
        MonoBehaviour.RunFrame();
        var sync = Assert.Single(SentRpcs, rpc => rpc.method == "SyncBerserkerToPlayer");
        // The sync carries the joiner's actor number, the health and the index, then canBeStunned
        // true and unkillable false from the defaults.
        Assert.Equal(new object[] { 4, health, 1, true, false }, sync.parameters[..5]);
    }

    [Fact]
    public void JoinerIsSentOnlyThisLevelsIndexes()
    {
        Level(12, "Animal", "Chef");
        Level(13, "Hidden", "Animal");
        SentRpcs.Clear();
        BerserkerManager.instance.OnPlayerEnteredRoom(new Player(2, "Player 2"));
        MonoBehaviour.RunFrame();
        // Only index 1, the Animal of level 13, is sent, not index 0 from the previous level.
        Assert.Equal(new object[] { 1 }, SentRpcs.Where(rpc => rpc.method == "SyncBerserkerToPlayer").Select(rpc => rpc.parameters[2]));
    }

    [Fact]
    public void MasterKillSendsTheDespawnAndSpawnsTheOrb()
    {
        EnemyParent animal = Level(9, "Animal")[0];
        Assert.Equal("Enemy Valuable - Berserker(Clone)", Assert.Single(Kill(animal)).name);
        Assert.Contains(SentRpcs, rpc => rpc.method == "DespawnRPC" && rpc.target == RpcTarget.All);
    }

    [Fact]
    public void JoinerQueuesItsOwnCallsUntilItsLevelIsReady()
    {
        (IsMasterClient, LocalPlayer) = (false, new Player(2, "Player 2"));
        var enemies = Level(12, "Chef", "Animal");
        PhotonView view = LevelGenerator.Instance.GetComponent<PhotonView>();
        // The first call is addressed to actor 3 and is ignored. The second is for this client and
        // gives health 2500, index 1, not stunnable, unkillable, and the orb's two values.
        view.Receive("SyncBerserkerToPlayer", 3, 999, 0, true, false, 1f, 1f);
        view.Receive("SyncBerserkerToPlayer", 2, 2500, 1, false, true, 30000f, 25000f);
        Assert.DoesNotContain(enemies, IsBerserker);

        // Nothing is applied until a frame runs after GenerateDone.
        MonoBehaviour.RunFrame();
        Assert.Equal(new[] { false, true }, enemies.Select(IsBerserker));
        Assert.Equal(2500, Health(enemies[1]).health);
        Assert.False(enemies[1].Enemy.HasStateStunned || Health(enemies[1]).objectHurt);
        Assert.Equal((30000f, 25000f), ModPatch._orbValue);

        // The berserker's despawn is the master's.
        Assert.Empty(Kill(enemies[1]));
        Assert.True(enemies[1].EnableObject.activeInHierarchy);
    }
}
