// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime): one client in one process, with no server. An RPC runs
// here when its target includes this client, and every RPC sent is kept so that the host can show what went to
// the other players.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }

        public int ActorNumber { get; }
        public string NickName { get; }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, AllViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public static class PhotonNetwork
    {
        public static bool IsMasterClient { get; set; } = true;
        public static Player LocalPlayer { get; set; } = new(1, "Player 1");
        public static Player[] PlayerList { get; set; } = { LocalPlayer };
        public static List<(string method, RpcTarget target, object[] parameters)> SentRpcs { get; } = new();
    }

    public class PhotonView : MonoBehaviour
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SentRpcs.Add((methodName, target, parameters));
            if (target != RpcTarget.Others) Receive(methodName, parameters);
        }

        /// <summary>An RPC arriving at this client: the [PunRPC] method of that name, public or not, on this object's components.</summary>
        public void Receive(string methodName, params object[] parameters)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method?.GetCustomAttribute<PunRPC>() != null) method.Invoke(behaviour, parameters);
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
    }
}
