/*
 * Drives the in-game HUD from the shared GameManager. Each frame it maps the current GameState
 * onto an Animator integer, and it rebuilds an overlay render texture whenever the window size
 * changes. Start wires the stop and start/pause timer buttons, and _readyButtonClicked records
 * whether this client has already sent its ready signal in the current chat round; the stop
 * confirmation only opens after that. Other callers toggle the info, tutorial, exit and reconnect
 * panels, show an enlarged background card for a player, and flip every hand card face down
 * together.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using AlvoVio.Utilities;
using Photon.Pun;
using Photon.Realtime;
using Random = UnityEngine.Random;

namespace AlvoVio.Turing
{
    public class GameUIManager : MonoBehaviour
    {
        // Guess panel
        public PlayerBackgroundCardsUI BackgroundCardsUI;
        public PlayerTraitCardsUI TraitCardsUI;
        public PlayerQuestionCardsUI QuestionCardsUI;
        public Animator Envelope;
        [SerializeField] InfoPanelUI _infoPanel;

        // Game panel
        public PlayerListUI PlayerListUI;
        [SerializeField] Button _stopTimerButton;
        [SerializeField] Button _startPauseTimerButton;
        [SerializeField] Button _lockInButton;
        [SerializeField] Button _exitButton;
        [SerializeField] ConfirmPanelUI _confirmPanel;
        [SerializeField] Transform _exitConfirmPanel;
        [SerializeField] Image _playerRoleImage;
        [SerializeField] Image _startPauseButtonImage;
        [SerializeField] Image _hideRoleImage;
        [SerializeField] Sprite _humanRoleSprite;
        [SerializeField] Sprite _aiRoleSprite;
        [SerializeField] Sprite _undefinedRoleSprite;
        [SerializeField] Sprite _startTimerSprite;
        [SerializeField] Sprite _pauseTimerSprite;
        [SerializeField] Sprite _hideRoleSprite;
        [SerializeField] Sprite _unhideRoleSprite;

        // Turing Test panel
        [SerializeField] RawImage _overlayImage;
        [SerializeField] Camera _overlayCamera;


        [SerializeField] InfoPanelUI _backgroundIntroductionPanel;
        [SerializeField] Transform _hideCardsTutorialArrow;
        [SerializeField] Transform _playButtonTutorialArrow;
        [SerializeField] GameObject _reconnectPanel;

        /// <summary>
        /// Window-sized target for the overlay camera, replaced as a whole by
        /// CreateOverlayRenderTexture rather than resized.
        /// </summary>
        private RenderTexture _overlayUIMaskRT;
        /// <summary>
        /// Becomes true on the first resume during a chat phase. It is cleared when the timer
        /// buttons are shown again or a stop is confirmed, and it gates the stop confirmation.
        /// </summary>
        private bool _readyButtonClicked = false;
        private bool _isShowingDisplayCard;
        /// <summary>
        /// Last parent passed to SetPlayerlistCard; its card is cleared with index -1 before
        /// another card is displayed.
        /// </summary>
        private PlayerBackgroundCardsUI _playerUIDisplayCard;

        private Animator _animator;
        private GameManager _gameManager;
        /// <summary>
        /// Cached window size that Update compares against Screen to detect a resize.
        /// </summary>
        private int _windowWidth;
        private int _windowHeight;
        /// <summary>
        /// Starts false, so the first FlipCards call hides the cards.
        /// </summary>
        private bool _hideCards;

        public bool IsTutorialOpen()
        {
            // A missing panel reports as closed instead of throwing.
            return _infoPanel != null && _infoPanel.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// _gameManager must be assigned before SetTimerButtonActive, because that method reads
        /// RoundTimerPaused from it.
        /// </summary>
        void Start() {
            _animator = GetComponent<Animator>();
            _gameManager = GameManager.Instance;
            _stopTimerButton.onClick.AddListener(OnTimerButtonClicked);
            _startPauseTimerButton.onClick.AddListener(PauseResumeTimer);
            _exitButton.gameObject.SetActive(false);
            SetTimerButtonActive(false);
            CreateOverlayRenderTexture();
            SetReconnectPanelActive(false);
        }

        void Update() {
            // For example, resizing from 1920x1080 to 1280x720 triggers one rebuild; after that
            // the cached size matches and no further rebuild happens.
            if (Screen.width != _windowWidth || Screen.height != _windowHeight) {
                CreateOverlayRenderTexture();
            }
            // Setup and chat phases map to 1, both assignment phases to 2 and GameOver to 4. Any
            // other state leaves the previous value, and 3 is never set here.
            switch (_gameManager.GameState)
            {
                case GameState.PreSetup:
                case GameState.Setup:
                case GameState.FirstChat:
                    _animator.SetInteger("GameState", 1);
                    break;
                case GameState.AssignHunches:
                    _animator.SetInteger("GameState", 2);
                    break;
                case GameState.SecondSetup:
                    _animator.SetInteger("GameState", 1);
                    break;
                case GameState.SecondChat:
                    _animator.SetInteger("GameState", 1);
                    break;
                case GameState.AssignSuspicions:
                    _animator.SetInteger("GameState", 2);
                    break;
                case GameState.GameOver:
                    _animator.SetInteger("GameState", 4);
                    break;
            }
        }
        
        private void CreateOverlayRenderTexture() {
            // The texture of the old size is released; the camera and image get the new one below.
            if (_overlayUIMaskRT)
                Destroy(_overlayUIMaskRT);
            _windowWidth = Screen.width;
            _windowHeight = Screen.height;
            // Sized to the current window with a 24-bit depth buffer, then rendered into once
            // right away.
            _overlayUIMaskRT = new RenderTexture(_windowWidth, _windowHeight, depth: 24, format: RenderTextureFormat.Default);
            _overlayUIMaskRT.Create();
            _overlayCamera.targetTexture = _overlayUIMaskRT;
            _overlayCamera.forceIntoRenderTexture = true;
            _overlayCamera.Render();
            _overlayImage.texture = _overlayUIMaskRT;
        }

        /// <summary>
        /// On close, the card held by the panel goes back to its parent and both tutorial arrows
        /// are hidden before the panel is deactivated. The arrow check runs for both open and
        /// close.
        /// </summary>
        public void SetInfoPanel(bool active)
        {
            if (!active)
            {
                _infoPanel.ReturnCardToParent();
                SetHideCardsTutorialArrow(false);
                SetPlayButtonTutorialArrow(false);
            }
            _infoPanel.gameObject.SetActive(active);
            _infoPanel.CheckArrowVisibility();
        }

        public void SetInfoText(string text)
        {
            _infoPanel.SetText(text);
        }
        
        public void SetInfoPanelButton(bool active)
        {
            _infoPanel.SetButtonActive(active);
        }

        public void SetInfoPanelCardInfo(TuringCardUI uiObjectCard, Transform originalParent)
        {
            _infoPanel.SetCardObject(uiObjectCard, originalParent);
        }
        
        public void SetLockinButton(bool active)
        {
            _lockInButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// The sprite follows the current pause state: a paused timer shows the start sprite and a
        /// running one the pause sprite.
        /// </summary>
        public void SetTimerButtonActive(bool active)
        {
            _stopTimerButton.gameObject.SetActive(active);
            _startPauseTimerButton.gameObject.SetActive(active);

            if (_gameManager.RoundTimerPaused)
            {
                _startPauseButtonImage.sprite = _startTimerSprite;
            }
            else
            {
                _startPauseButtonImage.sprite = _pauseTimerSprite;
            }
            
            // Showing the buttons starts a new round of readiness, so the next resume in a chat
            // phase signals GameManager again.
            if (active)
            {
                _readyButtonClicked = false;
            }
        }
        
        /// <summary>
        /// Only the master client reacts, only in a chat phase, and only after this client has
        /// resumed once; any other click is ignored.
        /// </summary>
        private void OnTimerButtonClicked()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                if (_gameManager.GameState == GameState.FirstChat || _gameManager.GameState == GameState.SecondChat)
                {
                    if (_readyButtonClicked)
                    {
                        CreateConfirmPanel();
                    }
                }
            }
        }

        /// <summary>
        /// The sprite is swapped to match the state the timer is about to enter.
        /// </summary>
        public void PauseResumeTimer()
        {
            if (_gameManager.RoundTimerPaused)
            {
                _startPauseButtonImage.sprite = _pauseTimerSprite;
                ResumeTimer();
            }
            else
            {
                _startPauseButtonImage.sprite = _startTimerSprite;
                PauseTimer();
            }
        }

        public void PauseTimer()
        {
            _gameManager.RoundTimerPaused = true;
        }

        /// <summary>
        /// The first resume in a chat phase calls GameManager.OnTimerButtonClicked exactly once.
        /// Later resumes only unpause, and unpausing happens in every state.
        /// </summary>
        private void ResumeTimer()
        {
            if (_gameManager.GameState == GameState.FirstChat || _gameManager.GameState == GameState.SecondChat)
            {
                if (!_readyButtonClicked)
                {
                    _gameManager.OnTimerButtonClicked();
                    _readyButtonClicked = true;
                }
            }
            _gameManager.RoundTimerPaused = false;
        }

        /// <summary>
        /// Creates the confirmation panel under this object. Its Dutch prompt asks whether the
        /// player is sure they want to stop the round.
        /// </summary>
        private void CreateConfirmPanel()
        {
            ConfirmPanelUI confirmPanel = Instantiate(_confirmPanel, transform);
            confirmPanel.SetText("Ben je zeker dat je de ronde wilt stoppen?");
            // Two confirm callbacks are registered in order: stopping the timer, then destroying
            // the panel and clearing the ready flag.
            confirmPanel.SetOnConfirmEvent(_gameManager.StopTimer);
            confirmPanel.SetOnConfirmEvent(() => {
                Destroy(confirmPanel.gameObject); 
                _readyButtonClicked = false;
            });
            // Denying keeps _readyButtonClicked set, so the stop button can open the panel again.
            confirmPanel.SetOnDenyEvent(() => {
                Destroy(confirmPanel.gameObject);
            });
        }

        /// <summary>
        /// Any card already on display is cleared first with index -1. A null card only clears it
        /// and records the parent.
        /// </summary>
        public void SetPlayerlistCard(BackgroundCard card, PlayerBackgroundCardsUI parent)
        {
            if (_isShowingDisplayCard)
            {
                _playerUIDisplayCard.SetBackgroundCard(-1);
            }

            if (card) // check if card is not null
            {
                // The card is pinned at its top centre and shifted right by half its width (a
                // width of 200 gives x = 100). It is then doubled in size, and sorting order 5
                // draws it above canvases with a lower order.
                parent.SetBackgroundCard(card.IndexInDeck);
                parent.BackgroundCard.ScaleLocked = true;
                parent.BackgroundCard.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
                parent.BackgroundCard.transform.localPosition = new Vector3(parent.BackgroundCard.GetComponent<RectTransform>().rect.width / 2, 0, 0);
                parent.BackgroundCard.transform.localScale = new Vector3(2f, 2f, 2f);
                parent.BackgroundCard.GetComponent<Canvas>().sortingOrder = 5;
            }

            // The parent is stored even for a null card, so a later call clears that parent's
            // card.
            _playerUIDisplayCard = parent;

            _isShowingDisplayCard = card != null;
            // The overlay is rebuilt so its texture reflects the new card.
            CreateOverlayRenderTexture();
        }

        public void UpdateRoleUI()
        {
            // Any role other than Human or AI shows the undefined sprite.
            switch (_gameManager.LocalPlayer.Role)
            {
                case PlayerRole.Human:
                    _playerRoleImage.sprite = _humanRoleSprite;
                    break;
                case PlayerRole.AI:
                    _playerRoleImage.sprite = _aiRoleSprite;
                    break;
                default:
                    _playerRoleImage.sprite = _undefinedRoleSprite;
                    break;
            }
        }

        public void SetExitConfirmPanel(bool active)
        {
            _exitConfirmPanel.gameObject.SetActive(active);
        }

        public void OnExitConfirmYesButtonClicked()
        {
            GameManager.Instance.ReturnToLobby();
        }
        
        public void OnExitConfirmNoButtonClicked()
        {
            SetExitConfirmPanel(false);
        }

        public void ShowExitButton()
        {
            // Open suspicion panels are closed before the exit button appears.
            PlayerListUI.CloseAllSuspicionPanels();
            _exitButton.gameObject.SetActive(true);
        }
        
        public void FlipCards()
        {
            // One shared flag keeps the background, trait and question cards and the role image in
            // the same hidden state.
            _hideCards = !_hideCards;
            BackgroundCardsUI.FlipCard(_hideCards);
            TraitCardsUI.FlipCards(_hideCards);
            QuestionCardsUI.FlipCards(_hideCards);
            _playerRoleImage.gameObject.SetActive(!_hideCards);

            // The hide-role image is optional and only updated when one is assigned.
            if (_hideRoleImage)
            {
                if (_hideCards)
                    _hideRoleImage.sprite = _hideRoleSprite;
                else
                    _hideRoleImage.sprite = _unhideRoleSprite;
            }
        }

        public void SetBackgroundIntroductionPanel(bool active, TuringCardUI backgroundCard, Transform originalParent)
        {
            // The card object is handed to the panel on both activation and deactivation.
            _backgroundIntroductionPanel.gameObject.SetActive(active);
            _backgroundIntroductionPanel.SetCardObject(backgroundCard, originalParent);
        }
        
        public void SetBackgroundIntroductionPanelButton(bool active)
        {
            _backgroundIntroductionPanel.SetButtonActive(active);
        }

        public void SetHideCardsTutorialArrow(bool active)
        {
            _hideCardsTutorialArrow.gameObject.SetActive(active);
        }
        
        public void SetPlayButtonTutorialArrow(bool active)
        {
            _playButtonTutorialArrow.gameObject.SetActive(active);
        }

        public void SetReconnectPanelActive(bool active)
        {
            // The reconnect panel is optional, so calls are ignored when none is assigned.
            if (_reconnectPanel != null)
            {
                _reconnectPanel.SetActive(active);
            }
        }
    }
}
