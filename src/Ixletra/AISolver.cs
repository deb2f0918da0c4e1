/*
 * Finds the robot's route to the coins and presents it as a line on the ground, a suggested card
 * in the UI, or a card ID. Every query gets its route from PathLoader in one of two ways. One way
 * picks a stored optimal path from the number of cards played so far. The other computes a route
 * from the robot's grid cell and facing, plus a flag per coin saying whether it is still
 * uncollected. Start caches the GameManager, so the public queries rely on Start having run first.
 * _isShowingSuggestedCard links successive ShowSuggestedCard calls so an earlier suggestion is
 * removed before a new one is drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace AlvoVio.Ixletra
{
    public class AISolver : MonoBehaviour
    {
        [SerializeField] private LineRendererGroundDrawer _lineRenderer;
        [SerializeField] private AIAssistantUI _assistant;
        [SerializeField] private Robot _robot;
        [SerializeField] private PathLoader _pathLoader;
        [SerializeField] private Coin[] _coins;
        /// <summary>
        /// Chooses the path source for all three queries: true reads stored optimal paths indexed
        /// by played-card count, false asks PathLoader for a route from the robot's current state.
        /// </summary>
        [SerializeField] private bool _getPathFromOptimalPaths;
        /// <summary>
        /// Last card list fetched by ShowSuggestedCard or GetSuggestedCardIDAtIndex; each call
        /// overwrites it, and being serialized it is visible in the inspector.
        /// </summary>
        [SerializeField] private List<QuirkyCircuitsAstar.Card> _pathCards;

        private GameManager _gameManager;
        private GridContext _grid;
        // To keep track if the AI is suggesting a card so the next time the AI is asked it can remove it
        private bool _isShowingSuggestedCard;

        public Robot Robot { get { return _robot; } }
        public Coin[] Coins { get { return _coins; } }
        /// <summary>
        /// Only reports PathLoader's flag; DisplayAStarPath refuses to work until it is true.
        /// </summary>
        public bool ArePathsLoaded { get { return _pathLoader.IsPathLoaded; } }

        private void Start()
        {
            // _gameManager is read by the optimal-path branches, so calls made before Start would
            // find it null.
            _gameManager = GameManager.Instance;
            _grid = GameManager.Instance.Grid;
        }

        public void DisplayAStarPath(bool setActive)
        {
            if (!ArePathsLoaded)
            {
                Debug.Log("Paths not yet loaded, wait for this before calling DisplayAStarPath()");
                return;
            }

            if (setActive)
            {
                _assistant?.SetSpeechBubble(true);

                // Index i matches _coins[i]; true means the coin is still on the board, so the
                // route only has to reach coins not yet collected.
                bool[] collectableObjectsInitiallyEnabled = new bool[_coins.Length];
                for (int i = 0; i < _coins.Length; i++)
                {
                    collectableObjectsInitiallyEnabled[i] = !_coins[i].IsCollected;
                }

                List<QuirkyCircuitsAstar.Position> result;

                if (_getPathFromOptimalPaths)
                {
                    // Get path from the optimal paths (the one we manually generated) contained in a file
                    int optimalPathIndex = _pathLoader.GetOptimalPathBattery(_gameManager.TotalPlayedCardsCount);
                    // In optimal mode the played-card count alone picks which stored path is
                    // drawn; the robot's position and the coins are not consulted.
                    result = _pathLoader.GetOptimalPathOfPositions(optimalPathIndex);
                }
                else
                {
                    // Calculate path using the paths loaded on the app
                    result = _pathLoader.GetPathOfPositions(_robot.GridPosition.x, _robot.GridPosition.y, Robot.Direction, collectableObjectsInitiallyEnabled);
                }

                // Hands the list of grid positions to the ground drawer, which renders it as one
                // line.
                _lineRenderer.DrawLine(result);
            }
            else
            {
                // Turning the display off clears the line and hides the assistant bubble together.
                _lineRenderer.ClearLine();
                _assistant?.SetSpeechBubble(false);
            }
        }

        public bool ShowSuggestedCard(bool setActive, int cardIndex)
        {
            // With the regular paths missing, the call may still proceed, but only in optimal mode
            // and only when the optimal paths are loaded.
            if (!ArePathsLoaded)
            {
                // If we are expecting the optimal path need to make sure it is loaded
                if (!_getPathFromOptimalPaths || !_pathLoader.IsOptimalPathLoaded)
                {
                    Debug.Log("Paths not yet loaded, wait for this before calling DisplayAStarPath()");
                    return false;
                }
            }

            if (setActive)
            {
                // Removes any previous suggestion before drawing, so at most one suggested card is
                // on screen.
                if (_isShowingSuggestedCard)
                {
                    GameManager.Instance.GameUI.RemoveSuggestedCard();
                    _assistant?.SetSpeechBubble(false);
                }

                bool[] collectableObjectsInitiallyEnabled = new bool[_coins.Length];
                for (int i = 0; i < _coins.Length; i++)
                {
                    // We want to show the path avoid any collected objects
                    collectableObjectsInitiallyEnabled[i] = !_coins[i].IsCollected;
                }

                List<QuirkyCircuitsAstar.Card> result;

                if (_getPathFromOptimalPaths)
                {
                    // Get path from the optimal paths (the one we manually generated) contained in a file
                    int optimalPathIndex = _pathLoader.GetOptimalPathBattery(_gameManager.TotalPlayedCardsCount);
                    // -1 from GetOptimalPathBattery means no stored card remains; the method
                    // returns false without changing the bubble or the showing flag.
                    if (optimalPathIndex != -1)
                    {
                        result = _pathLoader.GetOptimalPathOfCards(optimalPathIndex);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Calculate path using the paths loaded on the app
                    result = _pathLoader.GetPathOfCards(_robot.GridPosition.x, _robot.GridPosition.y, Robot.Direction, collectableObjectsInitiallyEnabled);
                }

                _pathCards = result;

                bool cardFound = false;

                // The index must fall inside the route: with 3 cards, index 3 draws nothing and
                // returns false, yet the bubble is still shown and the showing flag still set.
                if (result.Count > cardIndex)
                {
                    // Maps the path-finder's card to a game Card; a null result counts as not
                    // found.
                    Card card = _gameManager.GameContext.ConvertCard(result[cardIndex]);
                    if (card != null)
                    {
                        GameManager.Instance.GameUI.DrawSuggestedCard(card, cardIndex);
                        cardFound = true;
                    }
                }
                _assistant?.SetSpeechBubble(true);
                _isShowingSuggestedCard = true;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return cardFound;
            }
            else
            {
                // Turning off removes the drawn card, clears the flag and always reports success.
                GameManager.Instance.GameUI.RemoveSuggestedCard();
                _isShowingSuggestedCard = false;
                return true;
            }
        }

        /// <summary>
        /// Performs the same route lookup as ShowSuggestedCard but touches no UI; returns the game
        /// card's ID, or -1 when the optimal path is exhausted, the index is past the end, or
        /// conversion fails.
        /// </summary>
        public int GetSuggestedCardIDAtIndex(int index)
        {
            bool[] collectableObjectsInitiallyEnabled = new bool[_coins.Length];
            for (int i = 0; i < _coins.Length; i++)
            {
                collectableObjectsInitiallyEnabled[i] = !_coins[i].IsCollected;
            }

            List<QuirkyCircuitsAstar.Card> result;

            if (_getPathFromOptimalPaths)
            {
                // Get path from the optimal paths (the one we manually generated) contained in a file
                int optimalPathIndex = _pathLoader.GetOptimalPathBattery(_gameManager.TotalPlayedCardsCount);
                // -1 means the played cards are past the optimal path, so there is no card to give.
                if (optimalPathIndex == -1)
                {
                    return -1;
                }
                result = _pathLoader.GetOptimalPathOfCards(optimalPathIndex);
            }
            else
            {
                // Calculate path using the paths loaded on the app
                result = _pathLoader.GetPathOfCards(_robot.GridPosition.x, _robot.GridPosition.y, Robot.Direction, collectableObjectsInitiallyEnabled);
            }

            _pathCards = result;

            if (result.Count > index)
            {
                Card card = _gameManager.GameContext.ConvertCard(result[index]);
                if (card != null)
                {
                    return card.ID;
                }
            }
            return -1;
        }

        public List<QuirkyCircuitsAstar.Position> GetOptimalPathPositions()
        {
            // Parameterless overload, so PathLoader decides which optimal path is returned.
            return _pathLoader.GetOptimalPathOfPositions();
        }

        public void SetAssistantText(string text)
        {
            // Shows the bubble before setting its text; with no assistant assigned, both calls are
            // skipped.
            _assistant?.SetSpeechBubble(true);
            _assistant?.SetSpeechBubbleText(text);
        }

        public List<QuirkyCircuitsAstar.Card> GetOptimalPathCards()
        {
            return _pathLoader.GetOptimalPathOfCards();
        }
    }
}
