/*
 * Shows one player's panel: a background chosen by player ID, the player's name, a small face-down
 * copy of their cards, stop-gesture icons, a chat menu and a chat bubble. SetData binds the panel
 * to a PlayerContext. From then on, Update rebuilds the card row whenever the number of cards
 * differs from the number of shown children. A chat message stays visible for _messageTime
 * seconds, counted down each frame, and is then hidden. PlayersContainerUI must be set so opening
 * one chat menu can close the others.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class PlayerPanelUI : MonoBehaviour
    {
        public PlayerContext PlayerContext { get; private set; }
        public PlayersContainerUI PlayersContainerUI { get; set; }
        public Sprite[] ColorBackgrounds;

        [SerializeField] private Image _background;
        [SerializeField] private TMP_Text _nameField;
        [SerializeField] private Transform _cardsParent;
        [SerializeField] private CardUI _cardPrefab;
        [SerializeField] private Image _playerStopImage;
        [SerializeField] private Image _groupStopImage;
        [SerializeField] private Button _chatMenuButton;
        [SerializeField] private GameObject _chatMessageText;
        [SerializeField] private ChatMenuUI _chatMenuObject;

        /// <summary>
        /// How long a chat message stays visible, in seconds; _messageTimer counts down from it
        /// while a message is shown.
        /// </summary>
        private float _messageTime = 2f;
        private float _messageTimer = 2f;
        private bool _chatMessageSet;

        private void Start()
        {
            _chatMenuButton.onClick.AddListener(OnChatMenuButtonClicked);
            _messageTimer = _messageTime;
        }

        private void Update()
        {
            // The row is compared by count only, so a change that keeps the same number of cards
            // is not picked up here.
            if (PlayerContext && PlayerContext.Cards.Length != _cardsParent.childCount)
            {
                UpdateCards();
            }

            if (_chatMessageSet)
            {
                _messageTimer -= Time.deltaTime;

                if (_messageTimer < 0)
                {
                    _chatMessageText.gameObject.SetActive(false);
                    _messageTimer = _messageTime;
                    _chatMessageSet = false;
                }
            }
        }

        /// <summary>
        /// ColorBackgrounds is indexed by the player's ID, so the ID must be within the array. The
        /// chat button is disabled on the local player's own panel.
        /// </summary>
        public void SetData(PlayerContext player)
        {
            PlayerContext = player;
            UpdateCards();
            SetColorBackground(PlayerContext.ID);
            _nameField.text = player.PhotonView.Owner.NickName;
            if (PlayerContext.PhotonView.Owner.IsLocal)
            {
                _chatMenuButton.interactable = false;
            }
            else
            {
                _chatMenuButton.interactable = true;
            }
        }

        public void SetColor(Color color)
        {
            _background.color = color;
        }

        public void SetColorBackground(int colorID)
        {
            _background.sprite = ColorBackgrounds[colorID];
        }

        /// <summary>
        /// Destroys every shown card and adds one per entry in PlayerContext.Cards, in array order.
        /// </summary>
        private void UpdateCards()
        {
            foreach (Transform child in _cardsParent)
            {
                Destroy(child.gameObject);
            }

            for (int i = 0; i < PlayerContext.Cards.Length; i++)
            {
                AddCard(PlayerContext.Cards[i], i);
            }
        }

        private void AddCard(Card card, int cardIndex)
        {
            CardUI newCard = Instantiate(_cardPrefab, _cardsParent);
            // Cards are added face-down, unmovable-looking copies: the preferred width is reset to
            // -1 so the layout does not use it, the top-left icon is made fully transparent, and
            // raycasts are turned off so clicks pass through.
            newCard.SetCard(card.ID, cardIndex, true);
            newCard.GetComponent<LayoutElement>().preferredWidth = -1f;
            newCard.TopLeftIcon.color = new Color(0f, 0f, 0f, 0f);
            newCard.GetComponent<Image>().raycastTarget = false;
        }

        public void SetPlayerStopGesture(bool active) 
        {
            _playerStopImage.gameObject.SetActive(active);
        }

        /// <summary>
        /// The new state is the inverse of what the icon currently shows in the hierarchy.
        /// </summary>
        public void ToggleGroupStopGesture()
        {
            var selfState = _groupStopImage.gameObject.activeInHierarchy;
            _groupStopImage.gameObject.SetActive(!selfState);
        }

        /// <summary>
        /// Does nothing on the local player's panel. When opening, it first closes every chat menu
        /// through the container, so only one menu is open at a time; pressing again closes this
        /// one.
        /// </summary>
        private void OnChatMenuButtonClicked()
        {
            if (!PlayerContext.PhotonView.Owner.IsLocal)
            {
                if (!_chatMenuObject.gameObject.activeSelf)
                {
                    this.PlayersContainerUI.CloseChatMenuAll();
                }

                _chatMenuObject.gameObject.SetActive(!_chatMenuObject.gameObject.activeSelf);
            }
        }

        public void CloseChatMenu()
        {
            _chatMenuObject.gameObject.SetActive(false);
        }

        /// <summary>
        /// A new message replaces the text and restarts the full countdown, even if one is already
        /// showing.
        /// </summary>
        public void SetChatMessage(string message)
        {
            _chatMessageText.SetActive(true);
            _chatMessageText.GetComponentInChildren<TMP_Text>().text = message;
            _chatMessageSet = true;
            _messageTimer = _messageTime;
        }
    }
}
