/*
 * Level selection lobby: the host picks a level, and every client loads the same scene through an
 * RPC. Non-host players see a waiting panel instead of the selection buttons.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace AlvoVio.Ixletra
{
    public class LevelSelectionManager : MonoBehaviour
    {
        [SerializeField]
        private string _levelPrefix = "";

        [SerializeField]
        private PhotonView _pv;
        [SerializeField]
        private GameObject _waitForHostPanel;
        [SerializeField]
        private GameObject _hostPanel;

        private bool _isLevelLoaded = false;


        void Start()
        {

            // The panel shown depends on whether this client is the master when the scene starts.
            _waitForHostPanel.SetActive(!PhotonNetwork.IsMasterClient);
            _hostPanel.SetActive(PhotonNetwork.IsMasterClient);
            // Reaching the selection screen clears the rejoin flag, so the next level loads as a
            // fresh start.
            ReconnectData.IsRejoining = false;
        }
        public void OnLevelButtonClick(string suffix)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the host can choose. The RPC goes to every client, including the host.
                _pv.RPC("LoadLevel", RpcTarget.All, suffix);
            }
        }

        public void OnExitButton()
        {
            PhotonNetwork.LeaveRoom();
        }

        // Private Methods
        [PunRPC]
        private void LoadLevel(string suffix)
        {
            // The flag lets each client start a scene load only once, even if LoadLevel arrives
            // more than once. The scene name is _levelPrefix followed by the button's suffix.
            if (!_isLevelLoaded)
            {
                string levelName = _levelPrefix + suffix;
                PhotonNetwork.LoadLevel(levelName);
                _isLevelLoaded = true;
            }
        }

    }
}
