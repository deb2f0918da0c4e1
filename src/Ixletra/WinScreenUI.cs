/*
 * Drives the end-of-level screen's buttons. On Start it wires the handlers and shows the host or
 * client text. It hides the next level, level select and quit buttons for anyone but the Photon
 * master client, and hides next level on a chapter's last level. Level select and quit open a
 * confirm panel that runs a GameManager action on confirm. Next level loads at once, with no
 * confirmation.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class WinScreenUI : MonoBehaviour
    {
        [SerializeField] private Button _levelSelectButton;
        [SerializeField] private Button _nextLevelButton;
        [SerializeField] private Button _quitButton;
        [SerializeField] private TMP_Text _hostText;
        [SerializeField] private TMP_Text _clientText;

        [SerializeField] private ConfirmPanelUI _confirmPanelPrefab;

        private void Start()
        {
            _levelSelectButton.onClick.AddListener(OnLevelSelectButtonPressed);
            _nextLevelButton.onClick.AddListener(OnNextLevelButtonPressed);
            _quitButton.onClick.AddListener(OnQuitButtonPressed);
            
            // Non-master clients see only the client text, with all three navigation buttons
            // hidden.
            if (!PhotonNetwork.IsMasterClient)
            {
                _nextLevelButton.gameObject.SetActive(false);
                _levelSelectButton.gameObject.SetActive(false);
                _hostText.gameObject.SetActive(false);
                _clientText.gameObject.SetActive(true);
                _quitButton.gameObject.SetActive(false);
            }
            else
            {
                _clientText.gameObject.SetActive(false);
                _hostText.gameObject.SetActive(true);
            }

            // This runs after the role branch, so on the last level of a chapter the next level
            // button is hidden for the host too.
            if (GameManager.Instance.IsLastLevelInChapter)
            {
                _nextLevelButton.gameObject.SetActive(false);
            }
        }

        private void OnLevelSelectButtonPressed()
        {
            SetConfirmPanel("Wil je het level verlaten? Iedereen zal teruggaan naar de level selectie.", GameManager.Instance.LoadLevelSelection);
        }

        private void OnNextLevelButtonPressed()
        {
            GameManager.Instance.LoadNextLevel();
        }
    
        /// <summary>
        /// This is public, so it can be called from outside this screen. The message differs by
        /// role, but both versions confirm into LeaveGame.
        /// </summary>
        public void OnQuitButtonPressed()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                SetConfirmPanel("Ben je zeker dat je de kamer wil verlaten? Je zal terug naar de kamer selectie gaan.", GameManager.Instance.LeaveGame);
   
            }
            else
            {
                SetConfirmPanel("Ben je zeker dat je de kamer wil verlaten? De voortgang zal verloren gaan en alle spelers zullen terug naar het menu gaan.", GameManager.Instance.LeaveGame);
            }
        }

        /// <summary>
        /// Instantiates the panel under this screen's parent. Deny destroys only that panel;
        /// confirm runs the given action. The panel is returned to the caller.
        /// </summary>
        private ConfirmPanelUI SetConfirmPanel(string text, UnityEngine.Events.UnityAction onConfirm)
        {
            var confirmPanel = Instantiate(_confirmPanelPrefab, transform.parent);
            confirmPanel.SetOnConfirmEvent(onConfirm);
            confirmPanel.SetOnDenyEvent(() => { Destroy(confirmPanel.gameObject); });
            confirmPanel.SetText(text);
        
            return confirmPanel;
        }
    }
}
