/*
 * Represents one state of a card-driven grid search: the gizmo's position and facing, the multiset
 * of cards still in hand, the coins not yet picked up, a played-card counter and the lives left.
 * ComputeNextStatuses expands a state by trying each distinct card through ComputeNextStatus. That
 * method moves the gizmo via GameContext, rejects moves that land on or cross a forbidden position
 * and strips any coins on or along the path. A spare life adds a successor that refills the hand.
 * IsGoalStatus tests for the goal tile with no coins left, and the heuristics score states from
 * the static HeuristicParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuirkyCircuitsAstar
{
    public class ExtendedGizmoStatus
    {
        public GizmoStatus GizmoStatus { get; }

        public Dictionary<Card, int> CardsLeft { get; set; }
        public HashSet<Position> CoinsToBeCollected { get; set; }

        private GameContext Game { get; }
        public Card LastCardPlayed { get; private set; }
        /// <summary>
        /// Stored counter: each successor, including a new-life step, gets the parent's value plus
        /// one.
        /// </summary>
        public int NumberOfCardsPlayed { get; set; } //to count the number of cards used
        /// <summary>
        /// Starts at the game's NumberOfLives and drops by one per new-life successor.
        /// </summary>
        public int NumberOfLivesLeft { get; set; }

        /// <summary>
        /// Starts with the full deck, every coin, all lives and zero cards played; successors
        /// overwrite these through object initializers.
        /// </summary>
        public ExtendedGizmoStatus(GizmoStatus gizmoStatus, GameContext game)
        {
            this.GizmoStatus = gizmoStatus;
            CardsLeft = new Dictionary<Card, int>(game.Cards);
            CoinsToBeCollected = new HashSet<Position>(game.Coins);
            Game = game;
            NumberOfLivesLeft = game.NumberOfLives;
            NumberOfCardsPlayed = 0;
        }

        /// <summary>
        /// Equal when gizmo status, remaining card counts and remaining coins match; last card,
        /// played count and lives left are ignored.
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
        /// Twice the summed Manhattan distance to every uncollected coin plus the distance to the
        /// goal, e.g. coins 2 and 3 tiles away and the goal 4 away give 2*5 + 4 = 14.
        /// </summary>
        public int GetComplexHeuristic() //heuristic based on Manhatten distance
        {
            return
                2 * CoinsToBeCollected.Sum(x => GizmoStatus.PositionGizmo.ManhattenDistanceTo(x))
                  + GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition);
        }

        public int GetMoonMonsterHeuristic() {
            // Same base as V3, plus the preferred-coin and distance-from-start terms below.
            int heuristic = -(int)(CoinsToBeCollected.Sum(x => CoinWorth(x)) + (Game.Coins.Count - CoinsToBeCollected.Count) * HeuristicParameters.CoinProximityWorth * HeuristicParameters.CollectedCoinMultiplier)
                    + (int)(GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition) * HeuristicParameters.GoalDistanceMultiplier)
                      + (int)(NumberOfCardsPlayed * HeuristicParameters.CardWorth);
            // Only with a positive PreferedCoinMultiplier: the state counts as having the
            // preferred coin when no uncollected coin sits at (PreferedCoinX, PreferedCoinY),
            // which also holds if no coin was ever there.
            if (HeuristicParameters.PreferedCoinMultiplier > 0) {
                bool preferredCoinCollected = true;
                foreach (Position pos in CoinsToBeCollected) {
                    if (pos.X == HeuristicParameters.PreferedCoinX && pos.Y == HeuristicParameters.PreferedCoinY) {
                        preferredCoinCollected = false;
                    }
                }

                if (preferredCoinCollected) {
                    // Lowers the score by CoinProximityWorth times (multiplier - 1), with defaults
                    // 100*5 - 100 = 400; while the coin is still out the score is raised by 100
                    // instead.
                    heuristic -= (int)(HeuristicParameters.CoinProximityWorth * HeuristicParameters.PreferedCoinMultiplier - HeuristicParameters.CoinProximityWorth);
                }else {
                    heuristic += (int) HeuristicParameters.CoinProximityWorth;
                }

            }
            // With a positive DistanceFromStartPoint, states within that Manhattan distance of the
            // initial gizmo position get DistanceFromStartPointModifier added; with defaults,
            // distance 0 or 1 adds 10 and distance 2 adds nothing.
            if(HeuristicParameters.DistanceFromStartPoint > 0) {
                int distance = Game.InitialGizmoStatus.PositionGizmo.ManhattenDistanceTo(GizmoStatus.PositionGizmo);
                // With PreferSameTile, a state back on the start tile returns early and skips the
                // modifier.
                if (HeuristicParameters.PreferSameTile && distance == 0) {
                    return heuristic;
                }
                if (!(distance > HeuristicParameters.DistanceFromStartPoint)) {
                    heuristic += HeuristicParameters.DistanceFromStartPointModifier;
                }
            }

            return heuristic;
        }

        public int GetMoonMonsterHeuristicV2()
        {
            int heuristic;
            // While coins remain, the goal-distance term is left out; once all are collected, the
            // collected-coin reward is doubled and the goal distance counts.
            if (CoinsToBeCollected.Count != 0) {
                heuristic = -(int)(CoinsToBeCollected.Sum(x => CoinWorth(x)) + (Game.Coins.Count - CoinsToBeCollected.Count) * HeuristicParameters.CoinProximityWorth * HeuristicParameters.CollectedCoinMultiplier)
                      + (int)(NumberOfCardsPlayed * HeuristicParameters.CardWorth);
            }
            else {
                // No coins remain here, so the first term covers every coin: with 3 coins and
                // defaults, -(3*100*2*1) = -600.
                heuristic = -(int)((Game.Coins.Count - CoinsToBeCollected.Count) * HeuristicParameters.CoinProximityWorth * 2 * HeuristicParameters.CollectedCoinMultiplier) 
                      + (int)(GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition) * HeuristicParameters.GoalDistanceMultiplier)
                      + (int)(NumberOfCardsPlayed * HeuristicParameters.CardWorth);
            }
            // Same preferred-coin adjustment as GetMoonMonsterHeuristic.
            if (HeuristicParameters.PreferedCoinMultiplier > 0) {
                bool preferredCoinCollected = true;
                foreach (Position pos in CoinsToBeCollected) {
                    if (pos.X == HeuristicParameters.PreferedCoinX && pos.Y == HeuristicParameters.PreferedCoinY) {
                        preferredCoinCollected = false;
                    }
                }

                if (preferredCoinCollected) {
                    heuristic -= (int)(HeuristicParameters.CoinProximityWorth * HeuristicParameters.PreferedCoinMultiplier - HeuristicParameters.CoinProximityWorth);
                }
                else {
                    heuristic += (int)HeuristicParameters.CoinProximityWorth;
                }
            } 
            else if (HeuristicParameters.PreferedCoinX < 0) {
                // Reached only when PreferedCoinMultiplier is not positive; a negative
                // PreferedCoinX lowers the score by how far the gizmo has moved to smaller X than
                // its start, e.g. start X 5 and now X 2 lowers it by 3.
                if (Game.InitialGizmoStatus.PositionGizmo.X > GizmoStatus.PositionGizmo.X) {
                    heuristic -= Math.Abs((Game.InitialGizmoStatus.PositionGizmo.X - GizmoStatus.PositionGizmo.X));
                }
            }
            else if(HeuristicParameters.PreferedCoinX > 0 && Game.InitialGizmoStatus.PositionGizmo.X < GizmoStatus.PositionGizmo.X) {
                    // A positive PreferedCoinX instead rewards moving to larger X; a PreferedCoinX
                    // of 0 applies neither.
                    heuristic -= Math.Abs((Game.InitialGizmoStatus.PositionGizmo.X - GizmoStatus.PositionGizmo.X));
            }

            // Same start-distance modifier as in GetMoonMonsterHeuristic.
            if (HeuristicParameters.DistanceFromStartPoint > 0) {
                int distance = Game.InitialGizmoStatus.PositionGizmo.ManhattenDistanceTo(GizmoStatus.PositionGizmo);
                if (HeuristicParameters.PreferSameTile && distance == 0) {
                    return heuristic;
                }
                if(distance <= HeuristicParameters.DistanceFromStartPoint) {
                    heuristic += HeuristicParameters.DistanceFromStartPointModifier;
                }
            }

            return heuristic;
        }

        /// <summary>
        /// The common base: coin worths and collected coins (scaled by CollectedCoinMultiplier)
        /// lower the value, while goal distance and cards played raise it. With defaults, one coin
        /// left 2 tiles away, 1 collected, the goal 4 away and 3 cards played: -(50 + 100) + 20 +
        /// 30 = -100.
        /// </summary>
        public int GetMoonMonsterHeuristicV3()
        {
            return -(int)(CoinsToBeCollected.Sum(x => CoinWorth(x)) + (Game.Coins.Count - CoinsToBeCollected.Count) * HeuristicParameters.CoinProximityWorth * HeuristicParameters.CollectedCoinMultiplier)
                + (int)(GizmoStatus.PositionGizmo.ManhattenDistanceTo(Game.GoalPosition) * HeuristicParameters.GoalDistanceMultiplier)
                      + (int)(NumberOfCardsPlayed * HeuristicParameters.CardWorth);
        }

        /// <summary>
        /// About CoinProximityWorth over the distance, with the preferred coin's worth multiplied
        /// by PreferedCoinMultiplier when that is positive: at distance 5, 100/5 = 20 for an
        /// ordinary coin and 500/5 = 100 for the preferred one.
        /// </summary>
        public int CoinWorth(Position pos) {
            if (HeuristicParameters.PreferedCoinMultiplier > 0) {
                if (pos.X == HeuristicParameters.PreferedCoinX && pos.Y == HeuristicParameters.PreferedCoinY) {
                    return (int)(1 / (GizmoStatus.PositionGizmo.ManhattenDistanceTo(pos) / (HeuristicParameters.CoinProximityWorth * HeuristicParameters.PreferedCoinMultiplier)));
                }
                else {
                    return (int)(1 / (GizmoStatus.PositionGizmo.ManhattenDistanceTo(pos) / HeuristicParameters.CoinProximityWorth));
                }
            }
            else {
                return (int)(1 / (GizmoStatus.PositionGizmo.ManhattenDistanceTo(pos) / HeuristicParameters.CoinProximityWorth));
            }
        }

        /// <summary>
        /// Tries each distinct card key once, then adds a new-life successor when a life remains.
        /// The set compares by reference, as the class does not override Equals, so states equal
        /// under Compare are all kept.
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

            if (NumberOfLivesLeft > 0) {
                states.Add(ComputeNextStatusNewLife());
            }

            return states;
        }

        public ExtendedGizmoStatus ComputeNextStatus(Card card)
        {
            // A zero-step, no-rotation card counts as a new life rather than a move, and only while
            // a life is left.
            if (card.IsNewLife()) {
                return NumberOfLivesLeft > 0 ? ComputeNextStatusNewLife() : null;
            }
            var newGizmo = Game.MoveGizmo(GizmoStatus, card);

            // Drops the move if it lands on or passes over any forbidden position.
            if (Game.ForbiddenPositions.Count != 0) {
                foreach (var forbPos in Game.ForbiddenPositions) {
                    if (forbPos.Equals(newGizmo.PositionGizmo) || GizmoStatus.PositionGizmo.GetPositionsInBetween(newGizmo.PositionGizmo).Contains(forbPos)) {
                        return null;
                    }
                }
            }
            // New deck with one copy removed; RemoveCard throws ArgumentException for a card not
            // held.
            var newCards = CardsDictionaries.RemoveCard(CardsLeft, card);
            var newCoins = new HashSet<Position>(CoinsToBeCollected);
            if (newCoins.Contains(newGizmo.PositionGizmo))
            {
                newCoins.Remove(newGizmo.PositionGizmo);
            }

            // Coins on every tile passed are collected as well as the one landed on.
            foreach (var pos in GizmoStatus.PositionGizmo.GetPositionsInBetween(newGizmo.PositionGizmo))
            {
                if (newCoins.Contains(pos))
                {
                    newCoins.Remove(pos);
                }
            }

            // The counter grows by one and lives carry over unchanged; the constructor's full deck
            // and coin set are replaced by the reduced ones.
            return new ExtendedGizmoStatus(newGizmo, Game)
                { LastCardPlayed = card, CoinsToBeCollected = newCoins, CardsLeft = newCards, NumberOfCardsPlayed = NumberOfCardsPlayed+1 , NumberOfLivesLeft = NumberOfLivesLeft};
        }
        /// <summary>
        /// Keeps position, facing and remaining coins, restores the full deck and costs one life
        /// and one played card, recording Card(NoRotation, 0) as the last card. The coin set and
        /// Game.Cards are assigned by reference; the shown code only builds new collections from
        /// them and never edits them.
        /// </summary>
        private ExtendedGizmoStatus ComputeNextStatusNewLife() {

            return new ExtendedGizmoStatus(GizmoStatus, Game) { 
                LastCardPlayed = new Card(Enums.Rotation.NoRotation, 0), 
                CoinsToBeCollected = CoinsToBeCollected, 
                CardsLeft = Game.Cards, 
                NumberOfCardsPlayed = NumberOfCardsPlayed+1, 
                NumberOfLivesLeft = NumberOfLivesLeft-1 };

        }

        /// <summary>
        /// Prints the last card (a blank line before any is played), then the grid with Position(j,
        /// i) taking the column as X and the row as Y.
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

                    // One symbol per cell, checked in order: gizmo arrow, obstacle, goal,
                    // uncollected coin, forbidden tile, else empty; a direction outside the four
                    // cases appends nothing.
                    if (GizmoStatus.PositionGizmo.Equals(currentPosition))
                    {
                        switch (GizmoStatus.DirectionGizmo)
                        {
                            case Enums.Direction.East:
                                str.Append("➡️");
                                break;
                            case Enums.Direction.North:
                                str.Append("⬆️");
                                break;
                            case Enums.Direction.South:
                                str.Append("⬇️");
                                break;
                            case Enums.Direction.West:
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
