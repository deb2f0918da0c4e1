/*
 * Builds the player list rows from GameManager.AllPlayers. Update rebuilds them whenever a forced
 * update is pending or more players exist than rows. Each rebuild destroys all rows and spacers,
 * then draws one of three layouts: grouped by GroupID with labelled spacers, sorted by suspicion
 * with roles revealed, or the plain player order reversed. Every row is linked back to its
 * PlayerController, highlighted when it belongs to the local player, and given one empty token
 * mark per token. The public methods set the layout flags and the force flag that the next Update
 * reads.
 */
using Photon.Pun;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Turing
{
    /// <summary>
    /// This script controls the Player List UI, which shows all players in the game.
    /// </summary>
    public class PlayerListUI : MonoBehaviour
    {
        [SerializeField]
        private PlayerUI _playerUIPrefab = null;
        [SerializeField]
        private GameObject _spacerPrefab = null;
        [SerializeField]
        private Transform _parent = null;
        [SerializeField]
        private Image _blackPanel = null;

        /// <summary>
        /// Rows and spacers made by the last rebuild, kept so the next rebuild can destroy them
        /// all.
        /// </summary>
        private List<PlayerUI> _playerUIList = new List<PlayerUI>();
        private List<GameObject> _spacerObjects = new List<GameObject>();
        private GameManager _gameManager;
        /// <summary>
        /// Set by ForceUpdate and cleared at the end of each rebuild.
        /// </summary>
        private bool _forceUpdate;
        /// <summary>
        /// Grouped layout flag; it is checked before the suspicion flag, so it wins when both are
        /// set.
        /// </summary>
        private bool _drawGroups;
        private bool _sortBySuspicion;

        public bool IsDrawingGroups
        {
            get
            {
                return _drawGroups;
            }
        }

        private void Start()
        {
            _gameManager = GameManager.Instance;
        }

        private void Update()
        {
            if (_gameManager && _gameManager.AllPlayers != null)
            {
                // A rise in player count rebuilds on its own, but a drop does not; that needs
                // ForceUpdate.
                if (_forceUpdate || _gameManager.AllPlayers.Length > _playerUIList.Count)
                {
                    // Delete all player objects.
                    foreach (PlayerUI playerUI in _playerUIList)
                    {
                        // Unity destroys objects at the end of the frame, so the old rows still
                        // exist while the new ones are added under the same parent.
                        Destroy(playerUI.gameObject);
                    }
                    _playerUIList.Clear();
                    // Delete all spacer objects.
                    foreach (GameObject spacer in _spacerObjects)
                    {
                        Destroy(spacer);
                    }
                    _spacerObjects.Clear();


                    // Group Drawing
                    if (_drawGroups)
                    {
                        // Group up all players
                        List<PlayerController>[] groupedPlayers = new List<PlayerController>[1];
                        foreach (PlayerController player in _gameManager.AllPlayers)
                        {
                            // A destroyed controller sends UpdatePlayerControllers to every
                            // client, this one included, and stops the grouping. The players
                            // collected so far are still drawn, and because rows then number fewer
                            // than AllPlayers entries, the next Update rebuilds again.
                            if (player == null)
                            {
                                GameManager.Instance.PhotonView.RPC("UpdatePlayerControllers", RpcTarget.All);
                                break;
                            }
                            // The array grows to fit the highest GroupID seen: with length 1, a
                            // GroupID of 3 resizes it to 4, and slots no player fills stay null.
                            if (groupedPlayers.Length <= player.GroupID)
                            {
                                System.Array.Resize<List<PlayerController>>(ref groupedPlayers, player.GroupID + 1);
                            }
                            if (groupedPlayers[player.GroupID] == null)
                            {
                                groupedPlayers[player.GroupID] = new List<PlayerController>();
                            }
                            groupedPlayers[player.GroupID].Add(player);
                        }

                        // Go through all groups.
                        int groupIndex = 0;
                        // Empty group slots are skipped, but groupIndex counts only drawn groups, so
                        // labels run 1, 2, 3 with no gaps even when IDs are not contiguous.
                        foreach (List<PlayerController> group in groupedPlayers)
                        {
                            if (group == null)
                                continue;
                            // Place the spacer at the top.
                            GameObject spacer = Instantiate(_spacerPrefab, _parent);
                            spacer.GetComponentInChildren<TMP_Text>().text = string.Format("Groep {0}", groupIndex + 1);
                            _spacerObjects.Add(spacer);

                            // Create object for the players in the group.
                            for (int i = 0; i < group.Count; i++)
                            {
                                if (group[i] == null)
                                    continue;
                                PlayerUI playerUI = Instantiate(_playerUIPrefab, _parent);
                                playerUI.SetPlayerController(group[i]);
                                _playerUIList.Add(playerUI);
                                // Stores the row on the controller, replacing any row from an
                                // earlier rebuild.
                                group[i].PlayerUI = playerUI;
                                // Only the locally owned player's row is highlighted.
                                if (group[i].PhotonView.IsMine)
                                {
                                    playerUI.SetHighlighted(true);
                                }
                                // Spawn placeholders for tokens.
                                for (int j = 0; j < playerUI.PlayerController.TokenAmount; j++)
                                {
                                    playerUI.AddTokenMark(false);
                                }
                            }

                            // Spawn the spacer at the bottom.
                            spacer = Instantiate(_spacerPrefab, _parent);
                            _spacerObjects.Add(spacer);
                            groupIndex++;
                        }
                    }
                    // Sort on suspicion
                    else if (_sortBySuspicion)
                    {
                        // Works on a copy, so sorting leaves AllPlayers in its own order.
                        List<PlayerController> playerControllers = new List<PlayerController>();
                        playerControllers.AddRange(_gameManager.AllPlayers);
                        // A controller destroyed after a player left is no row to sort.
                        playerControllers.RemoveAll(player => player == null);

                        // Orders by ascending Suspicion, so the highest-suspicion player ends up
                        // last.
                        playerControllers.Sort((PlayerController x, PlayerController y) => {
                            if (x == null && y == null)
                                return 0;
                            else
                                return x.Suspicion >= y.Suspicion ? 1 : -1;
                        });

                        // Walking backwards puts the highest suspicion at the top: suspicions 1,
                        // 4, 2 sort to 1, 2, 4 and are drawn as 4, 2, 1.
                        for (int i = playerControllers.Count - 1; i >= 0; i--)
                        {
                            PlayerUI playerUI = Instantiate(_playerUIPrefab, _parent);
                            playerUI.SetPlayerController(playerControllers[i]);
                            _playerUIList.Add(playerUI);
                            playerControllers[i].PlayerUI = playerUI;
                            if (playerControllers[i].PhotonView.IsMine)
                            {
                                playerUI.SetHighlighted(true);
                            }
                            // Spawn placeholders for tokens.
                            for (int j = 0; j < playerUI.PlayerController.TokenAmount; j++)
                            {
                                playerUI.AddTokenMark(false);
                            }
                            // In this layout every row also reveals its player's role.
                            playerControllers[i].PlayerUI.RevealRole();
                        }
                    }
                    // Default
                    else
                    {
                        // The fallback layout draws AllPlayers from last to first: with three
                        // players, index 2 is the top row and index 0 the bottom.
                        Debug.Log(string.Format("PlayerCount: {0}", _gameManager.AllPlayers.Length));
                        // Default drawing method.
                        for (int i = _gameManager.AllPlayers.Length - 1; i >= 0; i--)
                        {
                            // Same handling as in the grouped layout: send the refresh request and
                            // stop, leaving a partial list that the next Update rebuilds.
                            if (_gameManager.AllPlayers[i] == null)
                            {
                                GameManager.Instance.PhotonView.RPC("UpdatePlayerControllers", RpcTarget.All);
                                break;
                            }
                            PlayerUI playerUI = Instantiate(_playerUIPrefab, _parent);
                            playerUI.SetPlayerController(_gameManager.AllPlayers[i]);
                            _playerUIList.Add(playerUI);
                            _gameManager.AllPlayers[i].PlayerUI = playerUI;
                            Debug.Log("Creating playerUI for " + _gameManager.AllPlayers[i].PhotonView.Controller.NickName);
                            if (_gameManager.AllPlayers[i].PhotonView.IsMine)
                            {
                                playerUI.SetHighlighted(true);
                            }
                            // Spawn placeholders for tokens.
                            for (int j = 0; j < playerUI.PlayerController.TokenAmount; j++)
                            {
                                playerUI.AddTokenMark(false);
                            }
                        }
                    }

                    // Reset the flag.
                    _forceUpdate = false;
                }
            }
        }

        /// <summary>
        /// Closes the suspicion panel on each row from the latest rebuild.
        /// </summary>
        public void CloseAllSuspicionPanels()
        {
            foreach (PlayerUI ui in _playerUIList)
            {
                ui.CloseSuspicionUI();
            }
        }

        /// <summary>
        /// Switches to the suspicion layout for good, since nothing here clears the flag, and
        /// requests a rebuild. The grouped layout still takes priority while it is on.
        /// </summary>
        public void SortBySuspicion()
        {
            _sortBySuspicion = true;
            ForceUpdate();
        }

        /// <summary>
        /// Force the UI to update the player list.
        /// </summary>
        public void ForceUpdate()
        {
            _forceUpdate = true;
        }

        /// <summary>
        /// Only sets the flag. The layout changes at the next rebuild, so it needs ForceUpdate or a
        /// player-count rise to show.
        /// </summary>
        public void DrawGroups(bool grouped)
        {
            _drawGroups = grouped;
        }

        public void SetBlackPanel(bool active)
        {
            _blackPanel.gameObject.SetActive(active);
        }
    }
}
