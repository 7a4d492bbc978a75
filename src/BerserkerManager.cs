/*
 * Turns chosen spawned enemies into berserkers in a Photon-networked Unity game, and keeps their
 * aura effect in step with what some of them are doing. On the master, OnPlayerEnteredRoom waits
 * for level generation and then sends one SyncBerserkerToPlayer RPC for each index in
 * ModPatch.enemyIndexes. The targeted client stores the master's settings and queues each (health,
 * index) pair until the level is ready, and then StartBerserker applies the pairs. StartBerserker
 * attaches a BerserkerController and sets health, stun and hurt flags and grab resistance, then
 * adds either a red Fresnel rim with an aura effect or, for the enemy named Hidden, replacement
 * particle children loaded from the asset bundle. Each frame Update walks the spawned enemies and
 * pauses the aura of Freddy Fazbear and Spewer during their mouth or spew states, while settings
 * are shared through static ModPatch fields whose master copies non-master clients read.
 */
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System;

using Photon.Pun;
using Photon.Realtime;

using UnityEngine;

using BepInEx.Logging;

using HarmonyLib;

using System.Linq;
using UnityEngine.Animations;

// Special managers
using static EnemySlowMouth;
using System.Runtime.CompilerServices;



/// <summary>
/// Scene component that applies berserker changes to spawned enemies and relays the master's
/// settings to joining players through RPCs on its photonView.
/// </summary>
internal class BerserkerManager : MonoBehaviourPunCallbacks
{
    // Set up variables
    public static BerserkerManager instance;
    /// <summary>
    /// Overwritten by every StartBerserker call, so it holds the enemy configured last, not every
    /// berserker.
    /// </summary>
    public EnemyParent berserkerChosen;
    /// <summary>
    /// Static, so it is shared across instances; like berserkerChosen it points at the last
    /// configured enemy.
    /// </summary>
    static Transform berserkerChosenTransform;

    /// <summary>
    /// Requests that arrive before the level finishes generating, stored as (health, index into
    /// EnemyDirector.enemiesSpawned); StartPendingBerserkers empties it.
    /// </summary>
    private List<(int berserkerHealth, int enemyIndex)> pendingBerserkers = new List<(int, int)>();
    /// <summary>
    /// Turns true the first frame Update sees generation done while berserkers are enabled and
    /// enemies exist; afterwards SyncBerserkerToPlayer applies requests at once. Nothing in this
    /// code sets it back to false.
    /// </summary>
    private bool levelReady = false;

    void Awake()
    {
        // The latest component to awaken becomes the shared instance, replacing any earlier one.
        instance = this;
    }
    /// <summary>
    /// Does nothing until berserkers are enabled and at least one enemy has spawned, so the pending
    /// queue is also held until the first spawn.
    /// </summary>
    void Update()
    {
        // If spawned enemies, and the Berserker is enabled
        if (ModPatch.enableBerserker && EnemyDirector.instance.enemiesSpawned.Count > 0)
        {
            // Start missed RPCs once the level is generated
            if (!levelReady && SemiFunc.LevelGenDone())
            {
                // Flipping the flag here means Update drains the queue only once; later requests
                // are handled inside SyncBerserkerToPlayer.
                levelReady = true;
                StartPendingBerserkers();
            }

            // For each spawned enemy
            for (int i = 0; i < EnemyDirector.instance.enemiesSpawned.Count; i++)
            {
                Enemy enemyScript = null;
                try
                {
                    // Searches below the spawned enemy for a child named Controller carrying an
                    // Enemy.
                    enemyScript = GetBerserkerEnemyScript(EnemyDirector.instance.enemiesSpawned[i].transform);
                }
                catch
                {
                    // Any exception from the search skips this enemy for this frame, with no log.
                    continue;
                }

                // If got the Enemy getter script
                if (enemyScript != null)
                {
                    // Getting Enemy Parent script from Enemy Getter script
                    EnemyParent enemyScriptParent = ModPatch.GetComponentInMainParent<EnemyParent>(enemyScript.transform);

                    // If got the Enemy Parent script
                    if (enemyScriptParent != null)
                    {
                        // This enemy's own aura, none unless it is a berserker.
                        ParticleSystem berserkerParticlesObjPS = enemyScriptParent.GetComponent<BerserkerController>()?.berserkerParticlesObjPS;
                        // Special effects
                        // Freddy Fazbear
                        try
                        {
                            // Names are compared exactly. Each special case runs in its own try,
                            // so a failure in one does not stop the other case or the loop.
                            if (enemyScriptParent.enemyName == "Freddy Fazbear")
                            {
                                // Getting the enemy script again as the necessary child object is located under its parent
                                enemyScript = GetBerserkerEnemyScript(enemyScriptParent.transform);

                                // If got the enemy script, and its parent is active
                                if (enemyScript != null && enemyScript.transform.parent.gameObject.activeInHierarchy)
                                {
                                    // A fixed chain of child indexes under the Enemy script's
                                    // parent; if the hierarchy has a different shape, GetChild
                                    // throws and the catch below logs a warning, leaving the aura
                                    // as it was.
                                    GameObject smokeObj = enemyScript.transform.parent.GetChild(2).GetChild(3).GetChild(0).GetChild(3).gameObject;
                                    
                                    if (smokeObj != null)
                                    {
                                        // When Freddy Fazbear's mouth is open
                                        if (berserkerParticlesObjPS != null)
                                        {
                                            // The object's local z position is the open or closed
                                            // test: above 0 stops the aura, 0 or below plays it.
                                            // For example, z = 0.1 stops it and z = 0.0 plays it.
                                            if (smokeObj.transform.localPosition.z > 0.0f)
                                            {
                                                // Only a playing system is stopped, so Stop is
                                                // issued when the state changes rather than on every
                                                // frame.
                                                if (berserkerParticlesObjPS.isPlaying)
                                                {
                                                    berserkerParticlesObjPS.Stop();
                                                }
                                            }
                                            // When Freddy Fazbear's mouth is closed
                                            else
                                            {
                                                // Play is issued only once the system has fully
                                                // stopped, not while it is still playing.
                                                if (berserkerParticlesObjPS.isStopped)
                                                {
                                                    berserkerParticlesObjPS.Play();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            BerserkerEnemies.Log.Warn($"Error while processing Freddy Fazbear: {ex}");
                        }

                        // Spewer
                        try
                        {
                        // Same pattern as above, but the trigger is the EnemySlowMouth state on
                        // the Controller object.
                        if (enemyScriptParent.enemyName == "Spewer")
                            {
                                // Getting the enemy script again as the necessary child object is located under its parent
                                enemyScript = GetBerserkerEnemyScript(enemyScriptParent.transform);

                                // If got the enemy script, and its parent is active
                                if (enemyScript != null && enemyScript.transform.parent.gameObject.activeInHierarchy)
                                {
                                    // If this component is missing, reading its state below throws
                                    // into the catch and logs a warning.
                                    EnemySlowMouth slowMouth = enemyScript.GetComponent<EnemySlowMouth>();

                                    // While spewer is shooting (firing, shooting), stop the effects
                                    if (berserkerParticlesObjPS != null)
                                    {
                                        // Only SpewAttack and SpewImpact hide the aura; every
                                        // other state shows it.
                                        if (slowMouth.currentState == State.SpewAttack || slowMouth.currentState == State.SpewImpact)
                                        {
                                            if (berserkerParticlesObjPS.isPlaying)
                                            {
                                                berserkerParticlesObjPS.Stop();
                                            }
                                        }
                                        // While spewer is NOT shooting (firing, shooting), restart the effects
                                        else
                                        {
                                            if (berserkerParticlesObjPS.isStopped)
                                            {
                                                berserkerParticlesObjPS.Play();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            BerserkerEnemies.Log.Warn($"Error while processing Spewer: {ex}");
                        }
                    }
                    else
                    {
                        // Reached when no EnemyParent is found for the Controller's Enemy; it is
                        // logged only with debug logs on.
                        if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Warn("EnemyParent script is null!");
                    }
                }
                else
                {
                    // Reached when no child named Controller with an Enemy exists anywhere below
                    // this spawned enemy.
                    if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Warn("Enemy script is null!");
                }
            }
        }
    }

    //DEBUG Option
    public string DEBUG_ENEMY_NAME = "";
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Only the master sends berserker data; every other client returns at once.
        if (!PhotonNetwork.IsMasterClient) return;

        // Only if it is a level, only if the mod is enabled
        if (SemiFunc.RunIsLevel() && ModPatch.enableBerserker)
        {
            BerserkerEnemies.Log.Info(newPlayer.NickName + " joined! Sending berserker data...");
            // A coroutine is used because sending has to wait until level generation is done.
            StartCoroutine(DelayedStartBerserker(newPlayer));
        }
    }
    /// <summary>
    /// Waits frame by frame for generation and then sends one RPC per berserker index. With
    /// enemyIndexes {2, 5}, two RPCs go out, both carrying the same health, stun, unkillable and
    /// orb values.
    /// </summary>
    public IEnumerator DelayedStartBerserker(Player newPlayer)
    {
        yield return new WaitUntil(() => SemiFunc.LevelGenDone());

        // With no indexes recorded, nothing is sent.
        if (ModPatch.enemyIndexes.Count>0)
        {
            foreach (int enemyIndex in ModPatch.enemyIndexes)
            {
                // AllViaServer reaches every client, the master included; the actor number lets
                // SyncBerserkerToPlayer ignore the call on all but the new player. Orb Item1 is
                // sent as max and Item2 as min, matching the handler's parameter order.
                photonView.RPC("SyncBerserkerToPlayer", RpcTarget.AllViaServer,
                    newPlayer.ActorNumber,
                    ModPatch.berserkerHealth, enemyIndex,
                    ModPatch.canBeStunned,
                    ModPatch.berserkerUnkillable,
                    ModPatch._orbValue.Item1, ModPatch._orbValue.Item2);
            }
        }
        
    }
    /// <summary>
    /// Handler for the RPC sent by DelayedStartBerserker.
    /// </summary>
    [PunRPC]
    public void SyncBerserkerToPlayer(int actorNumber, int berserkerHealth, int enemyIndex, bool canBeStunned, bool unkillable, float orbValueMax, float orbValueMin)
    {
        // Every client receives this RPC; only the one whose actor number matches continues.
        if (PhotonNetwork.LocalPlayer.ActorNumber != actorNumber) return;

        // The master copies are written before any StartBerserker call, so SetBerserkerValues on
        // this non-master client reads the master's choices; health instead travels with each
        // queued pair.
        ModPatch._masterCanBeStunned = canBeStunned;
        ModPatch._masterUnkillable = unkillable;
        ModPatch._orbValue = (orbValueMax, orbValueMin);

        // Queued rather than applied directly, since the spawned list may not be complete until
        // generation ends.
        pendingBerserkers.Add((berserkerHealth, enemyIndex));

        // When the level is already ready, the whole queue, this entry included, is applied now;
        // otherwise Update applies it later.
        if (levelReady)
        {
            StartPendingBerserkers();
        }
    }

    /// <summary>
    /// Applies queued pairs in arrival order and then clears the list, so one request never sets up
    /// a berserker twice. StartBerserker does not touch this list, so the loop is not disturbed
    /// while it runs.
    /// </summary>
    private void StartPendingBerserkers()
    {
        foreach (var (berserkerHealth, enemyIndex) in pendingBerserkers)
        {
            StartBerserker(berserkerHealth, enemyIndex);
        }
        pendingBerserkers.Clear();
    }

    /// <summary>
    /// Sets the master copy that SetBerserkerValues reads on non-master clients; it only affects
    /// berserkers set up after it arrives.
    /// </summary>
    [PunRPC]
    public void GetCanBeStunnedFromMaster(bool _canBeStunned)
    {
        ModPatch._masterCanBeStunned = _canBeStunned;
    }

    /// <summary>
    /// Same role for the unkillable flag.
    /// </summary>
    [PunRPC]
    public void GetUnkillableVariableFromMaster(bool _masterUnkillable)
    {
        ModPatch._masterUnkillable = _masterUnkillable;
    }

    /// <summary>
    /// Stores the orb values in the same max, min order used by SyncBerserkerToPlayer.
    /// </summary>
    [PunRPC]
    public void GetOrbValuableFromMaster(float _valueMax, float _valueMin)
    {
        ModPatch._orbValue = (_valueMax, _valueMin);
    }

    // Main function
    [PunRPC]
    public void StartBerserker(int berserkerHealth, int enemyIndex)
    {
        // The index is resolved against this client's own spawned list.
        List<EnemyParent> enemyList = EnemyDirector.instance.enemiesSpawned;

        // Rejects a null list and indexes out of range. With 5 spawned enemies, 0 to 4 pass, while
        // -1 or 5 return with only a debug warning.
        if (enemyList == null || enemyIndex < 0 || enemyIndex >= enemyList.Count)
        {
            if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Warn("Berserker enemy index out of range: " + enemyIndex);
            return;
        }

        berserkerChosen = enemyList[enemyIndex];
        if (berserkerChosen != null)
        {
            // The controller is added only once, so a repeat call for the same enemy reuses it and
            // its aura reference.
            if (berserkerChosen.GetComponent<BerserkerController>() == null)
            {
                berserkerChosen.gameObject.AddComponent<BerserkerController>();
            }

            // Set berserker on BerserkerController - Berserker currently active
            if (!berserkerChosen.gameObject.GetComponent<BerserkerController>().isBerserkerFlag)
            {
                // Marks the enemy as a berserker on its controller; only true is ever written
                // here.
                berserkerChosen.gameObject.GetComponent<BerserkerController>().isBerserkerFlag = true;
            }

            if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Info("Setting up Berserker " + berserkerChosen.enemyName + " properties...");
            else BerserkerEnemies.Log.Info("Setting up Berserker properties...");


            berserkerChosenTransform = berserkerChosen.transform;


            // Health, stun and hurt values are applied first, then grab resistance; each searches
            // the enemy's hierarchy by child name.
            SetBerserkerValues(berserkerChosen, berserkerChosenTransform, berserkerHealth);
            SetBerserkerGrabForce(berserkerChosenTransform);


            // Set glowing enemies
            if (berserkerChosenTransform.GetComponent<EnemyParent>().enemyName != "Hidden")
            {
                // Every enemy except Hidden gets the glow and the aura; SetBerserkerSmoke relies
                // on the controller added above.
                SetBerserkerGlow(berserkerChosenTransform);
                SetBerserkerSmoke(berserkerChosenTransform);
            }
            else if (berserkerChosenTransform.GetComponent<EnemyParent>().enemyName == "Hidden")
            {
                // Hidden gets no glow or aura, only replacement breath and footstep particles.
                SetUpHidden(berserkerChosenTransform);
            }

            BerserkerEnemies.Log.Info("Berserker configured!");
        }
        else
        {
            if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Warn("Berserker Chosen is null!");
        }
    }

// Set health
    static void SetBerserkerValues(EnemyParent enemyParent, Transform enemy, int _masterHealth)
    {
        // Single player and the master use their own config; a non-master multiplayer client uses
        // the health passed in from the master.
        int _berserkerHealth = ModPatch.berserkerHealth;
        if (SemiFunc.IsMultiplayer() && SemiFunc.IsNotMasterClient())
        {
            _berserkerHealth = _masterHealth;
        }

        bool _berserkerUnkillable = ModPatch.berserkerUnkillable;
        // Same choice for the unkillable flag, read from the copy stored by the master's RPCs.
        if (SemiFunc.IsMultiplayer() && SemiFunc.IsNotMasterClient())
        {
            _berserkerUnkillable = ModPatch._masterUnkillable;
        }


    // Land Health
        EnemyHealth healthScript = GetBerserkerHealthScript(enemy);
        if (healthScript != null)
        {
            // Both the current value, reached by reflection, and the health field get the same
            // number, so the enemy starts at full berserker health; writing only health would
            // leave healthCurrent as it was.
            FieldInfo field = AccessTools.Field(typeof(EnemyHealth), "healthCurrent");
            field.SetValue(healthScript, _berserkerHealth);

            healthScript.health = _berserkerHealth;

            // Unkillable leaves the health values set above; it only clears these three flags on
            // EnemyHealth.
            if (_berserkerUnkillable)
            {
                healthScript.impactHurt = false;
                healthScript.objectHurt = false;
                healthScript.objectHurtStun = false;
            }

        }



        bool _berserkerCanBeStunned = ModPatch.canBeStunned;
        // The stun setting follows the same choice between master copy and local config.
        if (SemiFunc.IsMultiplayer() && SemiFunc.IsNotMasterClient())
        {
            _berserkerCanBeStunned = ModPatch._masterCanBeStunned;
        }

        if (ModPatch.showDebugLogs & _berserkerCanBeStunned) BerserkerEnemies.Log.Info("Berserker can be stunned!");

        // This will remove the ability to stun the enemy if stun gun hits or heavy objects hit it, but...
        // If stunned, animation will be stopped, so it will remove the health animation
        // making it look like it got stuck without animation but still trying to perform roaming, stun or chase behavior
        // Huntsman and Clown logic/stats get messed up upon being stunned
        Enemy enemyScript = GetBerserkerEnemyScript(enemy);
        // Stuns are removed in two places: HasStateStunned on the Enemy, by reflection here, and
        // the grab and fall stuns on the rigidbody below. When stuns are allowed, both are left
        // untouched.
        if (enemyScript != null && !_berserkerCanBeStunned)
        {
            FieldInfo field = AccessTools.Field(typeof(Enemy), "HasStateStunned");
            field.SetValue(enemyScript, false);

            if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Info("Berserker " + enemyParent.enemyName + " - Stunned state removed!");
        }
        // The rigidbody is found by a child named Rigidbody, in a search separate from the
        // Controller one.
        EnemyRigidbody enemyRigidbodyScript = GetBerserkerRigidbodyScript(enemy);
        if (enemyRigidbodyScript != null && !_berserkerCanBeStunned)
        {
            enemyRigidbodyScript.grabStun = false;
            enemyRigidbodyScript.stunFromFall = false;

            if (ModPatch.showDebugLogs) BerserkerEnemies.Log.Info($"Berserker {enemyParent.enemyName} - Grab Stun: {enemyRigidbodyScript.grabStun}");
            BerserkerEnemies.Log.Info($"Berserker {enemyParent.enemyName} - Stun From Fall: {enemyRigidbodyScript.stunFromFall}");
        }
    }
    static void SetBerserkerGlow(Transform enemy)
    {
        // Passing true includes renderers on inactive children, so parts hidden right now also
        // glow once shown.
        Renderer[] renderers = enemy.GetComponentsInChildren<Renderer>(true);

        foreach (Renderer rend in renderers)
        {
            // Renderer.materials gives this renderer its own material instances, so these edits do
            // not reach other objects that share the asset.
            foreach (Material mat in rend.materials)
            {
                if (mat == null || mat.shader == null)
                {
                    continue;
                }

                string shaderName = mat.shader.name;
                // Materials already on one of these named hurtable shaders get only the rim
                // settings; names must match exactly.
                if (shaderName == "Hurtable/Hurtable" ||
                    shaderName == "Hurtable/Hurtable Alpha Clip" ||
                    shaderName == "Patcher/Hurtable/Hurtable" ||
                    shaderName == "Patcher/Hurtable/Hurtable Alpha Clip" ||

                    shaderName == "Ortong/Hurtable" ||
                    shaderName == "Orton/Hurtable/Hurtable Freddy" ||
                    shaderName == "Orton/Hurtable Alpha Clip")
                {
                    ApplyFresnel(mat);
                }
                else if (shaderName == "Standard")
                {
                    // The texture is read before the shader swap so it can be copied into the new
                    // shader's _AlbedoTexture slot.
                    Texture albedo = mat.GetTexture("_MainTex");

                    Shader hurtShader = Shader.Find("Hurtable/Hurtable");
                    // In the editor the Patcher variant of the shader is looked up instead.
                    if (Application.isEditor)
                    {
                        hurtShader = Shader.Find("Patcher/Hurtable/Hurtable");
                    }

                    mat.shader = hurtShader;

                    // The texture is copied only when the new shader exposes that property.
                    if (mat.HasProperty("_AlbedoTexture"))
                        mat.SetTexture("_AlbedoTexture", albedo);

                    ApplyFresnel(mat);
                }
            }
        }
    }

    /// <summary>
    /// Sets a full-strength red rim: amount, scale and emission 1, bias 0 and power 5, where a
    /// higher power narrows the rim toward the silhouette edges.
    /// </summary>
    static void ApplyFresnel(Material mat)
    {
        mat.SetFloat("_FresnelAmount", 1.0f);
        mat.SetFloat("_FresnelScale", 1.0f);
        mat.SetFloat("_FresnelPower", 5.0f);
        mat.SetFloat("_FresnelBias", 0.0f);
        mat.SetColor("_FresnelColor", Color.red);
        mat.SetFloat("_FresnelEmission", 1.0f);
    }

// Grab Force resist
    static void SetBerserkerGrabForce(Transform enemy)
    {
        // A new GrabForce is made on every call, recursive ones included, each needing a force of
        // ten billion.
        GrabForce grabForce = ScriptableObject.CreateInstance<GrabForce>();
        grabForce.amount = 10000000000.0f;
        grabForce.name = "Grab Force - Berserker";

        foreach (Transform child in enemy)
        {
            // The lookup is on the transform passed in, not on the child, so each call sets its
            // own node's rigidbody once per child and then recurses, which visits every
            // descendant.
            EnemyRigidbody rb = enemy.gameObject.GetComponent<EnemyRigidbody>();
            if (rb != null && rb.grabForceNeeded != grabForce)
            {
                rb.grabForceNeeded = grabForce;
            }

            SetBerserkerGrabForce(child);
        }
    }


// Smoke
    static Transform GetBerserkerParticleParent(Transform enemy)
    {
        Transform parentBone = null;

        // The first Animator found below the enemy gives the object the aura follows; null when
        // there is none.
        Animator animator = ModPatch.GetComponentInChildrenRecursive<Animator>(enemy);
        if (animator != null )
        {
            parentBone = animator.transform;
        }

        return parentBone;
    }

    /// <summary>
    /// Needs the BerserkerController that StartBerserker adds first, since the particle reference
    /// is stored on it.
    /// </summary>
    static void SetBerserkerSmoke(Transform enemy)
    {
        // Getting animator object needed for positionin berserker smoke effect
        Transform berserkerParticleParent = GetBerserkerParticleParent(enemy);

        // Set up particles
        GameObject berserkerParticles;

        // Load the aura effect
        berserkerParticles = ModPatch._assetBundle.LoadAsset<GameObject>("BerserkerAura");

        // Berserker particle game object
        GameObject BerserkerParticlesObj = UnityEngine.Object.Instantiate(berserkerParticles);

        // Berserker particle system type variable
        enemy.GetComponent<BerserkerController>().berserkerParticlesObjPS = BerserkerParticlesObj.GetComponent<ParticleSystem>();

        // Set parent and position of Berserker particles
        if (berserkerParticleParent != null)
        {
            // With false the prefab keeps its local values, which are replaced below. With no
            // Animator the object stays unparented, so the local position set below acts as a
            // world position.
            BerserkerParticlesObj.transform.SetParent(berserkerParticleParent, false);
        }

        // Position particles
        Vector3 berserkerPosOffset = Vector3.zero;

        // The offset is chosen by exact enemy name: +1 on y for this group, +1.5 for the next, and
        // 0 for any other name. For example, Clown ends up at (0, 1, 0) relative to its animator
        // object.
        if (enemy.GetComponent<EnemyParent>().enemyName == "Robe" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Reaper" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Clown" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Huntsman" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Soldier" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Soldier Ghost" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Lost droid" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Lost Destroyer" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Zombie")
        {
            berserkerPosOffset += new Vector3(0, 1.0f, 0);
        }
        else if (enemy.GetComponent<EnemyParent>().enemyName == "Trudge" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Gusher" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Roaster" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Freddy Fazbear" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Shadow Child" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Rolling Giant" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Robot" ||
            enemy.GetComponent<EnemyParent>().enemyName == "Driller")
        {
            berserkerPosOffset += new Vector3(0, 1.5f, 0);
        }

        BerserkerParticlesObj.transform.localPosition = berserkerPosOffset;

        // The local rotation is reset so the aura lines up with its parent.
        BerserkerParticlesObj.transform.localRotation = Quaternion.identity;
    }


// Getter/Finder scripts for berserker properties
    static Enemy GetBerserkerEnemyScript(Transform enemy)
    {
        // Depth-first in child order: a child named Controller with an Enemy wins, otherwise that
        // child's subtree is searched before the next sibling. The transform passed in is never
        // checked itself, and null means no match.
        foreach (Transform child in enemy)
        {
            if (child.name == "Controller")
            {
                Enemy enemyScript = child.GetComponent<Enemy>();
                if (enemyScript != null)
                {
                    return enemyScript;
                }
            }

            Enemy subResult = GetBerserkerEnemyScript(child);
            if (subResult != null) return subResult;
        }

        return null;
    }
    /// <summary>
    /// Same search shape, keyed on a child named Rigidbody.
    /// </summary>
    static EnemyRigidbody GetBerserkerRigidbodyScript(Transform enemy)
    {
        foreach (Transform child in enemy)
        {
            if (child.name == "Rigidbody")
            {
                EnemyRigidbody enemyRigidbodyScript = child.GetComponent<EnemyRigidbody>();
                if (enemyRigidbodyScript != null)
                {
                    return enemyRigidbodyScript;
                }
            }

            EnemyRigidbody subResult = GetBerserkerRigidbodyScript(child);
            if (subResult != null) return subResult;
        }

        return null;
    }
    /// <summary>
    /// Same search again, keyed on Controller but returning EnemyHealth, so it finds the first
    /// Controller that carries one.
    /// </summary>
    static EnemyHealth GetBerserkerHealthScript(Transform enemy)
    {
        foreach (Transform child in enemy)
        {
            if (child.name == "Controller")
            {
                EnemyHealth enemyHealthScript = child.GetComponent<EnemyHealth>();
                if (enemyHealthScript != null)
                {
                    return enemyHealthScript;
                }
            }

            EnemyHealth subResult = GetBerserkerHealthScript(child);
            if (subResult != null) return subResult;
        }

        return null;
    }


// Hidden
    static void SetUpHidden(Transform enemy)
    {
        // All five prefabs are loaded by name from the shared asset bundle.
        GameObject particleBreathPrefab = ModPatch._assetBundle.LoadAsset<GameObject>("Berserker Hidden Breath");
        GameObject particleBreathConstantPrefab = ModPatch._assetBundle.LoadAsset<GameObject>("Berserker Hidden Breath Constant");
        GameObject particleBreathFastPrefab = ModPatch._assetBundle.LoadAsset<GameObject>("Berserker Hidden Breath Fast");
        GameObject particleFootstepShapeLeftPrefab = ModPatch._assetBundle.LoadAsset<GameObject>("Berserker Hidden Foot Shape Left");
        GameObject particleFootstepShapeRightPrefab = ModPatch._assetBundle.LoadAsset<GameObject>("Berserker Hidden Foot Shape Right");


        // The five original particle children are disabled. Replacements are created at the same
        // positions and sibling indexes 0 to 4, so index-based lookups still find a particle in
        // each slot. Each replacement inserted moves the originals one index up, so original i is
        // read at index 2 × i.
        enemy.GetChild(0).GetChild(0).gameObject.SetActive(false);
        enemy.GetChild(0).GetChild(1).gameObject.SetActive(false);
        enemy.GetChild(0).GetChild(2).gameObject.SetActive(false);
        enemy.GetChild(0).GetChild(3).gameObject.SetActive(false);
        enemy.GetChild(0).GetChild(4).gameObject.SetActive(false);

        // Each replacement copies one original's world position and rotation under the same parent
        // and is then moved into its slot. This one copies original 0, read before any insertion.
        GameObject particleBreath = Instantiate(particleBreathPrefab, enemy.GetChild(0).GetChild(0).position, enemy.GetChild(0).GetChild(0).rotation, enemy.GetChild(0));
        particleBreath.transform.SetSiblingIndex(0);
        // The three breath effects follow the same bone through constraint source 0 at full
        // weight; translationAtRest gives the position used when the sources carry no weight.
        particleBreath.GetComponent<ParentConstraint>().SetSource(0, new ConstraintSource
        {
            sourceTransform = enemy.GetChild(1).GetChild(1).GetChild(6).GetChild(0),
            weight = 1
        });
        particleBreath.GetComponent<ParentConstraint>().translationAtRest = new Vector3(0.0f, 1.826f, -2.702927f);

        // After one insertion, index 2 holds original 1, so this copies its pose.
        GameObject particleBreathFast = Instantiate(particleBreathFastPrefab, enemy.GetChild(0).GetChild(2).position, enemy.GetChild(0).GetChild(2).rotation, enemy.GetChild(0));
        particleBreathFast.transform.SetSiblingIndex(1);
        particleBreathFast.GetComponent<ParentConstraint>().SetSource(0, new ConstraintSource
        {
            sourceTransform = enemy.GetChild(1).GetChild(1).GetChild(6).GetChild(0),
            weight = 1
        });
        particleBreathFast.GetComponent<ParentConstraint>().translationAtRest = new Vector3(0.0f, 1.826f, -2.702927f);

        // After two insertions, index 4 holds original 2.
        GameObject particleBreathConstant = Instantiate(particleBreathConstantPrefab, enemy.GetChild(0).GetChild(4).position, enemy.GetChild(0).GetChild(4).rotation, enemy.GetChild(0));
        particleBreathConstant.transform.SetSiblingIndex(2);
        particleBreathConstant.GetComponent<ParentConstraint>().SetSource(0, new ConstraintSource
        {
            sourceTransform = enemy.GetChild(1).GetChild(1).GetChild(6).GetChild(0),
            weight = 1
        });
        particleBreathConstant.GetComponent<ParentConstraint>().translationAtRest = new Vector3(0.0f, 1.826f, -2.702927f);
        

        // Index 6 holds original 3; the right footstep takes slot 3.
        GameObject particleFootstepShapeRight = Instantiate(particleFootstepShapeRightPrefab, enemy.GetChild(0).GetChild(6).position, enemy.GetChild(0).GetChild(6).rotation, enemy.GetChild(0));
        particleFootstepShapeRight.transform.SetSiblingIndex(3);

        // Index 8 holds original 4; the left footstep takes slot 4.
        GameObject particleFootstepShapeLeft = Instantiate(particleFootstepShapeLeftPrefab, enemy.GetChild(0).GetChild(8).position, enemy.GetChild(0).GetChild(8).rotation, enemy.GetChild(0));
        particleFootstepShapeLeft.transform.SetSiblingIndex(4);

        // The animation script on this bone is pointed at the new systems, so it drives them in
        // place of the disabled originals.
        EnemyHiddenAnim enemyHiddenAnimScript = enemy.GetChild(1).GetChild(1).GetChild(6).GetComponent<EnemyHiddenAnim>();

        enemyHiddenAnimScript.particleBreath = particleBreath.GetComponent<ParticleSystem>();
        enemyHiddenAnimScript.particleBreathFast = particleBreathFast.GetComponent<ParticleSystem>();
        enemyHiddenAnimScript.particleBreathConstant = particleBreathConstant.GetComponent<ParticleSystem>();
        enemyHiddenAnimScript.particleFootstepShapeLeft = particleFootstepShapeLeft.GetComponent<ParticleSystem>();
        enemyHiddenAnimScript.particleFootstepShapeRight = particleFootstepShapeRight.GetComponent<ParticleSystem>();
    }
}
/// <summary>
/// Per-enemy component added by StartBerserker; it holds the berserker flag and the aura that
/// Update pauses and resumes.
/// </summary>
public class BerserkerController : MonoBehaviourPun
{
    /// <summary>
    /// Set to true by StartBerserker; nothing in this code sets it back.
    /// </summary>
    public bool isBerserkerFlag = false; // default berserk is off
    /// <summary>
    /// The aura SetBerserkerSmoke made for this berserker; Update stops and plays it.
    /// </summary>
    public ParticleSystem berserkerParticlesObjPS;
}
