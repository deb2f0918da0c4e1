/*
 * Runs the Chapter 3 card game: players place cards, and the robot carries each one out as soon as
 * it is played instead of waiting for the round to end. Only the master client drives the state
 * machine in FixedUpdate. Played cards go into _playedCards and into the _cardsToExecute queue,
 * and MoveRobot coroutines drain that queue one card at a time. Removing a card rewinds the round:
 * coins go back to their saved state, the robot is teleported to where the round began, and the
 * remaining cards are queued again. On a win, WinPhase scores every card played in the game
 * against the solver's optimal path and shows the result on all clients.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace AlvoVio.Ixletra
{
    public class GameManager_Chapter3 : GameManager
    {
        /// <summary>
        /// Turned on when every player has finished placing cards but the robot is still working
        /// through the queue, and turned off once the queue is empty.
        /// </summary>
        [SerializeField]
        private GameObject _waitingForRobotToStopMessage;
        /// <summary>
        /// Whatever is assigned in the inspector is replaced in LoadOptimalPath by the AISolver
        /// found in the scene.
        /// </summary>
        [SerializeField]
        private AISolver _aiSolver = null;

        /// <summary>
        /// Cards played in the current round, in play order. When a card is removed, what is left
        /// in this list is replayed from the round's start.
        /// </summary>
        private List<Card> _playedCards = new List<Card>();
        /// <summary>
        /// Cards not yet carried out by the robot. It is filled by AddCardToPlayedQueue and
        /// refilled from _playedCards after a removal.
        /// </summary>
        private Queue<Card> _cardsToExecute = new Queue<Card>();

        /// <summary>
        /// Cards from every finished round, plus the last round when the level is won. WinPhase
        /// scores this list.
        /// </summary>
        private List<Card> _allPlayedCards = new List<Card>();
        /// <summary>
        /// Game card IDs of the solver's optimal cards. Each client fills this itself in
        /// LoadOptimalPath, and SyncPlayedCards passes it to the win screen.
        /// </summary>
        private List<int> _optimalCardsIDs = new List<int>();

        private List<int> _allPlayedCardsIds = new List<int>();

        /// <summary>
        /// Both lists stay null until the solver returns them in LoadOptimalPath.
        /// </summary>
        private List<QuirkyCircuitsAstar.Position> _optimalPathPositions;
        private List<QuirkyCircuitsAstar.Card> _optimalPathCards;

        /// <summary>
        /// Where the robot stood, and which way it faced, at the start of the current round.
        /// OnCardRemoved teleports it back here, and NextRoundReset moves the point forward.
        /// </summary>
        private Vector3Int _robotStartPos = Vector3Int.zero;
        private Vector3 _robotLookDirection = Vector3.forward;

        /// <summary>
        /// Coins already collected in earlier rounds, kept on the master; it sends them to every
        /// client's ResetCoins, which leaves these collected when the round is replayed.
        /// </summary>
        private List<Coin> _savedGameCoins = new List<Coin>();

        /// <summary>
        /// True while a MoveRobot coroutine is running. ExecuteCards starts a new card only when
        /// this is false, so moves never overlap.
        /// </summary>
        private bool _isExecutingCard = false;

        void Start()
        {
            base.Start();

            // Removing a card from the played row comes back through OnCardRemoved, which rewinds
            // and replays the round.
            EventManager.Instance.OnCardRemovedEvent.AddListener(OnCardRemoved);

            // The start position is a 2D grid point: its x becomes world x and its y becomes world
            // z, with height 0.
            _robotStartPos = new Vector3Int(GameContext.StartPositionWorld.x, 0, GameContext.StartPositionWorld.y);
            _robotLookDirection = GameContext.StartDirection;

            StartCoroutine(LoadOptimalPath());
        }

        private IEnumerator LoadOptimalPath()
        {
            // Polls the solver once per frame until both lists are non-null. It gives up after
            // 1000 tries, so the path can arrive while the game is already running.
            _aiSolver = FindObjectOfType<AISolver>();

            int maxTries = 1000;
            int counter = 0;

            do
            {
                _optimalPathPositions = _aiSolver.GetOptimalPathPositions();
                _optimalPathCards = _aiSolver.GetOptimalPathCards();
                counter++;

                // The yield comes before the null check, so even a result that is ready at once is
                // read one frame later.
                yield return null;

                if (_optimalPathPositions != null && _optimalPathCards != null)
                    break;
            }
            while (counter < maxTries);

            // The solver's cards are converted to game cards only to collect their IDs for the win
            // screen.
            foreach (QuirkyCircuitsAstar.Card card in _optimalPathCards)
            {
                Card convertedCard = GameContext.ConvertCard(card);
                _optimalCardsIDs.Add(convertedCard.ID);
            }
        }

        public override void FixedUpdate()
        {
            // Only the master moves the game state forward. Other clients change only through RPCs
            // and synced game data.
            if (PhotonNetwork.IsMasterClient)
            {
                switch (_gameData.GameState)
                {
                    case GameState.Setup:
                        if (AllPlayersLoaded())
                        {
                            Setup();

                            _gameUIManager.UpdatePlayerUI();
                            _gameUIManager.UpdateCardUI();
                        }
                        break;
                    // In this chapter, cards are carried out during the play phase itself, as they
                    // arrive.
                    case GameState.PlayCardsPhase:
                        ExecuteCards();
                        break;
                    // Nothing is carried out in this phase, so it goes straight on to the round
                    // reset.
                    case GameState.ExecuteCardsPhase:
                        _gameData.GameState = GameState.NextRoundReset;
                        break;
                    case GameState.NextRoundReset:
                        NextRoundReset();
                        break;
                    case GameState.Win:
                        WinPhase();
                        break;
                    case GameState.Fail:
                        // The RPC is sent on every fixed step until the game-over screen shows up.
                        if (!_gameUIManager.IsGameOverScreenActive())
                            _pv.RPC("FailedPhase", RpcTarget.All);
                        break;
                    default:
                        break;
                }
            }
        }

        private void ExecuteCards()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // The game timer only advances while cards are being played and carried out.
                UpdateGameTimer();
            }

            // Execute the actual cards by moving the robot
            if (_cardsToExecute.Count > 0)
            {
                // Takes one card at a time. The next card is dequeued only after MoveRobot clears
                // _isExecutingCard.
                if (!_isExecutingCard)
                {
                    _isExecutingCard = true;
                    Card card = _cardsToExecute.Dequeue();
                    StartCoroutine(MoveRobot(card));
                }
            }
            // No card left in the queue and the robot is on the goal: the level is won
            else if (RobotReachedDestination)
            {
                // The last round's cards are added here because NextRoundReset does not run for a
                // won round.
                _allPlayedCards.AddRange(_playedCards);
                _gameData.GameState = GameState.Win;
            }

            // Runs every step, including the step that set Win. CheckForRoundEnd returns early in
            // that case.
            CheckForRoundEnd();
        }

        private void CheckForRoundEnd()
        {
            // Done with the round
            if (_cardsToExecute.Count == 0 && _waitingForRobotToStopMessage.activeInHierarchy)
            {
                // Hides the waiting message once the robot has worked through every queued card.
                _waitingForRobotToStopMessage.gameObject.SetActive(false);

            }

            // A win set by ExecuteCards this frame is not turned into a round reset.
            if (_gameData.GameState == GameState.Win)
                return;

            // The round ends only when every player has marked themselves done and at least
            // _minimumCardsToPlay cards are on the table.
            foreach (PlayerContext player in _players)
            {
                if (player.DonePlacingCards == false)
                    return;
            }

            if (_gameData.PlayedCardsCount < _minimumCardsToPlay)
                return;

            // Players are done but the robot is still moving, so the message is shown and the
            // check runs again on the next fixed step.
            if (_cardsToExecute.Count > 0 || _isExecutingCard)
            {
                _waitingForRobotToStopMessage.gameObject.SetActive(true);
                return;
            }

            //Start preperation for next round.
            _pv.RPC("SetCardsActive", RpcTarget.All, false);
            // The next fixed step runs NextRoundReset in the state machine.
            _gameData.GameState = GameState.NextRoundReset;
            
        }

        protected override void NextRoundReset()
        {
            // Moves the round's cards into the game-wide history and into the base class's
            // _playedCardsQueue. Clearing _playedCards means a later removal replays only the next
            // round's cards.
            _allPlayedCards.AddRange(_playedCards);
            _playedCardsQueue.AddRange(_playedCards);
            _playedCards.Clear();

            
            // A coin collected in two rounds is added again each time; Contains in OnCardRemoved
            // gives the same result either way.
            foreach(Coin coin in GameContext.AISolver.Coins)
            {
                // Only coins collected by the end of a round are saved. Coins picked up during a
                // round that is rewound are reset by ResetCoins.
                if (coin.IsCollected)
                    _savedGameCoins.Add(coin);
            }
            

            // Save the robot position
            _robotStartPos = Vector3Int.RoundToInt(_robotToControl.transform.position);
            // Saving the position and facing here makes later removals rewind only to the start of
            // the new round, not to the level's start.
            _robotLookDirection = _robotToControl.transform.forward;

            // The base reset runs after the chapter's own bookkeeping, once _playedCards is
            // already empty.
            base.NextRoundReset();

        }

        /// <summary>
        /// Calls Move with the same card every frame until it returns true, then frees the slot for
        /// the next queued card.
        /// </summary>
        private IEnumerator MoveRobot(Card card)
        {
            bool doneMoving = false;
            do
            {
                doneMoving = _robotToControl.Move(card);
                yield return null;

            } while (!doneMoving);

            _isExecutingCard = false;

        }

        /// <summary>
        /// Master only. Gives the removed card back to its owner, then rewinds the round and
        /// replays the cards that remain. Steps: stop the robot, restore the coins to their state
        /// at the round's start, teleport the robot to _robotStartPos, then queue the remaining
        /// _playedCards again.
        /// </summary>
        protected void OnCardRemoved(int indexInList, int cardID)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // The count goes down even if no matching card is found in the loop below.
                _gameData.PlayedCardsCount--;
                _gameUIManager.UpdateCardUI();

                // The search starts at indexInList and takes the first card with matching ID from
                // there on.
                for (int i = indexInList; i < _playedCards.Count; i++)
                {
                    if (_playedCards[i].ID == cardID)
                    {
                        // Add card back to the playercontext
                        foreach (PlayerContext player in _players)
                        {
                            if (player.ID == _playedCards[i].PlayerID)
                            { 
                                // AddCard goes to every client through the owner's PhotonView.
                                // RefreshCards goes only to the owner's controller, with true.
                                player.PhotonView.RPC("AddCard", RpcTarget.All, _playedCards[i].ID);
                                _pv.RPC("RefreshCards", player.PhotonView.Controller, true);
                                break;
                            }
                        }

                        // Remove deletes the first list entry equal to this card.
                        _playedCards.Remove(_playedCards[i]);
                        break;
                    }
                }

                _gameUIManager.PV.RPC("RemovePlayedCard", RpcTarget.All, cardID);

                // Start Playing the cards again.
                _cardsToExecute.Clear();

                // Stop bot
                _robotToControl.ForceStop();

                // Reset the coins
                _pv.RPC("ResetCoins", RpcTarget.All, System.Array.ConvertAll(GameContext.AISolver.Coins, coin => _savedGameCoins.Contains(coin)));

                // Reset the bot position
                _robotToControl.photonView.RPC("Teleport", RpcTarget.All, (float)_robotStartPos.x, (float)_robotStartPos.y, (float)_robotStartPos.z, _robotLookDirection.x, _robotLookDirection.y, _robotLookDirection.z);

                // Refills the queue in play order. The robot then carries out the remaining cards
                // again, starting from the teleported position.
                foreach (Card card in _playedCards)
                {
                    _cardsToExecute.Enqueue(card);
                }
            }
        }

        /// <summary>
        /// Called as an RPC, but only the master acts. It records the card, queues it for the
        /// robot, and tells every client's UI to show it. Because the card is queued at once, the
        /// robot can start it on the next fixed step if it is idle.
        /// </summary>
        [PunRPC]
        public override void AddCardToPlayedQueue(int cardID, Vector3 cardStartPos, int playerID)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                _gameData.PlayedCardsCount++;
                _gameUIManager.UpdateCardUI();

                Card card = GetCardFromID(cardID);
                _playedCards.Add(card);

                _cardsToExecute.Enqueue(card);

                // The false and playerID are passed to the UI's AddPlayedCard along with the
                // card's start position.
                _gameUIManager.PV.RPC("AddPlayedCard", RpcTarget.All, cardID, false, cardStartPos, playerID);
            }
        }

        /// <summary>
        /// photonViewID is not used. The player list is rebuilt from every PlayerContext in the
        /// scene, so repeated calls don't leave duplicates, and each player is allowed to remove
        /// cards.
        /// </summary>
        [PunRPC]
        protected override void AddPlayer(int photonViewID)
        {
            _players.Clear();

            _players.AddRange(FindObjectsOfType<PlayerContext>());

            foreach (PlayerContext playerContext in _players)
            { 
                playerContext.CanRemoveCards = true;
            }
        }

        /// <summary>
        /// Runs on every client. savedCoins[i] refers to GameContext.AISolver.Coins[i]. Saved coins
        /// are only counted, and every other coin is turned back on and reset. Example: flags
        /// [true, false, true] leave two coins collected, reset the middle one, and set
        /// CollectedCoins to 2.
        /// </summary>
        [PunRPC]
        protected void ResetCoins(bool[] savedCoins)
        {
            int counter = 0;
            foreach(Coin coin in GameContext.AISolver.Coins)
            {
                // IndexOf finds the coin's position in the same array, so the flag array must have
                // one entry per solver coin.
                if (savedCoins[System.Array.IndexOf(GameContext.AISolver.Coins, coin)])
                    counter++;
                else
                {
                    coin.gameObject.SetActive(true);
                    coin.ResetCoin();
                }
            }
            // CollectedCoins is overwritten with the number of saved coins, not added to.
            CollectedCoins = counter;
        }

        /// <summary>
        /// Master only. It walks the optimal path cards with i and the played cards with
        /// currentIndex. A combination of played cards can match one optimal card and move
        /// currentIndex by more than one. Extra played cards past the last ones used are not
        /// scored.
        /// </summary>
        protected override void WinPhase()
        {
            if (!PhotonNetwork.IsMasterClient) 
                return;

            // Get all the played cards and check if they are correct

            int score = 0;
            // Base points: 50 for an exact match, 25 for a matching combination, 5 for a miss.
            int defaultScore = 50;

            int currentIndex = 0;

            for (int i = 0; i < _optimalPathCards.Count; i++)
            {
                // Each optimal card beyond the number of played cards adds 100. Example: 5 optimal
                // cards against 3 exact matches gives 3×50 + 2×100 = 350.
                if (i >= _allPlayedCards.Count)
                {
                    score += defaultScore * 2;
                    currentIndex++;
                    continue;
                }

                // Combinations have used up the played cards before the optimal path ended. Each
                // remaining optimal card then adds 55.
                if (currentIndex >= _allPlayedCards.Count)
                { 
                    score += defaultScore;
                    score += defaultScore / 10;
                    currentIndex++;
                    continue;
                }

                Card convertedOptimalCard = GameContext.ConvertCard(_optimalPathCards[i]);

                // An exact match needs the same move amount, direction and rotation.
                if (_allPlayedCards[currentIndex].MoveAmount == convertedOptimalCard.MoveAmount &&
                    _allPlayedCards[currentIndex].Direction == convertedOptimalCard.Direction &&
                    _allPlayedCards[currentIndex].Rotation == convertedOptimalCard.Rotation)
                {
                    Debug.Log($"Same card adding {defaultScore}");
                    score += defaultScore;
                    currentIndex++;
                }
                else 
                {
                    // Check for movement card combination
                    if (convertedOptimalCard.MoveAmount > 0)
                    {
                        // Played move amounts are summed from currentIndex. Cards with no movement
                        // add 0 but still count toward the combination.
                        int cumulatedMovement = 0;
                        int movementTogether = 0;

                        // Example: an optimal move of 3 against played moves of 1 and 2. The sum 1
                        // is below 3, then it reaches 3, so 25 is added and currentIndex advances
                        // by 2, past both cards.
                        for (int j = currentIndex; j < _allPlayedCards.Count; j++)
                        {
                            cumulatedMovement += _allPlayedCards[j].MoveAmount;

                            if (cumulatedMovement < convertedOptimalCard.MoveAmount)
                            {
                                movementTogether++;
                            }
                            else if (cumulatedMovement == convertedOptimalCard.MoveAmount)
                            {
                                Debug.Log($"Combination of movement Succeeded, adding {defaultScore / 2} score");
                                movementTogether++;
                                score += defaultScore / 2;
                                break;
                            }
                            else
                            {
                                Debug.Log($"Combination of Movement Failed, adding {defaultScore / 10} score");
                                // The sum went past the target, so only one played card is used
                                // up. If the played cards run out before the sum reaches the
                                // target, nothing is added and every counted card is used up.
                                movementTogether = 1;
                                score += defaultScore / 10;
                                break;
                            }
                        }

                        // Both 0 and 1 are possible. movementTogether stays 0 only when the first
                        // played card alone already reaches the target and then goes past it.
                        currentIndex += movementTogether;

                    }
                    // Check for rotation card combination
                    else if (convertedOptimalCard.Rotation == Rotation.UTurn)
                    {
                        // An optimal U-turn can be matched by two played cards in a row with the
                        // same rotation. That adds 25 and uses up both. If the two differ, 5 is
                        // added and one card is used up. If only one played card is left, nothing
                        // is added.
                        int rotationTogether = 1;

                        Rotation currentRotation = Rotation.None;

                        // Compares the played card at currentIndex with the one after it, when there
                        // is one.
                        for (int j = currentIndex; j < currentIndex + 2 && j < _allPlayedCards.Count; j++)
                        {
                            if (j == currentIndex)
                            {
                                currentRotation = _allPlayedCards[j].Rotation;
                            }
                            else
                            {
                                if (_allPlayedCards[j].Rotation == currentRotation)
                                {
                                    Debug.Log($"Combination of rotations succeeded, adding {defaultScore / 2} score");
                                    rotationTogether = 2;
                                    score += defaultScore / 2;
                                    break;
                                }
                                else
                                {
                                    Debug.Log($"Combination of rotations Failed, adding {defaultScore / 10} score");
                                    score += defaultScore / 10;
                                }
                            }
                        }

                        currentIndex += rotationTogether;
                    }
                    else
                    {
                        // Any other mismatch adds 5 and uses up one played card.
                        score += defaultScore / 10;
                        if (i >= _optimalPathCards.Count)
                            score -= defaultScore / 10;

                        currentIndex++;
                    }
                }
            }

            // IDs are added to a field list, and the method runs once because the state is set to
            // None at the end.
            for (int i = 0; i < _allPlayedCards.Count; i++)
            {
                _allPlayedCardsIds.Add(_allPlayedCards[i].ID);
            }

            // Now show the cards in the UI
            if (!_gameUIManager.IsWinscreenActive())
                _pv.RPC("SyncPlayedCards", RpcTarget.All, _allPlayedCardsIds.ToArray(), score);

            // Log to DB
            EventManager.Instance.OnGameWon();

            // Reset State
            _gameData.GameState = GameState.None;
        }

        /// <summary>
        /// Runs on every client and shows the master's score and played cards next to this client's
        /// own list of optimal card IDs.
        /// </summary>
        [PunRPC]
        private void SyncPlayedCards(int[] cardIds, int score)
        {
            _gameUIManager.SetWinScreen(true, score, _optimalCardsIDs.ToArray(), cardIds);
        }
    }

}
