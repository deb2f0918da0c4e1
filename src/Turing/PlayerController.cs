using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Photon.Realtime;

namespace AlvoVio.Turing
{
    ///<summary>
    ///PlayerController class to handle player behaviour
    ///</summary>
    public class PlayerController : MonoBehaviour, IPunObservable
    {
        //=================================================================
        //        PUBLIC VARIABLES
        //=================================================================
        
        #region Public Variables
        public bool IsReadyToStart = false;
        public bool RecievedCards = false;
        public bool IsSetup = false;
        public bool HasReceivedSecondSetup = false;
        public bool HasLockedinHunchToken = false;
        public bool HasLockedinSuspicion = false;
        public bool HasGivenHunchToken = false;
        public bool HasGivenSuspicionTokens = false;
        public int GroupID = -1;
        [HideInInspector] public PlayerUI PlayerUI;
        public int Suspicion = 0;
        #endregion

        public PlayerRole Role 
        {
            get { return (PlayerRole)_role; }
            private set
            {
                _role = (int)value; 
            }
        }

        public int TokenAmount
        {
            get { return _tokenAmount; }
            set { _tokenAmount = value; }
        }

        public PhotonView PhotonView 
        {
            get => _pv;
            
        }

        public List<TraitCard> TraitCards
        {
            get => _traitCards;
            
        }

        public List<QuestionCard> QuestionCards
        {
            get => _questionCards;
            
        }

        public BackgroundCard BackgroundCard
        {
            get => _backgroundCard;
            
        }

        //=================================================================
        //        PRIVATE VARIABLES
        //=================================================================

        #region Private Variables
        
        
        // Serialized Private Variables
        [SerializeField] private PhotonView _pv;
        [SerializeField] private List<TraitCard> _traitCards = new List<TraitCard>();
        [SerializeField] private List<QuestionCard> _questionCards = new List<QuestionCard>();
        [SerializeField] private BackgroundCard _backgroundCard;
        
        // Card Backups
        [SerializeField] private List<int> _humanTraitCardIDs  = new List<int>();
        [SerializeField] private List<int> _aiTraitCardIDs = new List<int>();
        [SerializeField]  private List<int> _questionCardIDs = new List<int>();
        [SerializeField] private int _backgroundCardID = -1;
        
        [SerializeField]  private int[] _humanTraitCardIDArray = new int[0]; 

        //storage  variables

        private GameManager _gameManager;
        private int _maxNbrQuestionCards = 3;
        private int _maxNbrTraitCards = 3;
        private int _suspicionTokensGiven = 0;
        private PlayerController _assignedHunchPlayer = null;
        /// <summary>
        /// Index i holds the player given suspicion amount i + 1. Null means that amount has not
        /// been handed out yet.
        /// </summary>
        private PlayerController[] _assignedSuspicionPlayers = new PlayerController[3];
        private int _role;
        private int _tokenAmount = 0;

        #endregion

        // Start is called before the first frame update
        void Start()
        {  
            _gameManager = GameManager.Instance;
        }

        /// <summary>
        /// Update the ready status on the player ui and make sure the game starts
        /// Called by the playercontroller, on the originating player.
        /// </summary>
        /// <param name="ready">bool</param>
        public void SetReady(bool ready)
        {
            _pv.RPC("OnPlayerReady", RpcTarget.All, ready);
        }
  
        /// <summary>
        /// Provide the selected player with the a token mark
        /// </summary>
        /// <param name="other"></param>
        public void GiveHunch(PlayerController other)
        {
            // Giving a hunch to yourself is ignored. The local mark and the remote token count are
            // updated together, first removed from the previous target, then added to the new one.
            if (other == _gameManager.LocalPlayer)
            {
                return;
            }
           
            // Changing the target first takes back the token from the previous one, so each player
            // has at most one outstanding hunch token.
            if (_assignedHunchPlayer != null)
            {

                _assignedHunchPlayer.PlayerUI.RemoveTokenMark(-1, true);
                _assignedHunchPlayer.PhotonView.RPC("RemoveTokenToUI", RpcTarget.Others);
            }
            
            _assignedHunchPlayer = other;
            HasGivenHunchToken = true;

            other.PlayerUI.AddTokenMark(true, 1);
            other.PhotonView.RPC("AddTokenToUI", RpcTarget.Others);
        }

        /// <summary>
        /// Check which player is assigned to the amount of suspicion
        /// </summary>
        /// <param name="amount">amount:int</param>
        /// <returns>bool</returns>
        public bool HasSuspicion(int amount)
        {
            int index = 0;
            switch (amount)
            {
                case 1:
                    index = 0;
                    break;
                case 2:
                    index = 1;
                    break;
                case 3:
                    index = 2;
                    break;
                // An unknown amount falls back to index 0 and reports the amount-1 slot.
                default:
                    Debug.LogError("GiveSuspicion >> Unknown value given to the player, value should be 1, 2 or 3");
                    break;
            }

            // The implicit bool conversion of a Unity object is true only for a live, assigned
            // PlayerController.
            return _assignedSuspicionPlayers[index];
        }

        /// <summary>
        /// Check which amount of suspicion the player has received
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int HasSuspicion(PlayerController other)
        {
            for (int i = 0; i < _assignedSuspicionPlayers.Length; i++)
            {
                if (_assignedSuspicionPlayers[i] == null)
                {
                    continue;
                }
                    
                if (_assignedSuspicionPlayers[i] == other)
                {
                    // The result is the slot index, so amount 3 returns 2 and -1 means no
                    // suspicion was given.
                    return i; //(suspicion amount is index + 1) 
                }
            }

            return -1;
        }

        /// <summary>
        /// Check if the hunch of this player is assigned to the other player.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>bool</returns>
        public bool HasHunch(PlayerController other)
        {
            return _assignedHunchPlayer == other;
        }

        /// <summary>
        /// Add suspicion to the selected player 
        /// </summary>
        /// <param name="other">PlayerController</param>
        /// <param name="amount">1,2 or 3</param>
        public void GiveSuspicion(PlayerController other, int amount)
        {
            if (other == _gameManager.LocalPlayer)
            {
                return;
            }
            
            int index = 0;
            switch (amount)
            {
                case 1:
                    index = 0;
                    break;
                case 2:
                    index = 1;
                    break;
                case 3:
                    index = 2;
                    break;
                default:
                    // On an unknown amount the index stays 0, so the player lands in the amount-1
                    // slot, while the wrong amount is still passed on to the UI mark.
                    Debug.LogError("GiveSuspicion >> Unknown value given to the player, value should be 0, 1 or 3");
                    break;
            }
            
            //We first have to check if the current player maybe already has been assigned with this player
            //if so, then we remove it from the list as we want to reassign it
            for (int i = 0; i < _assignedSuspicionPlayers.Length; i++)
            {
                if (_assignedSuspicionPlayers[i] == null)
                {
                    continue;
                }
                    
                if (_assignedSuspicionPlayers[i] == other)
                {
                    _assignedSuspicionPlayers[i].PlayerUI.RemoveTokenMark(-1, true);
                    _assignedSuspicionPlayers[i].PhotonView.RPC("RemoveTokenToUI", RpcTarget.Others);
                    _assignedSuspicionPlayers[i] = null;
                    break;
                }
                  
            }
            
            //if the assigned player isn't null we have to update the playerui text for the previous assigned player
            // because the new player overwrites it.
            if (_assignedSuspicionPlayers[index] != null)
            {
                _assignedSuspicionPlayers[index].PlayerUI.RemoveTokenMark(amount, true);
                _assignedSuspicionPlayers[index].PhotonView.RPC("RemoveTokenToUI", RpcTarget.Others);
            }
            
            _assignedSuspicionPlayers[index] = other;
            HasGivenSuspicionTokens = true;

            
            // The flag stays true only when all three slots are filled. For example, filling slots
            // 1 and 3 leaves it false until slot 2 is also filled.
            foreach(var player in _assignedSuspicionPlayers)
            {
                if(player == null)
                {
                    HasGivenSuspicionTokens = false;
                    break;
                }
             }
            
            other.PlayerUI.AddTokenMark(true,amount);
            other.PhotonView.RPC("AddTokenToUI", RpcTarget.Others);
        }

        /// <summary>
        /// Add +1 to the hunch amount
        /// Only used by other player for playercontroller of originating player
        /// </summary>
        [PunRPC]
        public void AddHunch()
        {
            // Only the owner's copy counts the points, and the owner then syncs the total to other
            // clients through OnPhotonSerializeView. Because the RPC is sent to All, applying it
            // on every copy would be overwritten by the next sync anyway.
            if (_pv.IsMine)
            {
                Suspicion++;
            }
        }

        [PunRPC]
        public void AddSuspicion(int amount)
        {
            // The IsMine guard is the same as in AddHunch. _suspicionTokensGiven counts received
            // suspicion tokens, one per call, whatever the amount.
            if (_pv.IsMine)
            {
                Debug.Log($"Adding suspicion with value: {amount}");
                Suspicion += amount;
                _suspicionTokensGiven++; 
            }
        }

        /// <summary>
        /// RPC Call to update the ready status on the player ui
        /// </summary>
        /// <param name="ready"></param>
        [PunRPC]
        void OnPlayerReady(bool ready)
        {
            this.PlayerUI.SetReadyImage(ready);
        }

        [PunRPC]
        void AddTokenToUI()
        {
            
            // This is a received token from another player, so it is counted on every client
            // except the giver. The giver updates its own UI directly.
            this.PlayerUI.AddTokenMark(false, -1);
            TokenAmount++;
        }

        [PunRPC]
        void RemoveTokenToUI()
        {
            this.PlayerUI.RemoveTokenMark(-1, false);
            TokenAmount--;
        }
        
        /// <summary>
        /// Update the suspicions send by the local player to the other players
        /// Only used by other player for playercontroller of originating player
        /// </summary>
        [PunRPC]
        public void HandOutTokens()
        {
            if (_pv.IsMine)
            {
                Debug.Log("Getting token...");
                
                if (_gameManager.GameState == GameState.AssignHunches)
                {
                    // This throws if no hunch has been given, so HasGivenHunchToken should be true
                    // before the hand-out in this phase.
                    _assignedHunchPlayer.PhotonView.RPC("AddHunch", RpcTarget.All);
                }
                else if (_gameManager.GameState == GameState.AssignSuspicions)
                {
                    //start at 1 to get the suspicion index 
                    int suspicionAmount = 1;
                    
                    for (int i = 0; i < _assignedSuspicionPlayers.Length; i++)
                    {
                        // This assumes all three slots are filled. Any null slot throws here, so
                        // HasGivenSuspicionTokens should be true before HandOutTokens runs in this
                        // phase. Slot i sends i + 1, so the three targets receive 1, 2 and 3.
                        _assignedSuspicionPlayers[i].PhotonView.RPC("AddSuspicion", RpcTarget.All, suspicionAmount);
                        suspicionAmount++;
                    }
                }
               
                
            }
            
            // Clearing runs on every client, owner or not, so each round of assignments starts
            // empty everywhere after the hand-out.
            _assignedHunchPlayer = null;
            System.Array.Clear(_assignedSuspicionPlayers, 0, _assignedSuspicionPlayers.Length);
        }

        /// <summary>
        /// Assign the player to a specific group based on groupid.
        /// </summary>
        /// <param name="id"></param>
        [PunRPC]
        public void AssignToGroup(int id)
        {
            GroupID = id;
        }

        /// <summary>
        /// Function that runs the RPC Call to add a trait card to the player
        /// </summary>
        /// <param name="cardIndex">the trait card to be added</param>
        /// <param name="isAI">is the card an ai card or human card</param>
        /// <param name="setActive">should the card be active on the UI</param>
        public void AddTraitCard(int cardIndex, bool isAI,bool setActive)
        {
            _pv.RPC("AddTraitCardRPC", RpcTarget.All, cardIndex, isAI, setActive);
        }

        /// <summary>
        /// This sends to one player only, so only that client's copy gets the card, unlike the
        /// overload above, which reaches all clients.
        /// </summary>
        public void AddTraitCard(Player player, int cardIndex, bool isAI, bool setActive)
        {
            _pv.RPC("AddTraitCardRPC", player, cardIndex, isAI, setActive);
        }

        /// <summary>
        /// RPC Call that adds a traitcard to the player
        /// These cards are used by the player the handle the roles
        /// </summary>
        /// <param name="cardIndex"></param>
        /// <param name="isAI">is the traitcard an AI card</param>
        /// <param name="setActive"> should the card be displayed on the ui</param>
        [PunRPC]
        void AddTraitCardRPC(int cardIndex, bool isAI, bool setActive)
        {
            // The cap is checked before the ID backup, so a rejected card is never recorded. The
            // cap is 3 cards.
            if(_traitCards.Count >= _maxNbrTraitCards)
            {
                return;
            }

            // Only the owner keeps the ID backups, and they are split by deck because the same
            // index means different cards in the AI and human decks.
            if (PhotonView.IsMine)
            {
                if (isAI)
                {
                    _aiTraitCardIDs.Add(cardIndex);
                }
                else 
                {
                    _humanTraitCardIDs.Add(cardIndex); 
                }
                
            }

            TraitCard traitCard = null; 

            if (isAI)
            {
                traitCard = _gameManager.GetAITraitCardFromIndex(cardIndex);
            }
            else
            {
                traitCard = _gameManager.GetHumanTraitCardFromIndex(cardIndex);
            }

            _traitCards.Add(traitCard);
            
            if (_pv.IsMine)
            {
                _gameManager.GameUI.TraitCardsUI.SetTraitCard(_traitCards.Count - 1, traitCard);
                _gameManager.GameUI.TraitCardsUI.SetTraitCardActive(_traitCards.Count -1, setActive);
                //Check which role this player has based on TraitCards Amount
                if (_traitCards.Count > 1)
                {

                    int humanCardCount = 0;
                    int aiCardCount = 0;
                    foreach (TraitCard card in _traitCards)
                    {
                        if (card.IsAI)
                        {
                            aiCardCount++;
                        }
                        else
                        {
                            humanCardCount++;
                        }
                    }

                    if (humanCardCount >= 2)
                    {
                        Role = PlayerRole.Human;

                        // The role-dependent UI only exists after the naming phase, so earlier it
                        // is skipped and the role is stored alone.
                        if (_gameManager.GameState > GameState.AssignNames)
                        {
                            _gameManager.GameUI.BackgroundCardsUI.BackgroundCard.SetRoleBackground(isAI: false);
                        }
                    }
                    else if (aiCardCount >= 2)
                    {
                        Role = PlayerRole.AI;

                        if (_gameManager.GameState > GameState.AssignNames)
                        {
                            _gameManager.GameUI.BackgroundCardsUI.BackgroundCard.SetRoleBackground(isAI: true);
                        }
                    }
                    else
                    {
                        Role = PlayerRole.Undefined;
                    }

                    if (_gameManager.GameState > GameState.AssignNames)
                    {
                        _gameManager.GameUI.UpdateRoleUI();

                    }
                    


                }

            }
        }

        /// <summary>
        /// Function that runs the RPC Call to add a questioncard to the player
        /// </summary>
        /// <param name="cardIndex">the question card to be added</param>
        /// <param name="setActive">should the card be active on the UI</param>
        public void AddQuestionCard(int cardIndex, bool setActive)
        {
            _pv.RPC("AddQuestionCardRPC", RpcTarget.All, cardIndex, setActive);
        }
        
        public void AddQuestionCard(Player player, int cardIndex, bool setActive)
        {
            _pv.RPC("AddQuestionCardRPC", player, cardIndex, setActive);
        }

        /// <summary>
        /// RPC Call that adds a questioncard to the player
        /// These cards are added when a player guesses an opponents role
        /// </summary>
        /// <param name="cardIndex"></param>
        /// <param name="setActive">should the card be displayed on the ui</param>
        [PunRPC]
        void AddQuestionCardRPC(int cardIndex, bool setActive)
        {
            if (_questionCards.Count >= _maxNbrQuestionCards)
            {
                return;
            }
            
            if (PhotonView.IsMine)
            {
                _questionCardIDs.Add(cardIndex);
            }
                
            QuestionCard questionCard = _gameManager.GetQuestionCardFromIndex(cardIndex);
            
            // An index that resolves to no card is dropped from the hand, but on the owner its ID
            // has already been backed up above.
            if (questionCard)
            {
                _questionCards.Add(questionCard);

                if (_pv.IsMine)
                {
                        _gameManager.GameUI.QuestionCardsUI.SetQuestionCard(_questionCards.Count - 1, questionCard);
                        _gameManager.GameUI.QuestionCardsUI.SetQuestionCardActive(_questionCards.Count - 1, setActive);
                }
            }
            
        }

        /// <summary>
        /// Remove all the question cards
        /// </summary>
        public void RemoveQuestionCards()
        {
            _pv.RPC("RemoveQuestionCardsRPC", RpcTarget.All);
        }
        [PunRPC]
        void RemoveQuestionCardsRPC()
        { 	
            // Only the card objects are cleared, so _questionCardIDs keeps its old entries.
            _questionCards.Clear();
        }
        
        /// <summary>
        /// Function that runs the RPC Call to add a backgroundcard to the player
        /// </summary>
        /// <param name="cardIndex">the background card to be added</param>
        /// <param name="setActive">should the card be active on the UI</param>
        public void SetBackgroundCard(int cardIndex, bool setActive)
        {
            _pv.RPC("SetBackgroundCardRPC", RpcTarget.All, cardIndex, setActive);
        }

        public void SetBackgroundCard(Player player,int cardIndex, bool setActive)
        {
            _pv.RPC("SetBackgroundCardRPC", player, cardIndex, setActive);
        }

        /// <summary>
        /// RPC Call that adds a backgroundcard to the player
        /// Only 1 backgroundcard is given per game at the time of writing
        /// </summary>
        /// <param name="cardIndex"></param>
        /// <param name="setActive">should the card be displayed on the ui</param>
        [PunRPC]
        void SetBackgroundCardRPC(int cardIndex, bool setActive)
        {
            // The ID is backed up only on the owner, yet the card reference is set on every
            // client.
            if (PhotonView.IsMine)
            {
                _backgroundCardID = cardIndex;
            }

            var card = _gameManager.GetBackgroundCardFromIndex(cardIndex);
            _backgroundCard = card;

            if (_pv.IsMine && card != null)
            {
                GameManager.Instance.GameUI.BackgroundCardsUI.SetBackgroundCard(card.IndexInDeck);
                GameManager.Instance.GameUI.BackgroundCardsUI.SetBackgroundCardActive(setActive);
            }
        }


        #region Backup for rejoinging

        public void SendRejoinData()
        {
            // The target is PhotonView.Owner, so this client sends its copy of the owner's state
            // back to that owner. The argument order must match RecievePlayerDataRPC exactly, with
            // -1 standing for an empty hunch or suspicion slot.
            PhotonView.RPC("RecievePlayerDataRPC",PhotonView.Owner, IsReadyToStart, IsSetup, HasLockedinHunchToken, HasReceivedSecondSetup, HasLockedinSuspicion, HasGivenHunchToken, HasGivenSuspicionTokens, GroupID, Suspicion, _suspicionTokensGiven,_tokenAmount, _role, RecievedCards,
                _assignedHunchPlayer ? _assignedHunchPlayer.PhotonView.ViewID : -1, 
                _assignedSuspicionPlayers[0] ? _assignedSuspicionPlayers[0].PhotonView.ViewID : -1,
                _assignedSuspicionPlayers[1] ? _assignedSuspicionPlayers[1].PhotonView.ViewID : -1,
                _assignedSuspicionPlayers[2] ? _assignedSuspicionPlayers[2].PhotonView.ViewID : -1
                 );
        }

        /// <summary>
        /// Recieve the player data from the other client when your player is rejoing.
        /// </summary>
        /// <param name="isReadyToStart"></param>
        /// <param name="isSetup"></param>
        /// <param name="hasLockedinHunchToken"></param>
        /// <param name="hasReceivedSecondSetup"></param>
        /// <param name="hasLockedinSuspicion"></param>
        /// <param name="hasGivenHunchToken"></param>
        /// <param name="hasGivenSuspicionTokens"></param>
        /// <param name="groupID"></param>
        /// <param name="suspicion"></param>
        /// <param name="suspicionTokensGiven"></param>
        /// <param name="tokenAmount"></param>
        /// <param name="role"></param>
        /// <param name="recievedCards"></param>
        /// <param name="hunchViewID"></param>
        /// <param name="suspicionViewID1"></param>
        /// <param name="suspicionViewID2"></param>
        /// <param name="suspicionViewID3"></param>
        [PunRPC]
        void RecievePlayerDataRPC(bool isReadyToStart, bool isSetup,bool hasLockedinHunchToken,bool hasReceivedSecondSetup, 
            bool hasLockedinSuspicion, bool hasGivenHunchToken, bool hasGivenSuspicionTokens, int groupID, int suspicion, int suspicionTokensGiven, int tokenAmount,
            int role, bool recievedCards, int hunchViewID = -1, 
            int suspicionViewID1 = -1, int suspicionViewID2 = -1, int suspicionViewID3 = -1)
        {
            IsReadyToStart = isReadyToStart;
            IsSetup = isSetup;
            HasLockedinHunchToken = hasLockedinHunchToken;
            HasReceivedSecondSetup = hasReceivedSecondSetup;
            HasLockedinSuspicion = hasLockedinSuspicion;
            HasGivenHunchToken = hasGivenHunchToken;
            HasGivenSuspicionTokens = hasGivenSuspicionTokens;
            GroupID = groupID;
            Suspicion = suspicion;
            _suspicionTokensGiven = suspicionTokensGiven;
            _tokenAmount = tokenAmount;
            _role = role;
            RecievedCards = recievedCards;
            // GetPhotonView finds nothing for -1, and the null-conditional chain then leaves the
            // slot null. This keeps an empty slot empty after the rejoin.
            _assignedHunchPlayer = PhotonNetwork.GetPhotonView(hunchViewID)?.GetComponent<PlayerController>();
            
            // The restore is gated on the current phase, so the token mark and the lock-in button
            // only come back for the phase that is in progress.
            if (_gameManager.GameState == GameState.AssignHunches)
            {
                _assignedHunchPlayer?.PlayerUI.AddTokenMark(true, 1);
                
                if (HasLockedinHunchToken == false)
                {
                    GameManager.Instance.EnableLockinButton();
                }
            }

            _assignedSuspicionPlayers[0] = PhotonNetwork.GetPhotonView(suspicionViewID1)?.GetComponent<PlayerController>();
            _assignedSuspicionPlayers[1] = PhotonNetwork.GetPhotonView(suspicionViewID2)?.GetComponent<PlayerController>();
            _assignedSuspicionPlayers[2] = PhotonNetwork.GetPhotonView(suspicionViewID3)?.GetComponent<PlayerController>();
            
            if (_gameManager.GameState == GameState.AssignSuspicions)
            {
                // In the suspicion phase the three restored suspicion players are marked, slot i
                // with amount i + 1.
                for (int i = 0; i < _assignedSuspicionPlayers.Length; i++)
                {
                    _assignedSuspicionPlayers[i]?.PlayerUI.AddTokenMark(true, i + 1);
                }
                
                if (HasLockedinSuspicion == false)
                {
                    GameManager.Instance.EnableLockinButton();
                }
            }
            
            Debug.Log($"bool isReadyToStart: {isReadyToStart}, " +
                      $"bool isSetup: {isSetup}, " +
                      $"bool hasLockedinHunchToken: {hasLockedinHunchToken}, " +
                      $"bool hasReceivedSecondSetup: {hasReceivedSecondSetup}, " +
                      $"bool hasLockedinSuspicion: {hasLockedinSuspicion}," +
                      $"bool hasGivenHunchToken: {hasGivenHunchToken}, " +
                      $"bool hasGivenSuspicionTokens: {hasGivenSuspicionTokens}, " +
                      $"int groupID: {groupID}, " +
                      $"int suspicion: {suspicion}, " +
                      $"int suspicionTokensGiven: {suspicionTokensGiven}, " +
                      $"int tokenAmount: {tokenAmount}, " +
                      $"int role: {role}," +
                      $" bool recievedCards: {recievedCards}, " +
                      $"int hunchViewID: {hunchViewID}, " +
                      $"int suspicionViewID1: {suspicionViewID1}, " +
                      $"int suspicionViewID2: {suspicionViewID2}, " +
                      $"int suspicionViewID3: {suspicionViewID3}");

            PlayerUI?.UpdateTokenText();
        }
        
        /// <summary>
        /// Field order here is the wire format: every Serialize call runs on both writer and
        /// reader, so adding, removing or reordering a line desyncs every field after it. The four
        /// view IDs that follow must also stay in the same order in SendNext and ReceiveNext.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            //send data
            //Sending and recieving need to happen in exactly the same way.
            stream.Serialize(ref IsReadyToStart);
            stream.Serialize(ref IsSetup);
            stream.Serialize(ref HasLockedinHunchToken);
            stream.Serialize(ref HasReceivedSecondSetup);
            stream.Serialize(ref HasLockedinSuspicion);
            stream.Serialize(ref HasGivenHunchToken);
            stream.Serialize(ref HasGivenSuspicionTokens);
            stream.Serialize(ref GroupID);
            stream.Serialize(ref Suspicion);
            stream.Serialize(ref _suspicionTokensGiven);
            stream.Serialize(ref _tokenAmount);
            stream.Serialize(ref _role);
            stream.Serialize(ref RecievedCards);

            if (stream.IsWriting)
            {
                stream.SendNext(_assignedHunchPlayer ? _assignedHunchPlayer.PhotonView.ViewID : -1);
                stream.SendNext( _assignedSuspicionPlayers[0] ? _assignedSuspicionPlayers[0].PhotonView.ViewID : -1);
                stream.SendNext( _assignedSuspicionPlayers[1] ? _assignedSuspicionPlayers[1].PhotonView.ViewID : -1);
                stream.SendNext( _assignedSuspicionPlayers[2] ? _assignedSuspicionPlayers[2].PhotonView.ViewID : -1);
            }
            else
            {
                int hunchViewID = (int)stream.ReceiveNext();
                int suspicionViewID1 = (int)stream.ReceiveNext();
                int suspicionViewID2 = (int)stream.ReceiveNext();
                int suspicionViewID3 = (int)stream.ReceiveNext();
                
                // A -1 from the writer clears the slot here too, so a hunch or suspicion the owner
                // moved or took back is not kept in this copy.
                if (hunchViewID > 0)
                {
                    // The lookup runs only when the reference is missing or points at a different
                    // view. This skips a GetPhotonView call on every serialize tick while the
                    // assignment is unchanged.
                    if(!_assignedHunchPlayer || _assignedHunchPlayer.PhotonView.ViewID != hunchViewID)
                    {
                        _assignedHunchPlayer = PhotonNetwork.GetPhotonView(hunchViewID)?.GetComponent<PlayerController>();
                    }
                }
                else
                {
                    _assignedHunchPlayer = null;
                }
                                
                if (suspicionViewID1 > 0)
                {
                    if(!_assignedSuspicionPlayers[0] || _assignedSuspicionPlayers[0].PhotonView.ViewID != suspicionViewID1)
                    {
                        _assignedSuspicionPlayers[0] = PhotonNetwork.GetPhotonView(suspicionViewID1)?.GetComponent<PlayerController>();
                    }
                }
                else
                {
                    _assignedSuspicionPlayers[0] = null;
                }
                
                if (suspicionViewID2 > 0)
                {
                    if(!_assignedSuspicionPlayers[1] || _assignedSuspicionPlayers[1].PhotonView.ViewID != suspicionViewID2)
                    {
                        _assignedSuspicionPlayers[1] = PhotonNetwork.GetPhotonView(suspicionViewID2)?.GetComponent<PlayerController>();
                    }
                }
                else
                {
                    _assignedSuspicionPlayers[1] = null;
                }
                
                if (suspicionViewID3 > 0)
                {
                    if(!_assignedSuspicionPlayers[2] || _assignedSuspicionPlayers[2].PhotonView.ViewID != suspicionViewID3)
                    {
                        _assignedSuspicionPlayers[2] = PhotonNetwork.GetPhotonView(suspicionViewID3)?.GetComponent<PlayerController>();
                    }
                }
                else
                {
                    _assignedSuspicionPlayers[2] = null;
                }
                
            }

            PlayerUI?.UpdateTokenText();
        }
        
        private string IntListToString(List<int> list)
        {
            string s = "";

            // Produces "1,2,3" for a list of 1, 2 and 3, and an empty string for an empty list.
            for(int i = 0; i < list.Count; i++)
            {
                s += $"{list[i]}";
                
                if(i + 1 < list.Count)
                {
                    s += ",";
                }
            }
            return s;
        }
        
        private List<int> StringToIntList(string value)
        {
            string[] split = value.Split(',');
            List<int> values = new List<int>();
            for(int i = 0; i < split.Length; i++)
            {
                int val = -1;
                // A piece that fails to parse becomes 0, because TryParse overwrites the -1
                // initial value. An empty string gives a list with a single 0.
                int.TryParse(split[i].Trim(','), out val);

                values.Add(val);
            }

            return values;
        }
        #endregion
    }
    
    /// <summary>
    /// Backup data saved for when connection is unstable
    /// </summary>
    public class PlayerControllerbackupData
    {
        public BackgroundCard BackgroundCard;
        public List<TraitCard> TraitCards = new List<TraitCard>();
        public List<QuestionCard> QuestionCards = new List<QuestionCard>();
    }
}
