/*
 * A per-player menu with poke and team-stop buttons, tinted for the player its parent panel
 * belongs to. Pressing either button sends an RPC to every client through the players container's
 * photon view. The RPC carries the local player's ID as sender and the panel's player ID as
 * target, and the menu then hides.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class ChatMenuUI : MonoBehaviour
    {
        [SerializeField] private ButtonUI _pokeButton;
        [SerializeField] private ButtonUI _lockButton;

        PlayerPanelUI _playerPanelUI;

        // Start is called before the first frame update
        void Start()
        {
            _playerPanelUI = GetComponentInParent<PlayerPanelUI>();

            if(_pokeButton)
            {
                _pokeButton.Button.onClick.AddListener(OnPokeButtonPressed);

                // Uses the panel player's ID as the colour index, so the button matches the player
                // being addressed.
                _pokeButton.SetColorID(_playerPanelUI.PlayerContext.ID);
            }

            if (_lockButton)
            {
                _lockButton.Button.onClick.AddListener(OnTeamStopButtonPressed);

                _lockButton.SetColorID(_playerPanelUI.PlayerContext.ID);
            }
        }

        public void OnPokeButtonPressed()
        {
            // nameof ties the RPC string to the method name, so renaming the method keeps this
            // call in step.
            _playerPanelUI.PlayersContainerUI.photonView.RPC(nameof(_playerPanelUI.PlayersContainerUI.OnPokeButtonPressedRPC), RpcTarget.All, GameManager.Instance.LocalPlayer.ID, _playerPanelUI.PlayerContext.ID);
            gameObject.SetActive(false);
        }

        public void OnTeamStopButtonPressed()
        {
            _playerPanelUI.PlayersContainerUI.photonView.RPC(nameof(_playerPanelUI.PlayersContainerUI.OnTeamStopButtonPressedRPC), RpcTarget.All, GameManager.Instance.LocalPlayer.ID, _playerPanelUI.PlayerContext.ID);
            gameObject.SetActive(false);
        }
    }
}
