using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Turing
{
    /// <summary>
    /// This script controls the info panel UI.
    /// </summary>
    public class InfoPanelUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _infoText = null;
        [SerializeField]
        private Button _confirmButton = null;
        [SerializeField]
        private Button _prevTutorialButton = null;
        [SerializeField]
        private Button _nextTutorialButton = null;
        [SerializeField]
        private Transform _cardSocket = null;
        [SerializeField]
        private string _defaultCardLayer = "Default";
        [SerializeField]
        private string _overlapCardLayer = "LayerUIMask";
        /// <summary>
        /// The card socket's anchored X position when the previous-tutorial arrow is visible. It
        /// sits further left so the card does not overlap the arrow.
        /// </summary>
        [SerializeField]
        private int _xPosWithArrow = -335;
        [SerializeField]
        private int _xPosWithoutArrow = -80;

        //Important variables to remember so we can move the card back to its original card holder.
        private TuringCardUI _currentCardObject;
        /// <summary>
        /// Null whenever no card is on the socket. ReturnCardToParent relies on this.
        /// </summary>
        private Transform _currentCardOriginalParent;

        // Start is called before the first frame update
        public void Start()
        {
            // The null-conditional allows panel variants without tutorial arrows.
            _prevTutorialButton?.onClick.AddListener(OnPrevTutorialClicked);
            _nextTutorialButton?.onClick.AddListener(OnNextTutorialClicked);
        }

        /// <summary>
        /// Update the text box text.
        /// </summary>
        /// <param name="text">The new text.</param>
        public void SetText(string text)
        {
            _infoText.text = text;
        }

        /// <summary>
        /// Hide or show the confirm button.
        /// </summary>
        /// <param name="active">Sets visibility to on.</param>
        public void SetButtonActive(bool active)
        {
            _confirmButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// Adjust the card socket anchor points to account for the optional explanation left right arrows show up.
        /// </summary>
        public void RepositionCardSocket()
        {
            // Without a previous button the socket keeps whatever position it has.
            if (_prevTutorialButton == null)
                return;

            // activeInHierarchy also reads false when a parent is inactive. In that case the
            // without-arrow position is used.
            if (_prevTutorialButton.gameObject.activeInHierarchy)
            {
                RectTransform rectTransform = _cardSocket.GetComponent<RectTransform>();
                Vector3 pos = rectTransform.anchoredPosition3D;
                pos.x = _xPosWithArrow;
                rectTransform.anchoredPosition3D = pos;
            }
            else
            {
                RectTransform rectTransform = _cardSocket.GetComponent<RectTransform>();
                Vector3 pos = rectTransform.anchoredPosition3D;
                pos.x = _xPosWithoutArrow;
                rectTransform.anchoredPosition3D = pos;
            }
        }

        /// <summary>
        /// Place a card object on the socket and remembers the original parent.
        /// </summary>
        /// <param name="cardUIObject">The card object that should be moved.</param>
        /// <param name="originalParent">The originial parent.</param>
        public void SetCardObject(TuringCardUI cardUIObject, Transform originalParent)
        {
            // Only one card can be on the socket at a time. Any earlier card goes back to its
            // holder first.
            if (_currentCardObject != null)
            {
                ReturnCardToParent();
            }
            // If either argument is missing, the socket ends up empty, because the old card has
            // already been returned above.
            if (cardUIObject && originalParent)
            {
                // Scale is locked so that the card's own scaling does not override the Vector3.one
                // set below.
                cardUIObject.ScaleLocked = true;
                _currentCardObject = cardUIObject;
                _currentCardOriginalParent = originalParent;
                // Passing false keeps local values instead of world position, and the anchored
                // position is then reset to the socket centre.
                cardUIObject.transform.SetParent(_cardSocket, false);
                cardUIObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                cardUIObject.transform.localScale = Vector3.one;
                // A sorting order of 1 draws the card above the panel. ReturnCardToParent sets it
                // back to -1.
                cardUIObject.GetComponent<Canvas>().sortingOrder = 1;
                cardUIObject.gameObject.layer = LayerMask.NameToLayer(_defaultCardLayer);
            }
        }

        /// <summary>
        /// Returns the card to its original parent, and removes it from this parent.
        /// </summary>
        public void ReturnCardToParent()
        {
            if(_currentCardObject == null)
            {
                return;
            }
            // Undoes every change made by SetCardObject and then clears the stored references, so
            // a second call does nothing.
            _currentCardObject.ScaleLocked = false;
            _currentCardObject.transform.SetParent(_currentCardOriginalParent, false);
            _currentCardObject.GetComponent<Canvas>().sortingOrder = -1;
            _currentCardObject.gameObject.layer = LayerMask.NameToLayer(_overlapCardLayer);
            _currentCardObject = null;
            _currentCardOriginalParent = null;
        }

        /// <summary>
        /// Calls GameManager to switch to previous tutorial message.
        /// </summary>
        private void OnPrevTutorialClicked()
        {
            GameManager.Instance.ShowPreviousTutorial();
            CheckArrowVisibility();
        }

        /// <summary>
        /// Calls GameManager to switch to next tutorial message.
        /// </summary>
        private void OnNextTutorialClicked()
        {
            GameManager.Instance.ShowNextTutorial();
            CheckArrowVisibility();
        }

        /// <summary>
        /// Shows or hides the tutorial arrows based on the shown tutorial message and repositions the card socket.
        /// </summary>
        public void CheckArrowVisibility()
        {
            GameManager gameManager = GameManager.Instance;
            // CurrentTutorialID is the next step to send, so the last step already shown is
            // CurrentTutorialID - 1. For example, with CurrentTutorialID at 5, the next arrow
            // hides once ID 4 is shown.
            if(gameManager.CurrentlyShownTutorialID >= gameManager.CurrentTutorialID - 1)
            {
                _nextTutorialButton.gameObject.SetActive(false);
            }
            else
            {
                _nextTutorialButton.gameObject.SetActive(true);
            }

            if (gameManager.CurrentlyShownTutorialID <= 0)
            {
                _prevTutorialButton.gameObject.SetActive(false);
                // Repositioning has to follow the SetActive call, because RepositionCardSocket
                // reads the previous button's active state.
                RepositionCardSocket();
            }
            else
            {
                _prevTutorialButton.gameObject.SetActive(true);
                RepositionCardSocket();
            }
        }
    }
}
