/*
 * Drives one player's entry in the player list: name, token count, role icon, ready mark, and the
 * local player's hunch or suspicion markers for that player. Update polls the game manager every
 * frame, so the markers follow GameState and the local player's choices. A click does what the
 * current state allows: give a hunch, open or close a suspicion panel that doubles the entry's
 * height, or show this player's background card. RevealPlayersEvent calls RevealRole, which swaps
 * the token count for the suspicion value.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

namespace AlvoVio.Turing
{
    public class PlayerUI : MonoBehaviour
    {
        private PlayerController _playerController;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TMP_Text _tokensText;
        [SerializeField] private TMP_Text _roleRevealSuspicionSocket;
        [SerializeField] private Image _roleRevealSocket;
        [SerializeField] private Sprite _humanSprite;
        [SerializeField] private Sprite _AISprite;
        [SerializeField] private Image _readyImage;

        // Players
        [SerializeField] private Image _borderImage;
        [SerializeField] private Image _suspicion1Image;
        [SerializeField] private Image _suspicion2Image;
        [SerializeField] private Image _suspicion3Image;

        [SerializeField] private Color _highlightColor = Color.red;
        /// <summary>
        /// Captured from the graphic each time highlighting turns on, so turning it off restores
        /// whatever colour was showing at that moment.
        /// </summary>
        private Color _originalColor = Color.white;

        private SuspicionSelectionPanelUI _instSusPanel;
        [SerializeField] private SuspicionSelectionPanelUI _susPanelPrefab;

        [SerializeField] private PlayerBackgroundCardsUI _cardDisplaySocket;

        private Button _button;
        /// <summary>
        /// True while the entry's height is doubled for an open suspicion panel; RefreshUI checks
        /// it so the halving runs only once.
        /// </summary>
        private bool _isScaled = false;
        private int _tokensAmount;

        [SerializeField] private Graphic _highlightGraphic;
        private GameManager _gameManager;
        private bool _roleRevealed = false;

        public void SetPlayerController(PlayerController pc)
        {
            _playerController = pc;
        }

        public PlayerController PlayerController
        {
            get
            {
                return _playerController;
            }
        }

        private void Start()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClickHandler);

            _gameManager = GameManager.Instance;
            // The listener is added in Start, so an event raised before this entry's Start does
            // not reveal it.
            _gameManager.RevealPlayersEvent.AddListener(RevealRole);
        }

        private void Update()
        {
            if (_roleRevealed)
            {
                // Once revealed, RevealRole runs again whenever the token text becomes active,
                // which hides it again and refreshes the suspicion value.
                if (_tokensText.gameObject.activeInHierarchy)
                {
                    RevealRole();
                }
            }

            if (_playerController)
            {
                if (_name && _playerController.BackgroundCard)
                {
                    _name.text = _playerController.BackgroundCard.Title;
                }

                // Set to −1 when there is no local player, so the suspicion branch below is
                // skipped; 0, 1 and 2 pick the first, second or third marker.
                int hasSuspicionFromMe = GameManager.Instance.LocalPlayer?.HasSuspicion(_playerController) ?? -1;


                // If player has locked in his hunch
                if (GameManager.Instance.LocalPlayer?.HasHunch(_playerController) == true && GameManager.Instance.GameState == GameState.AssignHunches)
                {
                    _borderImage.gameObject.SetActive(true);
                    _suspicion1Image.gameObject.SetActive(false);
                    _suspicion2Image.gameObject.SetActive(false);
                    _suspicion3Image.gameObject.SetActive(false);
                }
                // If player has locked in his suspicion
                else if (hasSuspicionFromMe >= 0 && GameManager.Instance.GameState == GameState.AssignSuspicions)
                {
                    _suspicion1Image.gameObject.SetActive(false);
                    _suspicion2Image.gameObject.SetActive(false);
                    _suspicion3Image.gameObject.SetActive(false);

                    // All markers are cleared first so at most one shows; e.g. 1 lights only the
                    // second marker.
                    if (hasSuspicionFromMe == 0)
                    {
                        _suspicion1Image.gameObject.SetActive(true);
                    }
                    else if (hasSuspicionFromMe == 1)
                    {
                        _suspicion2Image.gameObject.SetActive(true);
                    }
                    else if (hasSuspicionFromMe == 2)
                    {
                        _suspicion3Image.gameObject.SetActive(true);
                    }

                    _borderImage.gameObject.SetActive(true);
                }
                // If player is not my suspicion, hide everything
                else
                {
                    _suspicion1Image.gameObject.SetActive(false);
                    _suspicion2Image.gameObject.SetActive(false);
                    _suspicion3Image.gameObject.SetActive(false);
                    _borderImage.gameObject.SetActive(false);
                }
            }
        }

        public void SetHighlighted(bool active)
        {
            if (active)
            {
                _originalColor = _highlightGraphic.color;
                _highlightGraphic.color = _highlightColor;
            }
            else
            {
                _highlightGraphic.color = _originalColor;
            }
        }

        private void OnClickHandler()
        {
            if (_gameManager.GameState == GameState.AssignHunches)
            {
                // Localplayer checken
                if (_gameManager.LocalPlayer)
                {
                    // hunch maar 1 keer laten geven
                    if (!_gameManager.LocalPlayer.HasLockedinHunchToken)
                    {
                        _gameManager.LocalPlayer.GiveHunch(_playerController);
                    }
                }
            }
            else if (_gameManager.GameState == GameState.AssignSuspicions)
            {
                if (_gameManager.LocalPlayer)
                {
                    if (!_gameManager.LocalPlayer.HasLockedinSuspicion)
                    {
                        // Check als player al een suspicion pannel open heeft staan
                        if (_instSusPanel != null)
                        {
                            // Eerst player refreshen
                            RefreshUI();

                            // Als het clickende panel het juiste = sluit het
                            if (_instSusPanel.TargetController == _playerController)
                            {
                                DestroyImmediate(_instSusPanel.gameObject);
                                _instSusPanel = null;
                                return;
                            }
                            // Als het clickende panel niet de juiste is = sluit huidige en open nieuwe
                            else
                            {
                                DestroyImmediate(_instSusPanel.gameObject);
                                _instSusPanel = null;
                            }
                        }

                        // Our own panel was already removed with DestroyImmediate, so this finds
                        // only a panel opened on another entry; a deferred Destroy would leave the
                        // old panel findable in this frame.
                        SuspicionSelectionPanelUI tempSusPanel = FindObjectOfType<SuspicionSelectionPanelUI>();

                        if (tempSusPanel)
                        {
                            // The panel is a child of its entry, so the entry is looked up from
                            // the panel's parent to undo its height before the panel goes.
                            PlayerUI targetPlayerUI = tempSusPanel.transform.parent.GetComponentInChildren<PlayerUI>();
                            if (targetPlayerUI)
                            {
                                targetPlayerUI.RefreshUI();
                                DestroyImmediate(tempSusPanel.gameObject);
                                tempSusPanel = null;
                            }
                        }
                        
                        // If another panel was found but had no entry beside it, tempSusPanel
                        // stays set and no new panel opens on this click.
                        if (_instSusPanel == null && tempSusPanel == null)
                        {
                            // No panel opens on the local player's own entry.
                            if (!this.PlayerController.PhotonView.IsMine)
                            {
                                RectTransform rt = GetComponent<RectTransform>();
                                // The height doubles, e.g. from 80 to 160, to make room for the
                                // panel; RefreshUI halves it back.
                                rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y * 2f);
                                _isScaled = true;
                                _instSusPanel = Instantiate(_susPanelPrefab, transform);
                                // Set right after Instantiate and before the panel's Start, which
                                // reads it to colour its buttons.
                                _instSusPanel.TargetController = _playerController;
                            }
                        }
                    }
                }
            }
            else
            {
                // In other states, the click toggles this player's background card in the shared
                // display socket and dims the list behind it, unless the tutorial is open.
                if (!_gameManager.GameUI.IsTutorialOpen())
                {
                    if (_cardDisplaySocket.HasCard)
                    {
                        _gameManager.GameUI.SetPlayerlistCard(null, _cardDisplaySocket);
                        _gameManager.GameUI.PlayerListUI.SetBlackPanel(false);
                    }
                    else
                    {
                        _gameManager.GameUI.SetPlayerlistCard(this.PlayerController.BackgroundCard, _cardDisplaySocket);
                        _gameManager.GameUI.PlayerListUI.SetBlackPanel(true);
                    }
                }
            }
        }

        public void RefreshUI()
        {
            if (_isScaled)
            {
                RectTransform rt = GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y / 2f);
                _isScaled = false;
            }
        }

        public void UpdateTokenText()
        {
            // Reads the count from the controller and also shrinks the entry back if a suspicion
            // panel had enlarged it.
            _tokensAmount = _playerController.TokenAmount;
            _tokensText.text = _tokensAmount.ToString();
            RefreshUI();
        }

        public void AddTokenMark(bool showValue, int value = -1)
        {
            _tokensAmount = _playerController.TokenAmount;
            _tokensText.text = _tokensAmount.ToString();
            RefreshUI();
        }

        public void RemoveTokenMark(int value = -1, bool isLocal = true)
        {
            // Lowers only the shown count, not the controller's, and never below zero: 1 becomes
            // 0, and 0 stays 0.
            if (_tokensAmount > 0)
            {
                _tokensAmount--;
                _tokensText.text = _tokensAmount.ToString();
            }
        }

        public void CloseSuspicionUI()
        {
            if (_instSusPanel)
            {
                // Destroy is deferred to the end of the frame, unlike the DestroyImmediate calls
                // in the click handler.
                Destroy(_instSusPanel.gameObject);
                RefreshUI();
                _instSusPanel = null;
            }
        }

        public void RevealRole()
        {
            if (_playerController.Role == PlayerRole.AI)
            {
                _roleRevealSocket.sprite = _AISprite;
            }
            else
            {
                _roleRevealSocket.sprite = _humanSprite;
            }
            // White leaves the chosen sprite untinted.
            _roleRevealSocket.color = Color.white;

            UpdateSuspicionAmountUI();

            _roleRevealed = true;
        }

        public void UpdateSuspicionAmountUI()
        {
            // Hides the token counter and writes the controller's Suspicion value into the role
            // reveal text.
            _tokensText.gameObject.SetActive(false);
            _roleRevealSuspicionSocket.text = _playerController.Suspicion.ToString();
        }

        public void SetReadyImage(bool active)
        {
            _readyImage.gameObject.SetActive(active);
        }
    }
}
