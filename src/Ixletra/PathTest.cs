/*
 * Builds a visual test board from an AIGameContext and runs the QuirkyCircuitsAstar
 * AStarLessMemory solver on it, then draws the resulting path with a LineRenderer. Start copies
 * the public tuning fields into the static HeuristicParameters and spawns the field. Each mouse
 * click copies those fields again, so Inspector edits made during play reach the next solve. A
 * right click runs a depth-limited search and a left click runs a time-limited one, with
 * HEURISTICGOOD picking the heuristic family. Every solve re-initializes the context, optionally
 * overrides the start and coins, rebuilds the field, computes the path and then displays it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class PathTest : MonoBehaviour
    {
        /// <summary>
        /// When true, STARTPOS, STARTDIRECTION and COINS replace the context's start and coins,
        /// both on the spawned board and in the solver's GameContext; obstacles and the goal always
        /// come from the context.
        /// </summary>
        public bool OVERRIDEDATA = true;
        /// <summary>
        /// Bound passed to ComputePath on a right click.
        /// </summary>
        [SerializeField] private int _searchDepth = 5;
       /// <summary>
       /// Time budget in seconds for a left click; 0.1 becomes a 100 ms TimeSpan.
       /// </summary>
       [SerializeField] private double _length = 0.1;
        /// <summary>
        /// Chooses between the MoonMonster heuristics (true) and the complex heuristic (false) for
        /// both mouse buttons.
        /// </summary>
        [SerializeField] private bool HEURISTICGOOD = true;
        /// <summary>
        /// In Solve, true makes GetMoonMonsterHeuristicV2 drive the ComputePath call this flag
        /// guards, and false makes GetMoonMonsterHeuristic drive it; SolveComplex ignores it.
        /// </summary>
        [SerializeField] private bool HEURISTICV2 = true;

        [SerializeField] private GameObject _obstaclePrefab;
        [SerializeField] private GameObject _pickupPrefab;
        [SerializeField] private GameObject _tilePrefab;
        [SerializeField] private GameObject _endPrefab;
        [SerializeField] private GameObject _startPrefab;
        [SerializeField] private LineRenderer _lineRenderer;

        /// <summary>
        /// Tuning values mirrored into the static HeuristicParameters by Start and by every click
        /// in Update; a change only reaches the solver after the next copy.
        /// </summary>
        public int CARDWORTH = 10;
        public int COINPROXIMITYWORTH = 100;
        public int GOALDISTANCEMULTIPLIER = 5;
        public int PREFEREDCOINX = 1;
        public int PREFEREDCOINY = 1;
        public int PREFEREDCOINMULTIPLIER = 1;
        public bool PREFERSAMETILE = false;
        public int DISTANCEFROMSTARTPOINT = 1;
        public int DISTANCEFROMSTARTPOINTMODIFIER = 1;
        public int COLLECTEDCOINMULTIPLIER = 1;
        public Vector2Int STARTPOS;
        public QuirkyCircuitsAstar.Enums.Direction STARTDIRECTION;
        public QuirkyCircuitsAstar.Position[] COINS;
        /// <summary>
        /// Replaced by a new solver on each solve; DisplayAStarPath reads its path, so it must run
        /// after ComputePath.
        /// </summary>
        [SerializeField] private QuirkyCircuitsAstar.PathFindersLessMemory.AStarLessMemory _solver;
        /// <summary>
        /// Last computed path, kept in serialized fields so it shows in the Inspector; rewritten by
        /// DisplayAStarPath.
        /// </summary>
        [SerializeField] private List<QuirkyCircuitsAstar.Position> _positions;
        [SerializeField] private List<QuirkyCircuitsAstar.Card> _cards;
        /// <summary>
        /// Every object GenerateField spawns, tracked so the next call can destroy them before
        /// rebuilding.
        /// </summary>
        [SerializeField] private List<GameObject> _spawnedGameField;
        private GameManager _gameManager;
        [SerializeField] private AIGameContext _AIGameContext;
        /// <summary>
        /// Grid whose CellSize scales path points into world space in DisplayAStarPath.
        /// </summary>
        private GridContext _grid;

        private void Start()
        {
            QuirkyCircuitsAstar.HeuristicParameters.CardWorth = CARDWORTH;
            QuirkyCircuitsAstar.HeuristicParameters.CoinProximityWorth = COINPROXIMITYWORTH;
            QuirkyCircuitsAstar.HeuristicParameters.GoalDistanceMultiplier = GOALDISTANCEMULTIPLIER;

            QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinX = PREFEREDCOINX;
            QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinY = PREFEREDCOINY;
            QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinMultiplier = PREFEREDCOINMULTIPLIER;

            QuirkyCircuitsAstar.HeuristicParameters.DistanceFromStartPoint = DISTANCEFROMSTARTPOINT;
            QuirkyCircuitsAstar.HeuristicParameters.DistanceFromStartPointModifier = DISTANCEFROMSTARTPOINTMODIFIER;
            QuirkyCircuitsAstar.HeuristicParameters.PreferSameTile = PREFERSAMETILE;
            QuirkyCircuitsAstar.HeuristicParameters.CollectedCoinMultiplier = COLLECTEDCOINMULTIPLIER;

            _gameManager = GameManager.Instance;
            // Both references come from the GameManager singleton, so it must exist when this
            // Start runs.
            _grid = GameManager.Instance.Grid;
            GenerateField();
        }

        /// <summary>
        /// Rebuilds the visual board: clears the previous objects, lays a tile on every cell, then
        /// adds coins, obstacles, the goal and an oriented start marker, all placed with
        /// GameManager.CalculatePos and parented to this transform.
        /// </summary>
        private void GenerateField()
        {
            // Destroying the previous set first keeps repeated solves from stacking duplicate
            // boards; Unity removes destroyed objects at the end of the frame.
            foreach (var spawnedObject in _spawnedGameField)
            {
                Destroy(spawnedObject);
            }
            _spawnedGameField.Clear();
            // x runs over columns and z over rows, so a context with 4 columns and 3 rows spawns
            // 12 tiles.
            for (int x = 0; x < _AIGameContext.Columns; x++)
            {
                for (int z = 0; z < _AIGameContext.Rows; z++)
                {
                    _spawnedGameField.Add(Instantiate(_tilePrefab, _gameManager.CalculatePos(x, z), Quaternion.identity, transform));
                }
            }
            // Coins come from COINS in override mode and otherwise from the context's
            // CoinGridPositions, matching what the solve methods hand to the solver.
            if (OVERRIDEDATA)
            {
                for (int i = 0; i < COINS.Length; i++)
                {
                    _spawnedGameField.Add(Instantiate(_pickupPrefab, _gameManager.CalculatePos(COINS[i].X, COINS[i].Y), Quaternion.identity, transform));
                }
            }
            else
            {
                for (int i = 0; i < _AIGameContext.CoinGridPositions.Length; i++)
                {
                    _spawnedGameField.Add(Instantiate(_pickupPrefab, _gameManager.CalculatePos(_AIGameContext.CoinGridPositions[i].x, _AIGameContext.CoinGridPositions[i].y), Quaternion.identity, transform));
                }
            }

            // Obstacles and the goal are never overridden.
            for (int i = 0; i < _AIGameContext.ObstaclePositions.Length; i++)
            {
                _spawnedGameField.Add(Instantiate(_obstaclePrefab, _gameManager.CalculatePos(_AIGameContext.ObstaclePositions[i].x, _AIGameContext.ObstaclePositions[i].y), Quaternion.identity, transform));
            }

            _spawnedGameField.Add(Instantiate(_endPrefab, _gameManager.CalculatePos(_AIGameContext.GoalPosition.x, _AIGameContext.GoalPosition.y), Quaternion.identity, transform));


            if (OVERRIDEDATA)
            {
                // Back is the fallback for any direction value outside the four handled cases.
                Vector3 direction = Vector3.back;
                switch (STARTDIRECTION)
                {
                    case QuirkyCircuitsAstar.Enums.Direction.North:
                        direction = Vector3.forward;
                        break;
                    case QuirkyCircuitsAstar.Enums.Direction.East:
                        direction = Vector3.right;
                        break;
                    case QuirkyCircuitsAstar.Enums.Direction.South:
                        direction = Vector3.back;
                        break;
                    case QuirkyCircuitsAstar.Enums.Direction.West:
                        direction = Vector3.left;
                        break;
                    default:
                        break;
                }
                // LookRotation with Vector3.up turns the start marker to face the chosen
                // direction, so East gives a marker facing +X.
                _spawnedGameField.Add(Instantiate(_startPrefab, _gameManager.CalculatePos(STARTPOS.x, STARTPOS.y), Quaternion.LookRotation(direction, Vector3.up), transform));
            }
            else
            {
                // Without override, the context's StartDirection vector is used directly as the
                // facing.
                _spawnedGameField.Add(Instantiate(_startPrefab, _gameManager.CalculatePos(_AIGameContext.StartPositionGrid.x, _AIGameContext.StartPositionGrid.y), Quaternion.LookRotation(_AIGameContext.StartDirection, Vector3.up), transform));
            }

        }
        private void Update()
        {
            // Right mouse button: a search bounded by _searchDepth.
            if (Input.GetMouseButtonDown(1))
            {
                // Parameters are copied again on every click so Inspector edits made since Start
                // reach the heuristics before the search.
                QuirkyCircuitsAstar.HeuristicParameters.CardWorth = CARDWORTH;
                QuirkyCircuitsAstar.HeuristicParameters.CoinProximityWorth = COINPROXIMITYWORTH;
                QuirkyCircuitsAstar.HeuristicParameters.GoalDistanceMultiplier = GOALDISTANCEMULTIPLIER;

                QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinX = PREFEREDCOINX;
                QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinY = PREFEREDCOINY;
                QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinMultiplier = PREFEREDCOINMULTIPLIER;

                QuirkyCircuitsAstar.HeuristicParameters.DistanceFromStartPoint = DISTANCEFROMSTARTPOINT;
                QuirkyCircuitsAstar.HeuristicParameters.DistanceFromStartPointModifier = DISTANCEFROMSTARTPOINTMODIFIER;
                QuirkyCircuitsAstar.HeuristicParameters.PreferSameTile = PREFERSAMETILE;
                QuirkyCircuitsAstar.HeuristicParameters.CollectedCoinMultiplier = COLLECTEDCOINMULTIPLIER;

                if (HEURISTICGOOD)
                {
                    Solve(_searchDepth);
                }
                else
                {
                    SolveComplex(_searchDepth);
                }
            }
            // Left mouse button does the same copy, then runs a search bounded by _length seconds.
            // If both buttons go down in one frame, both solves run with the left one last, so its
            // path is the one left drawn.
            if (Input.GetMouseButtonDown(0))
            {
                QuirkyCircuitsAstar.HeuristicParameters.CardWorth = CARDWORTH;
                QuirkyCircuitsAstar.HeuristicParameters.CoinProximityWorth = COINPROXIMITYWORTH;
                QuirkyCircuitsAstar.HeuristicParameters.GoalDistanceMultiplier = GOALDISTANCEMULTIPLIER;

                QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinX = PREFEREDCOINX;
                QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinY = PREFEREDCOINY;
                QuirkyCircuitsAstar.HeuristicParameters.PreferedCoinMultiplier = PREFEREDCOINMULTIPLIER;
                QuirkyCircuitsAstar.HeuristicParameters.DistanceFromStartPoint = DISTANCEFROMSTARTPOINT;
                QuirkyCircuitsAstar.HeuristicParameters.DistanceFromStartPointModifier = DISTANCEFROMSTARTPOINTMODIFIER;
                QuirkyCircuitsAstar.HeuristicParameters.PreferSameTile = PREFERSAMETILE;
                QuirkyCircuitsAstar.HeuristicParameters.CollectedCoinMultiplier = COLLECTEDCOINMULTIPLIER;

                if (HEURISTICGOOD)
                {
                    Solve(TimeSpan.FromSeconds(_length));
                }
                else
                {
                    SolveComplex(TimeSpan.FromSeconds(_length));
                }
            }
        }

        /// <summary>
        /// Time-bounded search that scores each ExtendedGizmoStatus with GetComplexHeuristic; its
        /// setup steps match those of the other three solve methods.
        /// </summary>
        public void SolveComplex(TimeSpan time)
        {
            // Init runs before the override so that the override is applied to the context Init
            // prepared.
            _AIGameContext.Init();
            if (OVERRIDEDATA)
            {
                _AIGameContext.GameContext.InitialGizmoStatus.PositionGizmo = new QuirkyCircuitsAstar.Position(STARTPOS.x, STARTPOS.y);
                _AIGameContext.GameContext.InitialGizmoStatus.DirectionGizmo = STARTDIRECTION;

                // Copied into a HashSet, so COINS entries that are equal under Position's equality
                // reach the solver once.
                var coins = new HashSet<QuirkyCircuitsAstar.Position>();
                for (int i = 0; i < COINS.Length; i++)
                {
                    coins.Add(COINS[i]);
                }
                _AIGameContext.GameContext.Coins = coins;
            }
            // The field is rebuilt after the context is set, so the board drawn matches the data
            // the solver receives.
            GenerateField();
            // A fresh solver per solve, built from the now-final GameContext.
            _solver = new QuirkyCircuitsAstar.PathFindersLessMemory.AStarLessMemory(_AIGameContext.GameContext);
            _solver.ComputePath(time, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetComplexHeuristic(); });

            Debug.Log("DONE With path calc");
            // Drawn only after ComputePath returns, because DisplayAStarPath reads the solver's
            // stored path.
            DisplayAStarPath(true);
        }

        /// <summary>
        /// Same setup as the time-bounded overload, but ComputePath is bounded by searchDepth.
        /// </summary>
        public void SolveComplex(int searchDepth)
        {
            _AIGameContext.Init();
            if (OVERRIDEDATA)
            {
                _AIGameContext.GameContext.InitialGizmoStatus.PositionGizmo = new QuirkyCircuitsAstar.Position(STARTPOS.x, STARTPOS.y);
                _AIGameContext.GameContext.InitialGizmoStatus.DirectionGizmo = STARTDIRECTION;

                var coins = new HashSet<QuirkyCircuitsAstar.Position>();
                for (int i = 0; i < COINS.Length; i++)
                {
                    coins.Add(COINS[i]);
                }
                _AIGameContext.GameContext.Coins = coins;
            }
            GenerateField();
            _solver = new QuirkyCircuitsAstar.PathFindersLessMemory.AStarLessMemory(_AIGameContext.GameContext);
            _solver.ComputePath(searchDepth, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetComplexHeuristic(); });

            Debug.Log("DONE With path calc");
            DisplayAStarPath(true);
        }

        /// <summary>
        /// Time-bounded search with the MoonMonster heuristics, where HEURISTICV2 chooses the
        /// version.
        /// </summary>
        public void Solve(TimeSpan time)
        {
            _AIGameContext.Init();
            if (OVERRIDEDATA)
            {
                _AIGameContext.GameContext.InitialGizmoStatus.PositionGizmo = new QuirkyCircuitsAstar.Position(STARTPOS.x, STARTPOS.y);
                _AIGameContext.GameContext.InitialGizmoStatus.DirectionGizmo = STARTDIRECTION;

                var coins = new HashSet<QuirkyCircuitsAstar.Position>();
                for (int i = 0; i < COINS.Length; i++)
                {
                    coins.Add(COINS[i]);
                }
                _AIGameContext.GameContext.Coins = coins;
            }
            GenerateField();
            _solver = new QuirkyCircuitsAstar.PathFindersLessMemory.AStarLessMemory(_AIGameContext.GameContext);
            if (HEURISTICV2)
            {
                _solver.ComputePath(time, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetMoonMonsterHeuristicV2(); });
            }
            else
            {
                _solver.ComputePath(time, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetMoonMonsterHeuristic(); });
            }

            Debug.Log("DONE With path calc");
            DisplayAStarPath(true);
        }

        /// <summary>
        /// Depth-limited solve with the MoonMonster heuristics.
        /// </summary>
        public void Solve(int searchDepth)
        {

            // The setup matches SolveComplex: init, optional override, field rebuild, then a new
            // solver.
            _AIGameContext.Init();
            if (OVERRIDEDATA)
            {
                _AIGameContext.GameContext.InitialGizmoStatus.PositionGizmo = new QuirkyCircuitsAstar.Position(STARTPOS.x, STARTPOS.y);
                _AIGameContext.GameContext.InitialGizmoStatus.DirectionGizmo = STARTDIRECTION;

                var coins = new HashSet<QuirkyCircuitsAstar.Position>();
                for (int i = 0; i < COINS.Length; i++)
                {
                    coins.Add(COINS[i]);
                }
                _AIGameContext.GameContext.Coins = coins;
            }
            GenerateField();
            _solver = new QuirkyCircuitsAstar.PathFindersLessMemory.AStarLessMemory(_AIGameContext.GameContext);
            _solver.ComputePath(searchDepth, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetMoonMonsterHeuristic(); });
            if (HEURISTICV2)
            {
                _solver.ComputePath(searchDepth, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetMoonMonsterHeuristicV2(); });
            }
            else
            {
                _solver.ComputePath(searchDepth, (QuirkyCircuitsAstar.ExtendedGizmoStatus status) => { return status.GetMoonMonsterHeuristic(); });
            }

            Debug.Log("DONE With path calc");
            DisplayAStarPath(true);
        }

        /// <summary>
        /// With setActive true, pulls the position and card paths from _solver and draws one line
        /// vertex per position; with false it just empties the line. Each grid position (X, Y)
        /// becomes (X * CellSize.x, 0.5 * CellSize.y, -Y * CellSize.z), so with unit cells (3, 2)
        /// is drawn at (3, 0.5, -2) and grid Y runs along negative Z.
        /// </summary>
        public void DisplayAStarPath(bool setActive)
        {
            if (setActive)
            {
                _positions = _solver.GetPathOfPositions().ToList();
                _cards = _solver.GetPathOfCards().ToList();

                // The vertex count is set before SetPosition so every index below is in range.
                _lineRenderer.positionCount = _positions.Count;
                for (int i = 0; i < _positions.Count; i++)
                {
                    Vector3 downPos = new Vector3((_positions[i].X) * _grid.CellSize.x, 0.5f * _grid.CellSize.y, (-_positions[i].Y) * _grid.CellSize.z);
                    _lineRenderer.SetPosition(i, downPos);
                }
            }
            else
            {
                // Zero vertices hides the line without touching _positions or _cards.
                _lineRenderer.positionCount = 0;
            }
        }
    }

}
