/*
 * Sets the game manager's RobotReachedDestination flag when something enters or leaves this
 * trigger, but only once CollectedCoins has reached MaxCoins. ExecuteCards treats the flag,
 * together with an empty card queue, as the win condition.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Goal : MonoBehaviour
    {
        private GameManager _gameManager;

        private void Start()
        {

            _gameManager = GameManager.Instance;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Any collider counts. Before all coins are collected, entering the trigger changes
            // nothing.
            if (_gameManager.CollectedCoins >= _gameManager.MaxCoins)
            {
                Debug.Log("Winner trigger");
                GameManager.Instance.RobotReachedDestination = true;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Leaving only clears the flag while the coin count is still complete.
            if (_gameManager.CollectedCoins >= _gameManager.MaxCoins)
            {
                Debug.Log("Left winner trigger");
                GameManager.Instance.RobotReachedDestination = false;
            }
        }
    }
}
