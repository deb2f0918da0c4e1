/*
 * Precomputes an A* card sequence and position list for every free grid cell, facing direction and
 * combination of taken coins, and stores them in one flat table that PathLoader reads back with
 * the same IndexFormula. CalculateAllPaths sizes the table up front. For each start state it
 * rewrites the game context's coins, position and direction, solves with CalculatePath, and writes
 * the result into that state's slot. When every state is done, the table is handed to the optional
 * callback and saved as JSON next to the project's data folder. The solver, contexts and table sit
 * in static fields, so two runs at once would overwrite each other.
 */
using QuirkyCircuitsAstar;
using QuirkyCircuitsAstar.Enums;
using QuirkyCircuitsAstar.PathFinders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Generates all possible paths to be stored in a file and send it
    /// </summary>
    public static class PathGenerator
    {
        /// <summary>
        /// Replaced on each CalculatePath call; both overloads read their results back from it.
        /// </summary>
        private static AStar _aStarSolver = null;
        private static AIGameContext _aiGameContext = null;
        private static GameContext _gameContext = null;

        /// <summary>
        /// Used as dirMax in IndexFormula, so direction values 0 to 3 each get their own block of
        /// slots.
        /// </summary>
        static readonly int _amountOfDirections = 4;

        private static AllPaths _allPaths;

       

        public static PathEntry CalculatePath(GameContext gameContext, TimeSpan maxTime)
        {
            // A new solver per call keeps one start state's search from carrying into the next.
            _aStarSolver = new AStar(gameContext);

            // The same flag picks the heuristic in both overloads, so timed and fallback searches
            // score states alike.
            if (!HeuristicParameters.UseHeuristicV2)
            {
                _aStarSolver.ComputePath(maxTime, status => { return status.GetMoonMonsterHeuristic(); });
            }
            else
            {
                _aStarSolver.ComputePath(maxTime, status => { return status.GetMoonMonsterHeuristicV2(); });
            }

            var pathEntry = new PathEntry()
            {
                Cards = _aStarSolver.GetPathOfCards().ToList(),
                Positions = _aStarSolver.GetPathOfPositions().ToList()
            };
            return pathEntry;
        }

        /// <summary>
        /// Passes minCards to ComputePath instead of a time limit; CalculateAllPaths calls this
        /// when the timed search returns too few cards.
        /// </summary>
        public static PathEntry CalculatePath(GameContext gameContext, int minCards)
        {
            _aStarSolver = new AStar(gameContext);

            if (!HeuristicParameters.UseHeuristicV2)
            {
                _aStarSolver.ComputePath(minCards, status => { return status.GetMoonMonsterHeuristic(); });
            }
            else
            {
                _aStarSolver.ComputePath(minCards, status => { return status.GetMoonMonsterHeuristicV2(); });
            }

            var pathEntry = new PathEntry()
            {
                Cards = _aStarSolver.GetPathOfCards().ToList(),
                Positions = _aStarSolver.GetPathOfPositions().ToList()
            };
            return pathEntry;
        }

        public static IEnumerator CalculateAllPaths(AIGameContext context, TimeSpan maxTime, Action<List<PathEntry>> callback = null, TimeSpan maxTimeSecondTry = default, int minCards = 5)
        {
            _aiGameContext = context;
            _gameContext = _aiGameContext.GameContext;

            // One option per subset of coins: three coins give 2^3 = 8.
            int amountOfCoinOptions = (int)Mathf.Pow(2, _gameContext.Coins.Count);
            // The last index plus one equals Columns * Rows * 4 * coin options, e.g. a 5x4 grid
            // with 8 coin options gives 640 slots.
            int amountOfPaths = IndexFormula(_gameContext.Columns-1, _gameContext.Rows-1, _amountOfDirections-1, amountOfCoinOptions-1, _gameContext.Columns, _gameContext.Rows, _amountOfDirections, amountOfCoinOptions) + 1;

            float startTime = Time.time*1000;

            Debug.Log($"{_gameContext.Columns}, {_gameContext.Rows}, {_amountOfDirections}, {amountOfCoinOptions}");
            
            // Slots for obstacle cells are never solved and keep the placeholder entry.
            int blockedSpaces = _aiGameContext.ObstaclePositions.Length * _amountOfDirections * amountOfCoinOptions;
            Debug.Log($"Predicted {amountOfPaths} paths, Saved {blockedSpaces} totals {amountOfPaths-blockedSpaces}");

            _allPaths = new AllPaths();
            _allPaths.XMax = _gameContext.Columns;
            _allPaths.YMax = _gameContext.Rows;
            _allPaths.DirMax = _amountOfDirections;
            _allPaths.CoinMax = amountOfCoinOptions;
            // Every slot starts as the placeholder so results can be stored by index in any order.
            PathEntry emptyEntry = new PathEntry();
            for (int i = 0; i < amountOfPaths; i++)
            {
                _allPaths.Paths.Add(emptyEntry);
            }
            GameContext usingGameContext = _gameContext;

            yield return new WaitForEndOfFrame();

            int counter = 0;
            for (int x = 0; x < _gameContext.Columns; x++)
            {
                for(int y = 0; y < _gameContext.Rows; y++)
                {
                    if (!_aiGameContext.ObstaclePositions.Contains(new Vector2Int(x,y)))
                    {
                        for(int dir = 0; dir < _amountOfDirections; dir++)
                        {
                            for (int coins = 0; coins < amountOfCoinOptions; coins++)
                            {
                                counter++;
                                // Bit i set in coins means coin i is taken, so only coins with a
                                // clear bit stay on the board; coins = 2 (binary 010) with three
                                // coins leaves coins 0 and 2.
                                BitArray bitArray = new BitArray(new[] { coins });
                                HashSet<Position> positions = new HashSet<Position>();
                                for (int i = 0; i < _aiGameContext.CoinGridPositions.Length; i++)
                                {
                                    if (!bitArray[i])
                                    {
                                        var pos = _aiGameContext.CoinGridPositions[i];
                                        positions.Add(new Position(pos.x, pos.y));
                                    }
                                }
                                // All three start values are set on every pass, so nothing from
                                // the previous state leaks into this search.
                                usingGameContext.Coins = positions;
                                usingGameContext.InitialGizmoStatus.PositionGizmo = new Position(x, y);
                                usingGameContext.InitialGizmoStatus.DirectionGizmo = (QuirkyCircuitsAstar.Enums.Direction)dir;

                                // Uses the same sizes PathLoader later reads from the file, so
                                // both sides compute the same slot.
                                int index = IndexFormula(x, y, dir, coins, usingGameContext.Columns, usingGameContext.Rows, _amountOfDirections, amountOfCoinOptions);
                                _allPaths.Paths[index] = CalculatePath(usingGameContext, maxTime);
                                // A timed search that yields fewer than minCards cards (5 by
                                // default) is redone with the card-count overload, and that result
                                // replaces the slot.
                                if (_allPaths.Paths[index].Cards.Count < minCards)
                                {
                                    Debug.LogWarning($"Index: {index} not enough cards {_allPaths.Paths[index].Cards.Count} calculating with min cards...");
                                    _allPaths.Paths[index] = CalculatePath(usingGameContext, minCards);
                                }
                                // Yields after every solved state, so a 640-slot table takes at
                                // least 640 yields.
                                yield return new WaitForEndOfFrame();

                                if(counter % 10 == 0)
                                {
                                    Debug.Log($"Made {counter} paths in {(int)(Time.time * 1000 - startTime)}ms");
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("BLOCKED POSITION");
                    }
                }
            }

            Debug.Log($"Finished: {counter} paths in {(int)(Time.time * 1000 - startTime)}ms");
            if (callback != null)
            {
                callback(_allPaths.Paths);
            }
            // JsonUtility writes the public fields Paths, XMax, YMax, DirMax and CoinMax; this
            // happens after the callback has run.
            CreateFile(JsonUtility.ToJson(_allPaths));
        }

        private static void CreateFile(string file)
        {
            // Writes to the parent of Application.dataPath as the context's name plus ".json",
            // replacing any existing file of that name.
            File.WriteAllText(Path.GetFullPath(Path.Combine(Path.GetFullPath(Application.dataPath), "../")) + _aiGameContext.name + ".json", file);
        }

        /// <summary>
        /// Mixed-radix index: x=2, y=1, dir=3, coins=1 on a 5x4 grid with 4 directions gives 2 + 5
        /// + 60 + 80 = 147. Indices are unique only while each value stays below its max.
        /// </summary>
        public static int IndexFormula(int x, int y, int dir, int coins, int xMax, int yMax, int dirMax, int coinMax)
        {
            return x
                + y * xMax
                + dir * xMax * yMax
                + coins * xMax * yMax * dirMax;
        }
    }
}
