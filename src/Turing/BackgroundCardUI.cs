/*
 * Shows a background card's content on top of the base card UI. Traits become a bullet list, a
 * sprite fills the card image, and the player's role picks the AI or human backdrop for the
 * inherited background image.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
namespace AlvoVio.Turing
{
    public class BackgroundCardUI : TuringCardUI
    {
        [SerializeField]
        private TextMeshProUGUI _background;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Sprite _humanBackgroundSprite;
        [SerializeField]
        private Sprite _aiBackgroundSprite;

        public void SetBackground(string[] value)
        {
            if(_background)
            {
                string tempBackground = "";
                // Each trait becomes a bullet line ending in a newline, so {"Calm","Tall"} gives
                // two lines; an empty array clears the text.
                for(int i = 0; i < value.Length; i++)
                {
                    tempBackground += $"• {value[i]}\n";
                }
                _background.text = tempBackground;
            }
        }
        public void SetBackgroundImage(Sprite sprite)
        {
            if(_image)
            {
                _image.sprite = sprite;
            }
        }

        public void SetRoleBackground(bool isAI)
        {
            if(isAI)
            {
                _backgroundImage.sprite = _aiBackgroundSprite;
            }
            else
            {
                _backgroundImage.sprite = _humanBackgroundSprite;
            }
        }
    }
}
