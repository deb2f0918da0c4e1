/*
 * Base card UI shared by question and trait cards: it sets the title and main text, and flips the
 * card by setting the Animator's Flip bool, either on pointer down or when a caller asks.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlvoVio.Turing
{
    public class TuringCardUI : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] protected TextMeshProUGUI _mainText;
        [SerializeField] protected Image _backgroundImage;
        protected Animator _animator;
        public bool ScaleLocked = false;

        protected bool _isFlipped = false;

        private void Start()
        {
            // Without a serialized background, the first Image found on this object or its
            // children is used.
            if (!_backgroundImage)
            {
                _backgroundImage = GetComponentInChildren<Image>();
            }

            // Both Flip overloads use this Animator, so they only work after Start has run.
            _animator = GetComponent<Animator>();
        }

        public void SetTitle(string value)
        {
            if (_title)
            {
                _title.text = value;
            }
        }

        public void SetMainText(string value)
        {
            if (_mainText)
            {
                _mainText.text = value;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Flip();
        }

        public void Flip()
        {
            _isFlipped = !_isFlipped;
            _animator.SetBool("Flip", _isFlipped);
        }

        public void Flip(bool flipped)
        {
            // Sets a fixed state, so list-wide flips line up all the cards whatever each was
            // showing.
            _isFlipped = flipped;
            _animator.SetBool("Flip", _isFlipped);
        }
    }
}
