/*
 * A coin the robot picks up by entering its trigger. Pickup adds to the total count and, when
 * PlayerID is set, to that player's tally too. Its first child is then hidden after DespawnDelay
 * seconds. The collected flag is also synced over Photon; a receiver that sees it turn true for
 * the first time counts the coin and hides it at once.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

namespace AlvoVio.Ixletra
{
    public class Coin : MonoBehaviourPun, IPunObservable
    {
        public int DespawnDelay;
        public int PlayerID = -1; //<-- for MULTIPLAYER ONLY. Default of -1 only calls the original function of adding directly to CollectedCoins Count

        private bool _isCollected;

        /// <summary>
        /// Rounds world X and Z to whole numbers to give the coin's grid cell.
        /// </summary>
        public Vector2Int Position { get { return new Vector2Int(Mathf.RoundToInt(this.transform.position.x), Mathf.RoundToInt(this.transform.position.z)); } }
        public bool IsCollected { get { return _isCollected; } }

        private void OnTriggerEnter(Collider other)
        {
            // The collected flag blocks double counting, because the trigger stays active after
            // the visual child is hidden.
            if (!IsCollected && other.TryGetComponent<Robot>(out Robot robot))
            {
                if (PlayerID == -1)
                {
                    GameManager.Instance.CollectedCoins += 1;
                }
                else
                {
                    GameManager.Instance.AddPlayerCoin(PlayerID, 1);
                    GameManager.Instance.CollectedCoins += 1;
                }
                _isCollected = true;
                StartCoroutine(Deactivate(DespawnDelay));
            }
        }

        public IEnumerator Deactivate(float wait)
        {
            yield return new WaitForSeconds(wait);
            this.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        }

        public void ResetCoin()
        {
            // Stops any pending hide so it cannot hide the coin after the reset.
            StopAllCoroutines();
            this.gameObject.transform.GetChild(0).gameObject.SetActive(true);
            _isCollected = false;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (!_isCollected)
            {
                // The same call writes on the owner and reads on receivers; a receiver counts the
                // coin only when the value turns from false to true.
                stream.Serialize(ref _isCollected);
                if (_isCollected)
                {
                    GameManager.Instance.CollectedCoins += 1;
                    this.gameObject.transform.GetChild(0).gameObject.SetActive(!_isCollected);
                }
            }
            else
            {
                stream.Serialize(ref _isCollected);
            }
        }
    }
}
