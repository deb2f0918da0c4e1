/*
 * Level that shows the solver's A* path on game start, on rejoin, and at the end of each round. On
 * start and rejoin it first sets the assistant's text, then waits frame by frame until the solver
 * reports its paths are loaded.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Level2_1 : LevelBase
    {
        [SerializeField]
        private AISolver _aiSolver = null;

        public void Start()
        {
            base.Start();

            EventManager.Instance.OnGameStartEvent.AddListener(OnGameStart);
            EventManager.Instance.OnGameRoundEndEvent.AddListener(OnGameRoundEnd);
            EventManager.Instance.OnRejoinComplete.AddListener(OnRejoin);
        }

        public void OnGameStart()
        {
            StartCoroutine(StartPathShowing());
        }

        public void OnRejoin()
        {
            StartCoroutine(StartPathShowing());
        }

        private IEnumerator StartPathShowing()
        {
            _aiSolver.SetAssistantText("Ik heb de beste route aangegeven, Ik raad je aan deze te volgen.");

            // Checked once per frame, with no time limit.
            while (!_aiSolver.ArePathsLoaded)
            {
                yield return null;
            }

            _aiSolver.DisplayAStarPath(true);
        }

        /// <summary>
        /// Here the path is shown without waiting on ArePathsLoaded.
        /// </summary>
        public void OnGameRoundEnd()
        {
            _aiSolver.DisplayAStarPath(true);
        }
    }
}
