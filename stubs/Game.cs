// Stand-in for the game's own types (global namespace): plain C# with the members the plugin calls, the field
// names it reaches by reflection, and the enemy layouts it looks up by name and child index. None of the game's
// AI, physics or art.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class RunManager
{
    public static RunManager instance = new();
    public int levelsCompleted;
}

public static class GameManager
{
    /// <summary>The multiplayer mode; PhotonNetwork says whether this client is the master.</summary>
    public static bool multiplayer;
    public static bool Multiplayer() => multiplayer;
}

public class PlayerAvatar { }

public static class SemiFunc
{
    public static bool RunIsLevel() => LevelGenerator.Instance;
    public static bool LevelGenDone() => LevelGenerator.Instance && LevelGenerator.Instance.Generated;
    public static bool IsMultiplayer() => GameManager.Multiplayer();
    public static bool IsMasterClient() => IsMultiplayer() && PhotonNetwork.IsMasterClient;
    public static bool IsNotMasterClient() => IsMultiplayer() && !PhotonNetwork.IsMasterClient;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
    /// <summary>One avatar for each player of the room (the local player alone in singleplayer).</summary>
    public static List<PlayerAvatar> PlayerGetAll() => PhotonNetwork.PlayerList.Select(_ => new PlayerAvatar()).ToList();
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    private void Awake()
    {
        Instance = this;
        if (GameManager.Multiplayer()) gameObject.AddComponent<PhotonView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDone() => Generated = true;
}

public class EnemyDirector
{
    public static EnemyDirector instance = new();
    public List<EnemyParent> enemiesSpawned = new();
    internal float despawnedTimeMultiplier = 1f;
    private GameObject enemies;

    /// <summary>
    /// Lays an enemy out by name under the level's one enemy parent object, so that its sibling index is its index
    /// in enemiesSpawned. It waits there, inactive, for SpawnRPC.
    /// </summary>
    public EnemyParent SpawnEnemy(string enemyName)
    {
        enemies ??= new GameObject("Enemies");
        var root = new GameObject(enemyName);
        root.transform.SetParent(enemies.transform, false);
        if (GameManager.Multiplayer()) root.AddComponent<PhotonView>();
        EnemyParent parent = root.AddComponent<EnemyParent>();
        parent.enemyName = enemyName;

        Transform particles = enemyName == "Hidden" ? Part(root.transform, "Particles") : null;
        Transform enable = Part(root.transform, "Enable");
        parent.EnableObject = enable.gameObject;
        enable.gameObject.SetActive(false);

        Transform controller = Part(enable, "Controller");
        parent.Enemy = controller.gameObject.AddComponent<Enemy>();
        parent.Enemy.CenterTransform = Part(controller, "Center");
        parent.Enemy.CenterTransform.localPosition = new Vector3(0f, 1f, 0f);
        controller.gameObject.AddComponent<EnemyHealth>();
        if (enemyName == "Spewer") controller.gameObject.AddComponent<EnemySlowMouth>();

        Transform visuals = Part(enable, "Visuals");
        visuals.gameObject.AddComponent<Animator>();
        var albedo = new Material(Shader.Find("Standard"));
        albedo.SetTexture("_MainTex", new Texture { name = enemyName + " Albedo" });
        Part(visuals, "Mesh").gameObject.AddComponent<Renderer>().materials = new[] { new Material(Shader.Find("Hurtable/Hurtable")), albedo };

        Transform body = Part(enable, "Rigidbody");
        parent.Enemy.Rigidbody = body.gameObject.AddComponent<EnemyRigidbody>();
        Part(body, "Collider");

        if (enemyName == "Freddy Fazbear") Path(enable, 2, 3, 0, 3).name = "Mouth";
        if (enemyName == "Hidden")
        {
            EnemyHiddenAnim anim = Path(visuals, 6).gameObject.AddComponent<EnemyHiddenAnim>();
            Part(anim.transform, "Head");
            ParticleSystem[] originals = Enumerable.Range(0, 5).Select(i => Part(particles, "Particle " + i).gameObject.AddComponent<ParticleSystem>()).ToArray();
            (anim.particleBreath, anim.particleBreathFast, anim.particleBreathConstant, anim.particleFootstepShapeRight, anim.particleFootstepShapeLeft) =
                (originals[0], originals[1], originals[2], originals[3], originals[4]);
        }

        enemiesSpawned.Add(parent);
        return parent;
    }

    private static Transform Part(Transform parent, string name)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent, false);
        return part.transform;
    }

    /// <summary>The descendant at those child indexes, with plain parts filled in where the layout has none.</summary>
    private static Transform Path(Transform t, params int[] indexes)
    {
        foreach (int index in indexes)
        {
            while (t.childCount <= index) Part(t, "Part");
            t = t.GetChild(index);
        }
        return t;
    }
}

public enum EnemyState { Spawn, Despawn }

public class EnemyParent : MonoBehaviour
{
    public string enemyName;
    public Enemy Enemy;
    public GameObject EnableObject;
    public float DespawnedTimer, DespawnedTimeMin = 60f, DespawnedTimeMax = 120f;

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnRPC()
    {
        EnableObject.SetActive(true);
        Enemy.CurrentState = EnemyState.Spawn;
    }

    /// <summary>The game's own despawn: the enemy leaves the level and drops the game's normal valuable.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Despawn()
    {
        Enemy.CurrentState = EnemyState.Despawn;
        DespawnedTimer = Random.Range(DespawnedTimeMin, DespawnedTimeMax) * EnemyDirector.instance.despawnedTimeMultiplier;
        DespawnRPC();
        var valuable = new GameObject("Enemy Valuable");
        valuable.transform.position = Enemy.CenterTransform.position;
        Value preset = ScriptableObject.CreateInstance<Value>();
        (preset.name, preset.valueMin, preset.valueMax) = ("Value - Enemy", 1000f, 3000f);
        valuable.AddComponent<ValuableObject>().valuePreset = preset;
    }

    [PunRPC]
    private void DespawnRPC() => EnableObject.SetActive(false);
}

public class Enemy : MonoBehaviour
{
    public EnemyState CurrentState;
    public bool HasStateStunned = true, HasRigidbody = true, HasHealth = true;
    public EnemyRigidbody Rigidbody;
    public Transform CenterTransform, CustomValuableSpawnTransform;
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100, healthCurrent = 100;
    public bool impactHurt = true, objectHurt = true, objectHurtStun = true;

    /// <summary>The game's kill path: a hurt that takes the health to 0 or below despawns the enemy.</summary>
    public void Hurt(int damage)
    {
        healthCurrent -= damage;
        if (healthCurrent <= 0) GetComponentInParent<EnemyParent>().Despawn();
    }
}

public class EnemyRigidbody : MonoBehaviour
{
    public bool grabbed, grabStun = true, stunFromFall = true;
    public float grabStrengthTimer;
    public GrabForce grabForceNeeded;
    public void GrabRelease() => grabbed = false;
}

public class EnemySlowMouth : MonoBehaviour
{
    public enum State { Idle, Attack, SpewAttack, SpewImpact, Leave }
    public State currentState;
}

public class EnemyHiddenAnim : MonoBehaviour
{
    public ParticleSystem particleBreath, particleBreathFast, particleBreathConstant, particleFootstepShapeLeft, particleFootstepShapeRight;
}

public class ValuableObject : MonoBehaviour
{
    public Value valuePreset;
}

public class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public class GrabForce : ScriptableObject
{
    public float amount;
}
