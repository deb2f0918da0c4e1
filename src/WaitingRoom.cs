/*
 * Tracks who is in the waiting room and when the game scene loads, using Photon room and player
 * properties. OnSceneLoaded reads the room settings and fills the player list, and NetworkManager
 * join and leave events keep that list current. SetReady stores the local IsReady flag and asks
 * the other clients to redraw. Every frame the master client counts ready players, runs the
 * countdown once at least half are ready, and sends LoadLevel to all. The timer and flags reach
 * the other clients through OnPhotonSerializeView.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
namespace AlvoVio
{
/// <summary>
/// Waiting room before a game: tracks who is in the room, their ready state, and starts the
/// level for everyone once all are ready or a countdown runs out.
/// </summary>
public class WaitingRoom : MonoBehaviour, IPunObservable
{
    [SerializeField]
    private PhotonView _pv;
    [SerializeField]
    private Transform _playeroverviewParent;
    [SerializeField]
    private GameObject _playerPanelPrefab;
    [SerializeField]
    private GameObject _waitingForPlayersPanel;
    [SerializeField]
    private TMP_Text _waitingPanelPlayerCount;
    [SerializeField]
    private TMP_Text _headerText;
    [SerializeField]
    private TMP_Text _timerText;
    [SerializeField]
    private TMP_Text _readybuttonText;
    /// <summary>
    /// Countdown length in seconds, put back whenever fewer than half of the players are ready.
    /// </summary>
    [SerializeField]
    private float _waitingTime = 5;

    /// <summary>
    /// Replaced by the room's MinPlayerAmount on scene load, and by streamed values after that.
    /// </summary>
    [SerializeField]
    private int _minRequiredPlayers;
    [SerializeField]
    private Button _readyButton;
    [SerializeField]
    private Button _forceStartButton;

    private WaitingroomPlayerPanel _localPanel;

    /// <summary>
    /// Players shown and counted for readiness; the master client is left out when the moderator is
    /// not playing.
    /// </summary>
    private List<Player> _players = new List<Player>();
    private Hashtable _playerHash = new Hashtable();
    private float _waitingTimer;
    private bool _isLevelLoaded;
    private bool _enoughPlayersJoined;
    private bool _halfPlayersReady;
    private bool _isModeratorPlaying = true;
    private bool _forceStart;

    void Awake()
    {
        // Subscribing in Awake matters: sceneLoaded fires after Awake but before Start, so
        // OnSceneLoaded runs for the scene holding this object and Start already sees
        // _isModeratorPlaying from the room.
        SceneManager.sceneLoaded += OnSceneLoaded;
        NetworkManager.Instance.OnPlayerJoinedEvent += OnPlayerEnteredRoom;
        NetworkManager.Instance.OnPlayerLeftEvent += OnPlayerLeftRoom;
        ReconnectData.IsRejoining = false;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "WaitingRoom")
        {
            // These unboxing casts throw if the room lacks either key or holds another type under
            // it.
            _isModeratorPlaying = (bool)PhotonNetwork.CurrentRoom.CustomProperties["IsModeratorPlaying"];
            _minRequiredPlayers = (int)PhotonNetwork.CurrentRoom.CustomProperties["MinPlayerAmount"];
            
            _players.AddRange(PhotonNetwork.PlayerList);
            if(!_isModeratorPlaying)
            {
                foreach(Player p in _players)
                {
                    if(p.IsMasterClient)
                    {
                        _players.Remove(p);
                        break;
                    }
                }
            }
            
            _playerHash = new Hashtable();
            // Update and DrawPlayers unbox every listed player's IsReady property, so each player
            // must already carry it; this only prepares the local copy and does not send it.
            _playerHash.Add("IsReady", false);
            DrawPlayers();
            _headerText.text = "Kamer: " + PhotonNetwork.CurrentRoom.Name;
            _waitingTimer = _waitingTime;
        }
    }

    void Start()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if(!_isModeratorPlaying)
            {
                _readyButton.gameObject.SetActive(false);
                _forceStartButton.gameObject.SetActive(true);
            }
            else
            {
                _readyButton?.gameObject.SetActive(true);
                _forceStartButton?.gameObject.SetActive(false);
            }
        }
        else
        {
            _readyButton?.gameObject.SetActive(true);
            _forceStartButton?.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (_players.Count > 0)
            {
                // Once the list reaches GeneralSettings.MaxPlayerAmount, the room is hidden from
                // room listings; nothing here makes it visible again if players leave.
                if (_players.Count >= GeneralSettings.MaxPlayerAmount)
                {
                    if (PhotonNetwork.CurrentRoom.IsVisible)
                    {
                        PhotonNetwork.CurrentRoom.IsVisible = false;
                    }
                }
                bool allready = true;
                int readyCounter = 0;
                foreach (Player p in _players)
                {
                    if (!(bool)p.CustomProperties["IsReady"])
                    {
                        allready = false;
                    }
                    else
                    {
                        readyCounter++;
                    }
                }
                // Half is rounded in the players' favour: with 5 players, 3 ready is enough since
                // 3 >= 2.5, and with 4 players, 2 are enough.
                if (readyCounter >= ((float)_players.Count / 2))
                {
                    _halfPlayersReady = true;
                }
                else
                {
                    _halfPlayersReady = false;
                    _waitingTimer = _waitingTime;
                }

                // Either everyone is ready or the countdown has passed zero, with at least the
                // required players; _isLevelLoaded keeps the RPC from being sent again every frame.
                if ((allready || _waitingTimer < 0) && _players.Count >= _minRequiredPlayers)
                {
                    if (!_isLevelLoaded)
                    {
                        _pv.RPC("LoadLevel", RpcTarget.All);
                    }
                }
            }
        }
        // _forceStart is set only on the client whose button called ForceStart. That client then
        // sends LoadLevel to all without the ready or player count checks.
        if (_forceStart)
        {
            if(!_isLevelLoaded)
            {
                _pv.RPC("LoadLevel", RpcTarget.All);
            }
        }

        // This part runs on every client and uses that client's own _players list to choose
        // between the waiting panel and the ready button.
        if (PhotonNetwork.CurrentRoom != null)
        {
            if (_players.Count >= _minRequiredPlayers)
            {
                _waitingForPlayersPanel.SetActive(false);
                _enoughPlayersJoined = true;
                // A master that only moderates keeps the force start button instead.
                _readyButton.gameObject.SetActive(!PhotonNetwork.IsMasterClient || _isModeratorPlaying);
            }
            else
            {
                _enoughPlayersJoined = false;
                _waitingPanelPlayerCount.text = string.Format("{0} / {1}", _players.Count, _minRequiredPlayers);
                _waitingForPlayersPanel.SetActive(true);
                _readyButton.gameObject.SetActive(false);
            }
        }

        if (_enoughPlayersJoined && _halfPlayersReady)
        {
            // Only the master lowers the timer; other clients show the value streamed in through
            // OnPhotonSerializeView.
            if (PhotonNetwork.IsMasterClient)
            {
                _waitingTimer -= Time.deltaTime;
            }
            if (!_timerText.gameObject.activeInHierarchy)
                _timerText.gameObject.SetActive(true);

            if (!_isLevelLoaded)
            {
                int minutes = Mathf.FloorToInt(_waitingTimer / 60);
                int seconds = Mathf.FloorToInt(_waitingTimer % 60);
                _timerText.text = "Start in: " + minutes.ToString("00") + ":" + seconds.ToString("00");
            }
        }
        else
        {
            if (_timerText.gameObject.activeInHierarchy)
                _timerText.gameObject.SetActive(false);
        }
    }

    public void ForceStart()
    {
        _forceStart = true;
    }

    public void SetReady()
    {
        // Flips the stored flag and writes it to this client's Photon properties. It then tells
        // the others by RPC to redraw their lists, and updates the local row and the button label
        // to offer the opposite action.
        bool ready = !(bool)_playerHash["IsReady"];
        if (ready)
        {
            _playerHash["IsReady"] = true;
            if (!PhotonNetwork.LocalPlayer.SetCustomProperties(_playerHash))
            {
                Debug.LogError("Didn't set the custom property");
            }
            _pv.RPC("UpdatePlayerList", RpcTarget.Others);
            _localPanel.SetReady(ready);
            _readybuttonText.text = "Niet gereed";
        }
        else
        {
            _playerHash["IsReady"] = false;
            if (!PhotonNetwork.LocalPlayer.SetCustomProperties(_playerHash))
            {
                Debug.LogError("Didn't set the custom property");
            }
            _pv.RPC("UpdatePlayerList", RpcTarget.Others);
            _localPanel.SetReady(ready);
            _readybuttonText.text = "Gereed";
        }
    }


    [PunRPC]
    public void LoadLevel()
    {
        // Each client clears its own IsReady before loading, so the flag reads false afterwards;
        // because of the _isLevelLoaded guard, later calls only repeat that reset.
        _playerHash["IsReady"] = false;
        PhotonNetwork.LocalPlayer.SetCustomProperties(_playerHash);
        
        if (!_isLevelLoaded)
        {
            PhotonNetwork.LoadLevel(NetworkManager.Instance.GameScene);
            _isLevelLoaded = true;
            PhotonNetwork.CurrentRoom.IsVisible = false;
        }
    }

    [PunRPC]
    public void UpdatePlayerList()
    {
        DrawPlayers();
    }

    private void DrawPlayers()
    {
        // Rebuilds the rows from scratch: every child is destroyed, then one panel per listed
        // player is stacked downward by the prefab's rect height; e.g. with 40-unit rows, the
        // third row sits at y = -80.
        if (_playeroverviewParent == null)
        {
            return;
        }

        // Destroy takes effect at the end of the frame, so removing children does not disturb this
        // loop.
        foreach (Transform t in _playeroverviewParent)
        {
            Destroy(t.gameObject);
        }

        int amount = 0;
        float height = _playerPanelPrefab.GetComponent<RectTransform>().rect.height;
        foreach (Player p in _players)
        {
            GameObject playerPanel = Instantiate(_playerPanelPrefab, _playeroverviewParent.transform);
            playerPanel.transform.localPosition = new Vector3(0, -height * amount, 0);
            WaitingroomPlayerPanel panel = playerPanel.GetComponent<WaitingroomPlayerPanel>();
            panel.SetNameField(p.NickName);
            
            if (p.IsLocal)
            {
                _localPanel = panel;
            }

            if ((bool)p.CustomProperties["IsReady"])
            {
                panel.SetReady(true);
            }
            else
            {
                panel.SetReady(false);
            }

            amount++;
        }
    }

    public void LeaveRoom()
    {
        // The list and the property table are emptied; OnSceneLoaded builds them again on the next
        // waiting room load.
        PhotonNetwork.LeaveRoom();
        _players = new List<Player>();
        _playerHash = new Hashtable();
    }

    private void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Newcomers other than the master client are always listed; a joining master client is
        // listed only when the moderator is playing.
        if(!newPlayer.IsMasterClient)
        {
            _players.Add(newPlayer);
        }
        else if(newPlayer.IsMasterClient && _isModeratorPlaying)
        {
            Debug.Log("Adding moderator");
            _players.Add(newPlayer);
        }
        DrawPlayers();
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Only listed players are removed, so a moderator who was never listed just causes a
        // redraw.
        if (_players.Contains(otherPlayer))
        {
            _players.Remove(otherPlayer);
        }
        DrawPlayers();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Serialize writes these fields when this view is sending and overwrites them when
        // receiving, so the order must match on both ends. Receivers take the sender's timer,
        // threshold and flags.
        stream.Serialize(ref _minRequiredPlayers);
        stream.Serialize(ref _waitingTimer);
        stream.Serialize(ref _isLevelLoaded);
        stream.Serialize(ref _halfPlayersReady);
        stream.Serialize(ref _isModeratorPlaying);
    }


}
}
