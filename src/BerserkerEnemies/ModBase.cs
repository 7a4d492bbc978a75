/*
 * Starts the plugin when BepInEx calls Awake: it sets up logging, applies Harmony patches, reads
 * every setting from the BepInEx config file and loads the asset bundle that holds the networked
 * Berserker prefab. ConfigFile binds each entry and copies its value into static fields on
 * ModPatch, which is where the rest of the mod reads them, so values are taken once at startup.
 * Optional sections for other enemy mods are created only when ListPluginFiles finds the matching
 * dll or repobundle somewhere under the plugins folder. Any such find also sets
 * ModPatch.containModded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using REPOLib.Modules;
using UnityEngine;

namespace BerserkerEnemies;

[BepInPlugin(modGUID, modName, modVersion)]
public class ModBase : BaseUnityPlugin
{
    private const string modGUID = "TalbeRen.BerserkerEnemies";
    public const string modName = "Berserker Enemies";
    private const string modVersion = "1.3.4";

    /// <summary>
    /// Uses modGUID as its id, so the patches this instance applies are recorded under the same
    /// identifier as the plugin itself.
    /// </summary>
    private Harmony _harmony = new(modGUID);

    /// <summary>
    /// Public statics filled by ConfigFile; the entries for third-party enemies stay null when
    /// their mod file is not found, because they are only bound inside the detection checks.
    /// </summary>
    public static ConfigEntry<bool> config_EnableBerserker;
    public static ConfigEntry<int> config_StartingLevel;
    public static ConfigEntry<int> config_BerserkerHealth;
    public static ConfigEntry<bool> config_EnableHealthScaling;
    public static ConfigEntry<int> config_HealthScalingFactor;
    public static ConfigEntry<bool> config_BerserkerUnkillable;
    public static ConfigEntry<bool> config_CanBeStunned;
    public static ConfigEntry<int> config_MaxBerserkers;
    public static ConfigEntry<float> config_berserkerSpawnChance;
    public static ConfigEntry<float> config_berserkerSpawnChancePerLevel;
    public static ConfigEntry<bool> config_EnableBerserkerScaling;
    public static ConfigEntry<int> config_BerserkerScalingLevel;
    public static ConfigEntry<int> config_MaxScalingBerserkers;
    public static ConfigEntry<bool> config_ForceSpawnWhenScaling;

    public static ConfigEntry<bool> config_enableAnimal;
    public static ConfigEntry<bool> config_enableApexPredator;
    public static ConfigEntry<bool> config_enableChef;
    public static ConfigEntry<bool> config_enableClown;
    public static ConfigEntry<bool> config_enableBowtie;
    public static ConfigEntry<bool> config_enableMentalist;
    public static ConfigEntry<bool> config_enableHeadman;
    public static ConfigEntry<bool> config_enableHuntsman;
    public static ConfigEntry<bool> config_enableReaper;
    public static ConfigEntry<bool> config_enableRobe;
    public static ConfigEntry<bool> config_enableRugrat;
    public static ConfigEntry<bool> config_enableShadowChild;
    public static ConfigEntry<bool> config_enableSpewer;
    public static ConfigEntry<bool> config_enableTrudge;
    public static ConfigEntry<bool> config_enableUpscream;

    public static ConfigEntry<bool> config_enableDestroyer;
    public static ConfigEntry<bool> config_enableDroid;
    public static ConfigEntry<bool> config_enableGusher;
    public static ConfigEntry<bool> config_enableRoaster;
    public static ConfigEntry<bool> config_enableSoldier;

    public static ConfigEntry<bool> config_enableFreddyFazbear;
    public static ConfigEntry<bool> config_enableBaldi;
    public static ConfigEntry<bool> config_enableZeldaMoon;
    public static ConfigEntry<bool> config_enableReterminator;
    public static ConfigEntry<bool> config_enableRollinGiant;
    public static ConfigEntry<bool> config_enableMCZombie;
    public static ConfigEntry<bool> config_enableDrillerKiller;

    public static ConfigEntry<bool> config_showDebugLogs;

    /// <summary>
    /// Log.Init runs first so the following messages are not dropped. ListPluginFiles reads the
    /// debug-log entry, and it is only called inside ConfigFile after that entry has been bound,
    /// which keeps the required order.
    /// </summary>
    public void Awake()
    {
        Log.Init(Logger);
        Log.Info("BerserkerEnemies loaded!");
        _harmony.PatchAll(typeof(ModBase));
        _harmony.PatchAll(typeof(ModPatch));
        ConfigFile();
        SetUpBundle();
    }

    /// <summary>
    /// Looks for a file named berserker_enemies beside this plugin's own dll, so the bundle must
    /// sit in the same folder as the assembly. On success the bundle is handed to ModPatch and the
    /// Berserker prefab is registered with REPOLib under its object name for network spawning. A
    /// missing or unreadable file is only logged, and this method then leaves ModPatch._assetBundle
    /// unset.
    /// </summary>
    public void SetUpBundle()
    {
        string pluginFolder = Path.GetDirectoryName(typeof(ModBase).Assembly.Location);
        string bundlePath = Path.Combine(pluginFolder, "berserker_enemies");

        if (File.Exists(bundlePath))
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);

            // LoadFromFile returns null rather than throwing when the file cannot be loaded as a
            // bundle, so this check separates that case from a missing file.
            if (bundle != null)
            {
                ModPatch._assetBundle = bundle;

                // This string must match the asset name inside the bundle exactly; the name used
                // for registration comes from the loaded object, not from this literal.
                GameObject netPrefab_Berserker = bundle.LoadAsset<GameObject>("Enemy Valuable - Berserker");
                NetworkPrefabs.RegisterNetworkPrefab(netPrefab_Berserker.name, netPrefab_Berserker);

                Log.Info("AssetBundle loaded successfully!");
            }
            else
            {
                Log.Error("Failed to load AssetBundle from: " + bundlePath);
            }
        }
        else
        {
            Log.Error("AssetBundle not found: " + bundlePath);
        }
    }
    /// <summary>
    /// Bind returns the existing entry from the .cfg if present, or creates it with the given
    /// default, so the first run writes the defaults shown here. Each value is then copied into the
    /// matching ModPatch static. Because the copy happens only once, changing a ConfigEntry later
    /// does not reach ModPatch unless the value is copied again.
    /// </summary>
    public void ConfigFile()
    {
        config_EnableBerserker = Config.Bind(
            "General",
            "Enabled",
            true,
            new ConfigDescription("Enable or disable the Berserker enemy.")
        );
        ModPatch.enableBerserker = config_EnableBerserker.Value;

        config_showDebugLogs = Config.Bind(
            "General",
            "Debug Logs",
            false,
            new ConfigDescription("Enable or disable debug logs.")
        );
        ModPatch.showDebugLogs = config_showDebugLogs.Value;

        config_BerserkerUnkillable = Config.Bind(
            "Berserkers Settings",
            "Unkillable",
            false,
            new ConfigDescription("If enabled, the Berserker cannot be killed.")
        );
        ModPatch.berserkerUnkillable = config_BerserkerUnkillable.Value;

        config_CanBeStunned = Config.Bind(
            "Berserkers Settings",
            "Stunnable",
            true,
            new ConfigDescription("If enabled, the Berserker can be stunned.")
        );
        ModPatch.canBeStunned = config_CanBeStunned.Value;

        // The range bounds come from ModPatch.minHealth and maxHealth, so BepInEx clamps the
        // stored health to them before it is read below.
        config_BerserkerHealth = Config.Bind(
            "Health Settings",
            "Health",
            2000,
            new ConfigDescription("Base health of the Berserker.", new AcceptableValueRange<int>(ModPatch.minHealth, ModPatch.maxHealth))
        );
        // The chained assignment seeds the working health and the unscaled base with the same
        // value, 2000 by default.
        ModPatch.berserkerHealth = ModPatch.baseBerserkerHealth = config_BerserkerHealth.Value;

        config_EnableHealthScaling = Config.Bind(
            "Health Settings",
            "Scaling",
            false,
            new ConfigDescription("Enable health scaling based on level and player count.")
        );
        ModPatch.enableHealthScaling = config_EnableHealthScaling.Value;

        // With the formula in the description, a base of 2000, level 10, 4 players and factor 10
        // would give 2000 + 10×4×10 = 2400. The range keeps the factor between 10 and 100.
        config_HealthScalingFactor = Config.Bind(
            "Health Settings",
            "Scale Factor",
            10,
            new ConfigDescription("Health = base + (level × players × factor).", new AcceptableValueRange<int>(10, 100))
        );
        ModPatch.healthScalingFactor = config_HealthScalingFactor.Value;

        // This 1 to 3 range is separate from the 1 to 10 range of Max Scaled Berserkers further
        // down.
        config_MaxBerserkers = Config.Bind(
            "Spawn Settings",
            "Max Berserkers",
            1,
            new ConfigDescription("Max number of Berserkers at once.", new AcceptableValueRange<int>(1, 3))
        );
        ModPatch.maxBerserkersAllowed = config_MaxBerserkers.Value;

        config_StartingLevel = Config.Bind(
            "Spawn Settings",
            "Starting Level",
            9,
            new ConfigDescription("Min level required for spawn.", new AcceptableValueRange<int>(1, 20))
        );
        ModPatch.startingLevel = config_StartingLevel.Value;

        config_berserkerSpawnChance = Config.Bind(
            "Spawn Settings",
            "Chance",
            10.0f,
            new ConfigDescription("Base spawn chance in percent.", new AcceptableValueRange<float>(0, 100))
        );
        ModPatch.berserkerSpawnChance = config_berserkerSpawnChance.Value;

        // Stored as a float percentage from 0 to 30; by the description it is added per level on
        // top of the base Chance above.
        config_berserkerSpawnChancePerLevel = Config.Bind(
            "Spawn Settings",
            "Extra Chance Per Level",
            5.0f,
            new ConfigDescription("Extra spawn chance per level.", new AcceptableValueRange<float>(0, 30))
        );
        ModPatch.berserkerSpawnChancePerLevel = config_berserkerSpawnChancePerLevel.Value;

        // The key Scaling also exists under Health Settings; entries are identified by section
        // plus key, so the two do not collide.
        config_EnableBerserkerScaling = Config.Bind(
            "Spawn Settings",
            "Scaling",
            false,
            new ConfigDescription("Enable dynamic increase of Berserker limit based on level.")
        );
        ModPatch.enableBerserkerScaling = config_EnableBerserkerScaling.Value;

        config_ForceSpawnWhenScaling = Config.Bind(
            "Spawn Settings",
            "Bypass Spawn Chance",
            false,
            new ConfigDescription("Always spawn a Berserker when scaling is enabled, ignoring spawn chance.")
        );
        ModPatch.forceSpawnWhenScaling = config_ForceSpawnWhenScaling.Value;

        // By the description, a step of 10 allows one extra Berserker per 10 levels, up to the Max
        // Scaled Berserkers value.
        config_BerserkerScalingLevel = Config.Bind(
            "Spawn Settings",
            "Scaling Step",
            10,
            new ConfigDescription("Levels required to allow 1 more Berserker.", new AcceptableValueRange<int>(5, 20))
        );
        ModPatch.berserkerScalingLevel = config_BerserkerScalingLevel.Value;

        config_MaxScalingBerserkers = Config.Bind(
            "Spawn Settings",
            "Max Scaled Berserkers",
            3,
            new ConfigDescription("Maximum number of Berserkers when scaling is enabled.", new AcceptableValueRange<int>(1, 10))
        );
        ModPatch.maxScalingBerserkers = config_MaxScalingBerserkers.Value;

        // Enemies
        config_enableAnimal = Config.Bind("Enemies", "Animal", true);
        // Stock enemy toggles are bound on every run, unlike the third-party ones below, and all
        // default to enabled.
        ModPatch.enableAnimal = config_enableAnimal.Value;

        config_enableApexPredator = Config.Bind("Enemies", "Apex Predator", true);
        ModPatch.enableApexPredator = config_enableApexPredator.Value;

        config_enableBowtie = Config.Bind("Enemies", "Bowtie", true);
        ModPatch.enableBowtie = config_enableBowtie.Value;

        config_enableChef = Config.Bind("Enemies", "Chef", true);
        ModPatch.enableChef = config_enableChef.Value;

        config_enableClown = Config.Bind("Enemies", "Clown", true);
        ModPatch.enableClown = config_enableClown.Value;

        config_enableHeadman = Config.Bind("Enemies", "Headman", true);
        ModPatch.enableHeadman = config_enableHeadman.Value;

        config_enableHuntsman = Config.Bind("Enemies", "Huntsman", true);
        ModPatch.enableHuntsman = config_enableHuntsman.Value;

        config_enableMentalist = Config.Bind("Enemies", "Mentalist", true);
        ModPatch.enableMentalist = config_enableMentalist.Value;

        config_enableReaper = Config.Bind("Enemies", "Reaper", true);
        ModPatch.enableReaper = config_enableReaper.Value;

        config_enableRobe = Config.Bind("Enemies", "Robe", true);
        ModPatch.enableRobe = config_enableRobe.Value;

        config_enableRugrat = Config.Bind("Enemies", "Rugrat", true);
        ModPatch.enableRugrat = config_enableRugrat.Value;

        config_enableShadowChild = Config.Bind("Enemies", "Shadow Child", true);
        ModPatch.enableShadowChild = config_enableShadowChild.Value;

        config_enableSpewer = Config.Bind("Enemies", "Spewer", true);
        ModPatch.enableSpewer = config_enableSpewer.Value;

        config_enableTrudge = Config.Bind("Enemies", "Trudge", true);
        ModPatch.enableTrudge = config_enableTrudge.Value;

        config_enableUpscream = Config.Bind("Enemies", "Upscream", true);
        ModPatch.enableUpscream = config_enableUpscream.Value;

        // Mods detect

        List<string> files = ListPluginFiles();
        // Detection uses the exact, case-sensitive file name found anywhere under the plugins
        // folder. A renamed dll or bundle therefore leaves its section out of the config, and this
        // method does not assign its ModPatch flag. Every match also sets containModded, so that
        // flag ends up true here if at least one listed enemy mod is installed.
        if (files.Contains("WesleysEnemies.dll"))
        {
            ModPatch.containModded = true;
            config_enableDestroyer = Config.Bind("Wesleys Enemies", "Destroyer", true);
            ModPatch.enableDestroyer = config_enableDestroyer.Value;

            config_enableDroid = Config.Bind("Wesleys Enemies", "Droid", true);
            ModPatch.enableDroid = config_enableDroid.Value;

            config_enableGusher = Config.Bind("Wesleys Enemies", "Gusher", true);
            ModPatch.enableGusher = config_enableGusher.Value;

            config_enableRoaster = Config.Bind("Wesleys Enemies", "Roaster", true);
            ModPatch.enableRoaster = config_enableRoaster.Value;

            config_enableSoldier = Config.Bind("Wesleys Enemies", "The Soldier", true);
            ModPatch.enableSoldier = config_enableSoldier.Value;
        }
        if (files.Contains("FreddyEnemy.dll"))
        {
            ModPatch.containModded = true;
            config_enableFreddyFazbear = Config.Bind("Freddy Enemy", "Freddy Fazbear", true);
            ModPatch.enableFreddyFazbear = config_enableFreddyFazbear.Value;
        }
        if (files.Contains("BaldiEnemy.dll"))
        {
            ModPatch.containModded = true;
            config_enableBaldi = Config.Bind("Baldi Enemy", "Baldi", true);
            ModPatch.enableBaldi = config_enableBaldi.Value;
        }
        if (files.Contains("Zelda_Moon_Mod.repobundle"))
        {
            ModPatch.containModded = true;
            config_enableZeldaMoon = Config.Bind("Zelda Moon Mod", "The Moon", true);
            ModPatch.enableMoon = config_enableZeldaMoon.Value;
        }
        if (files.Contains("RETEMINATOR.repobundle"))
        {
            ModPatch.containModded = true;
            config_enableReterminator = Config.Bind("RETERMINATOR", "Robot", true);
            ModPatch.enableRobot = config_enableReterminator.Value;
        }
        if (files.Contains("Rolling_Giant_Enemy.repobundle"))
        {
            ModPatch.containModded = true;
            config_enableRollinGiant = Config.Bind("Rolling Giant Enemy", "Rolling Giant", true);
            ModPatch.enableRollingGiant = config_enableRollinGiant.Value;
        }
        if (files.Contains("MCZombieMod.dll"))
        {
            ModPatch.containModded = true;
            config_enableMCZombie = Config.Bind("Minecraft Zombie Mod", "Zombie", true);
            ModPatch.enableZombie = config_enableMCZombie.Value;
        }
        if (files.Contains("DrillerKiller.dll"))
        {
            ModPatch.containModded = true;
            config_enableDrillerKiller = Config.Bind("Driller Killer", "Driller Killer", true);
            ModPatch.enableDriller = config_enableDrillerKiller.Value;
        }
    }
    /// <summary>
    /// Collects the bare file names of every .dll and .repobundle under BepInEx's plugins path,
    /// including subfolders. Paths are dropped, so copies of one file in different folders produce
    /// duplicate names; a membership test still works with them. When the folder is missing, it
    /// logs an error and returns null.
    /// </summary>
    public static List<string> ListPluginFiles()
    {
        // Reads config_showDebugLogs directly, so this must not run before ConfigFile has bound
        // that entry.
        if (config_showDebugLogs.Value) Log.Info("Checking mods...");
        List<string> fileNames = new List<string>();
        string pluginsPath = Paths.PluginPath;
        if (!Directory.Exists(pluginsPath))
        {
            Log.Error($"Folder {pluginsPath} not found!");
            return null;
        }

        string[] dllFiles = Directory.GetFiles(pluginsPath, "*.dll", SearchOption.AllDirectories);
        string[] bundleFiles = Directory.GetFiles(pluginsPath, "*.repobundle", SearchOption.AllDirectories);
        // Dlls come first, then bundles; the caller only tests membership, so the order has no
        // effect there.
        string[] allFiles = dllFiles.Concat(bundleFiles).ToArray();
        foreach (var file in allFiles)
        {
            string fileName = Path.GetFileName(file);
            if (config_showDebugLogs.Value) Log.Info($"Mod found: {fileName}");
            fileNames.Add(fileName);
        }
        return fileNames;
    }
}
