// Stands in for PUN 2's networked-object types: PhotonView, MonoBehaviourPun, MonoBehaviourPunCallbacks, PunRPC, RpcTarget, IPunObservable, PhotonStream, PhotonMessageInfo and the prefab pool.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer,
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunPrefabPool
    {
        /// <summary>Returns an inactive instance; PUN sets up its PhotonViews and then activates it.</summary>
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

        void Destroy(GameObject gameObject);
    }

    /// <summary>The pool PUN uses by default: prefabs by name from ResourceCache (the start program fills it).</summary>
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            // Unlike PUN 2's DefaultPool, which loads a prefab missing from ResourceCache with
            // Resources.Load and then caches it, this stub only looks in ResourceCache and returns
            // null with an error when the name is not there.
            if (!ResourceCache.TryGetValue(prefabId, out GameObject prefab) || prefab == null)
            {
                Debug.LogError("DefaultPool failed to load \"" + prefabId + "\". Register the prefab under that name in DefaultPool.ResourceCache.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive)
            {
                prefab.SetActive(false);
            }
            GameObject instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            if (wasActive)
            {
                prefab.SetActive(true);
            }
            return instance;
        }

        public void Destroy(GameObject gameObject)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public struct PhotonMessageInfo
    {
        private readonly int _timeInt;
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            _timeInt = timestamp;
            photonView = view;
        }

        public double SentServerTime => (uint)_timeInt / 1000.0;

        public override string ToString()
        {
            return "[PhotonMessageInfo: Sender='" + Sender + "' Senttime=" + SentServerTime + "]";
        }
    }

    /// <summary>
    /// The values of one OnPhotonSerializeView pass: the writer adds them in order, the readers
    /// take them in the same order.
    /// </summary>
    public class PhotonStream
    {
        private readonly List<object> _written;
        private readonly object[] _read;
        private int _next;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            if (write)
            {
                _written = new List<object>();
            }
            else
            {
                _read = incomingData ?? new object[0];
            }
        }

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public int Count => IsWriting ? _written.Count : _read.Length;

        public void SendNext(object obj)
        {
            if (!IsWriting)
            {
                Debug.LogError("Error: you cannot write/send to a stream that is being read. Check PhotonStream.IsWriting.");
                return;
            }
            _written.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                Debug.LogError("Error: you cannot read this stream that you are writing!");
                return null;
            }
            // Reading past the last value gives null here, whereas PUN 2's ReceiveNext indexes its
            // data without a bounds check and throws.
            return _next < _read.Length ? _read[_next++] : null;
        }

        public object[] ToArray()
        {
            return IsWriting ? _written.ToArray() : (object[])_read.Clone();
        }

        public void Serialize(ref bool value) => Pass(ref value);
        public void Serialize(ref int value) => Pass(ref value);
        public void Serialize(ref float value) => Pass(ref value);
        public void Serialize(ref Vector3 value) => Pass(ref value);
        public void Serialize(ref Quaternion value) => Pass(ref value);

        private void Pass<T>(ref T value)
        {
            if (IsWriting)
            {
                _written.Add(value);
            }
            else if (_next < _read.Length)
            {
                value = (T)_read[_next++];
            }
        }
    }

    /// <summary>
    /// Identifies one networked object on every client by its ViewID. Scene views keep the ID
    /// the scene gives them (below 1000, room-owned: the master client controls them);
    /// PhotonNetwork.Instantiate gives actorNumber * 1000 + n and the instantiating player as owner.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        private int _viewId;
        internal int ownerActorNr;
        internal int creatorActorNr;
        internal GameObject instantiationRoot;

        /// <summary>The components whose OnPhotonSerializeView runs; empty means every IPunObservable on this object.</summary>
        public List<Component> ObservedComponents = new List<Component>();

        public int ViewID
        {
            get => _viewId;
            set
            {
                PhotonNetwork.UnregisterView(this);
                _viewId = value;
                PhotonNetwork.RegisterView(this);
            }
        }

        public object[] InstantiationData { get; internal set; }
        public bool IsRoomView => creatorActorNr == 0;
        public int OwnerActorNr => ownerActorNr;
        public Player Owner => ownerActorNr == 0 ? null : PhotonNetwork.PlayerByActor(ownerActorNr);
        public bool AmOwner => ownerActorNr != 0 && ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;
        public bool IsOwnerActive => Owner != null && !Owner.IsInactive;

        /// <summary>The owner while it is active in the room, otherwise the master client.</summary>
        public Player Controller => IsOwnerActive ? Owner : PhotonNetwork.MasterClient;

        public bool IsMine
        {
            get
            {
                Player controller = Controller;
                return controller != null && controller.IsLocal && PhotonNetwork.InRoom;
            }
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SendRpc(this, methodName, target, null, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (targetPlayer == null)
            {
                Debug.LogError("PhotonView.RPC \"" + methodName + "\" was called with a null target player.");
                return;
            }
            PhotonNetwork.SendRpc(this, methodName, RpcTarget.Others, targetPlayer, parameters);
        }

        public static PhotonView Get(Component component)
        {
            return component == null ? null : Get(component.gameObject);
        }

        public static PhotonView Get(GameObject gameObj)
        {
            for (Transform t = gameObj == null ? null : gameObj.transform; t != null; t = t.parent)
            {
                PhotonView view = t.GetComponent<PhotonView>();
                if (view != null)
                {
                    return view;
                }
            }
            return null;
        }

        internal List<IPunObservable> Observables()
        {
            var found = new List<IPunObservable>();
            if (ObservedComponents != null && ObservedComponents.Count > 0)
            {
                foreach (Component c in ObservedComponents)
                {
                    if (c != null && c is IPunObservable observable)
                    {
                        found.Add(observable);
                    }
                }
            }
            else
            {
                foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                {
                    if (mb is IPunObservable observable)
                    {
                        found.Add(observable);
                    }
                }
            }
            return found;
        }

        private void Awake()
        {
            PhotonNetwork.RegisterView(this);
        }

        private void OnDestroy()
        {
            PhotonNetwork.UnregisterView(this);
        }

        public override string ToString()
        {
            return "View " + _viewId + " on " + (gameObject != null ? gameObject.name : "null") + " " + (IsRoomView ? "(scene)" : "(owner " + ownerActorNr + ")");
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _pvCache;

        /// <summary>The PhotonView on this object or its nearest parent.</summary>
        public PhotonView photonView
        {
            get
            {
                if (_pvCache == null)
                {
                    _pvCache = PhotonView.Get(this);
                }
                return _pvCache;
            }
        }
    }

    /// <summary>Registers itself for all Photon callbacks while enabled; every callback is a virtual no-op.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        /// <summary>
        /// PUN 2's MonoBehaviourPunCallbacks also has callbacks such as OnJoinRandomFailed,
        /// OnRoomPropertiesUpdate and OnLeftLobby; this stub offers only the ones below, so an
        /// override of any other will not compile.
        /// </summary>
        public virtual void OnConnected()
        {
        }

        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
        }

        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnJoinRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
        }

        public virtual void OnMasterClientSwitched(Player newMasterClient)
        {
        }
    }

    /// <summary>Keeps a networked object's position and rotation the same on every client: the owner writes them, the others take them.</summary>
    public class PhotonTransformView : MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// PUN 2's PhotonTransformView smooths remote movement toward the received values and can
        /// also sync scale. This stub writes position and rotation and sets them directly on read,
        /// so remote objects jump between updates.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            stream.Serialize(ref position);
            stream.Serialize(ref rotation);
            if (stream.IsReading)
            {
                transform.position = position;
                transform.rotation = rotation;
            }
        }
    }

    public static class PunExtensions
    {
        /// <summary>True when the two floats differ by less than floatDiff.</summary>
        public static bool AlmostEquals(this float target, float second, float floatDiff)
        {
            return Math.Abs(target - second) < floatDiff;
        }
    }

    /// <summary>The hidden DontDestroyOnLoad object that runs the client: incoming events in Update, outgoing streams in LateUpdate.</summary>
    public class PhotonHandler : MonoBehaviour
    {
        private void Update()
        {
            PhotonNetwork.Tick();
        }

        private void LateUpdate()
        {
            PhotonNetwork.RunViewUpdate();
        }
    }
}
