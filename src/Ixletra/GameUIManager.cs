/*
 * Drives the in-game HUD for one client: the player's hand, the shared row of played cards, the
 * suggested card, counters, buttons and overlay screens. The hand is rebuilt from scratch on each
 * DrawCards. The played row is kept in _instantiatedPlayedCards in the same order as its layout
 * children, and it is changed through PunRPC methods so every client's row matches. Button freezes
 * and resets are started only by the master client, which sends an RPC to all clients through PV.
 * The coin, card-count and player panels are refreshed by explicit Update calls rather than every
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using UnityEngine.Playables;
using UnityEngine.Events;
using Assets.Scripts.Level;

namespace AlvoVio.Ixletra
{
    public class GameUIManager : MonoBehaviour
    {
        public PlayersContainerUI PlayerContainerUI { get { return _playerContainerUI; } }
        public CardsInLevelPanelUI CardsInLevelPanelUI { get { return _cardsInLevelPanelUI; } }
        public TutorialPanelUI TutorialPanelUI { get { return _tutorialPanel; } }

        /// <summary>
        /// PhotonView used to send the RPCs below; it must be set in the scene for FreezeButtons
        /// and the reset methods to work.
        /// </summary>
        public PhotonView PV;

        [SerializeField] private CardUI _cardPrefab;
        [SerializeField] private CardUI _cardPrefabSmall;
        [SerializeField] private Transform _cardsParent;
        [SerializeField] private Transform _playedCardsParent;
        [SerializeField] private ButtonUI _readyButton;
        [SerializeField] private Button _stopGestureButton;
        [SerializeField] private Button _tutorialButton;
        [SerializeField] private Button _pauseButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private TMP_Text _coinAmountText;
        [SerializeField] private TMP_Text _cardsAmountText;

        [SerializeField] private Transform _gameOverScreen;
        [SerializeField] private Transform _winScreen;
        [SerializeField] private TutorialPanelUI _tutorialPanel;
        [SerializeField] private PlayersContainerUI _playerContainerUI;
        [SerializeField] private ScoredWinScreen _scoreWinScreen;
        [SerializeField] private PauseUIPanel _pausePanel;
        [SerializeField] private GameObject _reconnectPanel;
        [SerializeField] private CardsInLevelPanelUI _cardsInLevelPanelUI;
        [SerializeField] private Image _cardNotificationFrame;
        [SerializeField] private ConfirmPanelUI _notificationPanelUI;
        [SerializeField] private Transform _suggestedCardSocket;

        /// <summary>
        /// Cached in Awake from GameManager.Instance and used by every method that reads players,
        /// cards or counters.
        /// </summary>
        private GameManager _gameManager;
        /// <summary>
        /// Remembered so that cards created later by DrawCards get the same movability as the last
        /// SetCardMovement call.
        /// </summary>
        private bool _canCardsMove;
        /// <summary>
        /// Local toggle state of the team stop gesture. It drives the button tint and is cleared by
        /// ResetTeamGestureRPC.
        /// </summary>
        private bool _isTeamGestureActive;
        /// <summary>
        /// The local hand, rebuilt on each DrawCards.
        /// </summary>
        private List<CardUI> _instantiatedCards = new List<CardUI>();
        /// <summary>
        /// The played row, kept in the same order as the children of _playedCardsParent; indices
        /// given to SetCard and RevealPlayedCard refer to this order.
        /// </summary>
        private List<CardUI> _instantiatedPlayedCards = new List<CardUI>();

        private void Awake()
        {
            _readyButton.Button.onClick.AddListener(OnLockinButtonPressed);
            _stopGestureButton.onClick.AddListener(OnTeamGestureButtonPressed);
            _tutorialButton.onClick.AddListener(OnTutorialButtonPressed);
            _pauseButton.onClick.AddListener(OnPauseButtonPressed);
            _settingsButton.onClick.AddListener(OnSettingsButtonPressed);
            _tutorialPanel.gameObject.SetActive(false);
            _pausePanel.UpdateSettings();
            _pausePanel.gameObject.SetActive(false);

            // Only the master client can pause. Other clients keep the button visible but not
            // interactable.
            if (!PhotonNetwork.IsMasterClient)
            {
                _pauseButton.interactable = false;
            }

            _reconnectPanel.SetActive(false);
            _gameManager = GameManager.Instance;
        }

        /// <summary>
        /// Destroys the whole current hand and creates one card per entry, each using its array
        /// position as its index. Each card's colour comes from the player whose ID matches the
        /// card's PlayerID in GameManager.Players.
        /// </summary>
        public void DrawCards(Card[] cards)
        {
            foreach (CardUI cardUI in _instantiatedCards)
            {
                Destroy(cardUI.gameObject);
            }
            _instantiatedCards.Clear();

            for (int i = 0; i < cards.Length; i++)
            {
                CardUI newCard = Instantiate(_cardPrefab, _cardsParent);
                newCard.SetCard(cards[i].ID, i);
                _instantiatedCards.Add(newCard);
                // The current movement flag is applied here, so a hand drawn while movement is
                // locked stays locked.
                newCard.CanMove = _canCardsMove;
                newCard.SkipZoomFrame = true;
                PlayerContext owner = null;

                foreach (PlayerContext player in _gameManager.Players)
                {
                    if (player.ID == cards[i].PlayerID)
                    {
                        owner = player;
                        break;
                    }
                }
                newCard.SetColorID(owner.ID);
            }
        }

        [PunRPC]
        public void AddPlayedCard(int cardID, bool showBack, Vector3 startPos, int playerID)
        {
            CardUI newCard = Instantiate(_cardPrefabSmall, _playedCardsParent);

            // The new card is instantiated before this check, so on a duplicate it is destroyed
            // again straight away.
            foreach (var cardUi in _instantiatedPlayedCards)
            {
                if (cardUi.CardID == cardID)
                {
                    Destroy(newCard.gameObject);
                    return;
                }
            }
            if(GameManager.Instance.LocalPlayer.ID == playerID)
            {
                // The flight animation runs only for the player who played the card. A start
                // position whose x, y and z are all equal, such as Vector3.zero, also skips it.
                if(startPos.x != startPos.y || startPos.x != startPos.z)
                {
                    StartCoroutine(MoveCardToPosition(newCard, startPos));
                }
            }

            _instantiatedPlayedCards.Add(newCard);

            // All entries are re-indexed to their list position. An entry that has no card yet is
            // given the incoming ID and the player's colour; existing entries keep their ID and
            // only get the new index and showBack.
            for (int i = 0; i < _instantiatedPlayedCards.Count; i++)
            {
                if (_instantiatedPlayedCards[i].GetCard() == null)
                {
                    _instantiatedPlayedCards[i].SetCard(cardID, i, showBack);
                    _instantiatedPlayedCards[i].SetColorID(playerID);
                }
                else
                {
                    _instantiatedPlayedCards[i].SetCard(_instantiatedPlayedCards[i].CardID, i, showBack);
                }
            }

            newCard.CanMove = false;
            newCard.IsUsed = true;
        }

        /// <summary>
        /// Animates a newly played card from the given screen position to its slot in the layout.
        /// An invisible copy is placed into the layout to find where the slot is, and the real card
        /// is excluded from layout while it flies there.
        /// </summary>
        IEnumerator MoveCardToPosition(CardUI card, Vector3 start)
        {
            LayoutElement layoutElement = card.GetComponent<LayoutElement>();
            layoutElement.ignoreLayout = true;
            card.transform.position = start;
            Vector3 startPos = start;
            // The copy takes part in layout with its images hidden, so after one frame its
            // position is the slot the real card will occupy.
            var posTester = Instantiate(card, _playedCardsParent);
            posTester.name = posTester.name + " posTester";
            posTester.GetComponent<LayoutElement>().ignoreLayout = false;

            foreach (Image image in posTester.GetComponentsInChildren<Image>())
            {
                image.enabled = false;
            }

            // Waiting to the end of the frame lets the layout group position the copy before its
            // position is read.
            yield return new WaitForEndOfFrame();
            Vector3 endPos = posTester.transform.position;
            var lerpedPos = Vector3.zero;

            // The loop also stops if the card is destroyed mid-flight, for example by
            // RemovePlayedCard or DestroyAllPlayedCards.
            while ((!lerpedPos.x.AlmostEquals(endPos.x, 0.1f) || !lerpedPos.y.AlmostEquals(endPos.y, 0.1f)) && card != null)
            {
                // Each frame moves a fraction (deltaTime*3) of the remaining distance, which eases
                // out. The loop stops once both axes are within 0.1.
                lerpedPos = Vector3.Lerp(startPos, endPos, Time.deltaTime * 3f);
                card.transform.position = lerpedPos;
                startPos = lerpedPos;
                yield return null;
            }
            Destroy(posTester.gameObject);
            // Once in place, the card rejoins the layout and the layout takes over its position.
            layoutElement.ignoreLayout = false;
        }

        [PunRPC]
        public void RemovePlayedCard(int cardID)
        {
            Card card = _gameManager.GetCardFromID(cardID);

            foreach (CardUI cardUI in _instantiatedPlayedCards)
            {
                if (cardUI.GetCard().ID == card.ID)
                {
                    Destroy(cardUI.gameObject);
                    _instantiatedPlayedCards.Remove(cardUI);

                    // The break is required because the list has just been modified; continuing
                    // the foreach would throw.
                    break;
                }
            }

            for (int i = 0; i < _instantiatedPlayedCards.Count; i++)
            {
                _instantiatedPlayedCards[i].SetCard(_instantiatedPlayedCards[i].CardID, i);
            }

        }

        [PunRPC]
        public void RevealPlayedCard(int cardID, int index, int playerID)
        {

            if (index < 0 || index >= _playedCardsParent.childCount) { return; }

            Card card = _gameManager.GetCardFromID(cardID);
            // Destroy takes effect at the end of the frame, so the old child still counts until
            // then. SetSiblingIndex below moves the new instance to the same slot.
            Destroy(_playedCardsParent.GetChild(index).gameObject);
            CardUI newCard = Instantiate(_cardPrefabSmall, _playedCardsParent);
            _instantiatedPlayedCards[index] = newCard;
            newCard.SetCard(card.ID, index, false, false);
            newCard.SetColorID(playerID);
            newCard.CanMove = false;
            newCard.gameObject.transform.SetSiblingIndex(index);

            EventManager.Instance.OnRevealNextCardEvent.Invoke(index);
        }

        [PunRPC]
        public void DestroyAllPlayedCards() 
        {
            foreach (Transform child in _playedCardsParent)
            {
                Destroy(child.gameObject);
            }
            _instantiatedPlayedCards.Clear();
        }

        /// <summary>
        /// Shows one card in the suggestion socket. It cannot be moved and uses colour ID 4 rather
        /// than a player's ID.
        /// </summary>
        public void DrawSuggestedCard(Card card, int cardIndex) 
        {
            CardUI suggestedCard = Instantiate(_cardPrefab, _suggestedCardSocket);
            suggestedCard.SetCard(card.ID, cardIndex);
            suggestedCard.SetColorID(4);
            suggestedCard.CanMove = false;
        }

        /// <summary>
        /// Destroys every child of the suggestion socket; it does nothing when the socket is empty.
        /// </summary>
        public void RemoveSuggestedCard() 
        {
            if (_suggestedCardSocket.childCount > 0)
            {
                foreach (Transform child in _suggestedCardSocket)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Applies to the current hand at once and, through _canCardsMove, to hands drawn later.
        /// </summary>
        public void SetCardMovement(bool active)
        {
            _canCardsMove = active;

            foreach (var cardUI in _instantiatedCards)
            {
                cardUI.CanMove = active;
            }
        }

        /// <summary>
        /// Toggles the local player's DonePlacingCards. For example, when it was false it becomes
        /// true, the player's stop icon is shown and the ready button is set to state false.
        /// Pressing again reverses all three.
        /// </summary>
        public void OnLockinButtonPressed()
        {
            bool state = _gameManager.LocalPlayer.DonePlacingCards;
            _gameManager.LocalPlayer.DonePlacingCards = !state;

            if (state)
            {
                _playerContainerUI.SetPlayerStopGesture(_gameManager.LocalPlayer, false);
                _readyButton.SetState(true);
            }
            else
            {
                _playerContainerUI.SetPlayerStopGesture(_gameManager.LocalPlayer, true);
                _readyButton.SetState(false);
            }
        }

        /// <summary>
        /// Toggles the local player's group stop icon and tints the button images grey while active
        /// and white when not.
        /// </summary>
        public void OnTeamGestureButtonPressed()
        {        
            _playerContainerUI.ToggleGroupStopGesture(_gameManager.LocalPlayer);
            _isTeamGestureActive = !_isTeamGestureActive;

            if (_isTeamGestureActive)
            {
                foreach (Image image in _stopGestureButton.GetComponentsInChildren<Image>())
                {
                    image.color = Color.grey;
                }
            }
            else
            {
                foreach (Image image in _stopGestureButton.GetComponentsInChildren<Image>())
                {
                    image.color = Color.white;
                }
            }
        }

        private void OnTutorialButtonPressed()
        {
            _tutorialPanel.gameObject.SetActive(true);
        }

        private void OnPauseButtonPressed()
        {
            GameManager.Instance.PauseTimer(!GameManager.Instance.GamePaused);
        }

        private void OnSettingsButtonPressed()
        {
            SetPauseScreenActive(true);
        }

        public void SetPauseScreenActive(bool active)
        {
            _pausePanel.SetActive(active);
        }

        public void SetReconnectPanelActive(bool active) 
        {
            _reconnectPanel.SetActive(active);
        }

        /// <summary>
        /// Only the master client acts here. The flag is inverted because the RPC takes
        /// interactable: FreezeButtons(true) makes the stop and ready buttons non-interactable on
        /// every client.
        /// </summary>
        public void FreezeButtons(bool active)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                this.PV.RPC("FreezeButtonRPC", RpcTarget.All, !active);
            }
        }
        [PunRPC]
        public void FreezeButtonRPC(bool active)
        {
            _stopGestureButton.interactable = active;
            _readyButton.Button.interactable = active;
        }

        /// <summary>
        /// Master-only; the RPC re-enables the ready button and sets it back to its state true on
        /// every client.
        /// </summary>
        public void ResetLockinButton() 
        {
            if (PhotonNetwork.IsMasterClient)
            {
                this.PV.RPC("ResetLockinButtonRPC", RpcTarget.All);
            }
        }
        [PunRPC]
        private void ResetLockinButtonRPC()
        {
            _readyButton.Button.interactable = true;
            _readyButton.SetState(true);
    }

        /// <summary>
        /// Master-only; the RPC re-enables the stop gesture button, clears the local toggle and
        /// restores white tint on every client.
        /// </summary>
        public void ResetTeamgestureButton()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                this.PV.RPC("ResetTeamGestureRPC", RpcTarget.All);
            }
        }
        [PunRPC]
        private void ResetTeamGestureRPC()
        {
            _stopGestureButton.interactable = true;
            _isTeamGestureActive = false;

            foreach (Image image in _stopGestureButton.GetComponentsInChildren<Image>())
            {
                image.color = Color.white;
            }
        }

        public void UpdatePlayerUI()
        {
            _playerContainerUI.UpdatePlayers();
        }

        /// <summary>
        /// Shows played cards against the minimum needed, e.g. 3 played of 5 displays "3/5".
        /// </summary>
        public void UpdateCardUI() 
        {
            var playedCards = _gameManager.PlayedCardsCount;
            var cardsToPlay = _gameManager.MinimumCardsToPlay;
            _cardsAmountText.text = $"{playedCards}/{cardsToPlay}";
        }

        public void SetCardNotificationActive(bool active) 
        {
            _cardNotificationFrame.gameObject.SetActive(active);
        }

        /// <summary>
        /// If _gameManager is null, both sides are blank and the text reads "/".
        /// </summary>
        public void UpdateCoinUI()
        {
            if (!_coinAmountText) return;
            _coinAmountText.text = $"{_gameManager?.CollectedCoins}/{_gameManager?.MaxCoins}";
        }

        public void SetGameoverScreen(bool active)
        {
            _gameOverScreen.gameObject.SetActive(active);
        }

        public bool IsGameOverScreenActive()
        {
            return _gameOverScreen.gameObject.activeInHierarchy;
        }

        public void SetWinScreen(bool active)
        {
            _winScreen.gameObject.SetActive(active);
        }

        public bool IsWinscreenActive()
        {
            return _winScreen.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Shows a dismiss-only notice that the player's card was sent back; dismissing destroys
        /// the notice.
        /// </summary>
        public void CardBouncebackPopup()
        {
            ConfirmPanelUI notification = Instantiate(_notificationPanelUI, this.transform);
            notification.SetOnDenyEvent(() => { Destroy(notification.gameObject); });
            notification.SetText("Je speelde een kaart op de zelfde moment als een andere speler, jouw kaart werdt terug gestuurd.");
        }

        /// <summary>
        /// Fills the scored win screen before toggling it. The optimal and player card arrays
        /// default to null when not given.
        /// </summary>
        public void SetWinScreen(bool active, int score, int[] optimal = null, int[] playerCards = null)
        {
            _scoreWinScreen.SetOptimalCards(optimal);
            _scoreWinScreen.SetPlayerCards(playerCards);
            _scoreWinScreen.SetScore(score);
            _scoreWinScreen.gameObject.SetActive(active);
        }
    }
}
