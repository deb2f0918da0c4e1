/*
 * Runs a networked social-deduction card game over Photon as a scene singleton. The master client
 * numbers and shuffles the card lists in Start and turns them into queues. Once every player
 * controller is ready, it deals cards and then moves GameState forward each frame: setup, a timed
 * chat round, a hunch lock-in, a second setup, a second chat, a suspicion lock-in and scoring.
 * Other clients only run the local Setup tutorial steps, and they receive the state, the timer and
 * a few flags through OnPhotonSerializeView. RPCs on _pv toggle panels, groups and tutorial
 * messages on all clients. Cards cross the network as IndexInDeck values that the Get…FromIndex
 * lookups resolve. A disconnect halts the master's state machine until every controller's owner is
 * active again, or until a two-minute timer makes clients leave the room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

namespace AlvoVio.Turing
{
    /// <summary>
    /// Implements IPunObservable so the view can stream the master's GameState and timer fields to
    /// the other clients.
    /// </summary>
    public class GameManager : MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// Only the first Awake to run assigns this, and nothing in this class clears it, OnDestroy
        /// included.
        /// </summary>
        public static GameManager Instance { get; private set; }
        /// <summary>
        /// Only the master's Update path advances this. Other clients take it from the stream, so
        /// their switch-based button handlers act on the last value received.
        /// </summary>
        public GameState GameState;
        /// <summary>
        /// The controller this client owns. It stays null on a master that only moderates, which is
        /// why several handlers test it before use.
        /// </summary>
        public PlayerController LocalPlayer;
        /// <summary>
        /// Set true whenever a chat round starts. The chat countdown only decrements while this is
        /// false and no reconnect wait is active.
        /// </summary>
        public bool RoundTimerPaused;
        public bool WasPaused;

        /// <summary>
        /// Invoked by the RevealPlayerRoles RPC, either on every client after scoring or on a
        /// single rejoining client once the game has reached Finalization.
        /// </summary>
        public UnityEvent RevealPlayersEvent = new UnityEvent();


        /// <summary>
        /// Carries every game-wide RPC and the observed state stream. PhotonView exposes it
        /// read-only.
        /// </summary>
        [SerializeField] private PhotonView _pv;
        /// <summary>
        /// Spawned through PhotonNetwork.Instantiate, which uses the prefab's name, so that name is
        /// what Photon resolves on each client.
        /// </summary>
        [SerializeField] private PlayerController _controllerPrefab;
        /// <summary>
        /// SetCardIDs numbers these lists on every client; only the master then shuffles them in
        /// place. Start takes the first _playerCount+1 entries of this list, so it needs at least
        /// that many cards.
        /// </summary>
        [SerializeField] private List<TraitCard> _unshuffledAITraitCards = new List<TraitCard>();
        /// <summary>
        /// Start takes the first _playerCount*2-1 entries of this list after the shuffle, so it
        /// needs at least that many cards.
        /// </summary>
        [SerializeField] private List<TraitCard> _unshuffledHumanTraitCards = new List<TraitCard>();
        /// <summary>
        /// Each player draws three of these at the deal and three more in SecondSetup.
        /// </summary>
        [SerializeField] private List<QuestionCard> _unshuffledQuestionCards = new List<QuestionCard>();
        /// <summary>
        /// GiveCards hands out one per player, so the list needs at least as many entries as there
        /// are controllers.
        /// </summary>
        [SerializeField] private List<BackgroundCard> _unshuffledBackgroundCards = new List<BackgroundCard>();
        [Tooltip("The length of the chat rounds (Sec)")]
        [SerializeField] private float _roundLength = 30;
        /// <summary>
        /// Refreshed from the scene by UpdatePlayerControllers and the rejoin search, and shuffled
        /// in place by DividePlayerGroups, so its order can change between rounds.
        /// </summary>
        [SerializeField] private PlayerController[] _allPlayers;
        /// <summary>
        /// When _playerCount is at or below this value, GiveCards forces each player's two dealt
        /// trait cards to be one AI card and then one human card. Above it, cards come in plain
        /// queue order.
        /// </summary>
        [SerializeField] private int _playerAmount1AI = 5;

        /// <summary>
        /// These three queues are filled only on the master in Start, so they stay empty on other
        /// clients.
        /// </summary>
        private Queue<QuestionCard> _questionCardDeck = new Queue<QuestionCard>();
        private Queue<TraitCard> _traitCardsDeck = new Queue<TraitCard>();
        private Queue<BackgroundCard> _backgroundCardsDeck = new Queue<BackgroundCard>();

        
        /// <summary>
        /// Taken from the UI manager in Awake and destroyed on rejoin. Setup treats a missing
        /// envelope as a finished intro.
        /// </summary>
        private Animator _envelope;
        /// <summary>
        /// Seconds left in the current round. The master writes it and OnPhotonSerializeView
        /// streams it.
        /// </summary>
        private float _roundTimer;

        /// <summary>
        /// Set when PreSetup succeeds and streamed to other clients. Once set, Update compares the
        /// controller count against _playerCount every frame.
        /// </summary>
        private bool _hasPreSetup;
        /// <summary>
        /// Set by the timer button on the host. The master only counts a chat round down while it
        /// is set, and its streamed value overrides the other clients' copies.
        /// </summary>
        private bool _hasHostStartedTimer;

        /// <summary>
        /// Local, unstreamed progress through Setup: background intro, background cards, trait
        /// cards, question cards, then the final step.
        /// </summary>
        private bool _backgroundIntroductionDone;
        private bool _givenBackgroundCards;
        private bool _givenTraitCards;
        private bool _givenQuestionCards;
        private bool _givenAllCards;

        /// <summary>
        /// Step counter inside the trait sequence (0–1) and the question sequence (0–2). It returns
        /// to 0 after each sequence.
        /// </summary>
        private int _currentPhaseIndex;

        /// <summary>
        /// Only set when the envelope is gone. Until then, Setup returns at once.
        /// </summary>
        private bool _introDone;
        /// <summary>
        /// Set in order by Ready presses (1_2 through an RPC to all clients), or directly by the
        /// SetupPhase methods on a master that only moderates. Setup reads them to move to the next
        /// step.
        /// </summary>
        private bool _setupPhase1_1_Done;
        private bool _setupPhase1_2_Done;
        private bool _setupPhase2_1_Done;
        private bool _setupPhase2_2_Done;
        private bool _setupPhase3_1_Done;
        private bool _setupPhase3_2_Done;
        private bool _setupPhase3_3_Done;      

        private GameUIManager _gameUIManager;
        private PlayerListUI _playerListUI;
        private TutorialMessages _tutorialSystem;
        /// <summary>
        /// Passed by reference to the tutorial system on each phase step. OnReadyButtonClicked
        /// copies it into _currentlyShowTutorialID.
        /// </summary>
        private int _currentTutorialID;
        /// <summary>
        /// The tutorial message currently on screen. The info, previous and next buttons move it
        /// without touching _currentTutorialID.
        /// </summary>
        private int _currentlyShowTutorialID;
        /// <summary>
        /// Streamed from the master and used by DividePlayerGroups.
        /// </summary>
        private int _playerGroupSize = 3;
        /// <summary>
        /// Computed only on the master in Start and streamed. It leaves out the master unless the
        /// moderator is playing.
        /// </summary>
        private int _playerCount;

        /// <summary>
        /// Set by HandleDisconnect on the master and by the WaitingForReconnect RPC on every
        /// client.
        /// </summary>
        private bool _waitForReconnect;
        private float _waitForReconnectTimer;
        /// <summary>
        /// 120 seconds, matching the room's PlayerTtl set in Awake.
        /// </summary>
        private float _waitForReconnectTimeout = 2 * 60f;
        /// <summary>
        /// Set when this client rejoins and cleared by Update once the controller count matches
        /// _playerCount.
        /// </summary>
        private bool _hasReconnected;

        public PhotonView PhotonView => _pv;

        //The timer for each round.
        public float RoundTimer => _roundTimer;
        //All players in the game
        public PlayerController[] AllPlayers => _allPlayers;

        public GameUIManager GameUI => _gameUIManager;
        public int CurrentlyShownTutorialID => _currentlyShowTutorialID;
        public int CurrentTutorialID => _currentTutorialID;

        #region Unity methods

        /// <summary>
        /// Runs before sceneLoaded fires for this scene, so the subscription below still catches
        /// the current load.
        /// </summary>
        private void Awake()
        {
            //Setup the singleton.
            if (Instance == null)
                Instance = this;

            //Find all the references on the scene
            _gameUIManager = FindObjectOfType<GameUIManager>();
            _playerListUI = FindObjectOfType<PlayerListUI>();
            // Needs a GameUIManager in the scene. If there is none, this line throws and the
            // subscriptions below never happen.
            _envelope = _gameUIManager.Envelope;
            _tutorialSystem = new TutorialMessages(this);
            
            Debug.Log("Sceneloaded");
            //Subscribe to the loading event. Used to Instantiate the local PlayerController
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Both handlers are removed in OnDestroy, which also expects NetworkManager.Instance
            // to exist.
            NetworkManager.Instance.OnPlayerLeftEvent += HandleDisconnect;
            NetworkManager.Instance.OnPlayerJoinedEvent += HandleReconnect;

            if(PhotonNetwork.IsMasterClient)
            {
                // PlayerTtl is in milliseconds: 2*1000*60 = 120000 ms, two minutes. A dropped
                // player stays inactive in the room for as long as the reconnect wait lasts.
                PhotonNetwork.CurrentRoom.PlayerTtl = 2 * 1000 * 60;
            }
        }

        //Instantiate the player controller for the local player, or recover the existing ones when rejoining.
        //The master client does not get a player controller unless the moderator is playing.
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode) 
        {
            // Other scenes loaded while this object lives are ignored.
            if (scene.name == "GameScene_Turing")
            { 
                // A master that only moderates gets no controller, so its LocalPlayer stays null
                // for the whole game.
                if (PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
                {
                    return; 
                }

                // A rejoining client does not spawn a second controller. It rescans the existing
                // ones, and Update later picks the one it owns.
                if(!ReconnectData.IsRejoining)
                {
                    LocalPlayer = PhotonNetwork.Instantiate(_controllerPrefab.name, Vector3.zero, Quaternion.identity).GetComponent<PlayerController>();
                    // PreSetup waits for this flag on every controller before dealing.
                    LocalPlayer.IsReadyToStart = true;
                }
                else
                {
                    // Without the envelope, Setup marks the intro as done and can jump straight
                    // into the card steps.
                    Destroy(_envelope.gameObject);
                    UpdatePlayerControllers();
                    _hasReconnected = true;
                }

                // Every client, this one included, rescans the scene so the new controller lands
                // in each _allPlayers array.
                _pv.RPC("UpdatePlayerControllers", RpcTarget.All);
            }
        }

        /// <summary>
        /// Only the master builds the decks; other clients keep empty queues.
        /// </summary>
        private void Start() 
        { 
            if(PhotonNetwork.IsMasterClient)
            {
                _roundTimer = GeneralSettings.RoundTimer;
                _roundLength = GeneralSettings.RoundTimer;
                
                // Example: 5 players in the room with a moderator who isn't playing gives 5 - 1 =
                // 4.
                _playerCount = PhotonNetwork.PlayerList.Length - (GeneralSettings.IsModeratorPlaying ? 0 : 1);

                // With RpcTarget.All, PUN also runs the method on this client immediately, so the
                // IDs come from the inspector order before the shuffles below. Other clients
                // number their own copies, so the list order must match everywhere.
                _pv.RPC("SetCardIDs", RpcTarget.All);

                // Each Shuffle reorders the serialized list itself. Lookups use IndexInDeck, not the
                // list position, so they are not affected by this.
                _unshuffledQuestionCards.Shuffle();
                _unshuffledAITraitCards.Shuffle();
                _unshuffledHumanTraitCards.Shuffle();
                _unshuffledBackgroundCards.Shuffle();
                
                // The question queue holds every question card, not just the ones dealt.
                for (int i = 0; i < _unshuffledQuestionCards.Count; i++)
                {
                    _questionCardDeck.Enqueue(_unshuffledQuestionCards[i]);
                }

                for (int k = 0; k < _unshuffledBackgroundCards.Count; k++)
                {
                    _backgroundCardsDeck.Enqueue(_unshuffledBackgroundCards[k]);
                }
                
                // Example with 4 players: 7 human + 5 AI = 12 cards. That is exactly 3 per player:
                // two at the deal and one in SecondSetup, since (2p-1)+(p+1) = 3p.
                var numberOfHumanCards = _playerCount * 2 - 1;
                var numberOfAICards = _playerCount + 1;
                var combinedCards = new TraitCard[numberOfHumanCards + numberOfAICards];
                
                for (int n = 0; n < numberOfHumanCards; n++)
                {
                    combinedCards[n] = _unshuffledHumanTraitCards[n];
                }

                for (int m = 0; m < numberOfAICards; m++)
                {
                    combinedCards[numberOfHumanCards + m] = _unshuffledAITraitCards[m];
                }
                
                // Mixes the human and AI picks together before they are queued.
                combinedCards.Shuffle();

                foreach (var t in combinedCards)
                {
                    _traitCardsDeck.Enqueue(t);
                }
            }

         } 

        private void Update()
        { 
            // Runs every frame on a rejoining client until it finds a controller it owns.
            if(PhotonNetwork.IsConnected && ReconnectData.IsRejoining && LocalPlayer == null)
            {
                var players = FindObjectsOfType<PlayerController>();
            
                foreach (var player in players)
                {
                    Debug.Log($"{player.name} {player.PhotonView.IsMine} {player.PhotonView.Owner} {player.PhotonView.OwnerActorNr}");
                    if(player.PhotonView.IsMine)
                    {
                        LocalPlayer = player;
                        // Asks the master to resend the cards, groups and tutorial IDs to this
                        // client. Once LocalPlayer is set, the outer condition stops this block.
                        PhotonView.RPC("RejoinedPlayer", RpcTarget.MasterClient, LocalPlayer.PhotonView.ViewID);
                    }
                }

                if(LocalPlayer != null)
                {
                    Debug.Log("Found playerContext");
                    _allPlayers = players;
                }
                else
                {
                    Debug.Log("Failed To find playerContext");
                }
            }

            // Counts on every client whose wait flag is set, so each one leaves on its own once
            // 120 seconds pass.
            if(_waitForReconnect)
            {
                _waitForReconnectTimer += Time.deltaTime;

                if(_waitForReconnectTimer >= _waitForReconnectTimeout)
                {
                    // Leaves the room through ReturnToLobby, then clears the flag so this fires
                    // only once.
                    ReturnToLobby();
                    _waitForReconnect = false;
                }
            }

            // While counts differ, the scene is rescanned every frame until the missing controller
            // shows up.
            if(_hasPreSetup || (_hasReconnected))
            {
                if (_allPlayers != null && PhotonNetwork.CurrentRoom != null)
                {
                    if(_allPlayers.Length != _playerCount) 
                    {
                        Debug.Log($"allPlayers: {_allPlayers}, playerCount: {_playerCount}");
                        UpdatePlayerControllers();
                    }
                    else
                    {
                        _hasReconnected = false;
                    }
                }
            }

            //we have to start a new game server-side so return if we are not the master client.
            if (PhotonNetwork.IsMasterClient == false) 
            {
                if (this.GameState == GameState.Setup)
                    Setup();
                return; 
            }

            // The master's state machine pauses here until every owner is active and the count is
            // complete.
            if(_waitForReconnect)
            { 
                if(!AllPlayersReconnected())
                {
                    GameUI.SetReconnectPanelActive(true);
                    return;
                }
                else
                {
                    GameUI.SetReconnectPanelActive(false);
                    _waitForReconnect = false;
                    // Hides the reconnect panel and clears the wait flag on all clients.
                    _pv.RPC("WaitingForReconnect", RpcTarget.All, false);
                }
            }


            switch (this.GameState)
            {
                case GameState.None:
                    break;
                // Deals exactly once: GiveCards runs in the same frame that the state moves on.
                case GameState.PreSetup:
                    if(!PreSetup()) { return; }
                    GiveCards();
                    this.GameState = GameState.Setup;
                    break;
                // Start the setup after preSetup
                case GameState.Setup:
                    // The master runs its own Setup steps too, then waits for every controller's
                    // IsSetup.
                    Setup();
                    //waits untill all players are donee and are in teh proper state
                    if (!AllPlayersAreSetup()) 
                    {
                        return; 
                    }
                    // Clears ready flags so the next phase's readiness starts fresh.
                    ResetPlayerReady();
                    StartFirstChat();
                    break;

                case GameState.FirstChat:
                    // The countdown doesn't start until the host presses the timer button.
                    if (!_hasHostStartedTimer) { return; }
                    UpdateFirstChat();
                    break;
                case GameState.AssignHunches:
                    if (!AllPlayersAssignedHunches()) 
                    { 
                        return; 
                    }
                    // Tokens go out before the second deal, and only once every controller has
                    // locked in.
                    HandOutPlayerTokens();
                    ResetPlayerReady();
                    SecondSetup();
                    break;

                case GameState.SecondSetup:
                    if (!AllPlayerAreFullySetup()) { return; }
                    ResetPlayerReady();
                    StartSecondChat();
                    break;

                case GameState.SecondChat:
                    if (_hasHostStartedTimer)
                    {
                        UpdateSecondChat();
                    }
                    break;
                
                case GameState.AssignSuspicions:
                    // This break has the same effect as return: the frame ends without a state
                    // change.
                    if (!AllPlayersAssignedSuspicions()) { break; }
                    HandOutPlayerTokens();
                    ResetPlayerReady();
                    GameOVer();
                    break;
                case GameState.GameOver:
                    // Started once, because the state moves to Finalization in the same frame.
                    this.StartCoroutine(EndGame());
                    this.GameState = GameState.Finalization;
                    break;
                case GameState.Finalization:
                    FinalizeationRound();
                    break;
            }
        }

        #endregion

        #region Card deck lookup methods
        /// <summary>
        /// The bounds check relies on SetCardIDs numbering 0..Count-1. The linear search matches on
        /// IndexInDeck because the master's list has been reordered. Returns null when the index is
        /// out of range or nothing matches.
        /// </summary>
        public BackgroundCard GetBackgroundCardFromIndex(int index)
        {
            if(index < 0 || index >= _unshuffledBackgroundCards.Count)
            {
                return null;
            }

            foreach (var card in _unshuffledBackgroundCards)
            {
                if(card.IndexInDeck == index)
                {
                    return card;
                }
            }

            return null;
        }
        /// <summary>
        /// Same lookup as GetBackgroundCardFromIndex, over the human trait list.
        /// </summary>
        public TraitCard GetHumanTraitCardFromIndex(int index)
        {
            if(index < 0 || index >= _unshuffledHumanTraitCards.Count)
            {
                return null;
            }

            foreach (var card in _unshuffledHumanTraitCards)
            {
                if(card.IndexInDeck == index)
                {
                    return card;
                }
            }

            return null;
        }
        /// <summary>
        /// Same lookup as GetBackgroundCardFromIndex, over the AI trait list.
        /// </summary>
        public TraitCard GetAITraitCardFromIndex(int index)
        {
            if(index < 0 || index >= _unshuffledAITraitCards.Count)
            {
                return null;
            }

            foreach (var card in _unshuffledAITraitCards)
            {
                if(card.IndexInDeck == index)
                {
                    return card;
                }
            }

            return null;
        }
        /// <summary>
        /// Same lookup as GetBackgroundCardFromIndex, over the question list.
        /// </summary>
        public QuestionCard GetQuestionCardFromIndex(int index)
        {
            if(index < 0 || index >= _unshuffledQuestionCards.Count)
            {
                return null;
            }

            foreach (var card in _unshuffledQuestionCards)
            {
                if(card.IndexInDeck == index)
                {
                    return card;
                }
            }

            return null;
        }
        #endregion

        #region Reconnect
        private bool AllPlayersReconnected()
        {
            // An array that has never been filled counts as not reconnected.
            if(_allPlayers == null) return false;

            foreach (PlayerController player in _allPlayers)
            {
                // IsOwnerActive is false while the owner is an inactive player kept by PlayerTtl.
                if(!player.PhotonView.IsOwnerActive)
                {
                    return false;
                }
            }


            // Every controller's owner must be active, and the controller count must equal the
            // room's player count, less the master when it only moderates.
            if(_allPlayers.Length == PhotonNetwork.CurrentRoom.PlayerCount - (GeneralSettings.IsModeratorPlaying ? 0 : 1))
            {
                return true;
            }

            return false;
        }

        [PunRPC]
        public void WaitingForReconnect(bool active)
        {
            GameUI.SetReconnectPanelActive(active);
            _waitForReconnect = active;

            
        }

        #endregion
        #region Button clicked methods
        /// <summary>
        /// In Setup, each press sets the first unset phase flag in order: 1_1, then 1_2 (via RPC,
        /// so all clients get it), then 2_1, 2_2, 3_1, 3_2, 3_3. Only after all seven does a press
        /// mark the local player setup and ready. Example: the third press sets 2_1.
        /// </summary>
        public void OnReadyButtonClicked()
        {
            _gameUIManager.SetInfoPanel(false);
            // Closing the panel brings the browsed tutorial back to the latest one.
            _currentlyShowTutorialID = _currentTutorialID;
            
            switch (this.GameState){
                case GameState.Setup:
                    if (!_setupPhase1_1_Done)
                    {
                        _setupPhase1_1_Done = true;
                    }
                    else if (!_setupPhase1_2_Done && !_setupPhase2_1_Done && !_setupPhase2_2_Done && !_setupPhase3_1_Done && !_setupPhase3_2_Done && !_setupPhase3_3_Done)
                    {
                        // This is the only step completed for everyone: any client's press ends
                        // phase 1_2 on every client.
                        _pv.RPC("CompleteSetupPhase1_2", RpcTarget.All);
                    }
                    else if(!_setupPhase2_1_Done && !_setupPhase2_2_Done && !_setupPhase3_1_Done && !_setupPhase3_2_Done && !_setupPhase3_3_Done)
                    {
                        _setupPhase2_1_Done = true;
                    }
                    else if(!_setupPhase2_2_Done && !_setupPhase3_1_Done && !_setupPhase3_2_Done && !_setupPhase3_3_Done)
                    {
                        _setupPhase2_2_Done = true;
                    }
                    else if(!_setupPhase3_1_Done && !_setupPhase3_2_Done && !_setupPhase3_3_Done)
                    {
                        _setupPhase3_1_Done = true;
                    }
                    else if(!_setupPhase3_2_Done && !_setupPhase3_3_Done)
                    {
                        _setupPhase3_2_Done = true;
                    }
                    else if(!_setupPhase3_3_Done)
                    {
                        _setupPhase3_3_Done = true;
                    }
                    else
                    {
                        if(LocalPlayer)
                        {
                            LocalPlayer.IsSetup = true;
                        }
                        PlayerReady();
                    }
                    break;

                case GameState.SecondSetup:
                    // PlayerReady does nothing on a master that only moderates; the flag below is
                    // what AllPlayerAreFullySetup checks.
                    PlayerReady();
                    if(LocalPlayer)
                    {
                        LocalPlayer.HasReceivedSecondSetup = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Both chat states handle this the same way: set the start flag and hide the info panel
        /// everywhere.
        /// </summary>
        public void OnTimerButtonClicked()
        {
            switch (GameState)
            {
                case GameState.FirstChat:
                    _hasHostStartedTimer = true;
                    _pv.RPC("DisableInfoPanel", RpcTarget.All);
                    break;
                case GameState.SecondChat:
                    _hasHostStartedTimer = true;
                    _pv.RPC("DisableInfoPanel", RpcTarget.All);
                    break;
            }
        }

        public void OnLockinButtonClicked()
        {
            switch (GameState)
            {
                case GameState.AssignHunches:
                    // A player must place their token before locking in. With no local controller,
                    // the check is skipped and PlayerReady returns early.
                    if (LocalPlayer && !LocalPlayer.HasGivenHunchToken) { return; }
                    PlayerReady();
                    if(LocalPlayer)
                    {
                        LocalPlayer.HasLockedinHunchToken = true;
                    }
                    // Hides the button so a second press can't repeat the lock-in.
                    _gameUIManager.SetLockinButton(false);
                    break;
                case GameState.AssignSuspicions:
                    if (LocalPlayer && !LocalPlayer.HasGivenSuspicionTokens) { return; }
                    PlayerReady();
                    if(LocalPlayer)
                    {
                        LocalPlayer.HasLockedinSuspicion = true;
                    }
                    _gameUIManager.SetLockinButton(false);
                    break;
            }
        }

        public void OnInformationButtonClicked()
        {
            if(!GameUI.IsTutorialOpen())
            {
                // Shows the latest unlocked message, one below _currentTutorialID. This matches
                // the limit that ShowNextTutorial enforces.
                _currentlyShowTutorialID = _currentTutorialID-1;
                _tutorialSystem.SendTutorialMessage(ref _currentlyShowTutorialID, false);
            }
        }
        
        #endregion
        #region General phase methods
        /// <summary>
        /// A master that only moderates has no controller, so it skips this. Any other caller needs
        /// LocalPlayer set.
        /// </summary>
        private void PlayerReady() 
        {
            if(PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                return;
            }
            LocalPlayer.SetReady(true);
        }

        /// <summary>
        /// The master calls this on every controller between phases.
        /// </summary>
        private void ResetPlayerReady() 
        {
            foreach (var player in _allPlayers) 
                player.SetReady(false);
        }

        private void HandOutPlayerTokens()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                foreach (var player in _allPlayers)
                {
                    // Sent only to each controller's controlling client rather than to all
                    // clients.
                    player.PhotonView.RPC("HandOutTokens", player.PhotonView.Controller);
                }
            }
        }
        #endregion
        #region First setup phase 
        /// <summary>
        /// Returns false until the controller count matches the room (without the master unless it
        /// plays) and every controller has spawned and numbered its cards.
        /// </summary>
        private bool PreSetup()
        {
            //Checking if all players are in the scene and have the correct data to start the game. 
            if (_allPlayers.Length != PhotonNetwork.PlayerList.Length - (GeneralSettings.IsModeratorPlaying ? 0 : 1)) 
            { 
                return false; 
            }
            foreach (var playerController in _allPlayers)
            {
                if (playerController.IsReadyToStart == false || playerController.RecievedCards == false) 
                { 
                    return false; 
                }
            }

            //Reset the roundTimer, update the UI and start the game
            _roundTimer = _roundLength;
            _hasPreSetup = true;
            return true;
        }
        
        /// <summary>
        /// Master only, in three passes: one background card each, two trait cards each, then three
        /// question cards each. Dequeue throws if a queue runs out, so the decks must cover every
        /// player.
        /// </summary>
        private void GiveCards()
        {
            foreach (PlayerController player in _allPlayers)
            {
                BackgroundCard card = _backgroundCardsDeck.Dequeue();
                player.SetBackgroundCard(card.IndexInDeck, false);
            }

            foreach (PlayerController player in _allPlayers)
            {
                for (int i = 0; i < 2; i++)
                {
                    // Example with 4 players and a threshold of 5: the first card must be AI and
                    // the second must be human, giving every player exactly one AI card.
                    if (_playerCount <= _playerAmount1AI)
                    {
                        TraitCard card = _traitCardsDeck.Dequeue();
                        bool aiCardFound = false;

                        // Looks at cards the player already holds, so the first draw sees none and
                        // the second sees the first.
                        foreach (TraitCard t in player.TraitCards)
                        {
                            if (t.IsAI)
                            {
                                aiCardFound = true;
                                break;
                            }
                        }

                        bool noDubbleAI = false;
                        // A rejected card goes to the back of the queue and the next one is tried,
                        // until the card's AI flag is the opposite of aiCardFound.
                        while (!noDubbleAI)
                        {
                            if (card.IsAI && aiCardFound)
                            {
                                noDubbleAI = false;
                                _traitCardsDeck.Enqueue(card);
                                card = _traitCardsDeck.Dequeue();
                            }
                            else if (!card.IsAI && !aiCardFound)
                            {
                                noDubbleAI = false;
                                _traitCardsDeck.Enqueue(card);
                                card = _traitCardsDeck.Dequeue();
                            }
                            else
                            {
                                noDubbleAI = true;
                            }
                        }

                        player.AddTraitCard(card.IndexInDeck, card.IsAI, false);
                    }
                    else
                    {
                        TraitCard card = _traitCardsDeck.Dequeue();
                        player.AddTraitCard(card.IndexInDeck, card.IsAI, false);
                    }
                }
            }

            foreach (PlayerController player in _allPlayers)
            {
                // Three question cards per player, drawn in player order from the front of the
                // queue.
                player.AddQuestionCard(_questionCardDeck.Dequeue().IndexInDeck, false);
                player.AddQuestionCard(_questionCardDeck.Dequeue().IndexInDeck, false);
                player.AddQuestionCard(_questionCardDeck.Dequeue().IndexInDeck, false);
            }
        }

        

        /// <summary>
        /// Returns false only when the game has exactly 4 players, the card is an AI card, the
        /// player already holds an AI card, and some other player has the AI role. In every other
        /// case it returns true.
        /// </summary>
        private bool CheckForTraitAI4Players(TraitCard cardToAdd, PlayerController playerToAdd)
        {
            if (_playerCount != 4) 
                return true;
            
            if (cardToAdd.IsAI)
            {
                foreach (var playerTrait in playerToAdd.TraitCards)
                {
                    if (playerTrait.IsAI)
                    {
                        foreach (var otherPlayer in _allPlayers)
                        {
                            if (otherPlayer.Role == PlayerRole.AI && otherPlayer != playerToAdd)
                            {
                                return false;
                            }
                        }
                        break;
                    }
                }
            }
            return true;

        }
        #endregion
        #region Second Setup phase
        public void OpenEnvelop()
        {
            // Fires the envelope animator's "Open" trigger.
            _envelope.SetTrigger("Open");
        }

        /// <summary>
        /// Called every frame in the Setup state on every client. Each step fires once, and most
        /// wait for the Ready-press flag of the step before.
        /// </summary>
        private void Setup()
        {
            // Unity's overloaded null check also treats a destroyed envelope as missing.
            if(_envelope == null)
                _introDone = true;

            if(!_introDone)
            {
                return;
            }

            if(!_givenBackgroundCards)
            {
                // The first pass shows the background intro (1_1). After the first Ready press,
                // the next pass gives the background card (1_2).
                if(_setupPhase1_1_Done)
                {
                    SetupPhase1_2();
                }
                else if(!_backgroundIntroductionDone)
                {
                    SetupPhase1_1();
                }
            }
            else if(!_givenTraitCards && _setupPhase1_2_Done)
            {
                // Alternates between two trait steps. Step 0 needs phase 1_2 done; step 1 needs
                // 2_1 done. The counter then goes back to 0 for the question steps.
                if(_currentPhaseIndex == 0 && _setupPhase1_2_Done) 
                {
                    SetupPhase2_1();
                    _currentPhaseIndex++;
                }
                else if(_currentPhaseIndex == 1 && _setupPhase2_1_Done)
                {
                    SetupPhase2_2();
                    _currentPhaseIndex = 0;
                }
            }
            else if(!_givenQuestionCards && _setupPhase2_2_Done)
            {
                // Three question steps, each waiting on the flag of the one before, ending with
                // the counter reset to 0.
                if(_currentPhaseIndex == 0)
                {
                    SetupPhase3_1();
                    _currentPhaseIndex++;
                }
                else if(_currentPhaseIndex == 1 && _setupPhase3_1_Done)
                {
                    SetupPhase3_2();
                    _currentPhaseIndex++;
                }
                else if(_currentPhaseIndex == 2 && _setupPhase3_2_Done)
                {
                    SetupPhase3_3();
                    _currentPhaseIndex = 0;
                }
            }
            else if(!_givenAllCards && _setupPhase3_3_Done)
            {   
                SetupPhase4();
            }
        }

        private void SetupPhase1_1()
        {
            _gameUIManager.BackgroundCardsUI.SetBackgroundCardActive(true);

            _backgroundIntroductionDone = true;
            _tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);
            
            // A master that only moderates has nothing to confirm, so it completes its own step
            // here instead of through the Ready button.
            if(PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                _setupPhase1_1_Done = true;
            }
        }

        private void SetupPhase1_2()
        {
            _gameUIManager.BackgroundCardsUI.SetBackgroundCardActive(true);

            // Ends the background branch in Setup. Moving on still needs 1_2 completed, which only
            // the RPC does.
            _givenBackgroundCards = true;
            _tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);
        }
        
        private void SetupPhase2_1()
        {
			// Shows the first trait card slot and advances the tutorial; a master that only
			// moderates auto-completes the step.
			_gameUIManager.TraitCardsUI.SetTraitCardActive(0, true);
			_tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);

			if (PhotonNetwork.IsMasterClient)
            {
                if(!GeneralSettings.IsModeratorPlaying)
                    _setupPhase2_1_Done = true;
            }
        }

        private void SetupPhase2_2()
        {
			_gameUIManager.TraitCardsUI.SetTraitCardActive(1, true);
			_tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);

			// Ends the trait branch in Setup after the second slot is shown.
			_givenTraitCards = true;

            if (PhotonNetwork.IsMasterClient)
            {
                if(!GeneralSettings.IsModeratorPlaying)
                    _setupPhase2_2_Done = true;
            }
        }

        private void SetupPhase3_1()
        {
			// The three question steps reveal slots 0, 1 and 2 one at a time, each with its own
			// tutorial message.
			_gameUIManager.QuestionCardsUI.SetQuestionCardActive(0, true);
			_tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);

			if (PhotonNetwork.IsMasterClient)
            {
                if(!GeneralSettings.IsModeratorPlaying)
                    _setupPhase3_1_Done = true;
            }
        }

        private void SetupPhase3_2()
        {
			_gameUIManager.QuestionCardsUI.SetQuestionCardActive(1, true);
			_tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);

			if (PhotonNetwork.IsMasterClient)
            {
                if(!GeneralSettings.IsModeratorPlaying)
                    _setupPhase3_2_Done = true;
            }
        }

        private void SetupPhase3_3()
        {
			_gameUIManager.QuestionCardsUI.SetQuestionCardActive(2, true);
			_tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);

			// Ends the question branch in Setup after the third slot is shown.
			_givenQuestionCards = true;

            if (PhotonNetwork.IsMasterClient)
            {
                if(!GeneralSettings.IsModeratorPlaying)
                    _setupPhase3_3_Done = true;
            }
        }

        private void SetupPhase4()
        {
            if(PhotonNetwork.IsMasterClient)
            {
                // Only the master refills the timer, and the value reaches other clients through
                // the stream.
                _roundTimer = _roundLength;
            }
            _givenAllCards = true;

            _tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);
        }

        //Checks if all players are fully setup in the game.
        private bool AllPlayersAreSetup()
        {
            // Any controller without IsSetup keeps the game in Setup for another frame.
            foreach (var player in _allPlayers)
            {
                if (player.IsSetup == false)
                {
                    return false;
                }
            }
            
            // Groups are only formed when the check passes. Update changes state in the same
            // frame, so this runs once.
            DividePlayerGroups();
            _pv.RPC("UpdatePlayerGroupsUI", RpcTarget.All, true);
            
            return true;
        }
        #endregion

        #region First chat phase
        /// <summary>
        /// Starts the first chat phase of the game
        /// </summary>
        private void StartFirstChat()
        {
            //reset the timer and set the gamestate
            _roundTimer = _roundLength;
            // The round starts paused, and the countdown also waits for the host's timer button.
            this.GameState = GameState.FirstChat;
            RoundTimerPaused = true;

            //Show the timer button 
            if (PhotonNetwork.IsMasterClient)
            {
                _gameUIManager.SetTimerButtonActive(true);
                // The other clients get a prompt without a button; the host gets its own text
                // below.
                _pv.RPC("EnableInfoPanel", RpcTarget.Others, "Plaats jullie in de groep die aangegeven is hiernaast. Wacht op de game master die de ronde zal starten.", false);
                // Called directly instead of through an RPC, so only the host gets this text and
                // the panel's button.
                this.EnableInfoPanel("Zorg dat iedereen zich in de aangegeven groep gaat plaatsen. Druk vervolgens op de play knop naast de timer om de ronde te starten.", true);
                GameUI.SetPlayButtonTutorialArrow(true);
            }
        }

        /// <summary>
        /// Update the firstchat. Wait untill timer is done.
        /// </summary>
        private void UpdateFirstChat()
        {
            // Example: at 60 fps each frame takes about 0.0167 s off the timer. On the first frame
            // where it is at or below zero, the else branch ends the round.
            if (RoundTimer > 0)
            {
                //Update the time left in the round.
                if(RoundTimerPaused == false && !_waitForReconnect)
                    _roundTimer -= Time.deltaTime;
            }
            else 
            { 
                //When time runs out, stop the timer and start assigning hunches.
                _pv.RPC("UpdatePlayerGroupsUI", RpcTarget.All, false);
                // Sets the timer to 0 and hides the host's timer button.
                StopTimer();
                _pv.RPC("EnableLockinButton", RpcTarget.All); 
                StartAssignHunches();

                // Cleared so the second chat needs a fresh press. The timer is refilled for the
                // next round.
                _hasHostStartedTimer = false;
                _roundTimer = _roundLength;
            }
        }
        #endregion

        #region Assign hunches phase
        private void StartAssignHunches()
        {
            this.GameState = GameState.AssignHunches;
            // Every client advances its own tutorial ID.
            _pv.RPC("SendLocalTutorialMessage", RpcTarget.All);
        }
        
        /// <summary>
        /// When the game master has started the timer, return true and disable the info panel for everyone.
        /// </summary>
        private bool HostStartedPlayer()
        {
            //If the gamemaster has pressed the start timer button, return true. Also disable the info panel.
            if (_hasHostStartedTimer == true)
            {
                // Returns true while the flag is set and sends DisableInfoPanel every time it
                // does.
                _pv.RPC("DisableInfoPanel", RpcTarget.All);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when every controller has locked in a hunch.
        /// </summary>
        private bool AllPlayersAssignedHunches()
        {
            foreach (var player in _allPlayers)
            {
                if (player.HasLockedinHunchToken == false)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region Second setup phase
        /// <summary>
        /// Master only. Each player gets one more trait card, which is their third, and swaps their
        /// three question cards for three new ones.
        /// </summary>
        private void SecondSetup()
        {
            //Give each player a new trait card and 3 new question cards and set the game state to be able to start the next chat phase.
            foreach (PlayerController player in _allPlayers)
            {
                //Assign trait card
                TraitCard card = _traitCardsDeck.Dequeue();
                player.AddTraitCard(card.IndexInDeck, card.IsAI, true);

                //Discard question cards
                foreach (var questionCard in player.QuestionCards)
                {
                    // Returned cards go to the back of the queue, so new cards come from the front
                    // first. Example: 20 question cards and 4 players leaves 8 after the deal.
                    // Each swap keeps the queue at 8, and player 3 gets the last two unused cards
                    // plus one of player 1's returns.
                    _questionCardDeck.Enqueue(questionCard);
                }
                // Must come after the loop above, because that loop reads player.QuestionCards.
                player.RemoveQuestionCards();
                
                //assign question cards
                for (int i = 0; i < 3; i++)
                {
                    player.AddQuestionCard(_questionCardDeck.Dequeue().IndexInDeck, true);
                }
            }

            _roundTimer = _roundLength;
            this.GameState = GameState.SecondSetup;
            _pv.RPC("SendLocalTutorialMessage", RpcTarget.All);
            
            // The master shuffles the players again, which can give different groups for the
            // second chat.
            DividePlayerGroups();
            _pv.RPC("UpdatePlayerGroupsUI", RpcTarget.All, true);

        }

        [PunRPC]
        private void SendLocalTutorialMessage()
        {
            // Runs on every client that receives the RPC and advances that client's own tutorial
            // ID.
            _tutorialSystem.SendTutorialMessage(ref _currentTutorialID, true);
        }

        /// <summary>
        /// True only when every controller has confirmed the second setup.
        /// </summary>
        private bool AllPlayerAreFullySetup()
        {
            foreach (var player in _allPlayers)
            {
                if (player.HasReceivedSecondSetup == false)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Second Chat
        /// <summary>
        /// Starts the second chat phase of the game
        /// </summary>
        private void StartSecondChat()
        {
            //reset the timer and set the gamestate
            _roundTimer = _roundLength;
            // Like the first chat, this round starts paused and waits for the host's timer button.
            this.GameState = GameState.SecondChat;
            RoundTimerPaused = true;

            //Show the timer button 
            if (PhotonNetwork.IsMasterClient)
            {
                _gameUIManager.SetTimerButtonActive(true);
                // The other clients get a prompt without a button; the host gets a direct call
                // with the button.
                _pv.RPC("EnableInfoPanel", RpcTarget.Others, "De groepen zijn gewijzigd. Ga per groep zitten en wacht op de game master om de ronde te starten.", false);
                this.EnableInfoPanel("De groepen zijn gewijzigd. Zorg ervoor dat iedereen in zijn groep gaat zitten en druk vervolgens opnieuw op de play knop.", true);
                GameUI.SetPlayButtonTutorialArrow(true);
            }
        }

        /// <summary>
        /// Update the second chat. Wait untill timer is done.
        /// </summary>
        private void UpdateSecondChat()
        {
            // Same countdown as UpdateFirstChat. Here the lock-in button is enabled by
            // StartAssignSuspicions instead of this method.
            if (RoundTimer > 0)
            {
                //Update the time left in the round.
                if (RoundTimerPaused == false && !_waitForReconnect)
                    _roundTimer -= Time.deltaTime;
            }
            else
            {
                //When time runs out, stop the timer and start assigning suspicions.
                _pv.RPC("UpdatePlayerGroupsUI", RpcTarget.All, false);
                StopTimer();

                StartAssignSuspicions();
                _roundTimer = _roundLength;
            }
        }
        #endregion
        #region Assign suspicions phase
        private void StartAssignSuspicions()
        {
            // Changes state, advances every client's tutorial and shows the lock-in button.
            this.GameState = GameState.AssignSuspicions;
            _pv.RPC("SendLocalTutorialMessage", RpcTarget.All);
            _pv.RPC("EnableLockinButton", RpcTarget.All);
        }

        /// <summary>
        /// True only when every controller has locked in its suspicions.
        /// </summary>
        private bool AllPlayersAssignedSuspicions()
        {
            foreach (var player in _allPlayers)
            {
                if (player.HasLockedinSuspicion == false)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region Game over phase
        private void GameOVer() 
        { 
            // The next Update starts EndGame exactly once.
            this.GameState = GameState.GameOver; 
        }
        /// <summary>
        /// Disables the timer and stops its countdown.
        /// </summary>
        public void StopTimer() 
        { 
            // Setting the timer to 0 makes the next chat update treat the round as over.
            _gameUIManager.SetTimerButtonActive(false);
            _roundTimer = 0; 
        }
        private IEnumerator EndGame()
        {
            // The panel opens without a button while the score is worked out.
            _pv.RPC("EnableInfoPanel", RpcTarget.All, "Berekenen van de punten.", false);

            yield return new WaitForSeconds(3f);

            // With fewer than 3 controllers, the state goes to None and no result is shown.
            if (_allPlayers.Length < 3)
            {
                Debug.LogWarning("There are less then 3 players in the game, so the gameOver wont work");
                this.GameState = GameState.None;
                yield break;
            }

            //Get the number of AI's in the game.
            int aiAmount = 0;
            foreach (PlayerController player in _allPlayers)
            {
                if (player.Role == PlayerRole.AI)
                {
                    aiAmount++;
                }
            }

            //Amount of players who are the most suspicious depending on the number of AI's in the game
            int amountPlayersMostSuspicious = 0;
            // Examples: 1 AI → 1; 2 → (3%3)+2 = 2; 3 → 3; 4 → 4; 5 → 2; 6 → 3; 7 → 4, then +1
            // below = 5.
            if (aiAmount == 1)
                amountPlayersMostSuspicious = 1;
            else
                amountPlayersMostSuspicious = ((aiAmount + 1) % 3) + 2;
            
            if(aiAmount >= 7)
                amountPlayersMostSuspicious++;
            
            // Works on a copy, so _allPlayers keeps its order. The sort is ascending by Suspicion,
            // and List.Sort doesn't keep a fixed order among ties.
            List<PlayerController> playerSortedSuspicion = new List<PlayerController>(_allPlayers);
            playerSortedSuspicion.Sort(ComparePlayerSuspicion);

            PlayerController[] playersWithMostSuspicion = new PlayerController[amountPlayersMostSuspicious];
            for (int p = 0; p < amountPlayersMostSuspicious; p++)
            {
                // Takes from the end of the sorted list: p = 0 is the highest suspicion, p = 1 the
                // next, and so on.
                playersWithMostSuspicion[p] = playerSortedSuspicion[playerSortedSuspicion.Count - (p+1)];
                Debug.Log("Adding suspicious player with suspicion of: " + playersWithMostSuspicion[p].Suspicion);
            }

            //Check if the most suspicious players are AIs. If they are, the humans win.
            int amountAIAmongsus = 0;

            for (int i = 0; i < playersWithMostSuspicion.Length; i++)
            {
                if (playersWithMostSuspicion[i].Role == PlayerRole.AI)
                {
                    amountAIAmongsus++;
                }
            }

            // One miss is allowed when several players are picked. Example: with 3 picked, 2 AIs
            // among them is enough for the humans to win.
            int amountMostSusRequired = amountPlayersMostSuspicious;

            if (amountPlayersMostSuspicious > 1)
                amountMostSusRequired--;

            if (amountAIAmongsus >= amountMostSusRequired)
            {
                // Both outcome messages are sent with the panel button shown.
                _pv.RPC("EnableInfoPanel", RpcTarget.All, "De mensen hebben de bot ontmaskerd! De mensen winnen.", true);
            }
            else
            {
                _pv.RPC("EnableInfoPanel", RpcTarget.All, "De bot is ongedetecteerd gebleven. De AI wint.", true);
            }

            // Reveals roles, sorts the list by suspicion and shows the exit button on every
            // client.
            _pv.RPC("RevealPlayerRoles", RpcTarget.All);
        }


        #endregion

        /// <summary>
        /// Runs every master frame in the Finalization state; it has an empty body, so that state
        /// never changes.
        /// </summary>
        private void FinalizeationRound()
        {
        }
        
        /// <summary>
        /// Gives List.Sort an ascending order by Suspicion.
        /// </summary>
        private int ComparePlayerSuspicion(PlayerController x, PlayerController y){
            return x.Suspicion.CompareTo(y.Suspicion); 
        }

        /// <summary>
        /// Shuffles the master's array in place, then splits it into groups of _playerGroupSize.
        /// Leftovers become a new group when there are at least half a group's worth, or join the
        /// last group otherwise. Example with size 3: 7 players → 2 groups (3, 4); 8 → 3 groups (3,
        /// 3, 2); 2 → 1 group.
        /// </summary>
        public void DividePlayerGroups()
        {
            _allPlayers.Shuffle();

            int amountOfGroups = Mathf.FloorToInt((float)_allPlayers.Length / (float)_playerGroupSize);
            int totalBonusPlayers = _allPlayers.Length - amountOfGroups *_playerGroupSize;
            if (totalBonusPlayers >= (float)_playerGroupSize/2f || amountOfGroups == 0)
            {
                amountOfGroups++;
            }

            for (int j = 0; j < amountOfGroups; j++)
            {
                for (int i = 0; i < _playerGroupSize; i++)
                {
                    // Stops at the end of the array, which cuts the last, partial group short.
                    if (j*_playerGroupSize + i >= _allPlayers.Length)
                        break;
                    
                    // Each controller's own view carries its group number to all clients.
                    _allPlayers[j*_playerGroupSize+ i].PhotonView.RPC("AssignToGroup", RpcTarget.All, j); 
                }
            }
            
            // Recomputed after a possible extra group. It is negative when that extra group was
            // added (8 → 8 - 9 = -1), so the loop below is skipped.
            totalBonusPlayers = _allPlayers.Length - amountOfGroups * _playerGroupSize; 
            
            for (int i = 0; i < totalBonusPlayers; i++)
            {
                // Example with 7 players: index (2-1)*3+3+0 = 6 goes into group 1.
                _allPlayers[(amountOfGroups-1) * _playerGroupSize + _playerGroupSize + i].PhotonView.RPC("AssignToGroup", RpcTarget.All, amountOfGroups - 1);
            }

        }

        /// <summary>
        /// Steps back one message but never below 0, then skips ID 1. Example: from 2 it goes to 1,
        /// which is then skipped to 0.
        /// </summary>
        public void ShowPreviousTutorial()
        {
            if (_currentlyShowTutorialID > 0)
            {
                _currentlyShowTutorialID--;
            }
            //If the tutorial is at the first setup phase, only the tutorial for the riddle is shown. So skip it.
            if (_currentlyShowTutorialID == 1)
            {
                _currentlyShowTutorialID--;
            }
            DisableInfoPanel();
            _tutorialSystem.SendTutorialMessage(ref _currentlyShowTutorialID, false);
        }

        /// <summary>
        /// Steps forward only within the message count and below _currentTutorialID - 1, the latest
        /// one already shown. Example: with a current ID of 5, 3 → 4, and 4 stays at 4. ID 1 is
        /// skipped going forward too.
        /// </summary>
        public void ShowNextTutorial()
        {
            if((_currentlyShowTutorialID < _tutorialSystem.MessagesAmount - 1) && _currentlyShowTutorialID < _currentTutorialID - 1) //and already seen 
            {
                _currentlyShowTutorialID++;
            }
            //If the tutorial is at the first setup phase, only the tutorial for the riddle is shown. So skip it.
            if (_currentlyShowTutorialID == 1)
            {
                _currentlyShowTutorialID++;
            }

            DisableInfoPanel();
            _tutorialSystem.SendTutorialMessage(ref _currentlyShowTutorialID, false);
        }

        public void ReturnToLobby()
        {
            // Unsubscribed before leaving, so a later scene load doesn't run OnSceneLoaded on this
            // object.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            PhotonNetwork.LeaveRoom(true);
        }

        /// <summary>
        /// On the master, the timer restarts only if no wait is already running, so a second drop
        /// doesn't extend the two minutes.
        /// </summary>
        public void HandleDisconnect(Player player)
        {
            //activating reconnecting UI
            if (PhotonNetwork.IsMasterClient)
            {
                if (!_waitForReconnect)
                    _waitForReconnectTimer = 0f;

                _waitForReconnect = true;
                _pv.RPC("WaitingForReconnect", RpcTarget.All, true);
            }

            // Every client where this handler fires sends the rescan to all clients.
            _pv.RPC("UpdatePlayerControllers", RpcTarget.All);
        }

        public void HandleReconnect(Player player)
        {
            // Only logs the joining player; the actual rejoin work happens in Update and
            // RejoinedPlayer.
            Debug.Log("Connecting: " + player.UserId+", "+player.NickName);
        }
        
        /// <summary>
        /// Numbers each list by its current order on the receiving client and marks the local
        /// controller, which PreSetup waits for.
        /// </summary>
        [PunRPC]
        private void SetCardIDs()
        {
            //Give each card an ID
            for (int i = 0; i < _unshuffledAITraitCards.Count; i++)
            {
                _unshuffledAITraitCards[i].IndexInDeck = i;
            }
            for (int i = 0; i < _unshuffledBackgroundCards.Count; i++)
            {
                _unshuffledBackgroundCards[i].IndexInDeck = i;
            }
            for (int i = 0; i < _unshuffledHumanTraitCards.Count; i++)
            {
                _unshuffledHumanTraitCards[i].IndexInDeck = i;
            }
            for (int i = 0; i < _unshuffledQuestionCards.Count; i++)
            {
                _unshuffledQuestionCards[i].IndexInDeck = i;
            }
            if (LocalPlayer)
                LocalPlayer.RecievedCards = true;
        }
        
        [PunRPC]
        private void CompleteSetupPhase1_2()
        {
            _setupPhase1_2_Done = true;
        }
        
        [PunRPC]
        private void RevealPlayerRoles()
        {
            // Listeners run first, then the list is sorted and the exit button appears.
            RevealPlayersEvent.Invoke();
            _gameUIManager.PlayerListUI.SortBySuspicion();
            _gameUIManager.ShowExitButton();
        }


        [PunRPC]
        public void EnableInfoPanel(string text, bool showButton)
        {
            // An empty string keeps the previous text and only changes the button and visibility.
            if (text != "")
            {
                _gameUIManager.SetInfoText(text);
            }
            _gameUIManager.SetInfoPanelButton(showButton);
            _gameUIManager.SetInfoPanel(true);
        }
        
        [PunRPC]
        private void DisableInfoPanel()
        {
            // The button is set back to visible so the next panel shows it unless told otherwise.
            _gameUIManager.SetInfoPanelButton(true);
            _gameUIManager.SetInfoPanel(false);
        }

        [PunRPC]
        public void EnableLockinButton()
        {
            // A master that only moderates has nothing to lock in.
            if(PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                return;
            }

            _gameUIManager.SetLockinButton(true);
        }

        
        [PunRPC]
        private void UpdatePlayerControllers()
        {
            //calling second time to ensure all player controllers are found      
            _allPlayers = FindObjectsOfType<PlayerController>();
            if(_allPlayers != null)
            {
                Debug.Log($"FOUND {_allPlayers.Length} PlayerControllers");
                _playerListUI.ForceUpdate();

                foreach (PlayerController p in _allPlayers)
                {
                    // The owner-active check skips an owned controller whose owner is inactive.
                    if(p.PhotonView.IsMine && p.PhotonView.IsOwnerActive)
                    {
                        LocalPlayer = p;
                    }
                }
            }
        }

        [PunRPC]
        private void UpdatePlayerGroupsUI(bool showGroups)
        {
            // Redraws the player list with or without group markers.
            _playerListUI.DrawGroups(showGroups);
            _playerListUI.ForceUpdate();
        }
        
        [PunRPC]
        public void ShowInfoPanelCardThirdTraitCard()
        {
            TuringCardUI cardToShow = null;
            // With fewer than three trait card slots, null is passed for the card and its parent.
            if (GameUI.TraitCardsUI?.TraitCards?.Count > 2)
            {
                cardToShow = GameUI.TraitCardsUI?.TraitCards?[2];
            }
            
            GameUI.SetInfoPanelCardInfo(cardToShow, cardToShow?.transform.parent);
        }
        

        [PunRPC]
        public virtual void RejoinedPlayer(int viewID)
        {
            // Only the master answers. It finds the controller by view ID among active owners and
            // resends its data.
            if (PhotonNetwork.IsMasterClient)
            {
                Photon.Realtime.Player player = null;
                PlayerController playerController = null;
                foreach (var p in _allPlayers)
                {
                    if(p.PhotonView.ViewID == viewID && p.PhotonView.IsOwnerActive)
                    {
                        player = p.PhotonView.Owner;
                        playerController = p;
                        Debug.LogError($"Found Owner  {player.NickName}  {viewID}");
                    }
                }

                playerController.SendRejoinData();
                
                // Called directly, so only the master's list is redrawn here.
                UpdatePlayerGroupsUI(_playerListUI.IsDrawingGroups);

                foreach(var otherPlayer in _allPlayers)
                {
                    // Sends every controller's cards only to the rejoined player, so that client
                    // rebuilds everyone's hands.
                    otherPlayer.SetBackgroundCard(player, otherPlayer.BackgroundCard.IndexInDeck, true);

                    foreach(var card in otherPlayer.QuestionCards)
                    {
                        otherPlayer.AddQuestionCard(player, card.IndexInDeck, true);
                    }

                    foreach(var card in otherPlayer.TraitCards)
                    {
                        otherPlayer.AddTraitCard(player, card.IndexInDeck, card.IsAI, true);
                    }
                }

                // Sent only to the rejoined player so its tutorial position matches the master's.
                _pv.RPC("SetTutorialIDs", player, _currentTutorialID, _currentlyShowTutorialID);


                // A player rejoining after scoring still sees the roles revealed.
                if(this.GameState == GameState.Finalization)
                {
                    _pv.RPC("RevealPlayerRoles", player);
                }
            }
        }

        /// <summary>
        /// Overwrites both local tutorial IDs with the master's values.
        /// </summary>
        [PunRPC]
        public virtual void SetTutorialIDs(int currentTutorialID, int currentlyShowTutorialID)
        {
            _currentTutorialID = currentTutorialID;
            _currentlyShowTutorialID = currentlyShowTutorialID;
            Debug.Log($"Tutorial ids: {currentTutorialID} & {currentlyShowTutorialID}");
        }

        /// <summary>
        /// The master writes and the other clients read. GameState goes first, then the
        /// Serialize(ref) calls write or read in the same direction, so the field order must match
        /// on both sides.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsReading)
            {
                this.GameState = (GameState)stream.ReceiveNext();
            }
            else if (stream.IsWriting)
            {
                 stream.SendNext(this.GameState);
            }

            // Five values follow GameState in this fixed order: timer, host-start flag, pre-setup
            // flag, group size, player count.
            stream.Serialize(ref _roundTimer);
            stream.Serialize(ref _hasHostStartedTimer);
            stream.Serialize(ref _hasPreSetup);
            stream.Serialize(ref _playerGroupSize);
            stream.Serialize(ref _playerCount);
        }

        public void OnDestroy()
        {
            // Mirrors the subscriptions made in Awake.
            SceneManager.sceneLoaded -= OnSceneLoaded;

            NetworkManager.Instance.OnPlayerLeftEvent -= HandleDisconnect;
            NetworkManager.Instance.OnPlayerJoinedEvent -= HandleReconnect;
        }
    }
}
