/*
 * Drives whole levels through the World helpers and checks which enemies the plugin turns into
 * berserkers and how it sets them up. Each test builds a level with Level, which sets the
 * completed count to one below the level number, spawns the named enemies and then calls
 * GenerateDone. Results are read back through IsBerserker, Health and Aura. Reset in the
 * constructor restores World's defaults, so a setting changed by one test never carries into the
 * next.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using Xunit;
using static BerserkerEnemies.Tests.World;

namespace BerserkerEnemies.Tests;

[Collection("plugin")]
public class LevelTests
{
    /// <summary>
    /// xunit builds a new instance for each test, so Reset runs before every one; the unused
    /// fixture parameter only ties the class to the single shared plugin load.
    /// </summary>
    public LevelTests(PluginFixture plugin) => Reset();

    [Fact]
    public void LevelChoosesUpToTheAllowedCount()
    {
        ModPatch.maxBerserkersAllowed = 2;
        // With two allowed and Reset's spawn chance of 100, the first two listed enemies are
        // picked, and the Robe keeps its ordinary 100 health.
        var enemies = Level(12, "Animal", "Chef", "Robe");
        Assert.Equal(new[] { true, true, false }, enemies.Select(IsBerserker));
        Assert.Equal(new[] { 2000, 2000, 100 }, enemies.Select(e => Health(e).health));
    }

    [Fact]
    public void NobodyBelowTheStartingLevelOrOffTheList()
    {
        // Level 8 is one below Reset's starting level of 9. Hidden and the unknown name are not
        // picked on their own, even at level 12.
        Assert.DoesNotContain(Level(8, "Animal", "Chef").Concat(Level(12, "Hidden", "Nobody")), IsBerserker);
    }

    [Fact]
    public void ScalingAllowsMoreAndBypassIgnoresTheChance()
    {
        (ModPatch.berserkerSpawnChance, ModPatch.enableBerserkerScaling, ModPatch.forceSpawnWhenScaling) = (0f, true, true);
        // Level 29 from level 9 in steps of 10: 1 + 2 berserkers, within the 3 allowed by scaling.
        Assert.Equal(3, Level(29, "Animal", "Chef", "Robe", "Clown", "Rugrat").Count(IsBerserker));
        // The next level scales from the setting again, not from the level above: 1 + 1.
        Assert.Equal(2, Level(28, "Animal", "Chef", "Robe").Count(IsBerserker));
    }

    [Fact]
    public void HealthScalesWithLevelAndPlayers()
    {
        ModPatch.enableHealthScaling = true;
        // Extra health is levels past the start times players times factor. Level 12 is 3 past 9
        // with one player and a factor of 10, giving 2030; level 13 gives 2040.
        Assert.Equal(2000 + 3 * 1 * 10, Health(Level(12, "Animal")[0]).healthCurrent);
        Assert.Equal(2000 + 4 * 1 * 10, Health(Level(13, "Animal")[0]).healthCurrent);
    }

    [Fact]
    public void SoldierTakesItsGhostsAlong()
    {
        // Reset allows only one berserker, yet both ghosts become berserkers along with the
        // Soldier, including the ghost listed before it.
        Assert.All(Level(12, "Soldier Ghost", "Soldier", "Soldier Ghost"), enemy => Assert.True(IsBerserker(enemy)));
    }

    [Fact]
    public void BerserkerIsSetUp()
    {
        (ModPatch.canBeStunned, ModPatch.berserkerUnkillable) = (false, true);
        EnemyParent robe = Level(12, "Robe")[0];

        EnemyHealth health = Health(robe);
        Assert.Equal((2000, 2000), (health.health, health.healthCurrent));
        Assert.False(health.impactHurt || health.objectHurt || health.objectHurtStun);
        Assert.False(robe.Enemy.HasStateStunned || robe.Enemy.Rigidbody.grabStun || robe.Enemy.Rigidbody.stunFromFall);
        Assert.Equal(10000000000f, robe.Enemy.Rigidbody.grabForceNeeded.amount);
        Material[] materials = robe.GetComponentsInChildren<Renderer>(true).Single().materials;
        // Every material of the single renderer gets the Hurtable shader with a red fresnel
        // colour.
        Assert.All(materials, m => Assert.Equal(("Hurtable/Hurtable", Color.red), (m.shader.name, m.GetColor("_FresnelColor"))));
        ParticleSystem aura = Aura(robe);
        // The aura is parented under an object that has an Animator. On the Robe it sits one unit
        // up, while the Animal test expects it at the origin.
        Assert.NotNull(aura.transform.parent.GetComponent<Animator>());
        Assert.Equal(new Vector3(0f, 1f, 0f), aura.transform.localPosition);
    }

    [Fact]
    public void StunnableAndKillableByDefault()
    {
        EnemyParent animal = Level(12, "Animal")[0];
        Assert.True(animal.Enemy.HasStateStunned && Health(animal).objectHurt);
        Assert.Equal(Vector3.zero, Aura(animal).transform.localPosition);
    }

    [Fact]
    public void HiddenGetsItsOwnParticlesInsteadOfTheAura()
    {
        EnemyParent hidden = Level(12, "Hidden")[0];
        // Hidden is not chosen by the level itself, so the berserker is started directly, with the
        // enemy's sibling index as the second argument.
        BerserkerManager.instance.StartBerserker(2000, hidden.transform.GetSiblingIndex());

        Transform particles = hidden.transform.GetChild(0);
        EnemyHiddenAnim anim = hidden.GetComponentsInChildren<EnemyHiddenAnim>(true).Single();
        ParticleSystem[] wired = { anim.particleBreath, anim.particleBreathFast, anim.particleBreathConstant, anim.particleFootstepShapeRight, anim.particleFootstepShapeLeft };
        // The five new particle systems are the first five children of the particles object and
        // are wired into the animator's fields in that same order; children five to nine are left
        // inactive.
        Assert.Equal(Enumerable.Range(0, 5).Select(i => particles.GetChild(i).GetComponent<ParticleSystem>()), wired);
        Assert.Equal("Berserker Hidden Breath(Clone)", anim.particleBreath.name);
        Assert.All(Enumerable.Range(5, 5), i => Assert.False(particles.GetChild(i).gameObject.activeInHierarchy));
        Assert.Equal(anim.transform.GetChild(0), anim.particleBreath.GetComponent<ParentConstraint>().GetSource(0).sourceTransform);
        Assert.Null(Aura(hidden));
        Assert.Equal(2000, Health(hidden).health);
    }

    [Fact]
    public void IndexPastTheListIsIgnored()
    {
        EnemyParent chef = Level(8, "Chef")[0];
        // Index 1 is past the end of a one-enemy level that has no berserker, so the call changes
        // nothing.
        BerserkerManager.instance.StartBerserker(2000, 1);
        Assert.False(IsBerserker(chef));
        Assert.Equal(100, Health(chef).health);
    }
}
