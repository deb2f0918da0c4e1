using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Keeps one panel per networked player; every client rebuilds its own list when
    /// UpdatePlayersRPC arrives, so the lists match only after that RPC has reached each client.
    /// </summary>
    public class PlayersContainerUI : MonoBehaviourPun
    {
        
        [SerializeField] private PlayerPanelUI _playerUIPrefab;
        [SerializeField] private RectTransform _playerUIParent;
        public List<PlayerPanelUI> PlayerPanels => _playerPanels;
        private List<PlayerPanelUI> _playerPanels = new List<PlayerPanelUI>();

        private Animator _animator;
        
        /// <summary>
        /// Caches the animator used to show or hide the panel.
        /// </summary>
        private void Start()
        {
            _animator = GetComponent<Animator>();
        }
        /// <summary>
        /// Update the amount of players on the panel.
        /// </summary>
        public void UpdatePlayers()
        {
            // Sent to RpcTarget.All so the caller rebuilds its own list as well as everyone
            // else's.
            photonView.RPC(nameof(UpdatePlayersRPC), RpcTarget.All);
        }

        /// <summary>
        /// Toggle the panel inside or outside the screen.
        /// </summary>
        public void TogglePanel()
        {
            _animator.SetBool("Hide", !_animator.GetBool("Hide"));
        }

        /// <summary>
        /// Update the players RPC method.
        /// </summary>
        [PunRPC]
        private void UpdatePlayersRPC()
        {
            // Old panels are destroyed before the list is rebuilt, so calling this repeatedly
            // never stacks duplicate panels.
            foreach (var panel in _playerPanels)
            {
                Destroy(panel.gameObject);
            }
            
            _playerPanels.Clear();
            
            foreach (var player in GameManager.Instance.Players)
            {
                if (player == null)
                {
                    // Stops at the first null or ownerless player rather than skipping it, so any
                    // players listed after it get no panel.
                    break;
                }
                if (player.PhotonView.Owner == null)
                {
                    break;
                }
            
                var playerUI = Instantiate(_playerUIPrefab, Vector3.zero, Quaternion.identity);
                // The parent is set after instantiation, so localScale is reset to one to undo any
                // scale picked up from the parent.
                playerUI.transform.SetParent(_playerUIParent);
                playerUI.transform.localScale = Vector3.one;
                playerUI.SetData(player);
                    
                playerUI.PlayersContainerUI = this;
                    
                _playerPanels.Add(playerUI);
            }
        }
        
        /// <summary>
        /// Closes the chat menu for all player panels.
        /// </summary>
        public void CloseChatMenuAll()
        {
            foreach (var playerPanel in _playerPanels)
            {
                playerPanel.CloseChatMenu();
            }
        }

        public void SetPlayerStopGesture(PlayerContext player, bool active)
        {
            // The owner is sent instead of the PlayerContext, because PUN can serialize a Player
            // but not a scene component.
            photonView.RPC(nameof(ShowPlayerStopGestureRPC), RpcTarget.All, player.PhotonView.Owner, active);
        }

        /// <summary>
        /// RPC method to handle showing the player stop gesture.
        /// </summary>
        /// <param name="player">The sending player.</param>
        /// <param name="active">A flag indicating whether the player stop gesture is active or not.</param>
        [PunRPC]
        private void ShowPlayerStopGestureRPC(Player player, bool active)
        {
            foreach (var playerPanel in _playerPanels)
            {
                // Only the first panel whose owner matches is updated; if no panel matches,
                // nothing happens.
                if (player == playerPanel.PlayerContext.PhotonView.Owner)
                {
                    playerPanel.SetPlayerStopGesture(active);
                    break;
                }
            }
        }

        public void ToggleGroupStopGesture(PlayerContext player)
        {
            photonView.RPC(nameof(ToggleGroupStopGestureRPC), RpcTarget.All, player.PhotonView.Owner);
        }

        /// <summary>
        /// RPC method to handle toggling the group stop gesture.
        /// </summary>
        /// <param name="player">The sending player.</param>
        [PunRPC]
        private void ToggleGroupStopGestureRPC(Player player)
        {
            foreach (var playerPanel in _playerPanels)
            {
                if (player == playerPanel.PlayerContext.PhotonView.Owner)
                {
                    playerPanel.ToggleGroupStopGesture();
                    break;
                }
            } 
        }
       
        /// <summary>
        /// RPC method to handle the sending player having pressed the poke button which will result in the receiver player to be poked.
        /// </summary>
        /// <param name="sentPlayerContextID">The ID of the sending player.</param>
        /// <param name="receiverPlayerContextID">The ID of the receiver player.</param>
        [PunRPC]
        public void OnPokeButtonPressedRPC(int sentPlayerContextID, int receiverPlayerContextID)
        {
            Debug.Log($"RECIEVED POKE {sentPlayerContextID}   {receiverPlayerContextID}");
            // Sent to all clients, but only the client whose local player ID equals the receiver
            // ID reacts.
            if (GameManager.Instance.LocalPlayer.ID != receiverPlayerContextID)
            {
                return;
            }
            
            foreach (var playerPanel in PlayerPanels)
            {
                if (playerPanel.PlayerContext.ID == sentPlayerContextID)
                {
                    playerPanel.SetChatMessage("Deze speler wil dat je een kaart legt.");

                    // Assumes a CameraController exists in the scene; if FindObjectOfType returns
                    // null, the next line throws.
                    CameraController cam = FindObjectOfType<CameraController>();
                    cam.ScreenShake();
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Works like OnPokeButtonPressedRPC: only the receiver shows the sender's message, without
        /// a screen shake.
        /// </summary>
        [PunRPC]
        public void OnTeamStopButtonPressedRPC(int sentPlayerContextID, int receiverPlayerContextID)
        {
            if (GameManager.Instance.LocalPlayer.ID != receiverPlayerContextID)
            {
                return;
            }
            
            foreach (var playerPanel in PlayerPanels)
            {
                if (playerPanel.PlayerContext.ID == sentPlayerContextID)
                {
                    playerPanel.SetChatMessage("Deze speler wil dat je op het slotje drukt.");
                    break;
                }
            }
        }
    }
}
