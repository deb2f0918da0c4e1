// Stands in for Photon.Pun.PhotonNetwork (PUN 2's static client API): connection, lobby, rooms, RPCs, instantiation, streams and scene sync, talking to the shared PhotonServer in bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using PhotonServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    /// <summary>
    /// Imitates PUN 2's static client API against an in-process server. Requests are packed behind
    /// a leading op code and sent through a byte peer. Tick, driven by the handler object created
    /// on the first connect, reads the server's replies, and Dispatch turns each reply into client
    /// state, room and player changes and the matching callbacks on registered targets. Custom
    /// events carry RPCs, instantiations, player-object destruction and view updates, and all of
    /// them look up networked objects in one ViewID table. Unlike PUN, there is no name server,
    /// authentication, region choice or offline mode: a connect goes straight to the master-server
    /// state.
    /// </summary>
    public static class PhotonNetwork
    {
        public const int MAX_VIEW_IDS = 1000;

        private const byte EvRpc = 1, EvInstantiate = 2, EvDestroyPlayer = 3, EvSerialize = 4;

        /// <summary>Simulated seconds a connection attempt takes to fail while the link is cut.</summary>
        private const double ConnectTimeout = 1.0;

        private static Peer _peer;
        private static bool _connected;
        private static bool _linkCut;
        private static bool _inLobby;
        private static bool _rejoinPending;
        private static ClientState _state = ClientState.PeerCreated;
        private static Room _room;
        private static Room _lastRoom;
        private static string _lastRoomName;
        private static string _userId;
        private static double _clock;
        private static double _serverTime;
        private static double _serializeTimer;
        private static object _loadMarker;
        private static bool _sceneLoadRequested;
        private static int _lastViewNumber;
        private static GameObject _handler;
        private static readonly List<object> _targets = new List<object>();
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
        private static readonly List<KeyValuePair<double, Action>> _scheduled = new List<KeyValuePair<double, Action>>();
        private static readonly Dictionary<string, List<MethodInfo>> _rpcMethods = new Dictionary<string, List<MethodInfo>>();

        // ------------------------------------------------------------------ stand-in only

        /// <summary>
        /// STAND-IN ONLY (not in PUN). The server this client talks to. The start program creates
        /// one PhotonServer.Server per run and sets it here in every client of that run before the
        /// client connects (the PhotonServer assembly is shared by all clients, so the same object
        /// can be handed to each). If nothing was set, the first connect makes a private server for
        /// this client alone.
        /// </summary>
        public static Server StandInServer { get; set; }

        /// <summary>
        /// STAND-IN ONLY (not in PUN). Cuts this client's link: the server drops the connection at
        /// once (the player turns inactive in its room while PlayerTtl keeps its slot, and the
        /// others get OnPlayerLeftRoom with IsInactive); this client notices on its next frame,
        /// leaves the room locally and gets OnDisconnected(ClientTimeout). Connection attempts fail
        /// (OnDisconnected(ExceptionOnConnect) a simulated second later) until StandInRestore.
        /// </summary>
        public static void StandInDrop()
        {
            _linkCut = true;
            _peer?.Close();
        }

        /// <summary>STAND-IN ONLY (not in PUN). Mends the link cut by StandInDrop; the game then reconnects itself (ReconnectAndRejoin).</summary>
        public static void StandInRestore()
        {
            _linkCut = false;
        }

        // ------------------------------------------------------------------ state

        public static bool AutomaticallySyncScene { get; set; }
        public static int SerializationRate { get; set; } = 10;
        public static bool IsMessageQueueRunning { get; set; } = true;
        public static IPunPrefabPool PrefabPool { get; set; } = new DefaultPool();
        public static Player LocalPlayer { get; } = new Player(-1, true);
        public static Room CurrentRoom => _room;
        public static bool IsConnected => _connected;
        public static bool InRoom => _state == ClientState.Joined && _room != null;
        public static bool IsMasterClient => InRoom && _room.MasterClientId == LocalPlayer.ActorNumber;
        public static Player MasterClient => _room?.GetPlayer(_room.MasterClientId);

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        /// <summary>The players of the room, inactive ones included, by actor number.</summary>
        public static Player[] PlayerList
        {
            get
            {
                var list = new List<Player>();
                if (_room != null)
                {
                    list.AddRange(_room.Players.Values);
                }
                list.Sort((a, b) => a.ActorNumber.CompareTo(b.ActorNumber));
                return list.ToArray();
            }
        }

        // ------------------------------------------------------------------ connection and matchmaking

        public static bool ConnectUsingSettings()
        {
            if (_connected || _peer != null || IsConnecting)
            {
                Debug.LogWarning("ConnectUsingSettings() failed: the client is connected or connecting already (" + _state + ").");
                return false;
            }
            // No PhotonServerSettings are read here (no AppId, region or server address), unlike
            // PUN, which connects with them. This stub connects to the in-process StandInServer
            // instead, and makes a private one when none was set.
            if (StandInServer == null)
            {
                StandInServer = new Server();
            }
            _rejoinPending = false;
            return Connect();
        }

        public static bool ReconnectAndRejoin()
        {
            if (_connected || _peer != null || IsConnecting || _lastRoomName == null || StandInServer == null)
            {
                return false;
            }
            _rejoinPending = true;
            return Connect();
        }

        public static bool JoinLobby(TypedLobby typedLobby = null)
        {
            if (!_connected || _state != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError("JoinLobby() failed: the client is " + _state + ", not on the master server.");
                return false;
            }
            // The typedLobby argument is ignored in this stub, unlike PUN, which joins the given
            // typed lobby and uses the default lobby for null.
            Op(OpCode.JoinLobby, null);
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!CanMatchmake("CreateRoom"))
            {
                return false;
            }
            // typedLobby and expectedUsers are never sent to the server in this stub. PUN, by
            // contrast, lists the room in the given lobby and reserves slots for the expected
            // users.
            RoomOptions o = roomOptions ?? new RoomOptions();
            var roomProps = Protocol.ToWire(o.CustomRoomProperties);
            var playerProps = Protocol.ToWire(LocalPlayer.CustomProperties);
            Op(OpCode.CreateRoom, w =>
            {
                Wire.WriteString(w, roomName);
                w.Write(o.MaxPlayers);
                w.Write(o.IsVisible);
                w.Write(o.IsOpen);
                w.Write(o.PlayerTtl);
                w.Write(o.EmptyRoomTtl);
                w.Write(o.PublishUserId);
                w.Write(o.CleanupCacheOnLeave);
                string[] lobbyKeys = o.CustomRoomPropertiesForLobby ?? new string[0];
                w.Write(lobbyKeys.Length);
                foreach (string key in lobbyKeys)
                {
                    Wire.WriteBlob(w, Protocol.Serialize(key));
                }
                Wire.WriteProps(w, roomProps);
                Wire.WriteString(w, LocalPlayer.NickName);
                Wire.WriteProps(w, playerProps);
            });
            _state = ClientState.Joining;
            return true;
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (!CanMatchmake("JoinRoom"))
            {
                return false;
            }
            // expectedUsers is ignored in this stub, unlike PUN, which reserves room slots for
            // those users.
            var playerProps = Protocol.ToWire(LocalPlayer.CustomProperties);
            Op(OpCode.JoinRoom, w =>
            {
                Wire.WriteString(w, roomName);
                Wire.WriteString(w, LocalPlayer.NickName);
                Wire.WriteProps(w, playerProps);
            });
            _state = ClientState.Joining;
            return true;
        }

        /// <summary>Leaves the room; with becomeInactive (PUN's default) the slot is kept for the room's PlayerTtl.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
            {
                Debug.LogWarning("LeaveRoom() failed: the client is not in a room (" + _state + ").");
                return false;
            }
            Op(OpCode.LeaveRoom, w => w.Write(becomeInactive));
            _state = ClientState.Leaving;
            return true;
        }

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !_targets.Contains(target))
            {
                _targets.Add(target);
            }
        }

        public static void RemoveCallbackTarget(object target)
        {
            _targets.Remove(target);
        }

        // ------------------------------------------------------------------ scenes

        public static void LoadLevel(string levelName)
        {
            LoadLevelSynced(levelName);
        }

        public static void LoadLevel(int levelNumber)
        {
            LoadLevelSynced(levelNumber);
        }

        /// <summary>The master's load (with AutomaticallySyncScene) becomes the room's scene and reaches the other clients, in order with the RPCs around it.</summary>
        private static void LoadLevelSynced(object scene)
        {
            if (AutomaticallySyncScene && IsMasterClient)
            {
                // The room's scene reaches the server as its own operation in this stub. PUN
                // instead stores the scene in a custom room property that the other clients read.
                Op(OpCode.SetScene, w => Wire.WriteBlob(w, Protocol.Serialize(scene)));
            }
            else
            {
                _loadMarker = scene;
            }
            LoadSceneLocally(scene);
        }

        private static void LoadSceneLocally(object scene)
        {
            _sceneLoadRequested = true;
            // Loads synchronously with SceneManager.LoadScene, unlike PUN, which uses
            // LoadSceneAsync and pauses the message queue until the load finishes. In this stub,
            // the flag set above makes Tick stop reading events for the rest of the frame instead.
            if (scene is int index)
            {
                SceneManager.LoadScene(index);
            }
            else
            {
                SceneManager.LoadScene((string)scene);
            }
        }

        private static bool IsActiveScene(object scene)
        {
            Scene active = SceneManager.GetActiveScene();
            return scene is int index ? active.buildIndex == index : active.name == (string)scene;
        }

        // ------------------------------------------------------------------ networked objects

        public static PhotonView GetPhotonView(int viewID)
        {
            return _views.TryGetValue(viewID, out PhotonView view) && view != null ? view : null;
        }

        /// <summary>Creates the prefab registered under prefabName on every client of the room (late joiners too) with the same ViewIDs, owned by the local player.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current state: " + _state);
                return null;
            }
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null)
            {
                return null;
            }
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0)
            {
                Debug.LogError("PhotonNetwork.Instantiate: prefab \"" + prefabName + "\" has no PhotonView.");
                PrefabPool.Destroy(go);
                return null;
            }
            var ids = new int[views.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = AllocateViewId();
            }
            byte[] content;
            try
            {
                content = Protocol.Serialize(new object[] { prefabName, ids, position, rotation, group, data });
            }
            catch
            {
                PrefabPool.Destroy(go);
                throw;
            }
            SetUpInstance(go, views, ids, LocalPlayer.ActorNumber, data);
            Raise(EvInstantiate, Receivers.Others, null, true, ids[0], content);
            go.SetActive(true);
            return go;
        }

        /// <summary>Destroys every object the player instantiated, here and on the others, and drops its cached instantiations and buffered RPCs (master client, or the player itself).</summary>
        public static void DestroyPlayerObjects(Player targetPlayer)
        {
            if (targetPlayer == null)
            {
                Debug.LogError("DestroyPlayerObjects() failed: targetPlayer is null.");
                return;
            }
            if (!IsMasterClient && !targetPlayer.IsLocal)
            {
                Debug.LogError("DestroyPlayerObjects() failed: players can only destroy their own objects; the master client can destroy anyone's.");
                return;
            }
            int actor = targetPlayer.ActorNumber;
            Op(OpCode.RemoveCache, w =>
            {
                w.Write(actor);
                w.Write((byte)0);
                w.Write(0);
            });
            Raise(EvDestroyPlayer, Receivers.Others, null, false, 0, Protocol.Serialize(new object[] { actor }));
            DestroyObjectsOf(actor);
        }

        /// <summary>Removes the buffered RPCs of this view from the server's room cache.</summary>
        public static void OpCleanRpcBuffer(PhotonView view)
        {
            if (view == null || !InRoom)
            {
                return;
            }
            int viewId = view.ViewID;
            Op(OpCode.RemoveCache, w =>
            {
                w.Write(0);
                w.Write(EvRpc);
                w.Write(viewId);
            });
        }

        internal static void RegisterView(PhotonView view)
        {
            if (view.ViewID != 0)
            {
                if (_views.TryGetValue(view.ViewID, out PhotonView old) && old != null && !ReferenceEquals(old, view))
                {
                    Debug.LogWarning("PhotonView ID " + view.ViewID + " was used by " + old.name + " and is now taken by " + view.name + ".");
                }
                _views[view.ViewID] = view;
            }
        }

        internal static void UnregisterView(PhotonView view)
        {
            if (_views.TryGetValue(view.ViewID, out PhotonView known) && ReferenceEquals(known, view))
            {
                _views.Remove(view.ViewID);
            }
        }

        internal static Player PlayerByActor(int actorNumber)
        {
            if (actorNumber == LocalPlayer.ActorNumber && actorNumber > 0)
            {
                return LocalPlayer;
            }
            return _room?.GetPlayer(actorNumber);
        }

        private static int AllocateViewId()
        {
            int actor = LocalPlayer.ActorNumber;
            for (int tries = 0; tries < MAX_VIEW_IDS; tries++)
            {
                _lastViewNumber = _lastViewNumber % (MAX_VIEW_IDS - 1) + 1;
                int id = actor * MAX_VIEW_IDS + _lastViewNumber;
                if (GetPhotonView(id) == null)
                {
                    return id;
                }
            }
            throw new InvalidOperationException("No free ViewID left for actor " + actor + ".");
        }

        private static void SetUpInstance(GameObject go, PhotonView[] views, int[] ids, int owner, object[] data)
        {
            for (int i = 0; i < views.Length; i++)
            {
                views[i].ownerActorNr = owner;
                views[i].creatorActorNr = owner;
                views[i].instantiationRoot = go;
                views[i].InstantiationData = data;
                views[i].ViewID = ids[i];
            }
        }

        private static void InstantiateRemote(int sender, object[] parts)
        {
            string prefabName = (string)parts[0];
            var ids = (int[])parts[1];
            foreach (int id in ids)
            {
                if (GetPhotonView(id) != null)
                {
                    Debug.LogWarning("Instantiation of " + prefabName + " skipped: ViewID " + id + " exists already.");
                    return;
                }
            }
            GameObject go = PrefabPool.Instantiate(prefabName, (Vector3)parts[2], (Quaternion)parts[3]);
            if (go == null)
            {
                return;
            }
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            if (views.Length != ids.Length)
            {
                Debug.LogError("Instantiation of " + prefabName + ": the prefab has " + views.Length + " PhotonViews here, the sender had " + ids.Length + ".");
            }
            int count = Math.Min(views.Length, ids.Length);
            Array.Resize(ref views, count);
            Array.Resize(ref ids, count);
            SetUpInstance(go, views, ids, sender, (object[])parts[5]);
            go.SetActive(true);
        }

        /// <summary>Destroys, on this client only, the instantiated objects of one actor (or of everyone for actor 0).</summary>
        private static void DestroyObjectsOf(int actor)
        {
            var roots = new List<GameObject>();
            foreach (PhotonView view in new List<PhotonView>(_views.Values))
            {
                if (view == null || view.instantiationRoot == null || (actor != 0 && view.creatorActorNr != actor))
                {
                    continue;
                }
                UnregisterView(view);
                if (!roots.Contains(view.instantiationRoot))
                {
                    roots.Add(view.instantiationRoot);
                }
            }
            foreach (GameObject root in roots)
            {
                PrefabPool.Destroy(root);
            }
        }

        // ------------------------------------------------------------------ RPCs

        internal static void SendRpc(PhotonView view, string methodName, RpcTarget target, Player player, object[] parameters)
        {
            if (view == null)
            {
                return;
            }
            if (!InRoom)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" got filtered out.");
                return;
            }
            if (view.ViewID == 0)
            {
                Debug.LogError("Illegal view ID 0 on " + view.name + ": RPC \"" + methodName + "\" is not sent.");
                return;
            }
            object[] args = parameters ?? new object[0];
            byte[] content = Protocol.Serialize(new object[] { view.ViewID, methodName, args });
            if (player != null)
            {
                if (player.IsLocal)
                {
                    ExecuteRpc(view, methodName, args, LocalPlayer);
                }
                else
                {
                    Raise(EvRpc, Receivers.Actors, new[] { player.ActorNumber }, false, view.ViewID, content);
                }
                return;
            }
            switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    Raise(EvRpc, Receivers.Others, null, target == RpcTarget.AllBuffered, view.ViewID, content);
                    ExecuteRpc(view, methodName, args, LocalPlayer);
                    break;
                case RpcTarget.Others:
                case RpcTarget.OthersBuffered:
                    Raise(EvRpc, Receivers.Others, null, target == RpcTarget.OthersBuffered, view.ViewID, content);
                    break;
                case RpcTarget.MasterClient:
                    if (IsMasterClient)
                    {
                        ExecuteRpc(view, methodName, args, LocalPlayer);
                    }
                    else
                    {
                        Raise(EvRpc, Receivers.MasterClient, null, false, view.ViewID, content);
                    }
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    Raise(EvRpc, Receivers.All, null, target == RpcTarget.AllBufferedViaServer, view.ViewID, content);
                    break;
            }
        }

        /// <summary>
        /// Runs the [PunRPC] method of that name on every component of the view's object that has
        /// one taking these arguments (private and inherited ones too; an optional trailing
        /// PhotonMessageInfo gets the sender; an exact parameter count wins over optional parameters).
        /// </summary>
        private static void ExecuteRpc(PhotonView view, string methodName, object[] args, Player sender)
        {
            var info = new PhotonMessageInfo(sender, (int)(long)(_serverTime * 1000), view);
            bool found = false;
            foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
            {
                List<MethodInfo> methods = RpcMethods(mb.GetType(), methodName);
                object[] callArgs = null;
                MethodInfo method = methods.Find(m => TryBind(m, args, info, false, out callArgs))
                    ?? methods.Find(m => TryBind(m, args, info, true, out callArgs));
                if (method == null)
                {
                    continue;
                }
                found = true;
                try
                {
                    object result = method.Invoke(mb, callArgs);
                    if (result is IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            if (!found)
            {
                var types = new List<string>();
                foreach (object a in args)
                {
                    types.Add(a?.GetType().Name ?? "null");
                }
                Debug.LogError("PhotonView with ID " + view.ViewID + " has no [PunRPC] method \"" + methodName + "\" that takes " + args.Length
                    + " argument(s) (" + string.Join(", ", types) + ") on " + view.name + ".");
            }
        }

        private static List<MethodInfo> RpcMethods(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            if (!_rpcMethods.TryGetValue(key, out List<MethodInfo> methods))
            {
                methods = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && Attribute.IsDefined(m, typeof(PunRPC), true))
                        {
                            methods.Add(m);
                        }
                    }
                }
                _rpcMethods[key] = methods;
            }
            return methods;
        }

        private static bool TryBind(MethodInfo method, object[] args, PhotonMessageInfo info, bool useDefaults, out object[] callArgs)
        {
            callArgs = null;
            ParameterInfo[] ps = method.GetParameters();
            bool wantsInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            int count = wantsInfo ? ps.Length - 1 : ps.Length;
            if (args.Length > count || (args.Length < count && !useDefaults))
            {
                return false;
            }
            var values = new object[ps.Length];
            for (int i = 0; i < count; i++)
            {
                Type type = ps[i].ParameterType;
                if (i >= args.Length)
                {
                    if (!ps[i].HasDefaultValue)
                    {
                        return false;
                    }
                    values[i] = ps[i].DefaultValue;
                }
                else if (args[i] == null)
                {
                    if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                    {
                        return false;
                    }
                }
                else if (type.IsInstanceOfType(args[i]))
                {
                    values[i] = args[i];
                }
                else if (type.IsEnum && Enum.GetUnderlyingType(type) == args[i].GetType())
                {
                    values[i] = Enum.ToObject(type, args[i]);
                }
                else
                {
                    return false;
                }
            }
            if (wantsInfo)
            {
                values[ps.Length - 1] = info;
            }
            callArgs = values;
            return true;
        }

        // ------------------------------------------------------------------ property and option changes

        internal static void SendNickName()
        {
            if (InRoom)
            {
                string nick = LocalPlayer.NickName;
                Op(OpCode.SetNickName, w => Wire.WriteString(w, nick));
            }
        }

        internal static void SendPlayerProperties(int actor, List<KeyValuePair<byte[], byte[]>> props)
        {
            Op(OpCode.SetPlayerProperties, w =>
            {
                w.Write(actor);
                Wire.WriteProps(w, props);
            });
        }

        internal static void SendRoomOption(Room room, RoomOption option, int value)
        {
            if (room == _room && InRoom)
            {
                Op(OpCode.SetRoomOptions, w =>
                {
                    w.Write((byte)option);
                    w.Write(value);
                });
            }
        }

        // ------------------------------------------------------------------ the frame loop

        /// <summary>Once per frame (PhotonHandler.Update): timers, then the inbox in order, stopping after an event that loads a scene.</summary>
        internal static void Tick()
        {
            _clock += UnityEngine.Time.deltaTime;
            foreach (KeyValuePair<double, Action> due in _scheduled.FindAll(s => s.Key <= _clock + 1e-9))
            {
                _scheduled.Remove(due);
                due.Value();
            }
            if (_peer != null && !_peer.IsConnected)
            {
                _peer = null;
                Lose();
                Callbacks<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.ClientTimeout));
                return;
            }
            if (_peer == null)
            {
                return;
            }
            _peer.Service(_clock);
            _sceneLoadRequested = false;
            // Only what had arrived when the frame began: answers to this frame's requests come
            // next frame, as over a real network.
            int arrived = _peer.Pending;
            while (arrived-- > 0 && _peer != null && IsMessageQueueRunning && !_sceneLoadRequested && _peer.TryReceive(out byte[] ev))
            {
                Dispatch(ev);
            }
        }

        /// <summary>SerializationRate times a simulated second (PhotonHandler.LateUpdate): the controller of each view writes its observed components and sends them to the others.</summary>
        internal static void RunViewUpdate()
        {
            if (!InRoom || SerializationRate <= 0)
            {
                _serializeTimer = 0;
                return;
            }
            double interval = 1.0 / SerializationRate;
            _serializeTimer += UnityEngine.Time.deltaTime;
            if (_serializeTimer + 1e-6 < interval)
            {
                return;
            }
            _serializeTimer = Math.Max(0, _serializeTimer - interval);
            if (_room.PlayerCount <= 1)
            {
                return;
            }
            var ids = new List<int>(_views.Keys);
            ids.Sort();
            foreach (int id in ids)
            {
                PhotonView view = GetPhotonView(id);
                if (view == null || !view.gameObject.activeInHierarchy || !view.IsMine)
                {
                    continue;
                }
                List<IPunObservable> observables = view.Observables();
                if (observables.Count == 0)
                {
                    continue;
                }
                var stream = new PhotonStream(true, null);
                var info = new PhotonMessageInfo(LocalPlayer, (int)(long)(_serverTime * 1000), view);
                try
                {
                    foreach (IPunObservable observable in observables)
                    {
                        observable.OnPhotonSerializeView(stream, info);
                    }
                    if (stream.Count > 0 && InRoom)
                    {
                        int scene = SceneManager.GetActiveScene().buildIndex;
                        Raise(EvSerialize, Receivers.Others, null, false, id, Protocol.Serialize(new object[] { id, scene, stream.ToArray() }));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static bool IsConnecting => _state == ClientState.ConnectingToMasterServer || _state == ClientState.ConnectingToGameServer;

        private static bool Connect()
        {
            EnsureHandler();
            _state = _rejoinPending ? ClientState.ConnectingToGameServer : ClientState.ConnectingToMasterServer;
            if (_linkCut)
            {
                Schedule(ConnectTimeout, () =>
                {
                    _rejoinPending = false;
                    _state = ClientState.Disconnected;
                    Callbacks<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.ExceptionOnConnect));
                });
                return true;
            }
            _peer = StandInServer.Connect(_userId);
            return true;
        }

        /// <summary>The local side of losing the connection: out of lobby and room (instantiated objects destroyed).</summary>
        private static void Lose()
        {
            _connected = false;
            _inLobby = false;
            _rejoinPending = false;
            LeaveRoomLocally();
            _state = ClientState.Disconnected;
        }

        private static void LeaveRoomLocally()
        {
            if (_room == null)
            {
                return;
            }
            DestroyObjectsOf(0);
            _room = null;
            LocalPlayer.ActorNumber = -1;
            LocalPlayer.IsInactive = false;
            _serializeTimer = 0;
        }

        private static void EnsureHandler()
        {
            if (_handler != null)
            {
                return;
            }
            _handler = new GameObject("PhotonMono") { hideFlags = HideFlags.HideInHierarchy };
            _handler.AddComponent<PhotonHandler>();
            UnityEngine.Object.DontDestroyOnLoad(_handler);
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _sceneLoadRequested = true;
        }

        private static void Schedule(double delay, Action action)
        {
            _scheduled.Add(new KeyValuePair<double, Action>(_clock + delay, action));
        }

        private static bool CanMatchmake(string operation)
        {
            if (_connected && (_state == ClientState.ConnectedToMasterServer || _state == ClientState.JoinedLobby))
            {
                return true;
            }
            Debug.LogError(operation + "() failed: the client is " + _state + "; it must be connected to the master server and not in or joining a room.");
            return false;
        }

        private static void Op(OpCode code, Action<BinaryWriter> body)
        {
            if (_peer == null)
            {
                return;
            }
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)code);
            body?.Invoke(w);
            w.Flush();
            _peer.Send(stream.ToArray());
        }

        private static void Raise(byte code, Receivers receivers, int[] targets, bool cache, int viewId, byte[] content)
        {
            Op(OpCode.RaiseEvent, w =>
            {
                w.Write(code);
                w.Write((byte)receivers);
                Wire.WriteInts(w, targets);
                w.Write(cache);
                w.Write(viewId);
                Wire.WriteBlob(w, content);
            });
        }

        private static void Callbacks<T>(Action<T> call)
        {
            foreach (object target in _targets.ToArray())
            {
                if (!(target is T typed) || (target is UnityEngine.Object o && o == null) || !_targets.Contains(target))
                {
                    continue;
                }
                try
                {
                    call(typed);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ------------------------------------------------------------------ incoming events

        private static void Dispatch(byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            var code = (EventCode)r.ReadByte();
            _serverTime = r.ReadDouble();
            switch (code)
            {
                case EventCode.Connected:
                    _userId = r.ReadString();
                    LocalPlayer.UserId = _userId;
                    _connected = true;
                    Callbacks<IConnectionCallbacks>(c => c.OnConnected());
                    if (_rejoinPending)
                    {
                        _state = ClientState.Joining;
                        string roomName = _lastRoomName;
                        Op(OpCode.RejoinRoom, w => Wire.WriteString(w, roomName));
                    }
                    else
                    {
                        _state = ClientState.ConnectedToMasterServer;
                        Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                    }
                    break;
                case EventCode.JoinedLobby:
                    _inLobby = true;
                    _state = ClientState.JoinedLobby;
                    Callbacks<ILobbyCallbacks>(c => c.OnJoinedLobby());
                    break;
                case EventCode.RoomList:
                {
                    var list = new List<RoomInfo>();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var info = new RoomInfo(Wire.ReadString(r));
                        info.RemovedFromList = r.ReadBoolean();
                        info.playerCount = r.ReadInt32();
                        info.maxPlayers = r.ReadInt32();
                        info.isOpen = r.ReadBoolean();
                        info.isVisible = r.ReadBoolean();
                        info.CustomProperties = Protocol.FromWire(Wire.ReadProps(r));
                        list.Add(info);
                    }
                    Callbacks<ILobbyCallbacks>(c => c.OnRoomListUpdate(list));
                    break;
                }
                case EventCode.CreateRoomFailed:
                case EventCode.JoinRoomFailed:
                {
                    short returnCode = r.ReadInt16();
                    string message = Wire.ReadString(r);
                    bool wasRejoin = _rejoinPending;
                    _rejoinPending = false;
                    _state = _inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMasterServer;
                    if (code == EventCode.CreateRoomFailed)
                    {
                        Callbacks<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(returnCode, message));
                    }
                    else
                    {
                        Callbacks<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(returnCode, message));
                    }
                    if (wasRejoin)
                    {
                        _lastRoomName = null;
                        Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                    }
                    break;
                }
                case EventCode.JoinedRoom:
                    JoinedRoom(r);
                    break;
                case EventCode.LeftRoom:
                    LeaveRoomLocally();
                    _lastRoomName = null;
                    _state = ClientState.ConnectedToMasterServer;
                    Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                    Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                    break;
                case EventCode.PlayerJoined:
                    if (_room != null)
                    {
                        r.ReadBoolean();
                        Player player = ReadActor(r, _room, null);
                        Callbacks<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(player));
                    }
                    break;
                case EventCode.PlayerLeft:
                    if (_room != null)
                    {
                        PlayerLeft(r.ReadInt32(), r.ReadBoolean(), r.ReadInt32());
                    }
                    break;
                case EventCode.RoomOptions:
                    if (_room != null)
                    {
                        ReadOptions(r, _room);
                    }
                    break;
                case EventCode.PlayerProperties:
                {
                    Player player = _room?.GetPlayer(r.ReadInt32());
                    Hashtable changed = Protocol.FromWire(Wire.ReadProps(r));
                    if (player != null)
                    {
                        foreach (KeyValuePair<object, object> entry in changed)
                        {
                            player.CustomProperties[entry.Key] = entry.Value;
                        }
                        Callbacks<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, changed));
                    }
                    break;
                }
                case EventCode.NickName:
                    _room?.GetPlayer(r.ReadInt32())?.SetNickNameQuietly(Wire.ReadString(r));
                    break;
                case EventCode.Custom:
                {
                    byte eventCode = r.ReadByte();
                    int sender = r.ReadInt32();
                    byte[] content = Wire.ReadBlob(r);
                    try
                    {
                        HandleCustom(eventCode, sender, (object[])Protocol.Deserialize(content));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    break;
                }
                case EventCode.Scene:
                {
                    object scene = Protocol.Deserialize(Wire.ReadBlob(r));
                    if (AutomaticallySyncScene && scene != null)
                    {
                        bool loadedItself = scene.Equals(_loadMarker);
                        _loadMarker = null;
                        if (!loadedItself)
                        {
                            LoadSceneLocally(scene);
                        }
                    }
                    break;
                }
            }
        }

        private static void JoinedRoom(BinaryReader r)
        {
            bool created = r.ReadBoolean();
            LocalPlayer.ActorNumber = r.ReadInt32();
            string name = Wire.ReadString(r);
            Room previous = _lastRoom != null && _lastRoom.Name == name ? _lastRoom : null;
            var room = new Room(name);
            ReadOptions(r, room);
            var lobbyKeys = new string[r.ReadInt32()];
            for (int i = 0; i < lobbyKeys.Length; i++)
            {
                lobbyKeys[i] = Protocol.Deserialize(Wire.ReadBlob(r)) as string;
            }
            room.PropertiesListedInLobby = lobbyKeys;
            room.CustomProperties = Protocol.FromWire(Wire.ReadProps(r));
            object scene = Protocol.Deserialize(Wire.ReadBlob(r));
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ReadActor(r, room, previous);
            }
            _room = room;
            _lastRoom = room;
            _lastRoomName = name;
            _state = ClientState.Joined;
            _inLobby = false;
            _rejoinPending = false;
            _loadMarker = null;
            if (created)
            {
                Callbacks<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
            }
            Callbacks<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            if (AutomaticallySyncScene && scene != null && InRoom && !IsActiveScene(scene))
            {
                LoadSceneLocally(scene);
            }
        }

        private static void ReadOptions(BinaryReader r, Room room)
        {
            room.maxPlayers = r.ReadInt32();
            room.isVisible = r.ReadBoolean();
            room.isOpen = r.ReadBoolean();
            room.playerTtl = r.ReadInt32();
            room.PublishUserId = r.ReadBoolean();
            room.AutoCleanUp = r.ReadBoolean();
            room.MasterClientId = r.ReadInt32();
        }

        private static Player ReadActor(BinaryReader r, Room room, Room previous)
        {
            int number = r.ReadInt32();
            Player player = number == LocalPlayer.ActorNumber ? LocalPlayer
                : room.GetPlayer(number) ?? previous?.GetPlayer(number) ?? new Player(number, false);
            player.ActorNumber = number;
            player.SetNickNameQuietly(Wire.ReadString(r));
            string userId = Wire.ReadString(r);
            if (!player.IsLocal)
            {
                player.UserId = userId;
            }
            player.IsInactive = r.ReadBoolean();
            player.CustomProperties = Protocol.FromWire(Wire.ReadProps(r));
            room.Players[number] = player;
            return player;
        }

        private static void PlayerLeft(int actor, bool inactive, int master)
        {
            Player player = _room.GetPlayer(actor);
            if (player == null)
            {
                return;
            }
            if (inactive)
            {
                player.IsInactive = true;
            }
            else
            {
                player.IsInactive = false;
                _room.Players.Remove(actor);
                if (_room.AutoCleanUp)
                {
                    DestroyObjectsOf(actor);
                }
            }
            bool switched = master != _room.MasterClientId;
            _room.MasterClientId = master;
            Callbacks<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(player));
            Player newMaster = _room?.GetPlayer(master);
            if (switched && newMaster != null)
            {
                Callbacks<IInRoomCallbacks>(c => c.OnMasterClientSwitched(newMaster));
            }
        }

        private static void HandleCustom(byte code, int sender, object[] parts)
        {
            switch (code)
            {
                case EvRpc:
                {
                    var viewId = (int)parts[0];
                    var methodName = (string)parts[1];
                    PhotonView view = GetPhotonView(viewId);
                    if (view == null)
                    {
                        Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist.");
                        return;
                    }
                    ExecuteRpc(view, methodName, (object[])parts[2] ?? new object[0], PlayerByActor(sender));
                    break;
                }
                case EvInstantiate:
                    if (_room != null)
                    {
                        InstantiateRemote(sender, parts);
                    }
                    break;
                case EvDestroyPlayer:
                    DestroyObjectsOf((int)parts[0]);
                    break;
                case EvSerialize:
                {
                    // Scene views of different scenes share IDs: an update written in another scene
                    // than the one loaded here is dropped (what PUN's level prefix is for).
                    PhotonView view = GetPhotonView((int)parts[0]);
                    if (view == null || view.IsMine || (int)parts[1] != SceneManager.GetActiveScene().buildIndex)
                    {
                        return;
                    }
                    var stream = new PhotonStream(false, (object[])parts[2]);
                    var info = new PhotonMessageInfo(PlayerByActor(sender), (int)(long)(_serverTime * 1000), view);
                    foreach (IPunObservable observable in view.Observables())
                    {
                        observable.OnPhotonSerializeView(stream, info);
                    }
                    break;
                }
            }
        }
    }
}
