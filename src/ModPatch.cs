/*
 * Harmony patches that, from a configured level on, let the host turn randomly chosen spawned
 * enemies into berserkers and, when one is killed, drop a custom orb valuable in place of the
 * game's despawn. GenerateDonePostfix makes the choice on the master or in singleplayer: it rolls
 * each enemy whose name is on the enabled list, flags its BerserkerController and starts it
 * through BerserkerManager, either directly or by Photon RPC along with the master's settings.
 * SpawnRPCPostfix and DespawnPrefix give enemies a BerserkerController, and DespawnPrefix replaces
 * Despawn for flagged enemies and spawns the orb from _assetBundle. The static fields are shared
 * state: the settings, this level's picks and the orb value range that GenerateDonePostfix
 * computes and DespawnPrefix later reads, so a level's generation must run before its berserkers
 * die. The remaining methods are level-based scaling formulas and small Transform and texture
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using HarmonyLib;
using Random = UnityEngine.Random;

/// <summary>
/// All members are static, so settings and per-level picks are shared by every patch and persist
/// across levels until GenerateDonePostfix resets them.
/// </summary>
internal class ModPatch
{
    public static bool enableBerserker = true;
    /// <summary>
    /// Compared with levelsCompleted + 1, the 1-based number of the level being played; with 9,
    /// berserkers can first appear once eight levels are completed.
    /// </summary>
    public static int startingLevel = 9;
    /// <summary>
    /// Health bounds that CalculateOrbValue maps onto the orb value range; with health scaling on,
    /// maxHealth is raised there by the same amount the health grows.
    /// </summary>
    public static int minHealth = 400, maxHealth = 5000;
    /// <summary>
    /// Health passed to StartBerserker; overwritten on each berserker level while health scaling is
    /// on.
    /// </summary>
    public static int berserkerHealth = 2000;
    public static int baseBerserkerHealth = 2000; // the setting; berserkerHealth holds this level's scaled health
    public static bool enableHealthScaling = true;
    /// <summary>
    /// Extra health per player for each level past startingLevel.
    /// </summary>
    public static int healthScalingFactor = 20;
    public static bool berserkerUnkillable = false;
    public static bool canBeStunned = true;
    public static bool enableAnimal = true;
    public static bool enableApexPredator = true;
    public static bool enableBowtie = true;
    public static bool enableChef = true;
    public static bool enableClown = true;
    public static bool enableHeadman = true;
    public static bool enableHidden = true;
    public static bool enableHuntsman = true;
    public static bool enableMentalist = true;
    public static bool enableReaper = true;
    public static bool enableRobe = true;
    public static bool enableRugrat = true;
    public static bool enableShadowChild = true;
    public static bool enableSpewer = true;
    public static bool enableTrudge = true;
    public static bool enableUpscream = true;
    /// <summary>
    /// Gates both the modded names in GetEnemyTypes and the Soldier Ghost step in
    /// GenerateDonePostfix.
    /// </summary>
    public static bool containModded = true;
    public static bool enableGusher  = true;
    public static bool enableRoaster = true;
    public static bool enableDroid = true;
    public static bool enableDestroyer = true;
    public static bool enableSoldier = true;
    public static bool enableFreddyFazbear = true;
    public static bool enableBaldi = true;
    public static bool enableMoon = true;
    public static bool enableRobot = true;
    public static bool enableRollingGiant  = true;
    public static bool enableZombie = true;
    public static bool enableDriller = true;
    /// <summary>
    /// Cap on berserkers per level; with scaling on it is the starting count that
    /// GetScalingBerserkers adds to.
    /// </summary>
    public static int maxBerserkersAllowed = 1;
    /// <summary>
    /// Percentages: the chance at startingLevel plus the increase per later level, clamped to
    /// 0..100 in GenerateDonePostfix.
    /// </summary>
    public static float berserkerSpawnChance = 10f, berserkerSpawnChancePerLevel = 5f;
    public static bool enableBerserkerScaling = false, forceSpawnWhenScaling = false;
    /// <summary>
    /// Levels per extra berserker and the cap on the scaled count; berserkerScalingLevel must not
    /// be zero, since GetScalingBerserkers divides by it as an int and would throw
    /// DivideByZeroException.
    /// </summary>
    public static int berserkerScalingLevel = 10, maxScalingBerserkers = 3;
    /// <summary>
    /// The BerserkerManager on the LevelGenerator; while it is null or destroyed, DespawnPrefix
    /// leaves every despawn to the game.
    /// </summary>
    public static BerserkerManager berserkerScript;
    /// <summary>
    /// Last enemy flagged on this level, or null when none was.
    /// </summary>
    public static EnemyParent _berserkerChosen;
    public static bool showDebugLogs = false;
    /// <summary>
    /// Non-master clients use these, and _orbValue, in place of their own settings.
    /// </summary>
    public static bool _masterUnkillable = false, _masterCanBeStunned = true;
    public static AssetBundle _assetBundle = null;
    public static (float, float) _orbValue = (0f, 0f);
    /// <summary>
    /// (max, min) orb value for this level's berserkers, set by GenerateDonePostfix and read by
    /// DespawnPrefix.
    /// </summary>
    private static (float, float) currentBerserkerValuable = (0f, 0f);
    /// <summary>
    /// Range ends: the top value runs from maxOrbValueSubtract to maximumOrbValue, and the width
    /// below it from minOrbValueSubtract to minimumOrbValue, both driven by health in
    /// CalculateOrbValue.
    /// </summary>
    private static float minimumOrbValue = 8000, minOrbValueSubtract = 1000, maximumOrbValue = 50000, maxOrbValueSubtract = 10000;
    /// <summary>
    /// Sibling indexes of every enemy started as a berserker this level, ghosts included; cleared
    /// on each generated level.
    /// </summary>
    public static List<int> enemyIndexes = new List<int>();
    
    /// <summary>
    /// Runs after the game finishes generating a level. Per-level state is reset on every client,
    /// but only the master or a singleplayer game picks and starts berserkers.
    /// </summary>
    [HarmonyPatch(typeof(LevelGenerator), nameof(LevelGenerator.GenerateDone))]
    [HarmonyPostfix]
    public static void GenerateDonePostfix(LevelGenerator __instance)
    {
        if (SemiFunc.RunIsLevel())
        {
            _berserkerChosen = null;
            enemyIndexes.Clear();
            // Reuses the manager if the LevelGenerator already has one, so repeated levels don't
            // stack copies.
            berserkerScript = LevelGenerator.Instance.gameObject.GetComponent<BerserkerManager>();
            if (berserkerScript == null)
            {
                berserkerScript = LevelGenerator.Instance.gameObject.AddComponent<BerserkerManager>();
            }

            // Used for every RPC below; when it is null, multiplayer enemies are still flagged
            // locally but no client is told to start them.
            PhotonView p = LevelGenerator.Instance.GetComponent<PhotonView>();

            // Example: with startingLevel 9, levelsCompleted must be at least 8.
            if (enableBerserker && RunManager.instance.levelsCompleted + 1 >= startingLevel)
            {
                if (SemiFunc.IsMasterClientOrSingleplayer())
                {
                    // Built once per level from the enable flags; an empty list means no enemy can
                    // qualify.
                    List<string> enemyTypes = GetEnemyTypes();

                    if (enableHealthScaling)
                    {
                        berserkerHealth = CalculateHealthScaling(baseBerserkerHealth);
                    }
                    // The orb range follows the health actually used this level, scaled or not.
                    currentBerserkerValuable = CalculateOrbValue(berserkerHealth);
                    // Example: base 10, 5 per level, startingLevel 9 and level 12 give 10 + 3 × 5
                    // = 25 percent.
                    var spawnChance = Mathf.Clamp(berserkerSpawnChance + (RunManager.instance.levelsCompleted + 1 - startingLevel) * berserkerSpawnChancePerLevel, 0f, 100f);

                    if (showDebugLogs) BerserkerEnemies.Log.Info($"Current level: {RunManager.instance.levelsCompleted + 1} - Base chance: {berserkerSpawnChance}% - Level chance: {spawnChance}%");

                    // countBerserkers counts only enemies picked by the roll.
                    int countBerserkers = 0, berserkersAllowed = maxBerserkersAllowed;
                    if (enableBerserkerScaling)
                    {
                        berserkersAllowed = GetScalingBerserkers();
                        if (showDebugLogs) BerserkerEnemies.Log.Info($"Level {RunManager.instance.levelsCompleted + 1} allows {berserkersAllowed} berserker(s) out of {maxScalingBerserkers} maximum.");
                    }

                    List<EnemyParent> spawnedEnemies = EnemyDirector.instance.enemiesSpawned;
                    // Walks every spawned enemy in the director's order; once the allowed count is
                    // reached the rest are passed over without a roll, so earlier enemies get
                    // their chance first.
                    foreach (EnemyParent enemy in spawnedEnemies)
                    {
                        if (countBerserkers < berserkersAllowed)
                        {
                            // The int overload of Random.Range yields 0..99, so a roll below the
                            // chance passes that percentage of the time and a chance of 0 never does.
                            float roll = Random.Range(0, 100);
                            // Forcing sets the chance to 100 for the rest of the loop, so every
                            // listed enemy passes until the count is reached.
                            if (enableBerserkerScaling && forceSpawnWhenScaling) spawnChance = 100f;
                            if (showDebugLogs)
                            {
                                if (enableBerserkerScaling && forceSpawnWhenScaling) BerserkerEnemies.Log.Info($"Enemy: {enemy.enemyName} - Chance: Ignoring chance of spawn. Bypass by Increment is enabled - Berserker? {roll < spawnChance && enemyTypes.Contains(enemy.enemyName)} - Is in list? {enemyTypes.Contains(enemy.enemyName)}");
                                else BerserkerEnemies.Log.Info($"Enemy: {enemy.enemyName} - Chance {roll}% of {spawnChance}% - Berserker? {roll < spawnChance && enemyTypes.Contains(enemy.enemyName)} - Is in list? {enemyTypes.Contains(enemy.enemyName)}");
                            }
                            
                            // Both the roll and the name list must pass; names are compared
                            // exactly, case included.
                            if (roll < spawnChance && enemyTypes.Contains(enemy.enemyName))
                            {
                                BerserkerEnemies.Log.Info("Berserker Spawned!");
                                _berserkerChosen = enemy;
                                // The sibling index under the enemy's parent is an int, which the
                                // RPC and StartBerserker take in place of the enemy object.
                                enemyIndexes.Add(enemy.transform.GetSiblingIndex());
                                
                                // DespawnPrefix reads this flag on the master to take over the
                                // enemy's despawn; GenerateDonePostfix expects a
                                // BerserkerController on every chosen enemy.
                                _berserkerChosen.GetComponent<BerserkerController>().isBerserkerFlag = true;
                                
                                countBerserkers++;
                                
                                if (SemiFunc.IsMultiplayer())
                                {
                                    if (p != null)
                                    {
                                        // Sent to all, the master included, so the master starts
                                        // the enemy through the same RPC; the settings that follow
                                        // go only to others and are resent for each berserker.
                                        p.RPC("StartBerserker", RpcTarget.All, berserkerHealth, enemy.transform.GetSiblingIndex()); // Berserk all-clients
                                        p.RPC("GetCanBeStunnedFromMaster", RpcTarget.Others, canBeStunned);
                                        p.RPC("GetUnkillableVariableFromMaster", RpcTarget.Others, berserkerUnkillable);
                                        p.RPC("GetOrbValuableFromMaster", RpcTarget.Others, currentBerserkerValuable.Item1, currentBerserkerValuable.Item2);
                                    }
                                    
                                    if (showDebugLogs)
                                    {
                                        if (SemiFunc.IsMasterClient())
                                        {
                                            BerserkerEnemies.Log.Info($"Berserker: {enemy.enemyName} - Health: {berserkerHealth} - Unkillable? {berserkerUnkillable} - Can be stunned? {canBeStunned} - Orb value range: {currentBerserkerValuable.Item2} - {currentBerserkerValuable.Item1}");
                                        }
                                        else
                                        {
                                            BerserkerEnemies.Log.Info($"Berserker: {enemy.enemyName} - Health: {berserkerHealth} - Unkillable? {_masterUnkillable} - Can be stunned? {_masterCanBeStunned} - Orb value range: {_orbValue.Item2} - {_orbValue.Item1}");
                                        }
                                    }
                                }
                                else
                                {
                                    // Singleplayer calls the manager directly with the arguments
                                    // the RPC would carry.
                                    berserkerScript.StartBerserker(berserkerHealth, enemy.transform.GetSiblingIndex());
                                    if (showDebugLogs) BerserkerEnemies.Log.Info($"Berserker: {enemy.enemyName} - Health: {berserkerHealth} - Unkillable? {berserkerUnkillable} - Can be stunned? {canBeStunned} - Orb value range: {currentBerserkerValuable.Item2} - {currentBerserkerValuable.Item1}");
                                }

                                // A berserker modded Soldier also turns its Soldier Ghosts into berserkers.
                                if (containModded && _berserkerChosen.enemyName == "Soldier")
                                {
                                    // Ghosts are flagged and started with the same health, and
                                    // they do not count toward the allowed berserkers.
                                    // _berserkerChosen ends up pointing at the last ghost.
                                    var ghostSpawned = EnemyDirector.instance.enemiesSpawned.Where(ghost => ghost.enemyName == "Soldier Ghost").ToList();

                                    foreach (EnemyParent soldierGhost in ghostSpawned)
                                    {
                                        _berserkerChosen = soldierGhost;
                                        enemyIndexes.Add(soldierGhost.transform.GetSiblingIndex());
                                        _berserkerChosen.GetComponent<BerserkerController>().isBerserkerFlag = true;

                                        if (SemiFunc.IsMultiplayer())
                                        {
                                            if (p != null)
                                            {
                                                p.RPC("StartBerserker", RpcTarget.All, berserkerHealth, soldierGhost.transform.GetSiblingIndex()); // Berserk all-clients
                                                p.RPC("GetCanBeStunnedFromMaster", RpcTarget.Others, canBeStunned);
                                                p.RPC("GetUnkillableVariableFromMaster", RpcTarget.Others, berserkerUnkillable);
                                                p.RPC("GetOrbValuableFromMaster", RpcTarget.Others, currentBerserkerValuable.Item1, currentBerserkerValuable.Item2);
                                            }
                                        }
                                        else
                                        {
                                            berserkerScript.StartBerserker(berserkerHealth, soldierGhost.transform.GetSiblingIndex());
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (_berserkerChosen == null) BerserkerEnemies.Log.Info("Berserker not spawned!");
                }
            }
        }
    }

    /// <summary>
    /// After an enemy spawns, adds a BerserkerController if it has none, so the flag set in
    /// GenerateDonePostfix has a component to live on.
    /// </summary>
    [HarmonyPatch(typeof(EnemyParent), nameof(EnemyParent.SpawnRPC))]
    [HarmonyPostfix]
    private static void SpawnRPCPostfix(EnemyParent __instance)
    {
        if (__instance.gameObject.GetComponent<BerserkerController>() == null)
        {
            __instance.gameObject.AddComponent<BerserkerController>();
            if (showDebugLogs) BerserkerEnemies.Log.Info($"BerserkerController added to enemy {__instance.enemyName}!");
        }
    }

    /// <summary>
    /// Prefix on the game's private Despawn: returning false skips the original, true lets it run.
    /// Flagged berserkers get a replacement despawn; other enemies, or all enemies when
    /// enableBerserker is off, go through unchanged.
    /// </summary>
    [HarmonyPatch(typeof(EnemyParent), "Despawn")]
    [HarmonyPrefix]
    public static bool DespawnPrefix(EnemyParent __instance)
    {
        if (enableBerserker)
        {
            var berserkerController = __instance.GetComponent<BerserkerController>();
            // Adds the controller if the spawn patch hasn't, so the lookup below always has one.
            if (berserkerController == null)
            {
                berserkerController = __instance.gameObject.AddComponent<BerserkerController>();
                if (showDebugLogs) BerserkerEnemies.Log.Info($"BerserkerController added to enemy {__instance.enemyName}!");
            }

            if (berserkerScript)
            {
                if (berserkerController != null)
                {
                    if (berserkerController.isBerserkerFlag)
                    {
                        // In multiplayer only the master runs the replacement; other clients skip
                        // the original too and rely on the master's DespawnRPC sent to all.
                        if (GameManager.Multiplayer() && !PhotonNetwork.IsMasterClient) return false;

                        // Enemy, despawnedTimeMultiplier, HasRigidbody, grabbed and the other
                        // fields below are private game fields, read and written through
                        // reflection.
                        FieldInfo _currentField = AccessTools.Field(typeof(EnemyParent), "Enemy");
                        Enemy CurrentEnemy = (Enemy)_currentField.GetValue(__instance);
                        if (CurrentEnemy != null)
                        {
                            FieldInfo _despTimeMultiplier = AccessTools.Field(typeof(EnemyDirector), "despawnedTimeMultiplier");

                            CurrentEnemy.CurrentState = EnemyState.Despawn;
                            // The delay is a random value between the enemy's min and max times,
                            // scaled by the director's multiplier and floored at 1. Example: a
                            // roll of 200 with multiplier 0.5 gives 100.
                            __instance.DespawnedTimer = Random.Range(__instance.DespawnedTimeMin, __instance.DespawnedTimeMax) *
                                                        (float)_despTimeMultiplier.GetValue(EnemyDirector.instance);
                            __instance.DespawnedTimer = Mathf.Max(__instance.DespawnedTimer, 1f);

                            FieldInfo _hasRigidbodyField = AccessTools.Field(typeof(Enemy), "HasRigidbody");
                            // Clears the grab state, then releases, so no player keeps holding the
                            // despawned body.
                            if ((bool)_hasRigidbodyField.GetValue(CurrentEnemy))
                            {
                                FieldInfo _rigidbodyField = AccessTools.Field(typeof(Enemy), "Rigidbody");
                                EnemyRigidbody rb = (EnemyRigidbody)_rigidbodyField.GetValue(CurrentEnemy);

                                FieldInfo _grabbedField = AccessTools.Field(typeof(EnemyRigidbody), "grabbed");
                                FieldInfo _grabTimeField = AccessTools.Field(typeof(EnemyRigidbody), "grabStrengthTimer");

                                _grabbedField.SetValue(rb, false);
                                _grabTimeField.SetValue(rb, 0f);
                                rb.GrabRelease();
                            }

                            // Multiplayer broadcasts DespawnRPC so every client despawns the
                            // enemy; singleplayer invokes the private method by reflection, and
                            // nothing happens if it isn't found.
                            if (GameManager.Multiplayer())
                            {
                                __instance.GetComponent<PhotonView>().RPC("DespawnRPC", RpcTarget.All);
                            }
                            else
                            {
                                MethodInfo dynMethod = typeof(EnemyParent).GetMethod("DespawnRPC", BindingFlags.NonPublic | BindingFlags.Instance);
                                dynMethod?.Invoke(__instance, new object[]{});
                            }

                            var enemyHasHealthField = AccessTools.Field(typeof(Enemy), "HasHealth");
                            var enemyHealth = CurrentEnemy.GetComponent<EnemyHealth>();
                            var enemyCurrentHealthField = AccessTools.Field(typeof(EnemyHealth), "healthCurrent");
                            // The orb drops only for a kill: the enemy has health and it is at or
                            // below zero. A despawn for any other reason reaches the return false
                            // below with no drop.
                            if ((bool)enemyHasHealthField.GetValue(CurrentEnemy) && (int)enemyCurrentHealthField.GetValue(enemyHealth) <= 0)
                            {
                                // _assetBundle must be loaded before a berserker can die, and
                                // multiplayer needs the prefab registered with REPOLib under this
                                // same name.
                                GameObject valuableObject = _assetBundle.LoadAsset<GameObject>("Enemy Valuable - Berserker");

                                Transform enemyTransform = CurrentEnemy.CustomValuableSpawnTransform;
                                // Falls back to the enemy's center when it has no custom spawn
                                // point.
                                if (!enemyTransform) enemyTransform = CurrentEnemy.CenterTransform;

                                if (!SemiFunc.IsMultiplayer()) // Check if is not multiplayer
                                    valuableObject = UnityEngine.Object.Instantiate(valuableObject, enemyTransform.position, Quaternion.identity);
                                else
                                    valuableObject = NetworkPrefabs.SpawnNetworkPrefab(
                                        "Enemy Valuable - Berserker",
                                        enemyTransform.position,
                                        Quaternion.identity
                                    );

                                var localOrbValue = currentBerserkerValuable;
                                // In multiplayer a client that is not the master takes _orbValue
                                // instead of its locally computed range.
                                if (SemiFunc.IsMultiplayer() && SemiFunc.IsNotMasterClient()) localOrbValue = _orbValue;

                                // The preset takes the pair as (max, min). Example: health 2240, 4
                                // players, level 12, factor 20: the top health becomes 5240, t =
                                // 1840 / 4840 ≈ 0.38, giving about (25207, 21545).
                                var newPreset = _assetBundle.LoadAsset<Value>("Value - Berserker");
                                newPreset.valueMax = localOrbValue.Item1;
                                newPreset.valueMin = localOrbValue.Item2;
                                // Reads the local canBeStunned, not the master's copy; the bonus
                                // shifts both ends, so (25207, 21545) becomes (27207, 23545).
                                if (!canBeStunned)
                                {
                                    newPreset.valueMax += 2000f;
                                    newPreset.valueMin += 2000f;
                                    if (showDebugLogs) BerserkerEnemies.Log.Info("Added bonus orb value for non-stunnable Berserker!");
                                }

                                valuableObject.GetComponent<ValuableObject>().valuePreset = newPreset;
                                
                                // Tripled after a kill; the earlier example of 100 becomes 300.
                                __instance.DespawnedTimer *= 3f;

                                return false;
                            }

                            // A despawn without a kill still skips the original.
                            return false;
                        }
                        else
                        {
                            BerserkerEnemies.Log.Warn("CurrentEnemy is null! Dropping default valuable!");
                            // Without the Enemy the replacement can't run, so the original Despawn
                            // handles it.
                            return true;
                        }
                    }
                    else
                    {
                        if (showDebugLogs) BerserkerEnemies.Log.Info($"Enemy {__instance.enemyName} is not Berserker!");
                        return true;
                    }
                }
                else
                {
                    BerserkerEnemies.Log.Warn($"BerserkerController not found in enemy {__instance.enemyName}!");
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Adds healthScalingFactor per player for each level past startingLevel. Example: base 2000,
    /// level 12, startingLevel 9, 4 players, factor 20 gives 2000 + 3 × 80 = 2240. At startingLevel
    /// the base comes back unchanged; a level before it would lower it.
    /// </summary>
    public static int CalculateHealthScaling(int _berserkerHealth)
    {
        return _berserkerHealth + (RunManager.instance.levelsCompleted + 1 - startingLevel) *
               (SemiFunc.PlayerGetAll().Count * healthScalingFactor);
    }

    /// <summary>
    /// Returns (max, min). InverseLerp places the health between minHealth and the top health and
    /// clamps t to 0..1, so with the default constants health at or below minHealth gives (10000,
    /// 9000) and at or above the top gives (50000, 42000).
    /// </summary>
    public static (float, float) CalculateOrbValue(int _berserkerHealth)
    {
        var newMaxHealth = maxHealth;
        // Raises the top of the range by the same amount CalculateHealthScaling adds to the
        // health.
        if (enableHealthScaling) newMaxHealth += (RunManager.instance.levelsCompleted + 1 - startingLevel) * (SemiFunc.PlayerGetAll().Count * healthScalingFactor);

        float t = Mathf.InverseLerp(minHealth, newMaxHealth, _berserkerHealth);
        
        float maxRange = Mathf.Lerp(maxOrbValueSubtract, maximumOrbValue, t);
        float minRange = maxRange - Mathf.Lerp(minOrbValueSubtract, minimumOrbValue, t);
        
        return (maxRange, minRange);
    }

    /// <summary>
    /// One extra berserker per full berserkerScalingLevel levels since startingLevel, capped at
    /// maxScalingBerserkers. Example: level 30, start 9, every 10 levels: 21 / 10 = 2, so 1 + 2 =
    /// 3, within a cap of 3; levels 9 to 18 give 1.
    /// </summary>
    public static int GetScalingBerserkers()
    {
        int currentLevel = RunManager.instance.levelsCompleted + 1;
        int levelsSinceStarting = currentLevel - startingLevel;
        int scalingIterations = levelsSinceStarting / berserkerScalingLevel;
        int berserkersAllowed = maxBerserkersAllowed + scalingIterations;
        if (berserkersAllowed > maxScalingBerserkers) berserkersAllowed = maxScalingBerserkers;
        return berserkersAllowed;
    }

    /// <summary>
    /// Depth-first search of obj's descendants, not obj itself: each child is checked, then its
    /// whole subtree, before the next child. Returns the first match, or null when none has T.
    /// </summary>
    public static T GetComponentInChildrenRecursive<T>(Transform obj) where T : Component
    {
        foreach (Transform child in obj)
        {
            T component = child.GetComponent<T>();
            if (component != null)
            {
                return component;
            }

            component = GetComponentInChildrenRecursive<T>(child); // Recursive call
            if (component != null)
            {
                return component;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks every ancestor of obj up to the root, not obj itself, and keeps overwriting the match,
    /// so the result is the topmost ancestor with T. Example: if both the parent and the root have
    /// T, the root's is returned.
    /// </summary>
    public static T GetComponentInMainParent<T>(Transform obj) where T : Component
    {
        var ancestor = obj.parent;
        T foundComponent = null;
        while (ancestor != null)
        {
            T parentComponent = ancestor.GetComponent<T>();
            if (parentComponent != null)
            {
                foundComponent = parentComponent;
            }
            ancestor = ancestor.parent;
        }
        return foundComponent;
    }

    /// <summary>
    /// Names must equal enemyName exactly, as GenerateDonePostfix compares them; modded names are
    /// added only while containModded is on.
    /// </summary>
    public static List<string> GetEnemyTypes()
    {
        List<string> enemyTypes = new List<string>();
        if (enableAnimal) enemyTypes.Add("Animal");
        if (enableApexPredator) enemyTypes.Add("Apex Predator");
        if (enableBowtie) enemyTypes.Add("Bowtie");
        if (enableChef) enemyTypes.Add("Chef");
        if (enableClown) enemyTypes.Add("Clown");
        if (enableHeadman) enemyTypes.Add("Headman");
        if (enableHuntsman) enemyTypes.Add("Huntsman");
        if (enableMentalist) enemyTypes.Add("Mentalist");
        if (enableReaper) enemyTypes.Add("Reaper");
        if (enableRobe) enemyTypes.Add("Robe");
        if (enableRugrat) enemyTypes.Add("Rugrat");
        if (enableShadowChild) enemyTypes.Add("Shadow Child");
        if (enableSpewer) enemyTypes.Add("Spewer");
        if (enableTrudge) enemyTypes.Add("Trudge");
        if (enableUpscream) enemyTypes.Add("Upscream");

        if (containModded)
        {
            if (enableGusher) enemyTypes.Add("Gusher");
            if (enableRoaster) enemyTypes.Add("Roaster");
            if (enableDroid) enemyTypes.Add("Lost droid");
            if (enableDestroyer) enemyTypes.Add("Lost Destroyer");
            if (enableSoldier) enemyTypes.Add("Soldier");
            if (enableFreddyFazbear) enemyTypes.Add("Freddy Fazbear");
            if (enableBaldi) enemyTypes.Add("Baldi");
            if (enableMoon) enemyTypes.Add("The Moon");
            if (enableRobot) enemyTypes.Add("Robot");
            if (enableRollingGiant) enemyTypes.Add("Rolling Giant");
            if (enableZombie) enemyTypes.Add("Zombie");
            if (enableDriller) enemyTypes.Add("Driller");
        }
        return enemyTypes;
    }
    
    /// <summary>
    /// resourceName is the full manifest resource name; the result is null with a warning when the
    /// resource is missing, and null when LoadImage can't decode the bytes.
    /// </summary>
    public static Texture2D LoadEmbeddedTexture(string resourceName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
            if (stream == null)
            {
                BerserkerEnemies.Log.Warn("Resource " + resourceName + " not found!");
                return null;
            }

            byte[] fileData = new byte[stream.Length];
            stream.Read(fileData, 0, fileData.Length);

            // The 2x2 size is a placeholder; LoadImage resizes the texture to the image's own
            // size.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (texture.LoadImage(fileData))
            {
                // Trilinear filtering, and clamping so sampling at the edges doesn't wrap around.
                texture.filterMode = FilterMode.Trilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
                return texture;
            }
        }

        return null;
    }
}
