/*
 * Kills and despawns enemies through World and checks the orb a berserker drops, its value range,
 * where it lands and how long the enemy stays away. The last two tests step frames to check that
 * the aura stops while an enemy's mouth attack is under way and plays again afterwards.
 */
using UnityEngine;
using Xunit;
using static BerserkerEnemies.Tests.World;

namespace BerserkerEnemies.Tests;

[Collection("plugin")]
public class OrbTests
{
    public OrbTests(PluginFixture plugin) => Reset();

    [Fact]
    public void KilledBerserkerDropsTheOrb()
    {
        EnemyParent animal = Level(9, "Animal")[0];
        ValuableObject orb = Assert.Single(Kill(animal));
        Assert.Equal("Enemy Valuable - Berserker(Clone)", orb.name);
        Assert.Equal(animal.Enemy.CenterTransform.position, orb.transform.position);
        Assert.Equal(23913.04f, orb.valuePreset.valueMax, 0.01f);
        Assert.Equal(20478.26f, orb.valuePreset.valueMin, 0.01f);
        // A berserker's despawn timer falls in three times the game's usual range.
        Assert.InRange(animal.DespawnedTimer, 3 * animal.DespawnedTimeMin, 3 * animal.DespawnedTimeMax);
        Assert.False(animal.EnableObject.activeInHierarchy);
    }

    [Fact]
    public void UnstunnableBerserkerOrbIsWorthMoreAndDropsAtItsSpawnPoint()
    {
        ModPatch.canBeStunned = false;
        EnemyParent animal = Level(9, "Animal")[0];
        var spawnPoint = new GameObject("Valuable Spawn");
        spawnPoint.transform.position = new Vector3(5f, 0f, 2f);
        animal.Enemy.CustomValuableSpawnTransform = spawnPoint.transform;
        ValuableObject orb = Assert.Single(Kill(animal));
        // A custom valuable spawn transform, when set, is used instead of the center transform.
        Assert.Equal(spawnPoint.transform.position, orb.transform.position);
        // Making the berserker unstunnable adds 2000 to both the top and the bottom of the value
        // range.
        Assert.Equal(25913.04f, orb.valuePreset.valueMax, 0.01f);
        Assert.Equal(22478.26f, orb.valuePreset.valueMin, 0.01f);
    }

    [Fact]
    public void NormalEnemyTakesTheGamesDespawn()
    {
        EnemyParent chef = Level(8, "Chef")[0];
        Assert.Equal("Enemy Valuable", Assert.Single(Kill(chef)).name);
        // The Chef at level 8 is not a berserker, so it drops the game's ordinary valuable and
        // keeps the normal timer.
        Assert.InRange(chef.DespawnedTimer, chef.DespawnedTimeMin, chef.DespawnedTimeMax);
    }

    [Fact]
    public void BerserkerDespawnedAliveDropsNothing()
    {
        EnemyParent animal = Level(9, "Animal")[0];
        ValuableObject[] before = Object.FindObjectsOfType<ValuableObject>();
        Despawn(animal);
        // Despawning without a kill leaves the set of valuables unchanged.
        Assert.Equal(before, Object.FindObjectsOfType<ValuableObject>());
        Assert.Equal(EnemyState.Despawn, animal.Enemy.CurrentState);
    }

    [Fact]
    public void AuraStopsWhileTheSpewerSpews()
    {
        // The second Spewer is no berserker: its spewing leaves the first one's aura alone.
        var spewers = Level(12, "Spewer", "Spewer");
        EnemyParent spewer = spewers[0];
        spewers[1].Enemy.GetComponent<EnemySlowMouth>().currentState = EnemySlowMouth.State.SpewAttack;
        var mouth = spewer.Enemy.GetComponent<EnemySlowMouth>();
        // A spew attack stops the aura, idle plays it again, and spew impact stops it once more.
        foreach (var (state, playing) in new[] { (EnemySlowMouth.State.SpewAttack, false), (EnemySlowMouth.State.Idle, true), (EnemySlowMouth.State.SpewImpact, false) })
        {
            mouth.currentState = state;
            MonoBehaviour.RunFrame();
            Assert.Equal(playing, Aura(spewer).isPlaying);
        }
    }

    [Fact]
    public void AuraStopsWhileFreddyOpensItsMouth()
    {
        EnemyParent freddy = Level(12, "Freddy Fazbear")[0];
        // This child path reaches Freddy's mouth. Moving it forward on z stops the aura, and
        // returning it to zero restarts it.
        Transform mouth = freddy.Enemy.transform.parent.GetChild(2).GetChild(3).GetChild(0).GetChild(3);
        foreach (var (z, playing) in new[] { (0.5f, false), (0f, true) })
        {
            mouth.localPosition = new Vector3(0f, 0f, z);
            MonoBehaviour.RunFrame();
            Assert.Equal(playing, Aura(freddy).isPlaying);
        }
    }
}
