/*
 * Checks what loading the plugin in PluginFixture leaves behind: its log lines, the Harmony
 * patches, the orb's network prefab and the settings file read back from the prepared config
 * folder. The missing-bundle test calls SetUpBundle again directly to capture the log when the
 * bundle file is gone.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

namespace BerserkerEnemies.Tests;

[Collection("plugin")]
public class LoadTests(PluginFixture plugin)
{
    [Fact]
    public void LoadPatchesTheGameAndRegistersTheOrb()
    {
        Assert.Contains("BerserkerEnemies loaded!", plugin.LoadLog);
        Assert.Contains("AssetBundle loaded successfully!", plugin.LoadLog);
        MethodBase[] patched =
        {
            AccessTools.Method(typeof(LevelGenerator), nameof(LevelGenerator.GenerateDone)),
            AccessTools.Method(typeof(EnemyParent), nameof(EnemyParent.SpawnRPC)),
            AccessTools.Method(typeof(EnemyParent), "Despawn"),
        };
        // Each of the three game methods must list the plugin's Harmony id among the owners of its
        // patches.
        Assert.All(patched, method => Assert.Contains("TalbeRen.BerserkerEnemies", Harmony.GetPatchInfo(method).Owners));
        Assert.Equal("Enemy Valuable - Berserker(Clone)", NetworkPrefabs.SpawnNetworkPrefab("Enemy Valuable - Berserker", Vector3.zero, Quaternion.identity).name);
    }

    [Fact]
    public void MissingBundleIsLoggedAndLoadingGoesOn()
    {
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(ModBase).Assembly.Location), "berserker_enemies");
        // The bundle is moved back in the finally block because all tests share one process and
        // one plugin load that still need the file.
        File.Move(bundle, bundle + ".away");
        try
        {
            Assert.Contains("AssetBundle not found: " + bundle, PluginFixture.CaptureLog(plugin.Plugin.SetUpBundle));
        }
        finally
        {
            File.Move(bundle + ".away", bundle);
        }
    }

    [Fact]
    public void EditedSettingsAreReadBackAndClamped()
    {
        // The fixture wrote Max Berserkers = 7. It comes back clamped to 3 and is saved as 3,
        // while Chance 55 is kept as written.
        Assert.Equal(3, ModBase.config_MaxBerserkers.Value);
        Assert.Equal(55f, ModBase.config_berserkerSpawnChance.Value);
        Assert.Equal(2000, ModBase.config_BerserkerHealth.Value);
        string file = File.ReadAllText(Path.Combine(Paths.ConfigPath, "TalbeRen.BerserkerEnemies.cfg"));
        Assert.Contains("## Base health of the Berserker.\n# Default value: 2000\nHealth = 2000\n", file);
        Assert.Contains("Max Berserkers = 3\n", file);
        Assert.Contains("[Enemies]", file);
    }

    [Fact]
    public void NestedEnemyModIsDetected()
    {
        Assert.Contains("Mod found: FreddyEnemy.dll", plugin.LoadLog);
        Assert.Contains("FreddyEnemy.dll", ModBase.ListPluginFiles());
        Assert.False(ModBase.config_enableFreddyFazbear.Value);
        // No Baldi mod file was placed in the plugin folder, so this setting is never created.
        Assert.Null(ModBase.config_enableBaldi);
        Assert.Contains("[Freddy Enemy]", File.ReadAllText(Path.Combine(Paths.ConfigPath, "TalbeRen.BerserkerEnemies.cfg")));
    }
}
