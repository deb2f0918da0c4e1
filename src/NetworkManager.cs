using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace AlvoVio
{
/// <summary>
/// Lives over scene loads: connects to Photon, keeps the room's scene in sync, passes players
/// joining and leaving on to the scenes, goes back to the lobby scene when the room is left and
/// rejoins after a dropped connection.
/// </summary>
public class NetworkManager : MonoBehaviourPunCallbacks
{
    public static NetworkManager Instance { get; private set; }

    /// <summary>
    /// The scene the waiting room starts: "GameScene_Turing" for the Turing game, the level select
    /// scene for the Ixletra game.
    /// </summary>
    [SerializeField]
    private string _gameScene = "GameScene_Turing";
    [SerializeField]
    private string _lobbyScene = "Lobby";
    [SerializeField]
    private float _rejoinInterval = 1f;

    private bool _inRoom;

    public string GameScene => _gameScene;

    public event Action<Player> OnPlayerJoinedEvent;
    public event Action<Player> OnPlayerLeftEvent;

    /// <summary>
    /// The lobby scene brings a new NetworkManager each time it loads; only the first one stays.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        PhotonPeer.RegisterType(typeof(Ixletra.GameData), 100, Ixletra.GameData.Serialize, Ixletra.GameData.Deserialize);
        PhotonPeer.RegisterType(typeof(Ixletra.Card), 101, Ixletra.Card.Serialize, Ixletra.Card.Deserialize);
        PhotonPeer.RegisterType(typeof(Turing.TraitCard), 102, Turing.TraitCard.Serialize, Turing.TraitCard.Deserialize);
        PhotonPeer.RegisterType(typeof(Turing.QuestionCard), 103, Turing.QuestionCard.Serialize, Turing.QuestionCard.Deserialize);
        PhotonPeer.RegisterType(typeof(Turing.BackgroundCard), 104, Turing.BackgroundCard.Serialize, Turing.BackgroundCard.Deserialize);

        PhotonNetwork.AutomaticallySyncScene = true;
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    public override void OnConnectedToMaster()
    {
        if (Instance == this && !_inRoom)
        {
            PhotonNetwork.JoinLobby();
        }
    }

    /// <summary>
    /// Every client takes the room's settings from the room properties the lobby created it with.
    /// </summary>
    public override void OnJoinedRoom()
    {
        _inRoom = true;
        Hashtable properties = PhotonNetwork.CurrentRoom.CustomProperties;
        GeneralSettings.IsModeratorPlaying = (bool)properties["IsModeratorPlaying"];
        GeneralSettings.RoundTimer = (int)properties["RoundTimer"];
        GeneralSettings.MaxPlayerAmount = (int)properties["MaxPlayerAmount"];
    }

    /// <summary>
    /// A rejoin that is refused (the slot or the room is gone) leaves the client in the lobby.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        if (ReconnectData.IsRejoining)
        {
            ReconnectData.IsRejoining = false;
            _inRoom = false;
        }
    }

    public override void OnLeftRoom()
    {
        _inRoom = false;
        if (Instance == this)
        {
            SceneManager.LoadScene(_lobbyScene);
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        OnPlayerJoinedEvent?.Invoke(newPlayer);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        OnPlayerLeftEvent?.Invoke(otherPlayer);
    }

    /// <summary>
    /// A dropped connection during a game goes back to the lobby scene and rejoins the room; the
    /// room then brings the client back to its scene with ReconnectData.IsRejoining set.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        if (Instance != this || !_inRoom || cause == DisconnectCause.DisconnectByClientLogic)
        {
            return;
        }
        if (!ReconnectData.IsRejoining)
        {
            ReconnectData.IsRejoining = true;
            SceneManager.LoadScene(_lobbyScene);
        }
        StartCoroutine(Rejoin());
    }

    private IEnumerator Rejoin()
    {
        yield return new WaitForSeconds(_rejoinInterval);
        if (!PhotonNetwork.ReconnectAndRejoin())
        {
            StartCoroutine(Rejoin());
        }
    }
}
}
