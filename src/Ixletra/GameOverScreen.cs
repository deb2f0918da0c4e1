/*
 * Shows the end-of-level screen, where the master client can replay the level, go to level
 * selection or leave the room. Each choice goes through a confirmation panel first. Start wires up
 * the three buttons. On other clients it hides the buttons and the host text and shows only the
 * client text. Each handler passes a message and a GameManager action to SetConfirmPanel, which
 * spawns the panel; confirming runs the action and denying destroys the panel.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class GameOverScreen : MonoBehaviour
    {
        [SerializeField] private Button _levelSelectButton;
        [SerializeField] private Button _tryAgainButton;
        [SerializeField] private Button _quitButton;
        [SerializeField] private TMP_Text _hostText;
        [SerializeField] private TMP_Text _clientText;
        [SerializeField] private ConfirmPanelUI _confirmPanelPrefab;

        private void Start()
        {
            _levelSelectButton.onClick.AddListener(OnLevelSelectButtonPressed);
            _tryAgainButton.onClick.AddListener(OnTryAgainButtonPressed);
            _quitButton.onClick.AddListener(OnQuitButtonPressed);

            // Only the master client keeps any buttons here. Other clients lose replay, level
            // select and quit, and see the client text instead.
            if (!PhotonNetwork.IsMasterClient)
            {
                _tryAgainButton.gameObject.SetActive(false);
                _levelSelectButton.gameObject.SetActive(false);
                _hostText.gameObject.SetActive(false);
                _clientText.gameObject.SetActive(true);
                _quitButton.gameObject.SetActive(false);

                return;
            }

            _hostText.gameObject.SetActive(true);
            _clientText.gameObject.SetActive(false);
        }

        private void OnLevelSelectButtonPressed()
        {
            SetConfirmPanel("Wil je het level verlaten? Iedereen zal teruggaan naar de level select.", GameManager.Instance.LoadLevelSelection);
        }

        private void OnTryAgainButtonPressed()
        {
            SetConfirmPanel("Wil je het level opnieuw spelen?", GameManager.Instance.ResetGame);
        }

        private void OnQuitButtonPressed()
        {
            // The message depends on the role. A non-master leaving affects only itself, while the
            // master's message warns that progress is lost for everyone. Both branches call the
            // same LeaveGame action.
            if (!PhotonNetwork.IsMasterClient)
            {
                SetConfirmPanel("Ben je zeker dat je de kamer wil verlaten? Je zal terug naar de kamer selectie gaan.", GameManager.Instance.LeaveGame);

                return;
            }

            SetConfirmPanel("Ben je zeker dat je de kamer wil verlaten? De voortgang zal verloren gaan en alle spelers zullen terug naar het menu gaan.", GameManager.Instance.LeaveGame);
        }

        private ConfirmPanelUI SetConfirmPanel(string text, UnityEngine.Events.UnityAction onConfirm)
        {
            // The panel is parented to this screen's parent, so it sits beside the game-over
            // screen rather than inside it.
            ConfirmPanelUI confirmPanelUI = Instantiate(_confirmPanelPrefab, transform.parent);
            confirmPanelUI.SetOnConfirmEvent(onConfirm);
            confirmPanelUI.SetOnDenyEvent(() => { Destroy(confirmPanelUI.gameObject); });
            confirmPanelUI.SetText(text);

            return confirmPanelUI;
        }
    }
}
