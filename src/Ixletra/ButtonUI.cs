/*
 * Keeps a button's icon in step with an on/off state and a player colour index. The sprite comes
 * from the true or false array at that index, and the image is resized to the sprite. The state
 * flips on clicks when auto toggle is on, or can be set from outside. Every change redraws the
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class ButtonUI : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite[] _iconsTrue;
        [SerializeField] private Sprite[] _iconsFalse;

        [SerializeField] private Button _button;

        [SerializeField] private bool _autoToggle;
        [SerializeField] private bool _state = true;

        [SerializeField] private bool _getLocalPlayerColorID;
        [SerializeField] private int _localPlayerID = 0;

        public Button Button => _button;
        public Image Icon => _icon;

        void Start()
        {
            // Falls back to a Button on the same object when none is assigned; without one, the
            // toggle listener below is skipped.
            if (!_button)
                _button = GetComponent<Button>();

            if (_autoToggle)
            {
                _button?.onClick.AddListener(Toggle);
            }

            if (_getLocalPlayerColorID)
            {
                // Takes the colour index from the local player's ID, so the icon matches that
                // player.
                _localPlayerID = GameManager.Instance.LocalPlayer.ID;

                if (_icon && _iconsTrue != null && _iconsTrue.Length > 0)
                    _icon.sprite = _iconsTrue[_localPlayerID];
            }
            
            if (_icon)
                _icon.SetNativeSize();

            UpdateSprite();
        }

        public void SetColorID(int id)
        {
            _localPlayerID = id;
            UpdateSprite();
        }

        public void SetState(bool value)
        {
            _state = value;
            UpdateSprite();
        }

        public void Toggle()
        {
            _state = !_state;
            UpdateSprite();
        }

        void UpdateSprite()
        {
            if (_icon)
            {
                if (_state)
                {
                    // The length check keeps the index in range: with four sprites, IDs 0 to 3 are
                    // drawn, and any higher ID leaves the current sprite in place.
                    if (_iconsTrue != null && _iconsTrue.Length >= _localPlayerID + 1)
                        _icon.sprite = _iconsTrue[_localPlayerID];
                }
                else
                {
                    if (_iconsFalse != null && _iconsFalse.Length >= _localPlayerID + 1)
                        _icon.sprite = _iconsFalse[_localPlayerID];
                }

                _icon.SetNativeSize();
            }
        }
    }
}
