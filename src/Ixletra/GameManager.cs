/*
 * Runs a networked, turn-based card game in which players place cards into a shared queue that
 * then drives a robot across a grid, with the Photon master client as the only client that
 * advances the game. Awake builds the card instances and, on the master, a shuffled deck. Start
 * spawns or recovers the local PlayerContext. FixedUpdate then steps the master through Setup,
 * PlayCardsPhase, ExecuteCardsPhase and NextRoundReset until a Win or Fail state. Shared round
 * state lives in one GameData object that the master pushes to other clients through SyncData,
 * while hands, played cards, robot moves and screens are spread by RPCs. A disconnect freezes the
 * state machine until every player is back or a 120 second timeout sends everyone out of the room.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Acts as a scene singleton and as the observed component of its PhotonView, so
    /// OnPhotonSerializeView is the hook that pushes GameData from the writing side to the others.
    /// </summary>
    public class GameManager : MonoBehaviourPun, IPunObservable
    {
        #region Members
        public GridContext Grid;
        /// <summary>
        /// Replaced in Awake by a runtime copy made with Instantiate before Init is called, so
        /// changes made during play land on the copy and not on the assigned asset.
        /// </summary>
        public AIGameContext GameContext;

        //If we need to dynamicly change levels into the next one
        public bool IsLastLevelInChapter = false;
        /// <summary>
        /// When true, NextRoundReset hands each played card back to the player who played it; when
        /// false, played cards are shuffled back into the deck and hands are topped up from it.
        /// </summary>
        public bool ReturnSameCards = false;

        [SerializeField] protected Robot _robotToControl = null;
        [SerializeField] protected PhotonView _pv;

        /// <summary>
        /// Decremented once per failed round in NextRoundReset, with Fail on reaching zero;
        /// starting at 11, the eleventh round that ends without reaching the destination fails the
        /// level.
        /// </summary>
        [SerializeField] private int _maxBatteryLevel = 11;
        /// <summary>
        /// PlayCardPhase will not move on when everyone has locked in until at least this many
        /// cards sit in the played queue, though the timer running out still forces execution.
        /// </summary>
        [SerializeField] protected int _minimumCardsToPlay = 5;
        /// <summary>
        /// Any inspector value is overwritten in both Awake and Start with the number of coin grid
        /// positions in GameContext.
        /// </summary>
        [SerializeField] private int _requiredCoinsAmount;
        /// <summary>
        /// Later rounds start from this value, while Awake gives the first round twice as long, so
        /// 30 becomes 60 seconds.
        /// </summary>
        [SerializeField] private float _timerMax = 30.0f; // in seconds

        protected GameUIManager _gameUIManager;
        /// <summary>
        /// On the master this is the copy the game logic changes; on the other clients SyncData
        /// replaces the whole object each time the master serializes.
        /// </summary>
        public GameData _gameData = new GameData();
        /// <summary>
        /// The first GameManager to run Awake keeps the slot; a later one never overwrites it.
        /// </summary>
        protected static GameManager _instance;

        public static GameManager Instance => _instance;
        public PhotonView PhotonView => _pv;

        public GameState GameState
        {
            get => _gameData.GameState;
        }

        public GameUIManager GameUI
        {
            get => _gameUIManager;
        }

        [SerializeField]
        protected PlayerContext _localPlayer = null;
        [SerializeField]
        protected Card[] _allCards = null;
        [SerializeField] protected List<PlayerContext> _players = new List<PlayerContext>();
        /// <summary>
        /// Filled only on the master; other clients learn their hands only through AddCard RPCs.
        /// </summary>
        private Queue<Card> _cardDeck;
        [SerializeField]
        protected List<Card> _playedCardsQueue = null;
        /// <summary>
        /// Cards from a different player than the last one are rejected until this many seconds
        /// have passed since the last accepted card.
        /// </summary>
        private float _cardPlayerTooFastDelay = 0.75f; //In Sconds
        private bool _playersAllReady = false; //If someone is not ready, we stop the Timer
        /// <summary>
        /// Lets the same player place several cards in a row without waiting out the delay.
        /// </summary>
        private int _lastCardPlayerID = -1;
        /// <summary>
        /// Matches the 120_000 ms PlayerTtl the master sets on the room, so players are sent out at
        /// about the moment Photon stops holding a slot for a rejoin.
        /// </summary>
        private float _waitForReconnectTimeout = 120f; //Time before the level unloads and players get send out, 2 minute should be enough

        /// <summary>
        /// Set on every client by the WaitingForReconnect RPC; while set on the master, the state
        /// machine in FixedUpdate does not advance.
        /// </summary>
        private bool _waitForReconnect = false;
        private float _waitForReconnectTimer = 0;
        private Coin[] _coins;
        public Card[] AllCards => _allCards;
        public PlayerContext LocalPlayer => _localPlayer;
        /// <summary>
        /// Builds a new array from the list on each access, so callers cannot change the list
        /// through it.
        /// </summary>
        public PlayerContext[] Players => _players.ToArray();
        public Dictionary<int, int> PlayerCoins => _gameData.PlayerCoins;
        public int MaxCoins => _requiredCoinsAmount;
        public int MinimumCardsToPlay => _minimumCardsToPlay;
        public int MaxBatteryLevel => _maxBatteryLevel;
        public int PlayedCardsCount => _gameData.PlayedCardsCount;
        public int BatteryLevel => _gameData.BatteryLevel;
        public float GameTime => _gameData.GameTimer;

        /// <summary>
        /// Same value as PlayedCardsCount; it is reset to zero only in NextRoundReset.
        /// </summary>
        public int AmountOfCardsPlayedCurrentRound
        {
            get => _gameData.PlayedCardsCount;
        }
        //This variable shows when that latest card is added to the playedCards queue on the master client
        //This is used to prevent spamming for the cards and handling multiple packages incomming in a short time frame from one player
        public float LastTimeACardWasAdded { get; private set; }
        public int TotalPlayedCardsCount { get => _gameData.TotalPlayedCardsCount; set => _gameData.TotalPlayedCardsCount = value; }

        public bool RobotReachedDestination { get => _gameData.RobotReachedDestination; set => _gameData.RobotReachedDestination = value; }

        public bool GamePaused => _gameData.GamePaused;
        public void PauseTimer(bool pause)
        {
            _gameData.GamePaused = pause;
        }


        /// <summary>
        /// Get the Collected Coins, unless its the RPCs, then it will set the Coins, so it can be synced across all players
        /// </summary>
        public int CollectedCoins 
        {
            get => _gameData.CollectedCoins; 
            // Non-master clients keep their own value and only refresh the coin UI, because their
            // count arrives with the master's GameData through SyncData.
            set
            {
                //Only set Coins when we are te MasterClient, this because we use it as a dictionary
                if (PhotonNetwork.IsMasterClient)
                    _gameData.CollectedCoins = value;
                _gameUIManager?.UpdateCoinUI();
            }
        }

        /// <summary>
        /// When the id is missing, fills in zero entries for ids 0 to Players.Length - 1 in one
        /// pass and then adds the amount, so the added entries follow player list positions.
        /// </summary>
        public void AddPlayerCoin (int playerID, int amount)
        {
            //Add the entry if it doesnt exists
            if (!PlayerCoins.ContainsKey(playerID))
            {
                for (int i = 0; i < Players.Length; i++)
                {
                    if (!PlayerCoins.ContainsKey(i))
                    {
                        PlayerCoins.Add(i, 0);
                    }
                }
            }

            _gameData.PlayerCoins[playerID] += amount;
        }

        /// <summary>
        /// Columns run along +x and rows along -z; with a cell size of 1.5, cell (2, 3) maps to (3,
        /// 0, -4.5).
        /// </summary>
        public Vector3 CalculatePos(int x, int y)
        {
            return new Vector3(x * Grid.CellSize.x, 0, -(y * Grid.CellSize.z));
        }
        #endregion

        #region Functions
        /// <summary>
        /// Card ids are set to array positions before the master shuffles, so given the same
        /// GameContext an id names the same card on every client whatever order the master's array
        /// ends up in. This is why GetCardFromID matches on ID rather than indexing the array.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                //use when the script is placed in the scene
                _instance = this;
            }

            _gameData.BatteryLevel = _maxBatteryLevel;
            // The first round gets double the normal time; ResetGameTimer later sets only
            // _timerMax.
            _gameData.GameTimer = _timerMax * 2;
            NetworkManager.Instance.OnPlayerLeftEvent += OnPlayerDisconnect;//Subscribe to player who left the game

            if (PhotonNetwork.IsMasterClient)
            {
                // Photon's PlayerTtl is in milliseconds, so this keeps a dropped player's slot for
                // 120 seconds, the same span as _waitForReconnectTimeout.
                PhotonNetwork.CurrentRoom.PlayerTtl = 120_000; //set the timeout to 120 seconds so we can reconnect to players
            }

            //Place the cards in the deck
            List<Card> cards = new List<Card>();

            // Each container yields CardAmount separate instances of its card prefab; for example,
            // containers of 3 and 2 give five cards with ids 0 to 4.
            foreach (CardDeckContainer container in GameContext.Cards)
            {
                for (int i = 0; i < container.CardAmount; i++)
                {
                    cards.Add(Instantiate(container.Card));
                }
            }

            _allCards = new Card[cards.Count];

            for (int i = 0; i < _allCards.Length; i++)
            {
                _allCards[i] = cards[i];
                _allCards[i].ID = i;
            }

            _gameUIManager = FindObjectOfType<GameUIManager>();
            
            _coins = FindObjectsOfType<Coin>(); //Get all coins
            GameContext = Instantiate(GameContext);
            GameContext.Init();
            _requiredCoinsAmount = GameContext.CoinGridPositions.Length;
            _cardDeck = new Queue<Card>();

            _playedCardsQueue = new List<Card>();


            // Only the master owns a deck; the dealt results reach others through the
            // PlayerContext AddCard RPCs in Setup and NextRoundReset.
            if (PhotonNetwork.IsMasterClient)
            {
                //Shuffle and put the cards in the deck queue
                _allCards.Shuffle();
                foreach (Card card in _allCards)
                {
                    _cardDeck.Enqueue(card);
                }
            }
        }

        //Generic base functions that are the same across all levels
        protected void Start()
        {
            // A fresh join spawns its own PlayerContext. A rejoin reuses the one Photon kept
            // during the PlayerTtl window and skips the cutscene and tutorial to go straight to
            // play.
            if (PhotonNetwork.IsConnected)
            {
                if (!ReconnectData.IsRejoining)
                {
                    // PhotonNetwork.Instantiate creates the context on every client. The AddPlayer
                    // RPC then makes each client rebuild _players from all contexts now in the
                    // scene.
                    GameObject playerContext = PhotonNetwork.Instantiate("PlayerContext", Vector3.zero, Quaternion.identity);

                    _localPlayer = playerContext.GetComponent<PlayerContext>();
                    _pv.RPC("AddPlayer", RpcTarget.All, _pv.ViewID);
                    Debug.Log("Respawn");
                }
                else
                {
                    // Called locally so the reconnect panel shows and the timeout starts at once
                    // on this client.
                    WaitingForReconnect(true);
                    PlayerContext[] playerContexts = FindObjectsOfType<PlayerContext>();

                    foreach (var item in playerContexts)
                    {
                        Debug.Log($"{item.name} {item.PhotonView.IsMine} {item.PhotonView.Owner} {item.PhotonView.OwnerActorNr}");
                        if (item.PhotonView.IsMine == true)
                        {
                            _localPlayer = item;
                        }
                    }
                    SkipCutscene skipCutscene = FindObjectOfType<SkipCutscene>();
                    if(skipCutscene) skipCutscene.SkipButtonRPC();
                    TutorialCanvas tutorialCanvas = FindObjectOfType<TutorialCanvas>();
                    if (tutorialCanvas) tutorialCanvas.TutorialActive(false);
                }
            }

            _gameUIManager?.UpdateCoinUI();
            // The start position's x and y are mapped onto world x and z, with the robot placed at
            // height zero.
            _robotToControl.transform.position = new Vector3(GameContext.StartPositionWorld.x, 0, GameContext.StartPositionWorld.y);
            _robotToControl.transform.rotation = Quaternion.LookRotation(GameContext.StartDirection, Vector3.up);
            _requiredCoinsAmount = GameContext.CoinGridPositions.Length;

        }

        /// <summary>
        /// Runs on every client to finish a rejoin and count the reconnect timeout; only the master
        /// runs the game state machine below.
        /// </summary>
        public virtual void FixedUpdate()
        {
            if (PhotonNetwork.IsConnected)//Check for rejoin
            {
                // On rejoin the kept PlayerContext may not exist yet at Start, so the search
                // repeats every fixed step until a context owned by this client turns up.
                if (ReconnectData.IsRejoining && _localPlayer == null)
                {
                    PlayerContext[] playerContexts = FindObjectsOfType<PlayerContext>();
                   
                    foreach (var item in playerContexts)
                    {
                        Debug.Log($"{item.name} {item.PhotonView.IsMine} {item.PhotonView.Owner} {item.PhotonView.OwnerActorNr}");
                        if (item.PhotonView.IsMine == true)
                        {
                            _localPlayer = item;
                            _gameUIManager.UpdatePlayerUI();
                            // Asks the master to resend hands, played cards and robot pose to this
                            // client through RejoinedPlayer.
                            PhotonView.RPC("RejoinedPlayer", RpcTarget.MasterClient, _localPlayer.PhotonView.ViewID);
                        }
                    }

                    if (_localPlayer != null)
                    {
                        Debug.Log("Found playerContext");
                        // Adds every context found, including other players' contexts, and clears
                        // the rejoin flag so this search stops.
                        foreach (var item in playerContexts)
                        {
                            _players.Add(item);
                            ReconnectData.IsRejoining = false;
                        }
                    }
                    else
                    {
                        Debug.Log("Failed To find playerContext");
                    }
                }
            }


            // When the wait passes the timeout, this client leaves the room.
            if (_waitForReconnect == true)
            {
                _waitForReconnectTimer += Time.fixedDeltaTime;
                if (_waitForReconnectTimer >= _waitForReconnectTimeout)
                {
                    LeaveGame();
                    _waitForReconnect = false;
                }
            }

            if (PhotonNetwork.IsMasterClient)
            {
                // While waiting, the early return skips everything below, including the round
                // timer; once everyone is back, the panel is hidden on all clients through the
                // RPC.
                if (_waitForReconnect)
                {
                    if (AllPlayersReconnected() == false)
                    {
                        _waitForReconnect = true;
                        GameUI.SetReconnectPanelActive(true);
                        return;
                    }
                    GameUI.SetReconnectPanelActive(false);
                    _waitForReconnect = false;
                    _pv.RPC("WaitingForReconnect", RpcTarget.All, false);
                }

                // Called here for its side effect of pausing or resuming the round timer.
                AllPlayersReady();

                switch (_gameData.GameState)
                {
                    case GameState.None:
                    case GameState.GenericCutscene:
                    default:
                        break;
                    case GameState.Setup:
                        {
                            if (AllPlayersLoaded())
                            {
                                Setup();
                                _gameUIManager.UpdatePlayerUI();
                                _gameUIManager.UpdateCardUI();
                            }
                        }
                        break;
                    case GameState.PlayCardsPhase:
                        PlayCardPhase();
                        break;
                    case GameState.ExecuteCardsPhase:
                        ExecuteCardsPhase();
                        break;
                    case GameState.NextRoundReset:
                        NextRoundReset();
                        break;
                    case GameState.Win:
                        // Checking whether the win screen is already up keeps the master from
                        // sending WinPhase again on every fixed step.
                        if (_gameUIManager.IsWinscreenActive() == false)
                            _pv.RPC("WinPhase", RpcTarget.All);
                        break;
                    case GameState.Fail:
                        // FailedPhase sets GameState to None, which ends these repeats on the
                        // master.
                        if (_gameUIManager.IsGameOverScreenActive() == false)
                            _pv.RPC("FailedPhase", RpcTarget.All);
                        break;
                }
            }
        }

        /// <summary>
        /// Any player who has not finished the tutorial or the in-game card intro pauses the timer.
        /// Resuming happens only when the flag changes from false to true, so a pause set elsewhere
        /// through PauseTimer is not undone on every step.
        /// </summary>
        protected bool AllPlayersReady()
        {
            if (_players == null)
            {
                return false;
            }

            foreach (PlayerContext player in _players)
            {
                if (player.DoneTutorial == false || player.DoneCardsInGame == false)
                {
                    PauseTimer(true);
                    _playersAllReady = false;
                    return false;
                }
            }

            if (!_playersAllReady)
            {
                PauseTimer(false);
                _playersAllReady = true;
            }
            return true;
        }

        /// <summary>
        /// IsOwnerActive is false for a player who dropped but whose slot is still held, so one
        /// such context keeps the result false. The count check also waits until a rejoining
        /// player's context has loaded.
        /// </summary>
        protected bool AllPlayersReconnected()
        {
            if (_players == null)
            {
                return false;
            }

            foreach (PlayerContext player in _players)
            {
                if (player.PhotonView.IsOwnerActive == false)
                {
                    return false;
                }
            }

            //So when one player joins but is slow to load the playercontext, we check for null
            if (_players.Count == PhotonNetwork.CurrentRoom.PlayerCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True once the number of known contexts matches the room's player count.
        /// </summary>
        protected bool AllPlayersLoaded()
        {
            if (_players == null)
            {
                return false;
            }

            //So when one player joins but is slow to load the playercontext, we check for null
            if (_players.Count == PhotonNetwork.CurrentRoom.PlayerCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deals the whole shuffled deck. With 17 cards and 3 players, each gets 17 / 3 = 5 and the
        /// player at index 0 also gets the 2 left over, so 17 cards are dealt and the deck ends
        /// empty. Player ids are assigned in list order, which NextRoundReset relies on when
        /// returning cards.
        /// </summary>
        protected void Setup()
        {
            EventManager.Instance.OnGameStart();
            _gameData.MaxCardsPerPlayer = AllCards.Length / _players.Count;
            int amountLeft = AllCards.Length - _gameData.MaxCardsPerPlayer * _players.Count;
            int i = 0;
            foreach (PlayerContext player in _players)
            {
                player.PhotonView.RPC("SetIDRPC", RpcTarget.All, i);
                if (!PlayerCoins.ContainsKey(i))
                {
                    PlayerCoins.Add(i, 0);
                }
                for (int j = 0; j < _gameData.MaxCardsPerPlayer; j++)
                {
                    Card card = _cardDeck.Dequeue();
                    player.PhotonView.RPC("AddCard", RpcTarget.All, card.ID);
                    card.PlayerID = player.ID;
                }

                if (i == 0)
                {
                    for (int k = 0; k < amountLeft; k++)
                    {
                        Card card = _cardDeck.Dequeue();
                        player.PhotonView.RPC("AddCard", RpcTarget.All, card.ID);
                        card.PlayerID = player.ID;
                    }
                }

                //This makes the player see the cards from the masterclient pov
                _pv.RPC("RefreshCards", player.PhotonView.Controller, true);

                i++;
            }
            _gameData.GameState = GameState.PlayCardsPhase; //Start the game
        }

        /// <summary>
        /// Runs the timer while play is live, then moves to execution only when every player has
        /// set DonePlacingCards and the minimum number of cards is in the queue; UpdateGameTimer
        /// forces the same move when time runs out.
        /// </summary>
        private void PlayCardPhase()
        {
            if (PhotonNetwork.IsMasterClient && !GamePaused && !_waitForReconnect)
                UpdateGameTimer();

            foreach (PlayerContext player in _players)
            {
                if (player.DonePlacingCards == false)
                {
                    return;
                }
            }

            if (_gameData.PlayedCardsCount < _minimumCardsToPlay)
            {
                return;
            }

            _pv.RPC("SetCardsActive", RpcTarget.All, false);
            _gameData.GameState = GameState.ExecuteCardsPhase;
        }

        /// <summary>
        /// Called from FixedUpdate, where Unity's Time.deltaTime returns the fixed step, so the
        /// timer counts in real seconds.
        /// </summary>
        protected void UpdateGameTimer()
        {
            _gameData.GameTimer -= Time.deltaTime;

            //The gametimer will not go past 0, so its easy to display
            if (_gameData.GameTimer <= 0)
            {
                _gameData.GameTimer = 0;
                _pv.RPC("SetCardsActive", RpcTarget.All, false);
                _gameUIManager.SetCardMovement(false);
                _gameData.GameState = GameState.ExecuteCardsPhase;
            }
        }

        [PunRPC]
        protected void SetCardsActive(bool active)
        {
            _gameUIManager.SetCardMovement(active);
            _gameUIManager.FreezeButtons(!active);
        }

        [PunRPC]
        protected void SetCardNotification(bool active)
        {
            _gameUIManager.SetCardNotificationActive(active);
        }

        /// <summary>
        /// Resets every coin found in the scene at Awake; on non-master clients the count change
        /// only refreshes the UI.
        /// </summary>
        public void ResetAllCoins()
        {
            foreach (Coin coin in _coins)
            {
                coin.ResetCoin();
            }
            CollectedCoins = 0;
        }

        /// <summary>
        /// Called on every fixed step while in this state. The first call starts MoveRobot with the
        /// current queue size. Later calls compare the executed count with the queue size; with
        /// five queued cards, the state changes to Win or NextRoundReset once the counter reaches
        /// 5.
        /// </summary>
        public void ExecuteCardsPhase()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                //Hide the UI of our cards and start making the robot move, make sure only player 1 is active
                int queueSize = _playedCardsQueue.Count;
                if (!_gameData.AreCardsExecuting)
                {
                    if (_playedCardsQueue == null)
                    {
                        return;
                    }

                    queueSize = _playedCardsQueue.Count;
                    _gameData.AreCardsExecuting = true;
                    StartCoroutine(MoveRobot(queueSize));
                }
                else
                {
                    if (_gameData.NbrRobotCommandsExecuted == queueSize)
                    {
                        if (_gameData.RobotReachedDestination)
                        {
                            _gameData.GameState = GameState.Win;
                        }
                        else
                        {
                            _gameData.GameState = GameState.NextRoundReset;
                        }
                        _gameData.AreCardsExecuting = false;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the move animation on every client, waits 2 seconds, then feeds each queued card
        /// to the robot. It calls Move once per frame until it returns true before counting the
        /// card as done.
        /// </summary>
        public IEnumerator MoveRobot(int queueCardAmount)
        {
            _pv.RPC("StartRobotMove", RpcTarget.All);

            yield return new WaitForSeconds(2f);

            for (int i = 0; i < queueCardAmount; i++)
            {
                RevealNextQueueCard(i);
                Card card = _playedCardsQueue[i];

                bool doneMoving = false;
                do
                {
                    doneMoving = _robotToControl.Move(card);
                    yield return null;
                }
                while (doneMoving == false);
                _gameData.NbrRobotCommandsExecuted++;
            }
        }

        /// <summary>
        /// We have to add the feature of masterclient uncovers one card first before the other player does it
        /// </summary>
        /// <param name="index">The index card for the queue</param>
        public void RevealNextQueueCard(int index)
        {
            if (index > _gameData.PlayedCardsCount)
            {
                Debug.LogError("RevealNextQueueCard >> Index was too big");
                return;
            }

            //Only the masterclient sends the reveal to everyone
            if (PhotonNetwork.IsMasterClient)
            {
                _gameUIManager.PV.RPC("RevealPlayedCard", RpcTarget.All, _playedCardsQueue[index].ID, index, _playedCardsQueue[index].PlayerID);
            }
        }

        /// <summary>
        /// Costs one battery point per round and syncs it. At zero it fails before any card state
        /// is reset. Otherwise it clears the played cards on all clients and returns or redeals
        /// cards. It then restores the timer and UI and goes back to PlayCardsPhase.
        /// </summary>
        protected virtual void NextRoundReset()
        {
            if(PhotonNetwork.IsMasterClient)
            {
                _gameData.BatteryLevel--;
                Debug.Log($"REDUCED BATTERY LVL {_gameData.BatteryLevel}");

                ForceSyncBattery();
                EventManager.Instance.OnBatteryLevelChanged();
                if (_gameData.BatteryLevel <= 0)
                {
                    _gameData.GameState = GameState.Fail;
                    return;
                }

                _gameData.NbrRobotCommandsExecuted = 0;
                _gameData.PlayedCardsCount = 0;

                _gameUIManager.PV.RPC("DestroyAllPlayedCards", RpcTarget.All);

                if (ReturnSameCards)
                {
                    //Returns the played cards to the player who last played it
                    foreach (Card card in _playedCardsQueue)
                    {
                        // Indexes _players by the card's PlayerID, which works because Setup
                        // assigns ids in list order.
                        _players[card.PlayerID].PhotonView.RPC("AddCard", RpcTarget.All, card.ID);
                    }

                    _playedCardsQueue.Clear();

                    for (int i = 0; i < _players.Count; i++)
                    {
                        _players[i].PhotonView.RPC("ResetAfterRound", _players[i].PhotonView.Controller);
                        _pv.RPC("RefreshCards", _players[i].PhotonView.Controller, true);
                    }
                }
                else
                {
                    //Returns the played cards back in the deck
                    _playedCardsQueue.Shuffle(); // Shuffle the cards again
                    foreach (Card card in _playedCardsQueue)
                    {
                        _cardDeck.Enqueue(card);
                    }
                    _playedCardsQueue.Clear();


                    for (int i = 0; i < _players.Count; i++)
                    {
                        _players[i].PhotonView.RPC("ResetAfterRound", _players[i].PhotonView.Controller);

                        // Tops a hand up to MaxCardsPerPlayer; with 5 per player and 2 cards held,
                        // 3 are drawn. The first player also gets the leftover count from Setup.
                        // Draws are skipped once the deck runs out.
                        int amountOfCardsNeeded = _gameData.MaxCardsPerPlayer - _players[i].Cards.Length;

                        if (i == 0)
                        {
                            int amountLeft = AllCards.Length - _gameData.MaxCardsPerPlayer * _players.Count;
                            amountOfCardsNeeded += amountLeft;
                        }

                        for (int j = 0; j < amountOfCardsNeeded; j++)
                        {
                            if (_cardDeck.Count > 0)
                            {
                                Card card = _cardDeck.Dequeue();
                                _players[i].PhotonView.RPC("AddCard", RpcTarget.All, card.ID);
                                card.PlayerID = _players[i].ID;
                            }
                        }

                        //This makes the player see the cards from the masterclient pov
                        _pv.RPC("RefreshCards", _players[i].PhotonView.Controller, true);
                    }
                }

                // Later rounds get the plain _timerMax, not the doubled first-round time.
                ResetGameTimer();
                _gameUIManager.UpdatePlayerUI();
                _gameUIManager.UpdateCardUI();
                _gameUIManager.ResetTeamgestureButton();
                _gameUIManager.ResetLockinButton();
                _gameUIManager.FreezeButtons(false);

                _gameData.GameState = GameState.PlayCardsPhase;

                EventManager.Instance.OnGameRoundEnd();
            }
        }

        protected void ResetGameTimer()
        {
            _gameData.GameTimer = _timerMax;
        }

        /// <summary>
        /// Linear search because the master's _allCards is shuffled after ids are set; returns null
        /// when no card has the id.
        /// </summary>
        public Card GetCardFromID(int cardID)
        {
            foreach (Card card in _allCards)
            {
                if (cardID == card.ID)
                {
                    return card;
                }
            }

            return null;
        }

        /// <summary>
        /// The client or first player leaves the game, All other players will spawn in the game UI
        /// </summary>
        public void LeaveGame()
        {
            PhotonNetwork.OpCleanRpcBuffer(_pv); //Flush all RPCs we made, so the Master Client clears all RPCs
            _pv.RPC("UpdateUI", RpcTarget.Others);//Refreshes the clients Playercontexts before masterclient deletes them all
            PhotonNetwork.LeaveRoom();
        }

        /// <summary>
        /// This gets called by the MasterClient ONLY, So only he should press the "endlevel" so others people will route back to the level select screen
        /// </summary>
        public void LoadLevelSelection()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                foreach (var item in PhotonNetwork.PlayerList)//Destroy the playercontext so UI unsubscribes to it
                {
                    PhotonNetwork.DestroyPlayerObjects(item);

                }
                _pv.RPC("LoadLevelSelect", RpcTarget.All);
            }
            else
            {
                _pv.RPC("UpdateUI", RpcTarget.All);        //Refreshes the clients Playercontexts before masterclient deletes them all
                _pv.RPC("RemovePlayer", RpcTarget.Others, LocalPlayer.PhotonView.Controller.UserId);//The other players remove the userplayercontext
                LoadLevelSelect();
            }
        }

        /// <summary>
        /// Loads the next scene in build order on all clients; nothing happens on non-master
        /// clients or on the last level of a chapter.
        /// </summary>
        public void LoadNextLevel()
        {
            if (PhotonNetwork.IsMasterClient && !IsLastLevelInChapter)
            {
                _pv.RPC("loadNextLevelRPC", RpcTarget.All);
            }
        }

        /// <summary>
        /// The timer is reset only if no wait is running, so a second disconnect does not extend
        /// the first one's 120 second window.
        /// </summary>
        private void OnPlayerDisconnect(Photon.Realtime.Player otherPlayer)
        {
            Debug.LogWarning("PLAYER DISCONNECTED");
            if (PhotonNetwork.IsMasterClient)
            {
                if (_waitForReconnect == false)
                {
                    _waitForReconnectTimer = 0;
                }   
                _waitForReconnect = true;

                _pv.RPC("WaitingForReconnect", RpcTarget.All, true);
            }
            _pv.RPC("UpdateUI", RpcTarget.All);
        }

        /// <summary>
        /// The master removes all players' networked objects before every client reloads the
        /// current scene.
        /// </summary>
        public void ResetGame()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                foreach (var item in PhotonNetwork.PlayerList)
                {
                    PhotonNetwork.DestroyPlayerObjects(item);

                }
                _pv.RPC("ResetGameRPC", RpcTarget.All);
            }
        }

        /// <summary>
        /// Puts the robot back at the level start and snaps its AIFollower sibling onto the
        /// leader's transform so it does not trail in from the old spot.
        /// </summary>
        public void ResetRobot()
        {
            _robotToControl.transform.position = new Vector3(GameContext.StartPositionWorld.x, 0, GameContext.StartPositionWorld.y);
            _robotToControl.transform.rotation = Quaternion.LookRotation(GameContext.StartDirection, Vector3.up);
            AIFollower follower = _robotToControl.transform.parent.GetComponentInChildren<AIFollower>();
            follower.transform.position = follower.LeaderTransform.position;
            follower.transform.rotation = follower.LeaderTransform.rotation;
        }

        /// <summary>
        /// Without this, NetworkManager would keep calling OnPlayerDisconnect on a destroyed
        /// manager.
        /// </summary>
        public void OnDestroy()
        {
            NetworkManager.Instance.OnPlayerLeftEvent -= OnPlayerDisconnect;
        }
        #region RPCS
        /// <summary>
        /// Clearing the rejoin flag makes Start take the fresh-join path after the reload.
        /// </summary>
        [PunRPC]
        protected void ResetGameRPC()
        {
            //Reload the scene we are in
            ReconnectData.IsRejoining = false;
            PhotonNetwork.LoadLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }

        [PunRPC]
        protected virtual void WinPhase()
        {
            _gameUIManager.SetWinScreen(true);
            EventManager.Instance.OnGameWon();
        }

        [PunRPC] 
        public void FailedPhase()
        {
            _gameUIManager.SetGameoverScreen(true);
            _gameData.GameState = GameState.None;
        }

        /// <summary>
        /// Restores the full battery and a normal-length timer on whichever client runs it.
        /// </summary>
        [PunRPC]
        public void ResetRound()
        {
            _gameData.BatteryLevel = _maxBatteryLevel;
            _gameData.GameTimer = _timerMax;
        }

        [PunRPC]
        protected void LoadLevelSelect()
        {
            PhotonNetwork.LoadLevel(NetworkManager.Instance.GameScene);
        }

        [PunRPC]
        protected void UpdateUI()
        {
            _gameUIManager.UpdatePlayerUI();
        }

        [PunRPC]
        protected void StartRobotMove()
        {
            _robotToControl.StartMoveAnimation();
        }

        /// <summary>
        /// The master accepts a card when more than 0.75 s have passed since the last accepted card
        /// or when it comes from the same player. For example, if player 0's card lands at 10.0 s,
        /// a card from player 1 at 10.5 s is sent back to player 1 through AddCard, while one at
        /// 10.8 s is accepted. Accepted cards are announced to all clients through AddPlayedCard.
        /// </summary>
        [PunRPC]
        public virtual void AddCardToPlayedQueue(int cardID, Vector3 cardStartPos, int playerID)
        {
            //Make sure we only need this in the master client
            if (PhotonNetwork.IsMasterClient)
            {
                if (LastTimeACardWasAdded + _cardPlayerTooFastDelay < Time.time || _lastCardPlayerID == playerID) //When its allowed to play a card, or its from the same player
                {
                    Card card = GetCardFromID(cardID);
                    _playedCardsQueue.Add(card);
                    _gameData.PlayedCardsCount = _playedCardsQueue.Count;
                    EventManager.Instance.OnNetworkCardPlayed(cardID);
                    LastTimeACardWasAdded = Time.time;
                    _lastCardPlayerID = playerID;
                    _gameUIManager.PV.RPC("AddPlayedCard", RpcTarget.All, cardID, true, cardStartPos, playerID);
                }
                else
                {
                    Debug.Log("RETURN CARD");

                    //The code wasnt fast enough we have to return the card back to that player
                    foreach (PlayerContext player in _players)
                    {
                        if (player.ID == playerID)
                        {
                            player.PhotonView.RPC("AddCard", RpcTarget.All, cardID, true);
                            break;
                        }
                    }
                }

            }
        }

        [PunRPC]
        public void WaitingForReconnect(bool active)
        {
            GameUI.SetReconnectPanelActive(active);
            _waitForReconnect = active;
        }

        /// <summary>
        /// On the master, finds the context with the given view id whose owner is active. It
        /// resends that player the ids and hands, then the played queue (using its indexes as
        /// placeholder start positions), then the robot pose, and finally signals completion.
        /// </summary>
        [PunRPC]
        public virtual void RejoinedPlayer(int viewID)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Photon.Realtime.Player player = null;
                foreach (var item in _players)
                {
                    if (item.PhotonView.ViewID == viewID && item.PhotonView.IsOwnerActive == true)
                    {
                        player = item.PhotonView.Owner;
                        Debug.LogError($"Found Owner  {player.NickName}  {viewID}");
                    }
                }

                if (player != null)
                {
                    #region PlayerContext
                    foreach (Card card in _allCards)
                    {
                        foreach (PlayerContext context in _players)
                        {
                            context.PhotonView.RPC("SetIDRPC", player, context.ID);

                            // A card counts as part of a hand when its PlayerID matches and it is
                            // not in the played queue.
                            if (context.ID == card.PlayerID)
                            {
                                if (!_playedCardsQueue.Contains(card))
                                {
                                    context.PhotonView.RPC("AddCard", player, card.ID);
                                }
                            }
                        }
                    }

                    for (int i = 0; i < _playedCardsQueue.Count; i++)
                    {
                        _gameUIManager.PV.RPC("AddPlayedCard", player, _playedCardsQueue[i].ID, true, new Vector3(i, i, i), _playedCardsQueue[i].PlayerID);
                    }
                    #endregion

                    #region RobotContext
                    Vector3 rPos = _robotToControl.transform.position;
                    // Rounding turns the robot's forward vector into a grid-aligned unit direction
                    // before it is sent.
                    Vector3 rDirection = Vector3Int.RoundToInt(_robotToControl.transform.forward);
                    _robotToControl.photonView.RPC("Teleport", player, rPos.x, rPos.y, rPos.z, rDirection.x, rDirection.y, rDirection.z);
                    #endregion

                    _pv.RPC("UpdateUI", RpcTarget.All);

                    EventManager.Instance.PhotonView.RPC("OnRejoinCompleteRPC", player);
                }
            }
        }

        /// <summary>
        /// Ignores the view id and rebuilds the list from every PlayerContext in the scene, so
        /// repeated calls do not add duplicates.
        /// </summary>
        [PunRPC]
        protected virtual void AddPlayer(int photonViewID)
        {
            _players.Clear();
            _players.AddRange(FindObjectsOfType<PlayerContext>());

            _gameData.MaxCardsPerPlayer = AllCards.Length / _players.Count;
        }

        [PunRPC]
        protected void RemovePlayer(string userID)
        {
            Debug.Log("Tried to remove " + userID);
            int index = -1;
            int i = 0;
            // The first entry that is null or matches the user id is removed, so at most one
            // player goes per call.
            foreach (PlayerContext context in _players)
            {
                if (context == null)//safety
                {
                    index = i;
                    break;
                }
                else if (context.PhotonView.Controller.UserId == userID)
                {
                    index = i;
                    break;
                }
                i++;
            }
            if(index == -1)
            {
                return;
            }
            _players.RemoveAt(index);
            Debug.Log($"Removing player, new size: {_players.Count}");
            _gameData.MaxCardsPerPlayer = AllCards.Length / _players.Count;
        }

        /// <summary>
        /// Rebuilds the card UI from the local player's hand as this client currently knows it.
        /// </summary>
        [PunRPC]
        public void RefreshCards(bool cardsCanMove)
        {
            _gameUIManager.SetCardMovement(cardsCanMove);
            _gameUIManager.DrawCards(_localPlayer.Cards);
            _gameUIManager.UpdateCardUI();
        }

        /// <summary>
        /// Sends the master's battery level to every client and raises the battery event there.
        /// </summary>
        public void ForceSyncBattery()
        {
            _pv.RPC("ForceSyncBatteryRPC", RpcTarget.All, _gameData.BatteryLevel);
        }

        [PunRPC]
        public void ForceSyncBatteryRPC(int batteryLevel)
        {
            _gameData.BatteryLevel = batteryLevel;
            EventManager.Instance.OnBatteryLevelChangedEvent.Invoke();
        }

        [PunRPC]
        protected void loadNextLevelRPC()
        {
            PhotonNetwork.LoadLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex + 1);
        }



        /// <summary>
        /// Instead of writing to the stream, the writing side sends the whole GameData to the
        /// others by RPC on each serialization tick; both sides refresh the card UI every tick.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            //When we are masterclient, send our gamedata
            if (stream.IsWriting)
                _pv.RPC("SyncData", RpcTarget.Others, _gameData);


            _gameUIManager.UpdateCardUI();
        }

        /// <summary>
        /// Replaces the local GameData object as a whole, so any local change made since the last
        /// sync is lost.
        /// </summary>
        [PunRPC]
        protected void SyncData(GameData gameData)
        {
            _gameData = gameData;
            _gameUIManager?.UpdateCoinUI();
        }

        #endregion
        #endregion
    }
}
