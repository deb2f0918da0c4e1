using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace AlvoVio
{
/// <summary>
/// Lists the open rooms, holds the options the room panels set, creates and joins rooms and
/// brings a player who joined a room to the waiting room.
/// </summary>
public class Lobby : MonoBehaviourPunCallbacks
{
    [SerializeField]
    private Transform _roomListParent;
    [SerializeField]
    private RoomListing _roomListingPrefab;
    [SerializeField]
    private string _waitingRoomScene = "WaitingRoom";
    [SerializeField]
    private int _turingMinPlayers = 4;
    [SerializeField]
    private int _turingMaxPlayers = 8;
    [SerializeField]
    private int _aiGameMinPlayers = 1;
    [SerializeField]
    private int _aiGameMaxPlayers = 4;

    private LobbyUIManager _lobbyUI;
    private readonly Dictionary<string, RoomInfo> _rooms = new Dictionary<string, RoomInfo>();

    public string RoomName { get; set; } = "";
    /// <summary>
    /// Turing round length in seconds.
    /// </summary>
    public int RoundTime { get; set; } = 300;
    public int PlayerAmount { get; set; } = 4;
    public bool ModeratorIsPlaying { get; set; } = true;
    public int TuringMinPlayers => _turingMinPlayers;
    public int TuringMaxPlayers => _turingMaxPlayers;

    private void Awake()
    {
        _lobbyUI = FindObjectOfType<LobbyUIManager>();
    }

    public override void OnJoinedLobby()
    {
        _rooms.Clear();
        DrawRooms();
        _lobbyUI.SetRoomOptionsActive(true);
    }

    /// <summary>
    /// The list holds only the changes; a room that is removed, hidden or closed leaves the list.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo room in roomList)
        {
            if (room.RemovedFromList || !room.IsVisible || !room.IsOpen)
            {
                _rooms.Remove(room.Name);
            }
            else
            {
                _rooms[room.Name] = room;
            }
        }
        DrawRooms();
    }

    private void DrawRooms()
    {
        foreach (Transform listing in _roomListParent)
        {
            Destroy(listing.gameObject);
        }
        foreach (RoomInfo room in _rooms.Values)
        {
            RoomListing listing = Instantiate(_roomListingPrefab, _roomListParent);
            listing.SetNameField(room.Name);
            listing.SetPlayercountField(room.PlayerCount + " / " + room.MaxPlayers);
            string roomName = room.Name;
            listing.AddButtonListener(() =>
            {
                SetUnready();
                PhotonNetwork.JoinRoom(roomName);
            });
        }
        _lobbyUI.SetNoRoomsTextActive(_rooms.Count == 0);
    }

    /// <summary>
    /// A Turing room takes the chosen amount of players, plus a seat for a moderator who does not
    /// play; an Ixletra room always has its moderator playing.
    /// </summary>
    public void CreateRoom()
    {
        bool isTuring = NetworkManager.Instance.GameScene.Contains("Turing");
        int maxPlayers = isTuring ? PlayerAmount : _aiGameMaxPlayers;
        bool moderatorIsPlaying = !isTuring || ModeratorIsPlaying;

        RoomOptions options = new RoomOptions
        {
            MaxPlayers = maxPlayers + (moderatorIsPlaying ? 0 : 1),
            IsVisible = true,
            IsOpen = true,
            PublishUserId = true,
            CustomRoomProperties = new Hashtable
            {
                { "IsModeratorPlaying", moderatorIsPlaying },
                { "MinPlayerAmount", isTuring ? PlayerAmount : _aiGameMinPlayers },
                { "MaxPlayerAmount", maxPlayers },
                { "RoundTimer", RoundTime },
            },
        };
        SetUnready();
        PhotonNetwork.CreateRoom(RoomName, options, TypedLobby.Default);
    }

    /// <summary>
    /// Every player enters a room unready; set before joining, the property travels with the join.
    /// </summary>
    private void SetUnready()
    {
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "IsReady", false } });
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        ShowError(message);
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        ShowError(message);
    }

    private void ShowError(string message)
    {
        _lobbyUI.ErrorMessage.text = message;
        _lobbyUI.ErrorMessage.gameObject.SetActive(true);
    }

    /// <summary>
    /// The room's first player takes everyone to the waiting room; later players follow the room's
    /// scene.
    /// </summary>
    public override void OnJoinedRoom()
    {
        if (PhotonNetwork.IsMasterClient && !ReconnectData.IsRejoining)
        {
            PhotonNetwork.LoadLevel(_waitingRoomScene);
        }
    }
}
}
