/*
 * Runs a best-first search from the context's start, popping the status with the lowest heuristic.
 * Instead of a parent map, it keeps a string key for each status seen and pairs each queued status
 * with a Step, a link back through the cards played, so an expanded status can be dropped.
 * ComputePath must run before the path getters. The cards are read back along the Step chain, and
 * the positions are replayed from the start with MoveGizmo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QuirkyCircuitsAstar.PathFindersLessMemory
{
    /// <summary>
    /// The same search as PathFinders.AStar, but a status is dropped once it is expanded: the
    /// statuses seen are kept as short keys, and the path as the chain of cards played, from which
    /// the positions are replayed.
    /// </summary>
    public class AStarLessMemory
    {
        private readonly GameContext _game;
        private GizmoStatus _start;
        /// <summary>
        /// Null means the path is the start alone, with no cards.
        /// </summary>
        private Step _end;

        private class Step
        {
            public Card Card;
            public Step Previous;
        }

        public AStarLessMemory(GameContext game)
        {
            _game = game;
        }

        public void ComputePath(TimeSpan maxTime, Func<ExtendedGizmoStatus, int> heuristic)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Search(heuristic, () => watch.Elapsed >= maxTime, int.MaxValue);
        }

        public void ComputePath(int cards, Func<ExtendedGizmoStatus, int> heuristic)
        {
            Search(heuristic, () => false, cards);
        }

        private void Search(Func<ExtendedGizmoStatus, int> heuristic, Func<bool> isOutOfTime, int maxCards)
        {
            _start = new GizmoStatus(_game.InitialGizmoStatus.PositionGizmo, _game.InitialGizmoStatus.DirectionGizmo);
            var startStatus = new ExtendedGizmoStatus(_start, _game);
            var seen = new HashSet<string> { Key(startStatus) };
            // Priorities compare as tuples, heuristic first and then the insertion counter, so
            // among equal heuristics the status queued earlier leaves first.
            var open = new PriorityQueue<(ExtendedGizmoStatus, Step), (int, long)>();
            long order = 0;
            open.Enqueue((startStatus, null), (heuristic(startStatus), order++));
            _end = null;
            int best = int.MaxValue;

            while (open.TryDequeue(out (ExtendedGizmoStatus Status, Step Step) node, out (int Heuristic, long) priority))
            {
                // Keeps the lowest heuristic popped so far, so a search stopped by time still ends
                // at the best status reached.
                if (priority.Heuristic < best)
                {
                    best = priority.Heuristic;
                    _end = node.Step;
                }
                // The goal and card-limit check happens when a status is popped, not when it is
                // queued.
                if (node.Status.IsGoalStatus() || node.Status.NumberOfCardsPlayed >= maxCards)
                {
                    _end = node.Step;
                    return;
                }
                if (isOutOfTime())
                {
                    return;
                }
                foreach (ExtendedGizmoStatus next in node.Status.ComputeNextStatuses())
                {
                    // A status whose key was seen before is never queued again, even when a
                    // different card sequence reaches it.
                    if (seen.Add(Key(next)))
                    {
                        open.Enqueue((next, new Step { Card = next.LastCardPlayed, Previous = node.Step }), (heuristic(next), order++));
                    }
                }
            }
        }

        /// <summary>
        /// The key joins the cell, facing, remaining coins and remaining card counts, with each
        /// list sorted ordinally so set and dictionary order cannot change it; for the robot at
        /// (2,3) facing East with coins (4,0) and (1,1), the key begins "2,3,East|1,1;4,0|".
        /// </summary>
        private static string Key(ExtendedGizmoStatus status)
        {
            Position position = status.GizmoStatus.PositionGizmo;
            return $"{position.X},{position.Y},{status.GizmoStatus.DirectionGizmo}|"
                + string.Join(";", status.CoinsToBeCollected.Select(coin => coin.X + "," + coin.Y).OrderBy(coin => coin, StringComparer.Ordinal)) + "|"
                + string.Join(";", status.CardsLeft.Select(card => card.Key.Rotation + "," + card.Key.ForwardPosition + "x" + card.Value).OrderBy(card => card, StringComparer.Ordinal));
        }

        public List<Card> GetPathOfCards()
        {
            var cards = new List<Card>();
            for (Step step = _end; step != null; step = step.Previous)
            {
                // The chain runs from the last card back to the first, so each card goes to the
                // front.
                cards.Insert(0, step.Card);
            }
            return cards;
        }

        public List<Position> GetPathOfPositions()
        {
            GizmoStatus status = _start;
            var positions = new List<Position> { status.PositionGizmo };
            foreach (Card card in GetPathOfCards())
            {
                status = _game.MoveGizmo(status, card);
                positions.Add(status.PositionGizmo);
            }
            return positions;
        }
    }
}
