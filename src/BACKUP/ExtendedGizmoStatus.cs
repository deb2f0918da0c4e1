/*
 * Holds one state of a card-driven grid search: the gizmo status, the cards still in hand and the
 * coins not yet collected, plus the shared GameContext. ComputeNextStatuses tries each distinct
 * remaining card through ComputeNextStatus. That method moves the gizmo via the game, drops moves
 * that land on or pass a forbidden position, and removes the coins it touches. IsGoalStatus and
 * the heuristic methods then score the resulting states using the static weights declared here.
 */
using System.Collections.Generic;
using System.Linq;
using QuirkyCircuitsAstar;

namespace BACKUP
{
    /// <summary>
    /// Global, mutable weights read by the heuristics below; a change affects every later
    /// evaluation of every state.
    /// </summary>
    public static class HeuristicParameters {
        public static float CardWorth = 10;
        public static float CoinProximityWorth = 100;
        public static float GoalDistanceMultiplier = 5;
        public static bool CoinFaceDir = false;
        public static float CoinFaceDirWorth = 1.25f;

    }
    public class ExtendedGizmoStatus
    {
        public GizmoStatus GizmoStatus { get; }

        public Dictionary<Card, int> CardsLeft { get; set; }
        public HashSet<Position> CoinsToBeCollected { get; set; }

        private GameContext Game { get; }
        public Card LastCardPlayed { get; private set; }
        /// <summary>
        /// Derived rather than stored: the game's full deck size minus the cards left, e.g. a deck
        /// {A:2, B:1} with {A:1, B:1} left gives 3 - 2 = 1.
        /// </summary>
        public int NumberOfCardsPlayed { //to count the number of cards used
            get { return (Game.Cards.Values.Sum() - CardsLeft.Values.Sum()); }
        } 

        /// <summary>
        /// Starts from the game's full deck and every coin, each copied into a new collection;
        /// successors replace both through object initializers.
        /// </summary>
        public ExtendedGizmoStatus(GizmoStatus gizmoStatus, GameContext game)
        {
            GizmoStatus = gizmoStatus;
            CardsLeft = new Dictionary<Card, int>(game.Cards);
            CoinsToBeCollected = new HashSet<Position>(game.Coins);
            Game = game;
        }

        /// <summary>
        /// Two states match when gizmo status, remaining card counts and remaining coin set are
        /// equal; LastCardPlayed and the played-card count are ignored.
        /// </summary>
        public bool Compare(ExtendedGizmoStatus other)
        {
            if (other == null)
            {
                return false;
            }

            return GizmoStatus.Equals(other.GizmoStatus)
                   && CardsDictionaries.Compare(this.CardsLeft, other.CardsLeft)
                   && this.CoinsToBeCollected.SetEquals(other.CoinsToBeCollected);
        }

        public bool IsGoalStatus()
        {
            return GizmoStatus.PositionGizmo.Equals(Game.GoalPosition)
                   && CoinsToBeCollected.Count == 0;
        }

        public int GetSimpleHeuristic()
        {
            return CoinsToBeCollected.Count
                   + GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition);
        }
        /// <summary>
        /// Twice the summed Manhattan distance to every uncollected coin, plus the distance to the
        /// goal and the cards played so far.
        /// </summary>
        public int GetComplexHeuristic() //heuristic based on Manhatten distance
        {
            return
                2 * CoinsToBeCollected.Sum(x => GizmoStatus.PositionGizmo.ManhattenDistanceTo(x))
                  + GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition)
                  + NumberOfCardsPlayed;
        }
        /// <summary>
        /// Nearby uncollected coins and already collected coins (each worth CoinProximityWorth)
        /// lower the value; goal distance times GoalDistanceMultiplier and cards played times
        /// CardWorth raise it. With the defaults, 2 of 3 coins collected, the last coin 4 tiles
        /// away, the goal 3 away and 2 cards played: -(25 + 200) + 15 + 20 = -190.
        /// </summary>
        public int GetGoodHeuristic() //my heuristic function
        {
            return -(int)(CoinsToBeCollected.Sum(x => CoinWorth(x)) + (Game.Coins.Count - CoinsToBeCollected.Count) * HeuristicParameters.CoinProximityWorth)
                + (int)(GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition) * HeuristicParameters.GoalDistanceMultiplier)
                  + (int)(NumberOfCardsPlayed * HeuristicParameters.CardWorth);
        }
        /// <summary>
        /// Computes exactly the same formula as GetGoodHeuristic.
        /// </summary>
        public int GetMoonMonsterHeuristic() {
            return -(int)(CoinsToBeCollected.Sum(x => CoinWorth(x)) + (Game.Coins.Count - CoinsToBeCollected.Count) * HeuristicParameters.CoinProximityWorth)
                + (int)(GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition) * HeuristicParameters.GoalDistanceMultiplier)
                  + (int)(NumberOfCardsPlayed * HeuristicParameters.CardWorth);
        }
        /// <summary>
        /// Works out to about CoinProximityWorth divided by the distance, since the int distance is
        /// divided by a float: at distance 4, 4 / 100 = 0.04 and 1 / 0.04 = 25, so nearer coins
        /// weigh more.
        /// </summary>
        public int CoinWorth(Position pos) {
                return (int)(1 / (GizmoStatus.PositionGizmo.ManhattenDistanceTo(pos) / HeuristicParameters.CoinProximityWorth));
        }
        /// <summary>
        /// One successor per distinct card key, not per copy; moves rejected by ComputeNextStatus
        /// are skipped. The set compares by reference, as the class does not override Equals, so
        /// states equal under Compare are all kept.
        /// </summary>
        public HashSet<ExtendedGizmoStatus> ComputeNextStatuses()
        {
            HashSet<ExtendedGizmoStatus> states = new HashSet<ExtendedGizmoStatus>();

            foreach (var tuple in CardsLeft)
            {
                ExtendedGizmoStatus nextStatus = ComputeNextStatus(tuple.Key);
                if (nextStatus != null)
                {
                    states.Add(nextStatus);
                }
            }

            return states;
        }

        public ExtendedGizmoStatus ComputeNextStatus(Card card)
        {
            var newGizmo = Game.MoveGizmo(GizmoStatus, card);

            // Rejects the move when the landing tile or any tile passed between the old and new
            // position is forbidden.
            if (Game.ForbiddenPositions.Count != 0) {
                foreach (var forbPos in Game.ForbiddenPositions) {
                    if (forbPos.Equals(newGizmo.PositionGizmo) || GizmoStatus.PositionGizmo.GetPositionsInBetween(newGizmo.PositionGizmo).Contains(forbPos)) {
                        return null;
                    }
                }
            }
            // Removes one copy of the card into a new deck; RemoveCard throws ArgumentException if
            // the card is not held.
            var newCards = CardsDictionaries.RemoveCard(CardsLeft, card);
            var newCoins = new HashSet<Position>(CoinsToBeCollected);
            if (newCoins.Contains(newGizmo.PositionGizmo))
            {
                newCoins.Remove(newGizmo.PositionGizmo);
            }

            // Coins on tiles passed through are collected too, not only the one on the landing
            // tile.
            foreach (var pos in GizmoStatus.PositionGizmo.GetPositionsInBetween(newGizmo.PositionGizmo))
            {
                if (newCoins.Contains(pos))
                {
                    newCoins.Remove(pos);
                }
            }
            // The constructor fills in the full deck and all coins, which the initializer then
            // replaces with the reduced ones.
            return new ExtendedGizmoStatus(newGizmo, Game)
                { LastCardPlayed = card, CoinsToBeCollected = newCoins, CardsLeft = newCards };
        }

        /// <summary>
        /// Renders the last card (a blank line before any is played), then the grid one row per
        /// line, with Position taking column j as X and row i as Y.
        /// </summary>
        public string StatusAsString()
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();

            str.AppendLine(string.IsNullOrEmpty(LastCardPlayed?.ToString()) ? " " : LastCardPlayed.ToString());

            for (int i = 0; i < Game.Rows; i++)
            {
                for (int j = 0; j < Game.Columns; j++)
                {
                    Position currentPosition = new Position(j, i);

                    // Each cell shows one symbol, checked in order: gizmo arrow, obstacle, goal,
                    // uncollected coin, forbidden tile, else empty; a direction outside the four
                    // cases appends nothing for that cell.
                    if (GizmoStatus.PositionGizmo.Equals(currentPosition))
                    {
                        switch (GizmoStatus.DirectionGizmo)
                        {
                            case QuirkyCircuitsAstar.Enums.Direction.East:
                                str.Append("➡️");
                                break;
                            case QuirkyCircuitsAstar.Enums.Direction.North:
                                str.Append("⬆️");
                                break;
                            case QuirkyCircuitsAstar.Enums.Direction.South:
                                str.Append("⬇️");
                                break;
                            case QuirkyCircuitsAstar.Enums.Direction.West:
                                str.Append("⬅️");
                                break;
                        }

                        continue;
                    }

                    if (Game.IsPositionWithObstacle(currentPosition))
                    {
                        str.Append("🚧");
                        continue;
                    }

                    if (Game.GoalPosition.Equals(currentPosition))
                    {
                        str.Append("🏆");
                        continue;
                    }

                    if (CoinsToBeCollected.Contains(currentPosition))
                    {
                        str.Append("💰");
                        continue;
                    }
                    

                    if (Game.ForbiddenPositions.Contains(currentPosition))
                    {
                        str.Append("❌");
                        continue;
                    }
                    

                    str.Append("⬜");
                }

                str.AppendLine();
            }

            return str.ToString();
        }

        public void Print()
        {
            System.Console.WriteLine(StatusAsString());
        }
    }
}
