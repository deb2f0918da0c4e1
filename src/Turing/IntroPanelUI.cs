using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AlvoVio.Turing
{
    /// <summary>
    /// Steps through the intro envelope's text pages one at a time. The confirm button appears only
    /// on the last page.
    /// </summary>
    public class IntroPanelUI : MonoBehaviour
    {
        [SerializeField]
        private Button _prevButton;
        [SerializeField]
        private Button _nextButton;
        [SerializeField]
        private Button _confirmButton;
        [SerializeField]
        private TMP_Text _openText;
        [SerializeField]
        private GameObject[] _textPanels;
        [SerializeField]
        private Animator _envelopeAnim;

        private int _currIndex;
        private GameObject _currentPanel;


        void Start()
        {
            //Turn off the left arrows at the start, since we start at page 1
            if (_currIndex <= 0)
            {
                SetPrevArrow(false);
            }

            //Turn off the right arrows if we are at the end of the page.
            if (_currIndex >= _textPanels.Length - 1)
            {
                // With a single page, the next arrow is hidden from the start.
                SetNextArrow(false);
            }

            //Turn off the confirm button at the start, unless the first page is the last.
            SetConfirmButton(_currIndex >= _textPanels.Length - 1);

            // This assumes the first page is the one visible in the scene and that at least one
            // page exists.
            _currentPanel = _textPanels[0];

            // A rejoining player skips the intro, so the panel removes itself.
            if(ReconnectData.IsRejoining)
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Function that is called when the user clicked the envelope
        /// </summary>
        public void OnEnvelopeClicked()
        {
            GameManager.Instance.OpenEnvelop();
            _openText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Function that is called when the user clicked the backwards arrow.
        /// </summary>
        public void OnPrevButton()
        {
            if (_currIndex <= 0)
                return;

            _currIndex--;
            // The old page is hidden before the index switches, so only one page is active at a
            // time.
            _currentPanel.SetActive(false);

            _currentPanel = _textPanels[_currIndex];
            _currentPanel.SetActive(true);

            if(_currIndex <= 0)
            {
                SetPrevArrow(false);
            }

            //Make sure the next button is enabled.
            SetNextArrow(true);
            // Moving back from the last page hides confirm again, so it is only reachable from the
            // last page.
            SetConfirmButton(false);
        }

        /// <summary>
        /// Function that is called when the user clicked the forward arrow.
        /// </summary>
        public void OnNextButton()
        {
            // Stops at the last page, so the index never runs past the array.
            if (_currIndex >= _textPanels.Length - 1)
                return;
            _currIndex++;
            _currentPanel.SetActive(false);

            _currentPanel = _textPanels[_currIndex];
            _currentPanel.SetActive(true);

            if(_currIndex >= _textPanels.Length - 1)
            {
                //Disable arrows
                SetNextArrow(false);

                //Enable confirm button.
                SetConfirmButton(true);
            }

            //Make sure the previous button is enabled.
            SetPrevArrow(true);
        }

        public void OnConfirmButton()
        {
            // Only plays the close animation. Any further effect depends on the animator.
            _envelopeAnim.SetTrigger("Close");
        }

        /// <summary>
        /// Set the visibility of the previous arrow.
        /// </summary>
        /// <param name="active"></param>
        private void SetPrevArrow(bool active)
        {
            _prevButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// Set the visibility of the next arrow.
        /// </summary>
        /// <param name="active"></param>
        private void SetNextArrow(bool active)
        {
            _nextButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// Set the visibility of the confirm button.
        /// </summary>
        /// <param name="active"></param>
        private void SetConfirmButton(bool active)
        {
            _confirmButton.gameObject.SetActive(active);
        }
    }
}
