using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QuirkyCircuitsAstar.PathFinders
{
    /// <summary>
    /// Best-first search over ExtendedGizmoStatus, lowest heuristic first, from the context's
    /// InitialGizmoStatus and Coins as they are when ComputePath is called. Every status reached is
    /// kept with its parent, so the whole path of statuses can be given back.
    /// </summary>
    public class AStar
    {
        private readonly GameContext _game;
        private Dictionary<ExtendedGizmoStatus, ExtendedGizmoStatus> _parents;
        private ExtendedGizmoStatus _end;

        public AStar(GameContext game)
        {
            _game = game;
        }

        /// <summary>
        /// Stops at a goal status or when maxTime has passed; then the path leads to the best
        /// status reached.
        /// </summary>
        public void ComputePath(TimeSpan maxTime, Func<ExtendedGizmoStatus, int> heuristic)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Search(heuristic, () => watch.Elapsed >= maxTime, int.MaxValue);
        }

        /// <summary>
        /// Stops at a goal status or at the first status taken up that has played the given number
        /// of cards; statuses that deep are not expanded.
        /// </summary>
        public void ComputePath(int cards, Func<ExtendedGizmoStatus, int> heuristic)
        {
            Search(heuristic, () => false, cards);
        }

        private void Search(Func<ExtendedGizmoStatus, int> heuristic, Func<bool> isOutOfTime, int maxCards)
        {
            var start = new ExtendedGizmoStatus(new GizmoStatus(_game.InitialGizmoStatus.PositionGizmo, _game.InitialGizmoStatus.DirectionGizmo), _game);
            _parents = new Dictionary<ExtendedGizmoStatus, ExtendedGizmoStatus>(new SameStatusComparer()) { [start] = null };
            var open = new PriorityQueue<ExtendedGizmoStatus, (int, long)>();
            long order = 0;
            open.Enqueue(start, (heuristic(start), order++));
            _end = start;
            int best = int.MaxValue;

            while (open.TryDequeue(out ExtendedGizmoStatus status, out (int Heuristic, long) priority))
            {
                if (priority.Heuristic < best)
                {
                    best = priority.Heuristic;
                    _end = status;
                }
                if (status.IsGoalStatus() || status.NumberOfCardsPlayed >= maxCards)
                {
                    _end = status;
                    return;
                }
                if (isOutOfTime())
                {
                    return;
                }
                foreach (ExtendedGizmoStatus next in status.ComputeNextStatuses())
                {
                    if (_parents.TryAdd(next, status))
                    {
                        open.Enqueue(next, (heuristic(next), order++));
                    }
                }
            }
        }

        /// <summary>
        /// The statuses of the path; the start is popped first.
        /// </summary>
        public Stack<ExtendedGizmoStatus> GetPathOfStatuses()
        {
            var path = new Stack<ExtendedGizmoStatus>();
            for (ExtendedGizmoStatus status = _end; status != null; status = _parents[status])
            {
                path.Push(status);
            }
            return path;
        }

        public List<Card> GetPathOfCards()
        {
            return GetPathOfStatuses().Skip(1).Select(status => status.LastCardPlayed).ToList();
        }

        public List<Position> GetPathOfPositions()
        {
            return GetPathOfStatuses().Select(status => status.GizmoStatus.PositionGizmo).ToList();
        }

        /// <summary>
        /// Statuses that Compare as equal are one status of the search.
        /// </summary>
        private class SameStatusComparer : IEqualityComparer<ExtendedGizmoStatus>
        {
            public bool Equals(ExtendedGizmoStatus a, ExtendedGizmoStatus b)
            {
                return a.Compare(b);
            }

            public int GetHashCode(ExtendedGizmoStatus status)
            {
                return HashCode.Combine(status.GizmoStatus, status.CoinsToBeCollected.Count, status.CardsLeft.Values.Sum());
            }
        }
    }
}
