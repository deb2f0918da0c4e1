/*
 * Displays a card in the hand and handles pointer input on it. Setting a card resolves its data
 * and picks front or back sprites by colour index. Hovering a movable, unused card takes it out of
 * the layout and pivots it on its bottom edge. It then sets a larger target scale and a tilt,
 * which Update eases toward; leaving restores them. Clicking a placed card requests its removal
 * while the local player is still placing. Clicking a movable card plays it from its hand index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Pun;

namespace AlvoVio.Ixletra
{
    public class CardUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Marks a card already placed. Such a card ignores hover, and a click on it requests
        /// removal instead of playing it.
        /// </summary>
        public bool IsUsed;

        [SerializeField] private LayerMask _mouseRaycastLayer = 0;

        [SerializeField] private Image _centerIconImage;
        [SerializeField] private Image _topLeftIconImage;

        [SerializeField] private Image _coloredImage;
        [SerializeField] private float _scaleModifier = 1.2f;
        [SerializeField] private float _mouseHoverAngle = 15f;
        [SerializeField] private float _mouseHoverAngleOnePlayer = 30f;

        [SerializeField] private bool _ignoreLayoutOnHover = true;
        private UnityEngine.UI.LayoutElement _layoutElement;

        public bool CanMove { get; set; }
        public int ColourID { get; set; }
        public int CardID { get; set; } = -1;
        public int CardPlayerID { get; set; } = -1;
        public Card Card { get; set; }

        /// <summary>
        /// Hand index passed on when the card is played or removed. It stays -1 until the ID-based
        /// SetCard sets it.
        /// </summary>
        private int _cardIndex = -1;

        public bool ShowBack { get; set; }

        /// <summary>
        /// Target scale restored on exit. Hover sets it to one, not to the scale read at start.
        /// </summary>
        Vector3 _originalScale = Vector3.one;
        Vector2 _originalPivot = Vector2.zero;
        Quaternion _originalRotation = Quaternion.identity;

        Vector3 _currentScale = Vector3.one;
        Quaternion _currentRotation = Quaternion.identity;

        Canvas _tempCanvas;
        GraphicRaycaster _tempRaycaster;
        private RectTransform _rectTransform;

        /// <summary>
        /// When set, hover adds a Canvas with override sorting at order 999 and a raycaster, so the
        /// card draws above its neighbours. Exit removes both again.
        /// </summary>
        [SerializeField] private bool DEBUGSWITH;
        private bool _isZoomedIn;

        public bool SkipZoomFrame { get; set; }

        public Image TopLeftIcon => _topLeftIconImage;

        public RectTransform RectTransform
        {
            get { return _rectTransform; }
            set { _rectTransform = value; }
        }

        public LayoutElement LayoutElement
        {
            get { return _layoutElement; }
            set { _layoutElement = value; }
        }

        /// <summary>
        /// Tilt used while hovered. The one-player angle applies when the current room holds at
        /// most one player, so this must only be read while in a room.
        /// </summary>
        float MouseHoverAngle
        {
            get
            {
                if (PhotonNetwork.CurrentRoom.PlayerCount <= 1)
                    return _mouseHoverAngleOnePlayer;

                return _mouseHoverAngle;
            }
        }

        void Start()
        {
            _layoutElement = GetComponent<LayoutElement>();
            _rectTransform = GetComponent<RectTransform>();

            _currentScale = transform.localScale;

            _centerIconImage.SetNativeSize();
        }

        void Update()
        {
            // Cleared at the start of this card's next Update, so a hover arriving while it is set
            // is ignored only until then.
            if (SkipZoomFrame)
                SkipZoomFrame = false;

            // Moves a tenth of the remaining gap each frame. Easing from 1 toward 1.2 gives 1.02
            // after one frame and 1.038 after two.
            if (_currentScale != transform.localScale)
                transform.localScale = Vector3.Lerp(transform.localScale, _currentScale, 0.1f);

            // Rotation is eased only while the card is outside the layout, which is the hovered
            // case.
            if (GetComponent<LayoutElement>().ignoreLayout)
                transform.rotation = Quaternion.Lerp(transform.rotation, _currentRotation, 0.1f);
        }

        public void SetColor(Color color)
        {
            _coloredImage.color = color;
            _topLeftIconImage.color = color;
            _centerIconImage.color = color;
        }

        public void SetColorID(int colorID)
        {
            ColourID = colorID;

            UpdateColor();
        }

        public void UpdateColor()
        {
            // With no card set, the sprites stay as they are and only the center image is resized.
            // ColourID must be a valid index into the card's image arrays.
            if (Card)
            {
                if (ShowBack == false)
                {
                    _centerIconImage.sprite = Card.UIImage[ColourID];

                    if (_topLeftIconImage != null)
                        _topLeftIconImage.sprite = Card.UIImage[ColourID];
                }
                else
                {
                    // The back view changes only the center image; the top-left icon keeps its
                    // previous sprite.
                    _centerIconImage.sprite = Card.BackUIImage[ColourID];
                }
            }

            _centerIconImage.SetNativeSize();
        }

        public void SetCard(int cardID, int index, bool showBack = false, bool autoUpdatePlayerID = true)
        {
            Card = GameManager.Instance.GetCardFromID(cardID);

            CardID = cardID;

            // When false, CardPlayerID keeps whatever the caller set, instead of the card's own
            // player ID.
            if (autoUpdatePlayerID)
                CardPlayerID = Card.PlayerID;

            _cardIndex = index;
            ShowBack = showBack;

            UpdateColor();
        }

        public void SetCard(Card card, bool showBack = false)
        {
            Card = card;

            ShowBack = showBack;

            UpdateColor();
        }

        public Card GetCard()
        {
            // Looks the card up again by CardID, so a Card assigned through the other SetCard is
            // not what this returns.
            return GameManager.Instance.GetCardFromID(CardID);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsUsed)
            {
                // Removal is only requested while the local player has not finished placing cards;
                // otherwise the click does nothing.
                if (GameManager.Instance.LocalPlayer.DonePlacingCards == false)
                {
                    EventManager.Instance.OnCardRemoved(_cardIndex, CardID);
                }

                return;
            }

            if (CanMove)
                GameManager.Instance.LocalPlayer.PlayCard(_cardIndex, transform.position);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (IsUsed)
                return;

            if (CanMove == false)
                return;

            if (SkipZoomFrame)
            {
                Debug.Log("Waiting frame");
                return;
            }

            //Animate UP
            _originalScale = Vector3.one;
            _originalPivot = GetComponent<RectTransform>().pivot;

            _layoutElement.ignoreLayout = _ignoreLayoutOnHover;

            // With a bottom-centre pivot, the card grows and tilts around its bottom edge.
            GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0f));

            _currentScale *= _scaleModifier;

            _originalRotation = transform.rotation;

            _currentRotation = Quaternion.Euler(0, 0, MouseHoverAngle);

            if (DEBUGSWITH)
            {
                _tempCanvas = gameObject.AddComponent<Canvas>();
                _tempCanvas.overrideSorting = true;
                _tempCanvas.sortingOrder = 999;
                _tempRaycaster = gameObject.AddComponent<GraphicRaycaster>();
            }

            _isZoomedIn = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsUsed)
                return;

            // Exit only undoes a hover that actually zoomed in, so an exit after a skipped or
            // blocked hover leaves the card untouched.
            if (_isZoomedIn == false)
                return;

            GetComponent<RectTransform>().pivot = _originalPivot;
            _currentScale = _originalScale;
            // Rotation snaps back at once. Easing runs only while the layout is ignored, and that
            // is turned off below.
            transform.rotation = _originalRotation;

            if (DEBUGSWITH)
            {
                transform.localScale = _originalScale;

                DestroyImmediate(_tempRaycaster);
                DestroyImmediate(_tempCanvas);
            }

            _layoutElement.ignoreLayout = false;

            _isZoomedIn = false;
        }
    }
}
