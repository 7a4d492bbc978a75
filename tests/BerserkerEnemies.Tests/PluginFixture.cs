using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BerserkerEnemies;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BerserkerEnemies.Tests;

/// <summary>
/// Loads the plugin once, as the loader does, into a game folder that a user has already set up: an edited
/// settings file and another enemy mod in its own subfolder. Harmony's patches are process-wide, so every test
/// shares this one load.
/// </summary>
public sealed class PluginFixture
{
    public readonly string LoadLog;
    public ModBase Plugin { get; private set; }

    public PluginFixture()
    {
        string game = Path.Combine(Path.GetTempPath(), "berserker-tests-" + Guid.NewGuid().ToString("N"));
        Paths.PluginPath = Directory.CreateDirectory(Path.Combine(game, "BepInEx", "plugins")).FullName;
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(game, "BepInEx", "config")).FullName;
        string freddy = Directory.CreateDirectory(Path.Combine(Paths.PluginPath, "Someone-FreddyEnemy")).FullName;
        File.WriteAllText(Path.Combine(freddy, "FreddyEnemy.dll"), "");
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "TalbeRen.BerserkerEnemies.cfg"),
            "[General]\nDebug Logs = true\n\n[Spawn Settings]\nMax Berserkers = 7\nChance = 55\n\n[Freddy Enemy]\nFreddy Fazbear = false\n");

        LoadLog = CaptureLog(() => Plugin = new GameObject("BepInEx_Manager").AddComponent<ModBase>());
    }

    public static string CaptureLog(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}

[CollectionDefinition("plugin")]
public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }

/// <summary>The game's side of a level, played the way the example host plays it.</summary>
internal static class World
{
    /// <summary>The plugin's settings at their defaults, but a certain spawn chance; singleplayer.</summary>
    public static void Reset()
    {
        (ModPatch.enableBerserker, ModPatch.startingLevel, ModPatch.berserkerHealth, ModPatch.baseBerserkerHealth, ModPatch.healthScalingFactor) = (true, 9, 2000, 2000, 10);
        (ModPatch.enableHealthScaling, ModPatch.berserkerUnkillable, ModPatch.canBeStunned) = (false, false, true);
        (ModPatch.maxBerserkersAllowed, ModPatch.berserkerSpawnChance, ModPatch.berserkerSpawnChancePerLevel) = (1, 100f, 0f);
        (ModPatch.enableBerserkerScaling, ModPatch.forceSpawnWhenScaling, ModPatch.enableFreddyFazbear) = (false, false, true);
        GameManager.multiplayer = false;
        PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.LocalPlayer = new Player(1, "Player 1");
        PhotonNetwork.PlayerList = new[] { PhotonNetwork.LocalPlayer };
        PhotonNetwork.SentRpcs.Clear();
    }

    /// <summary>A new level: the enemies laid out and spawned, then GenerateDone. The previous level is put away.</summary>
    public static List<EnemyParent> Level(int level, params string[] names)
    {
        if (LevelGenerator.Instance) LevelGenerator.Instance.gameObject.SetActive(false);
        EnemyDirector.instance.enemiesSpawned.FirstOrDefault()?.transform.parent.gameObject.SetActive(false);
        RunManager.instance.levelsCompleted = level - 1;
        EnemyDirector.instance = new EnemyDirector();
        new GameObject("Level Generator").AddComponent<LevelGenerator>();
        List<EnemyParent> enemies = names.Select(EnemyDirector.instance.SpawnEnemy).ToList();
        enemies.ForEach(enemy => enemy.SpawnRPC());
        LevelGenerator.Instance.GenerateDone();
        return enemies;
    }

    public static bool IsBerserker(EnemyParent enemy) => enemy.GetComponent<BerserkerController>()?.isBerserkerFlag == true;

    public static EnemyHealth Health(EnemyParent enemy) => enemy.Enemy.GetComponent<EnemyHealth>();

    public static ParticleSystem Aura(EnemyParent enemy) =>
        enemy.GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault(p => p.name == "BerserkerAura(Clone)");

    /// <summary>The game despawning an enemy that was not killed (its Despawn is not public).</summary>
    public static void Despawn(EnemyParent enemy) =>
        typeof(EnemyParent).GetMethod("Despawn", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(enemy, null);

    /// <summary>Kills the enemy through the game's hurt and returns the valuables it dropped.</summary>
    public static List<ValuableObject> Kill(EnemyParent enemy)
    {
        ValuableObject[] before = UnityEngine.Object.FindObjectsOfType<ValuableObject>();
        Health(enemy).Hurt(Health(enemy).healthCurrent);
        return UnityEngine.Object.FindObjectsOfType<ValuableObject>().Except(before).ToList();
    }
}
