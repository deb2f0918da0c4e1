// Stands in for Photon.Realtime (Photon's LoadBalancing client types): Player, RoomInfo, Room, RoomOptions, TypedLobby, DisconnectCause and the callback interfaces.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using PhotonServer;

namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        DnsExceptionOnConnect,
        ServerAddressInvalid,
        Exception,
        ServerTimeout,
        ClientTimeout,
        DisconnectByServerLogic,
        DisconnectByServerReasonUnknown,
        InvalidAuthentication,
        CustomAuthenticationFailed,
        AuthenticationTicketExpired,
        MaxCcuReached,
        InvalidRegion,
        OperationNotAllowedInCurrentState,
        DisconnectByClientLogic,
        DisconnectByOperationLimit,
        DisconnectByDisconnectMessage,
        ApplicationQuit,
    }

    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoinedLobby,
        Joining,
        ConnectingToGameServer,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected,
    }

    public class TypedLobby
    {
        /// <summary>
        /// This stub's TypedLobby carries no name or type, while Photon's TypedLobby has a Name and
        /// a LobbyType, and its Default is the unnamed lobby of the default type.
        /// </summary>
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        /// <summary>Milliseconds a player's slot is kept after it drops or leaves inactive; -1 forever.</summary>
        public int PlayerTtl;
        /// <summary>Milliseconds an empty room is kept.</summary>
        public int EmptyRoomTtl;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
        public bool PublishUserId;
        public bool CleanupCacheOnLeave = true;
    }

    /// <summary>One player of a room, identified by its actor number (one instance per actor per client).</summary>
    public class Player
    {
        private string _nickName = "";

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string UserId { get; internal set; }
        public bool IsInactive { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public string NickName
        {
            get => _nickName;
            set
            {
                if (IsLocal && value != _nickName)
                {
                    _nickName = value;
                    PhotonNetwork.SendNickName();
                }
                else
                {
                    _nickName = value;
                }
            }
        }

        internal void SetNickNameQuietly(string name)
        {
            _nickName = name ?? "";
        }

        public bool IsMasterClient => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.Players.ContainsKey(ActorNumber)
            && PhotonNetwork.CurrentRoom.MasterClientId == ActorNumber;

        /// <summary>
        /// Sets and syncs this player's properties: in a room they reach the server and every
        /// client (OnPlayerPropertiesUpdate everywhere); out of a room only the local player's
        /// are kept, to go with the next join.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, object webFlags = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }
            Room room = PhotonNetwork.CurrentRoom;
            bool inRoom = PhotonNetwork.InRoom && room.GetPlayer(ActorNumber) == this;
            if (!inRoom && !IsLocal)
            {
                return false;
            }
            var wire = Protocol.ToWire(propertiesToSet);
            foreach (KeyValuePair<object, object> entry in propertiesToSet)
            {
                CustomProperties[entry.Key] = entry.Value;
            }
            if (inRoom)
            {
                PhotonNetwork.SendPlayerProperties(ActorNumber, wire);
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is Player other && other.ActorNumber == ActorNumber;
        }

        public override int GetHashCode()
        {
            return ActorNumber;
        }

        public override string ToString()
        {
            return "#" + ActorNumber.ToString("00") + " '" + NickName + "'" + (IsInactive ? " (inactive)" : "");
        }
    }

    /// <summary>A room as the lobby lists it.</summary>
    public class RoomInfo
    {
        protected internal string name;
        protected internal int maxPlayers;
        protected internal bool isOpen = true;
        protected internal bool isVisible = true;
        protected internal int playerCount;

        public bool RemovedFromList;

        internal RoomInfo(string roomName)
        {
            name = roomName;
        }

        public string Name => name;
        public virtual int PlayerCount => playerCount;
        public int MaxPlayers => maxPlayers;
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public override bool Equals(object obj)
        {
            return obj is RoomInfo other && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + PlayerCount + "/" + MaxPlayers;
        }
    }

    /// <summary>The room this client is in. Option setters change it here and on the server (and so the lobby list).</summary>
    public class Room : RoomInfo
    {
        internal int playerTtl;

        internal Room(string roomName) : base(roomName)
        {
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public string[] PropertiesListedInLobby { get; internal set; } = new string[0];
        public bool PublishUserId { get; internal set; }
        public bool AutoCleanUp { get; internal set; }

        public new string Name => name;
        public override int PlayerCount => Players.Count;

        /// <summary>
        /// Only IsVisible and PlayerTtl have setters on this stub's Room. Photon's Room can also
        /// set IsOpen, MaxPlayers, EmptyRoomTtl and other options, and each of those changes is
        /// sent to the server.
        /// </summary>
        public new bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                PhotonNetwork.SendRoomOption(this, RoomOption.IsVisible, value ? 1 : 0);
            }
        }

        public int PlayerTtl
        {
            get => playerTtl;
            set
            {
                playerTtl = value;
                PhotonNetwork.SendRoomOption(this, RoomOption.PlayerTtl, value);
            }
        }

        public Player GetPlayer(int id, bool findMaster = false)
        {
            if (findMaster && id == 0)
            {
                id = MasterClientId;
            }
            Players.TryGetValue(id, out Player player);
            return player;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}
