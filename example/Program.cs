// The host's part, since BepInEx and the game cannot be had here: loads the plugin as the loader does, then plays
// one level of the game's stand-in (or several in turn: LEVEL as 12,13,14) and prints what the plugin made of it.
//   dotnet run --project example -- [--players N | --join ACTOR] GAME LEVEL ENEMY...
// GAME/BepInEx/plugins and GAME/BepInEx/config are the plugin's paths. With --players N this client is the master
// of a room of N players: the RPCs sent to the others are printed, and one more player joins after the first frame;
// the RPCs sent to that player are kept in GAME/room.txt. With --join ACTOR this client is that player, joining the
// master's room: before its level is ready it receives the RPCs kept in GAME/room.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BerserkerEnemies;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

int players = 0, joinAs = 0;
if (args.Length > 1 && args[0] is "--players" or "--join")
{
    (players, joinAs) = args[0] == "--players" ? (int.Parse(args[1]), 0) : (0, int.Parse(args[1]));
    args = args[2..];
}
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- [--players N | --join ACTOR] GAME LEVEL ENEMY...");
    return 2;
}
string room = Path.Combine(args[0], "room.txt");

Paths.PluginPath = Directory.CreateDirectory(Path.Combine(args[0], "BepInEx", "plugins")).FullName;
Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(args[0], "BepInEx", "config")).FullName;
if (players > 0)
{
    GameManager.multiplayer = true;
    PhotonNetwork.PlayerList = Enumerable.Range(1, players).Select(n => new Player(n, "Player " + n)).ToArray();
    PhotonNetwork.LocalPlayer = PhotonNetwork.PlayerList[0];
}
if (joinAs > 0)
{
    (GameManager.multiplayer, PhotonNetwork.IsMasterClient) = (true, false);
    PhotonNetwork.LocalPlayer = new Player(joinAs, "Player " + joinAs);
    PhotonNetwork.PlayerList = new[] { new Player(1, "Player 1"), PhotonNetwork.LocalPlayer };
}
new GameObject("BepInEx_Manager").AddComponent<ModBase>();

List<EnemyParent> enemies = new();
foreach (string level in args[1].Split(','))
{
    if (enemies.Count > 0)
    {
        // The level before is printed, then put away as the game does when the next one loads.
        enemies.ForEach(enemy => Console.WriteLine(Describe(enemy)));
        LevelGenerator.Instance.gameObject.SetActive(false);
        enemies[0].transform.parent.gameObject.SetActive(false);
        EnemyDirector.instance = new EnemyDirector();
    }
    RunManager.instance.levelsCompleted = int.Parse(level) - 1;
    Console.WriteLine($"Level {level}");
    new GameObject("Level Generator").AddComponent<LevelGenerator>();
    enemies = args[2..].Select(EnemyDirector.instance.SpawnEnemy).ToList();
    enemies.ForEach(enemy => enemy.SpawnRPC());
    LevelGenerator.Instance.GenerateDone();
}
if (joinAs > 0)
{
    foreach (string[] rpc in File.ReadAllLines(room).Select(line => line.Split('|')))
    {
        Console.WriteLine($"Received before the level is ready: {string.Join(", ", rpc)}");
        LevelGenerator.Instance.GetComponent<PhotonView>().Receive(rpc[0], rpc[1..].Select(Parse).ToArray());
    }
}
MonoBehaviour.RunFrame();
enemies.ForEach(enemy => Console.WriteLine(Describe(enemy)));

int shown = 0;
if (players > 0)
{
    ShowRpcs();
    var joiner = new Player(players + 1, "Player " + (players + 1));
    PhotonNetwork.PlayerList = PhotonNetwork.PlayerList.Append(joiner).ToArray();
    foreach (MonoBehaviourPunCallbacks callbacks in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>()) callbacks.OnPlayerEnteredRoom(joiner);
    for (int frame = 0; frame < 10 && !PhotonNetwork.SentRpcs.Skip(shown).Any(rpc => rpc.method == "SyncBerserkerToPlayer"); frame++) MonoBehaviour.RunFrame();
    File.WriteAllLines(room, PhotonNetwork.SentRpcs.Skip(shown).Select(rpc =>
        string.Join("|", rpc.parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)).Prepend(rpc.method))));
    ShowRpcs();
}

// The per-frame effects: a frame with the mouth open (Spewer spewing, Freddy Fazbear's mouth forward), then one closed.
foreach (EnemyParent enemy in enemies.Where(e => e.enemyName is "Spewer" or "Freddy Fazbear"))
{
    foreach (bool open in new[] { true, false })
    {
        if (enemy.enemyName == "Spewer")
            enemy.Enemy.GetComponent<EnemySlowMouth>().currentState = open ? EnemySlowMouth.State.SpewAttack : EnemySlowMouth.State.Idle;
        else
            enemy.Enemy.transform.parent.GetChild(2).GetChild(3).GetChild(0).GetChild(3).localPosition = new Vector3(0f, 0f, open ? 0.5f : 0f);
        MonoBehaviour.RunFrame();
        IEnumerable<string> auras = Object.FindObjectsOfType<ParticleSystem>().Where(p => p.name.StartsWith("BerserkerAura")).Select(p => p.isPlaying ? "playing" : "stopped").DefaultIfEmpty("none");
        Console.WriteLine($"{enemy.enemyName} mouth {(open ? "open" : "closed")}: aura {string.Join(", ", auras)}");
    }
}

// The game's kill path for each enemy, and what it drops.
foreach (EnemyParent enemy in enemies)
{
    ValuableObject[] before = Object.FindObjectsOfType<ValuableObject>();
    EnemyHealth health = enemy.Enemy.GetComponent<EnemyHealth>();
    health.Hurt(health.healthCurrent);
    IEnumerable<string> drops = Object.FindObjectsOfType<ValuableObject>().Except(before)
        .Select(v => $"{v.name} at {v.transform.position} worth {v.valuePreset.valueMin:F0} to {v.valuePreset.valueMax:F0}");
    Console.WriteLine($"Killed {enemy.enemyName}: dropped {string.Join("; ", drops.DefaultIfEmpty("nothing"))} - despawn timer {enemy.DespawnedTimer:F1}");
}
if (players > 0) ShowRpcs();
return 0;

static object Parse(string value) =>
    bool.TryParse(value, out bool b) ? b : int.TryParse(value, out int i) ? (object)i : float.Parse(value, CultureInfo.InvariantCulture);

void ShowRpcs()
{
    foreach (var (method, target, parameters) in PhotonNetwork.SentRpcs.Skip(shown))
        Console.WriteLine($"RPC {method} to {target}: {string.Join(", ", parameters)}");
    shown = PhotonNetwork.SentRpcs.Count;
}

static string Describe(EnemyParent enemy)
{
    bool berserker = enemy.GetComponent<BerserkerController>()?.isBerserkerFlag == true;
    EnemyHealth health = enemy.Enemy.GetComponent<EnemyHealth>();
    IEnumerable<string> materials = enemy.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.materials)
        .Select(m => m.shader.name + (m.HasProperty("_FresnelColor") && m.GetColor("_FresnelColor").Equals(Color.red) ? " (red fresnel)" : ""));
    ParticleSystem aura = enemy.GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault(p => p.name.StartsWith("BerserkerAura"));
    string text = $"[{enemy.transform.GetSiblingIndex()}] {enemy.enemyName}: {(berserker ? "BERSERKER" : "normal")} - health {health.healthCurrent}"
        + $" - {(enemy.Enemy.HasStateStunned ? "stunnable" : "not stunnable")} - {(health.objectHurt ? "killable" : "unkillable")}"
        + $" - materials: {string.Join(", ", materials)} - aura: {(aura ? $"under {aura.transform.parent.name} at {aura.transform.localPosition}" : "none")}";
    EnemyHiddenAnim hidden = enemy.GetComponentsInChildren<EnemyHiddenAnim>(true).FirstOrDefault();
    return hidden ? text + $" - breath particles: {hidden.particleBreath.name}" : text;
}
