/*
 * Level script that, 1.5 seconds after each round-end event, calls the game manager's
 * ResetAllCoins and ResetRobot.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Level4_1 : LevelBase
    {
        private GameManager _gameManager;

        public void Start()
        {
            base.Start();

            _gameManager = GameManager.Instance;

            EventManager.Instance.OnGameRoundEndEvent.AddListener(OnRoundEnd);
        }

        public void OnRoundEnd()
        {
            StartCoroutine(RoundEnd());
        }

        public IEnumerator RoundEnd()
        {
            // The delay is measured in scaled game time, so it runs longer if Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(1.5f);
            _gameManager.ResetAllCoins();
            _gameManager.ResetRobot();
        }
    }
}
