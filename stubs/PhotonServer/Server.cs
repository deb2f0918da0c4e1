// Stands in for the Photon cloud (name, master and game servers in one): connections, the lobby's room list, rooms with actors and properties, and the event relay and room cache.
using System;
using System.Collections.Generic;
using System.IO;

namespace PhotonServer
{
    /// <summary>
    /// One server per run, shared by every client of that run. It keeps plain state (rooms,
    /// actors, properties as bytes, cached events as bytes) and handles each operation
    /// synchronously when a client sends it, queueing the resulting events into the inboxes of
    /// the recipients. Time is the simulated time the clients report (the largest seen), so TTLs
    /// run on the same clock as the frames.
    /// </summary>
    public sealed class Server
    {
        private readonly List<Peer> _peers = new List<Peer>();
        private readonly List<ServerRoom> _rooms = new List<ServerRoom>();
        private int _nextUserId;
        private int _nextRoomName;

        /// <summary>Simulated seconds: the latest time a client reported through Peer.Service.</summary>
        public double Now { get; private set; }

        /// <summary>
        /// Opens a connection. A client that had a user id before passes it to be known again
        /// (needed to rejoin its slot); null gets a new one. The first event in the inbox is
        /// Connected with the user id.
        /// </summary>
        public Peer Connect(string userId)
        {
            // Connect takes no app id, app version or region, and it never refuses a connection.
            // Photon's name and master servers check the app id and can reject a client, for
            // example with MaxCcuReached or InvalidAuthentication.
            var peer = new Peer(this, string.IsNullOrEmpty(userId) ? "user-" + (++_nextUserId) : userId);
            _peers.Add(peer);
            peer.Enqueue(Event(EventCode.Connected, w => w.Write(peer.UserId)));
            return peer;
        }

        internal void Close(Peer peer)
        {
            if (peer.Room != null)
            {
                Leave(peer, true, false);
            }
            peer.InLobby = false;
            _peers.Remove(peer);
        }

        internal void Service(double time)
        {
            if (time > Now)
            {
                Now = time;
            }
            foreach (ServerRoom room in _rooms.ToArray())
            {
                foreach (Actor actor in room.Actors.ToArray())
                {
                    if (actor.Peer == null && room.PlayerTtl >= 0 && Now - actor.InactiveSince >= room.PlayerTtl / 1000.0)
                    {
                        RemoveActor(room, actor);
                    }
                }
                if (room.Actors.Count == 0 && room.EmptySince >= 0 && Now - room.EmptySince >= room.EmptyRoomTtl / 1000.0)
                {
                    RemoveRoom(room);
                }
            }
        }

        internal void Handle(Peer peer, byte[] op)
        {
            var r = new BinaryReader(new MemoryStream(op));
            var code = (OpCode)r.ReadByte();
            switch (code)
            {
                case OpCode.JoinLobby:
                    if (peer.Room == null)
                    {
                        peer.InLobby = true;
                        peer.Enqueue(Event(EventCode.JoinedLobby, null));
                        var listed = _rooms.FindAll(x => x.IsVisible);
                        peer.Enqueue(Event(EventCode.RoomList, w =>
                        {
                            w.Write(listed.Count);
                            foreach (ServerRoom room in listed)
                            {
                                WriteListing(w, room, false);
                            }
                        }));
                    }
                    break;
                case OpCode.CreateRoom:
                    CreateRoom(peer, r);
                    break;
                case OpCode.JoinRoom:
                    JoinRoom(peer, r);
                    break;
                case OpCode.RejoinRoom:
                    RejoinRoom(peer, Wire.ReadString(r));
                    break;
                case OpCode.LeaveRoom:
                    if (peer.Room != null)
                    {
                        Leave(peer, r.ReadBoolean(), true);
                    }
                    break;
                default:
                    if (peer.Room != null)
                    {
                        HandleInRoom(peer, peer.Room, code, r);
                    }
                    break;
            }
        }

        private void CreateRoom(Peer peer, BinaryReader r)
        {
            string name = Wire.ReadString(r);
            var room = new ServerRoom
            {
                MaxPlayers = r.ReadInt32(),
                IsVisible = r.ReadBoolean(),
                IsOpen = r.ReadBoolean(),
                PlayerTtl = r.ReadInt32(),
                EmptyRoomTtl = r.ReadInt32(),
                PublishUserId = r.ReadBoolean(),
                CleanupCacheOnLeave = r.ReadBoolean(),
            };
            int lobbyKeys = r.ReadInt32();
            for (int i = 0; i < lobbyKeys; i++)
            {
                room.LobbyKeys.Add(Wire.ReadBlob(r));
            }
            Merge(room.Properties, Wire.ReadProps(r));
            string nick = Wire.ReadString(r);
            var playerProps = Wire.ReadProps(r);

            if (peer.Room != null)
            {
                Fail(peer, EventCode.CreateRoomFailed, ReturnCode.OperationNotAllowedInCurrentState, "Already in a room.");
                return;
            }
            // An empty name gets a counter-based name here. Photon's server assigns a GUID string
            // as the room name instead.
            if (string.IsNullOrEmpty(name))
            {
                do
                {
                    name = "Room-" + (++_nextRoomName);
                }
                while (FindRoom(name) != null);
            }
            if (FindRoom(name) != null)
            {
                Fail(peer, EventCode.CreateRoomFailed, ReturnCode.GameIdAlreadyExists, "A game with the name \"" + name + "\" already exists.");
                return;
            }
            room.Name = name;
            _rooms.Add(room);
            AddActor(room, peer, nick, playerProps, true);
        }

        private void JoinRoom(Peer peer, BinaryReader r)
        {
            string name = Wire.ReadString(r);
            string nick = Wire.ReadString(r);
            var playerProps = Wire.ReadProps(r);
            ServerRoom room = FindRoom(name);
            Actor same = room?.Actors.Find(a => a.UserId == peer.UserId);
            if (peer.Room != null)
            {
                Fail(peer, EventCode.JoinRoomFailed, ReturnCode.JoinFailedPeerAlreadyJoined, "Already in a room.");
            }
            else if (room == null)
            {
                Fail(peer, EventCode.JoinRoomFailed, ReturnCode.GameDoesNotExist, "The game \"" + name + "\" does not exist.");
            }
            else if (same != null)
            {
                Fail(peer, EventCode.JoinRoomFailed, same.Peer != null ? ReturnCode.JoinFailedFoundActiveJoiner : ReturnCode.JoinFailedFoundInactiveJoiner,
                    "This user is already in the game \"" + name + "\".");
            }
            else if (!room.IsOpen)
            {
                Fail(peer, EventCode.JoinRoomFailed, ReturnCode.GameClosed, "The game \"" + name + "\" is closed.");
            }
            else if (room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers)
            {
                Fail(peer, EventCode.JoinRoomFailed, ReturnCode.GameFull, "The game \"" + name + "\" is full.");
            }
            else
            {
                AddActor(room, peer, nick, playerProps, false);
            }
        }

        private void RejoinRoom(Peer peer, string name)
        {
            ServerRoom room = FindRoom(name);
            Actor actor = room?.Actors.Find(a => a.UserId == peer.UserId);
            if (peer.Room != null)
            {
                Fail(peer, EventCode.JoinRoomFailed, ReturnCode.JoinFailedPeerAlreadyJoined, "Already in a room.");
                return;
            }
            if (room == null)
            {
                Fail(peer, EventCode.JoinRoomFailed, ReturnCode.GameDoesNotExist, "The game \"" + name + "\" does not exist.");
                return;
            }
            if (actor == null || actor.Peer != null)
            {
                Fail(peer, EventCode.JoinRoomFailed, actor == null ? ReturnCode.JoinFailedWithRejoinerNotFound : ReturnCode.JoinFailedFoundActiveJoiner,
                    actor == null ? "No slot of this user is kept in \"" + name + "\"." : "This user is already active in \"" + name + "\".");
                return;
            }
            actor.Peer = peer;
            Enter(room, peer, actor, false, true);
        }

        private void AddActor(ServerRoom room, Peer peer, string nick, List<KeyValuePair<byte[], byte[]>> props, bool created)
        {
            var actor = new Actor { Number = ++room.LastActorNumber, NickName = nick, UserId = peer.UserId, Peer = peer };
            Merge(actor.Properties, props);
            room.Actors.Add(actor);
            Enter(room, peer, actor, created, false);
        }

        private void Enter(ServerRoom room, Peer peer, Actor actor, bool created, bool rejoined)
        {
            peer.Room = room;
            peer.Actor = actor;
            peer.InLobby = false;
            room.EmptySince = -1;
            if (room.MasterActor == 0)
            {
                room.MasterActor = actor.Number;
            }
            peer.Enqueue(Event(EventCode.JoinedRoom, w =>
            {
                w.Write(created);
                w.Write(actor.Number);
                Wire.WriteString(w, room.Name);
                WriteOptions(w, room);
                w.Write(room.LobbyKeys.Count);
                foreach (byte[] key in room.LobbyKeys)
                {
                    Wire.WriteBlob(w, key);
                }
                Wire.WriteProps(w, room.Properties);
                Wire.WriteBlob(w, room.Scene);
                w.Write(room.Actors.Count);
                foreach (Actor a in room.Actors)
                {
                    WriteActor(w, room, a, actor);
                }
            }));
            foreach (Actor other in room.Actors)
            {
                if (other != actor && other.Peer != null)
                {
                    other.Peer.Enqueue(Event(EventCode.PlayerJoined, w =>
                    {
                        w.Write(rejoined);
                        WriteActor(w, room, actor, other);
                    }));
                }
            }
            foreach (CachedEvent cached in room.Cache)
            {
                peer.Enqueue(CustomEvent(cached.Code, cached.Sender, cached.Content));
            }
            UpdateLobby(room);
        }

        private void Leave(Peer peer, bool becomeInactive, bool tellLeaver)
        {
            ServerRoom room = peer.Room;
            Actor actor = peer.Actor;
            peer.Room = null;
            peer.Actor = null;
            if (becomeInactive && room.PlayerTtl != 0)
            {
                actor.Peer = null;
                actor.InactiveSince = Now;
                PlayerLeft(room, actor, true);
            }
            else
            {
                RemoveActor(room, actor);
            }
            if (tellLeaver)
            {
                peer.Enqueue(Event(EventCode.LeftRoom, null));
            }
        }

        private void RemoveActor(ServerRoom room, Actor actor)
        {
            room.Actors.Remove(actor);
            if (room.CleanupCacheOnLeave)
            {
                room.Cache.RemoveAll(c => c.Sender == actor.Number);
            }
            PlayerLeft(room, actor, false);
            if (room.Actors.Count == 0)
            {
                room.EmptySince = Now;
                // No upper limit on EmptyRoomTtl is enforced here. Photon Cloud caps how long an
                // empty room may be kept.
                if (room.EmptyRoomTtl <= 0)
                {
                    RemoveRoom(room);
                }
            }
        }

        private void PlayerLeft(ServerRoom room, Actor actor, bool inactive)
        {
            if (room.MasterActor == actor.Number)
            {
                Actor next = null;
                foreach (Actor a in room.Actors)
                {
                    if (a.Peer != null && (next == null || a.Number < next.Number))
                    {
                        next = a;
                    }
                }
                room.MasterActor = next?.Number ?? 0;
            }
            Broadcast(room, null, Event(EventCode.PlayerLeft, w =>
            {
                w.Write(actor.Number);
                w.Write(inactive);
                w.Write(room.MasterActor);
            }));
            UpdateLobby(room);
        }

        private void RemoveRoom(ServerRoom room)
        {
            room.IsVisible = false;
            UpdateLobby(room);
            _rooms.Remove(room);
        }

        private void HandleInRoom(Peer peer, ServerRoom room, OpCode code, BinaryReader r)
        {
            switch (code)
            {
                case OpCode.SetPlayerProperties:
                {
                    int target = r.ReadInt32();
                    var props = Wire.ReadProps(r);
                    Actor actor = room.Actors.Find(a => a.Number == target);
                    if (actor != null)
                    {
                        Merge(actor.Properties, props);
                        Broadcast(room, null, Event(EventCode.PlayerProperties, w =>
                        {
                            w.Write(target);
                            Wire.WriteProps(w, props);
                        }));
                    }
                    break;
                }
                case OpCode.SetRoomOptions:
                {
                    var option = (RoomOption)r.ReadByte();
                    int value = r.ReadInt32();
                    switch (option)
                    {
                        case RoomOption.IsVisible:
                            room.IsVisible = value != 0;
                            break;
                        case RoomOption.PlayerTtl:
                            room.PlayerTtl = value;
                            break;
                    }
                    Broadcast(room, null, Event(EventCode.RoomOptions, w => WriteOptions(w, room)));
                    UpdateLobby(room);
                    break;
                }
                case OpCode.SetNickName:
                {
                    Actor actor = peer.Actor;
                    actor.NickName = Wire.ReadString(r);
                    Broadcast(room, actor, Event(EventCode.NickName, w =>
                    {
                        w.Write(actor.Number);
                        Wire.WriteString(w, actor.NickName);
                    }));
                    break;
                }
                case OpCode.RaiseEvent:
                {
                    byte eventCode = r.ReadByte();
                    var receivers = (Receivers)r.ReadByte();
                    int[] targets = Wire.ReadInts(r);
                    // Caching is a single flag here that appends to the room cache, and entries
                    // are dropped only through RemoveCache or the sender's removal. Photon's
                    // RaiseEvent offers several caching modes, such as AddToRoomCacheGlobal, which
                    // keeps an event after its sender leaves, and removal or slice options that
                    // are set on the event itself.
                    bool cache = r.ReadBoolean();
                    int viewId = r.ReadInt32();
                    byte[] content = Wire.ReadBlob(r);
                    int sender = peer.Actor.Number;
                    if (cache)
                    {
                        room.Cache.Add(new CachedEvent { Sender = sender, Code = eventCode, ViewId = viewId, Content = content });
                    }
                    byte[] ev = CustomEvent(eventCode, sender, content);
                    foreach (Actor a in room.Actors)
                    {
                        bool send = receivers == Receivers.All
                            || (receivers == Receivers.Others && a.Number != sender)
                            || (receivers == Receivers.MasterClient && a.Number == room.MasterActor)
                            || (receivers == Receivers.Actors && Array.IndexOf(targets, a.Number) >= 0);
                        if (send && a.Peer != null)
                        {
                            a.Peer.Enqueue(ev);
                        }
                    }
                    break;
                }
                case OpCode.RemoveCache:
                {
                    int actorFilter = r.ReadInt32();
                    byte codeFilter = r.ReadByte();
                    int viewFilter = r.ReadInt32();
                    room.Cache.RemoveAll(c => (actorFilter == 0 || c.Sender == actorFilter)
                        && (codeFilter == 0 || c.Code == codeFilter)
                        && (viewFilter == 0 || c.ViewId == viewFilter));
                    break;
                }
                case OpCode.SetScene:
                {
                    room.Scene = Wire.ReadBlob(r);
                    Broadcast(room, peer.Actor, Event(EventCode.Scene, w => Wire.WriteBlob(w, room.Scene)));
                    break;
                }
            }
        }

        private void UpdateLobby(ServerRoom room)
        {
            bool listed = room.IsVisible;
            if (!listed && !room.Listed)
            {
                return;
            }
            room.Listed = listed;
            // Lobby peers get every change as soon as it happens here. Photon's master server
            // collects room list changes and sends them to the lobby in periodic batches.
            byte[] ev = Event(EventCode.RoomList, w =>
            {
                w.Write(1);
                WriteListing(w, room, !listed);
            });
            foreach (Peer p in _peers)
            {
                if (p.InLobby)
                {
                    p.Enqueue(ev);
                }
            }
        }

        private static void WriteListing(BinaryWriter w, ServerRoom room, bool removed)
        {
            Wire.WriteString(w, room.Name);
            w.Write(removed);
            w.Write(room.Actors.Count);
            w.Write(room.MaxPlayers);
            w.Write(room.IsOpen);
            w.Write(room.IsVisible);
            var lobbyProps = room.Properties.FindAll(p => room.LobbyKeys.Exists(k => Wire.SameBytes(k, p.Key)));
            Wire.WriteProps(w, lobbyProps);
        }

        private static void WriteOptions(BinaryWriter w, ServerRoom room)
        {
            w.Write(room.MaxPlayers);
            w.Write(room.IsVisible);
            w.Write(room.IsOpen);
            w.Write(room.PlayerTtl);
            w.Write(room.PublishUserId);
            w.Write(room.CleanupCacheOnLeave);
            w.Write(room.MasterActor);
        }

        private static void WriteActor(BinaryWriter w, ServerRoom room, Actor actor, Actor reader)
        {
            w.Write(actor.Number);
            Wire.WriteString(w, actor.NickName);
            Wire.WriteString(w, room.PublishUserId || actor == reader ? actor.UserId : null);
            w.Write(actor.Peer == null);
            Wire.WriteProps(w, actor.Properties);
        }

        private void Broadcast(ServerRoom room, Actor except, byte[] ev)
        {
            foreach (Actor a in room.Actors)
            {
                if (a != except && a.Peer != null)
                {
                    a.Peer.Enqueue(ev);
                }
            }
        }

        private void Fail(Peer peer, EventCode code, short returnCode, string message)
        {
            peer.Enqueue(Event(code, w =>
            {
                w.Write(returnCode);
                Wire.WriteString(w, message);
            }));
        }

        private ServerRoom FindRoom(string name)
        {
            return _rooms.Find(x => x.Name == name);
        }

        private static void Merge(List<KeyValuePair<byte[], byte[]>> target, List<KeyValuePair<byte[], byte[]>> changes)
        {
            foreach (KeyValuePair<byte[], byte[]> change in changes)
            {
                int at = target.FindIndex(p => Wire.SameBytes(p.Key, change.Key));
                if (at >= 0)
                {
                    target[at] = change;
                }
                else
                {
                    target.Add(change);
                }
            }
        }

        private byte[] CustomEvent(byte code, int sender, byte[] content)
        {
            return Event(EventCode.Custom, w =>
            {
                w.Write(code);
                w.Write(sender);
                Wire.WriteBlob(w, content);
            });
        }

        private byte[] Event(EventCode code, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)code);
            w.Write(Now);
            body?.Invoke(w);
            w.Flush();
            return stream.ToArray();
        }

        internal sealed class ServerRoom
        {
            public string Name;
            public int MaxPlayers;
            public bool IsVisible;
            public bool IsOpen;
            public int PlayerTtl;
            public int EmptyRoomTtl;
            public bool PublishUserId;
            public bool CleanupCacheOnLeave;
            public readonly List<byte[]> LobbyKeys = new List<byte[]>();
            public readonly List<KeyValuePair<byte[], byte[]>> Properties = new List<KeyValuePair<byte[], byte[]>>();
            public readonly List<Actor> Actors = new List<Actor>();
            public readonly List<CachedEvent> Cache = new List<CachedEvent>();
            public int LastActorNumber;
            public int MasterActor;
            public byte[] Scene;
            public double EmptySince = -1;
            public bool Listed;
        }

        internal sealed class Actor
        {
            public int Number;
            public string NickName;
            public string UserId;
            public Peer Peer;
            public double InactiveSince;
            public readonly List<KeyValuePair<byte[], byte[]>> Properties = new List<KeyValuePair<byte[], byte[]>>();
        }

        internal sealed class CachedEvent
        {
            public int Sender;
            public byte Code;
            public int ViewId;
            public byte[] Content;
        }
    }

    /// <summary>
    /// One client connection. Operations go in with Send (handled at once); events come out of
    /// the inbox with TryReceive, in order. Close ends the connection (an actor in a room becomes
    /// inactive when the room keeps slots, as when a link times out).
    /// </summary>
    public sealed class Peer
    {
        private readonly Server _server;
        private readonly Queue<byte[]> _inbox = new Queue<byte[]>();

        internal Peer(Server server, string userId)
        {
            _server = server;
            UserId = userId;
            IsConnected = true;
        }

        public string UserId { get; }
        public bool IsConnected { get; private set; }
        internal bool InLobby;
        internal Server.ServerRoom Room;
        internal Server.Actor Actor;

        public void Send(byte[] operation)
        {
            if (IsConnected)
            {
                _server.Handle(this, operation);
            }
        }

        /// <summary>Events waiting to be received.</summary>
        public int Pending => _inbox.Count;

        public bool TryReceive(out byte[] ev)
        {
            if (_inbox.Count > 0)
            {
                ev = _inbox.Dequeue();
                return true;
            }
            ev = null;
            return false;
        }

        /// <summary>Reports the client's simulated time; the server runs its timers (player and room TTLs) on it.</summary>
        public void Service(double clientTime)
        {
            if (IsConnected)
            {
                _server.Service(clientTime);
            }
        }

        public void Close()
        {
            if (IsConnected)
            {
                IsConnected = false;
                _inbox.Clear();
                _server.Close(this);
            }
        }

        internal void Enqueue(byte[] ev)
        {
            if (IsConnected)
            {
                _inbox.Enqueue(ev);
            }
        }
    }
}
