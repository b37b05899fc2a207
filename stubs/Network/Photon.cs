/*
 * Stand-in for the networking library. One process is this client: a PhotonView lives on one
 * client (Client, this one by default) and belongs to its Owner; another client's copy of an object
 * is a second object with the same ViewID living on that client. RPCs call the [PunRPC] method of
 * that name, at once, on every component of the copies the target names.
 */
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
        public int ActorNumber { get; }
        public string NickName { get; set; }
        public bool IsLocal => this == Pun.PhotonNetwork.LocalPlayer;
        public bool IsMasterClient => this == Pun.PhotonNetwork.MasterClient;

        public Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }

        public override string ToString() => $"#{ActorNumber} '{NickName}'";
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    /// <summary>Serves the game's own prefabs, registered by name; what it returns is inactive.</summary>
    public class DefaultPool : IPunPrefabPool
    {
        public static readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            // A prefab id missing from ResourceCache gives null in this stub; the PUN DefaultPool
            // first tries Resources.Load for it and caches what it finds.
            if (!ResourceCache.TryGetValue(prefabId, out var prefab))
            {
                Debug.LogError($"DefaultPool failed to load \"{prefabId}\". Make sure it's in a \"Resources\" folder.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            try { return UnityEngine.Object.Instantiate(prefab, position, rotation); }
            finally { if (wasActive) prefab.SetActive(true); }
        }

        public void Destroy(GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
    }

    public static class PhotonNetwork
    {
        private static int _lastViewId = 1000;

        public static Player LocalPlayer { get; set; } = new Player(1, "Player 1");
        public static Player MasterClient { get; set; } = LocalPlayer;
        public static bool InRoom { get; set; }
        public static bool IsMasterClient => MasterClient == LocalPlayer;
        public static IPunPrefabPool PrefabPool { get; set; } = new DefaultPool();

        internal static IEnumerable<PhotonView> Views => UnityEngine.Object.FindObjectsOfType<PhotonView>();

        public static PhotonView GetPhotonView(int viewID) => PhotonView.Find(viewID);

        /// <summary>
        /// group and data are ignored in this stub; PUN passes data on to the new view as its
        /// InstantiationData.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            Instantiate(prefabName, position, rotation, LocalPlayer, LocalPlayer);

        /// <summary>Stand-in extra: an object owned by owner as it lives on the client `client`; viewID 0 is a fresh one.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, Player owner, Player client, int viewID = 0)
        {
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = viewID != 0 ? viewID : ++_lastViewId;
                view.Owner = owner;
                view.Client = client;
            }
            go.SetActive(true);
            return go;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private Player _client;

        public int ViewID { get; set; }
        public Player Owner { get; set; }
        public int OwnerActorNr => Owner?.ActorNumber ?? 0;

        /// <summary>Stand-in extra: the client process this copy lives on.</summary>
        public Player Client { get => _client ?? PhotonNetwork.LocalPlayer; set => _client = value; }

        public bool IsMine => Owner == Client;

        public static PhotonView Find(int viewID) =>
            PhotonNetwork.Views.FirstOrDefault(v => v.ViewID == viewID && v.Client == PhotonNetwork.LocalPlayer);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var copies = PhotonNetwork.Views.Where(v => v.ViewID == ViewID);
            // Buffered and ViaServer targets act like All or Others here and nothing is stored for
            // clients that join later, unlike PUN, which buffers or routes them through the
            // server.
            switch (target)
            {
                case RpcTarget.Others:
                case RpcTarget.OthersBuffered:
                    copies = copies.Where(v => v != this);
                    break;
                case RpcTarget.MasterClient:
                    copies = copies.Where(v => v.Client == PhotonNetwork.MasterClient);
                    break;
            }
            Deliver(copies, methodName, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) =>
            Deliver(PhotonNetwork.Views.Where(v => v.ViewID == ViewID && v.Client == targetPlayer), methodName, parameters);

        private static void Deliver(IEnumerable<PhotonView> copies, string methodName, object[] parameters)
        {
            foreach (var view in copies.ToList())
            {
                foreach (var component in view.GetComponents<MonoBehaviour>())
                {
                    // The method is picked by name and argument count only, and a component
                    // without it is skipped silently; PUN also matches argument types and logs an
                    // error when no method fits.
                    MethodInfo method = component.GetType()
                        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true)
                            && m.GetParameters().Length == parameters.Length);
                    if (method == null) continue;
                    try
                    {
                        method.Invoke(component, parameters);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException ?? ex);
                    }
                }
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _view;

        public PhotonView photonView => _view != null ? _view : _view = GetComponent<PhotonView>();
    }
}
