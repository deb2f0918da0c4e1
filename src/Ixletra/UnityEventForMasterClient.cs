/*
 * At Start, checks whether this client is the Photon master client and invokes only one of the two
 * inspector events, once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVio.Ixletra
{
    public class UnityEventForMasterClient : MonoBehaviour
    {
        public UnityEvent OnMasterClient;
        public UnityEvent OnNotMasterClient;
        
        private void Start()
        {
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                OnMasterClient.Invoke();
            }
            else
            {
                OnNotMasterClient.Invoke();
            }
        }
    }
}
