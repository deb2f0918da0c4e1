/*
 * A trait card display that switches its icon, background and label between a human and an AI
 * version.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace AlvoVio.Turing
{
    public class TraitCardUI : TuringCardUI
    {
        private bool _isAI = false;
        [SerializeField] private Sprite _humanSprite;
        [SerializeField] private Sprite _aiSprite;
        [SerializeField] private Image _iconImage;
        [SerializeField] private Sprite _humanIconSprite;
        [SerializeField] private Sprite _aiIconSprite;
        [SerializeField] private TMP_Text _traitTypeText;

        public void SetIsAI(bool value)
        {
            // PlayerTraitCardsUI calls this right after Instantiate, before the base Start, so
            // _backgroundImage must already be set on the prefab.
            _isAI = value;

            // Change value below card based on _isAI value
            if (_isAI)
            {
                _iconImage.sprite = _aiIconSprite;
                _backgroundImage.sprite = _aiSprite;
                _traitTypeText.text = "AI kenmerk";
            }
            else
            {
                _iconImage.sprite = _humanIconSprite;
                _backgroundImage.sprite = _humanSprite;
                _traitTypeText.text = "Menselijk kenmerk";
            }
        }
    }
}
