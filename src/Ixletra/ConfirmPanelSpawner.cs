/*
 * Opens a confirmation panel when quitting. A client that is not the master is asked whether to
 * leave the game. The master is asked whether to send everyone back to level select. Confirming
 * runs the matching game manager action, and denying destroys the panel.
 */
using AlvoVio.Ixletra;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVio.Ixletra
{
    public class ConfirmPanelSpawner : MonoBehaviour
    {
        [SerializeField] private ConfirmPanelUI _confirmPanelPrefab;

        public void OnQuitButtonPressed()
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                SetConfirmPanel(
                    "Ben je zeker dat je het spel wil verlaten?",
                    GameManager.Instance.LeaveGame
                );
            }
            else
            {
                SetConfirmPanel(
                    "Wil je het level verlaten? Iedereen zal teruggaan naar de level select.",
                    GameManager.Instance.LoadLevelSelection
                );
            }
        }

        ConfirmPanelUI SetConfirmPanel(string text, UnityAction onConfirm)
        {
            // The panel is created under this object's parent, as a sibling of the spawner.
            ConfirmPanelUI confirmPanelUI = Instantiate(_confirmPanelPrefab, transform.parent);

            confirmPanelUI.SetOnConfirmEvent(onConfirm);
            confirmPanelUI.SetOnDenyEvent(() => { Destroy(confirmPanelUI.gameObject); });
            confirmPanelUI.SetText(text);

            return confirmPanelUI;
        }
    }
}
