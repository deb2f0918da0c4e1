/*
 * Tests the grid path solver library on its own, with no engine. A 5 by 5 puzzle with two coins,
 * one obstacle and a limited deck is solved by AStar and by AStarLessMemory with each of five
 * heuristics. Each solution is replayed through ExtendedGizmoStatus to check that it is valid.
 * Further tests pin single-move rules, coins taken in passing, forbidden cells, the extra-life
 * card, card validation, and the text drawing of the board. In this grid, y = 0 is the top row and
 * moving North lowers y.
 */
using System;
using System.Collections.Generic;
using QuirkyCircuitsAstar;
using QuirkyCircuitsAstar.Enums;
using QuirkyCircuitsAstar.PathFinders;
using QuirkyCircuitsAstar.PathFindersLessMemory;
using Xunit;

namespace Tests.Solver
{
    public class SolverTests
    {
        // 5 by 5, robot at the bottom left facing North, coins at (0,2) and (2,0), an obstacle at
        // (1,1), goal at the top right. F2 F2 R F3 F1 solves it.
        static GameContext Puzzle() => new GameContext(5, 5,
            new HashSet<Position> { new Position(0, 2), new Position(2, 0) },
            new HashSet<Position> { new Position(1, 1) },
            new Dictionary<Card, int>
            {
                [new Card(Rotation.NoRotation, 1)] = 2,
                [new Card(Rotation.NoRotation, 2)] = 2,
                [new Card(Rotation.NoRotation, 3)] = 1,
                [new Card(Rotation.NoRotation, -1)] = 1,
                [new Card(Rotation.Right, 0)] = 2,
                [new Card(Rotation.Left, 0)] = 1,
            },
            new Position(0, 4), Direction.North, new Position(4, 0));

        /// <summary>
        /// The theory data indexes these five heuristics from 0 to 4.
        /// </summary>
        static readonly Func<ExtendedGizmoStatus, int>[] Heuristics =
        {
            s => s.GetSimpleHeuristic(), s => s.GetComplexHeuristic(), s => s.GetMoonMonsterHeuristic(),
            s => s.GetMoonMonsterHeuristicV2(), s => s.GetMoonMonsterHeuristicV3(),
        };

        /// <summary>
        /// When a card count is given, the solver searches up to that many cards; otherwise it
        /// searches within a 10-second limit. Both solver types are read back the same way, as
        /// cards plus the positions visited.
        /// </summary>
        static (List<Card> cards, List<Position> positions) Solve(GameContext game, bool lessMemory, Func<ExtendedGizmoStatus, int> heuristic, int? cards = null)
        {
            if (lessMemory)
            {
                var solver = new AStarLessMemory(game);
                if (cards.HasValue) solver.ComputePath(cards.Value, heuristic); else solver.ComputePath(TimeSpan.FromSeconds(10), heuristic);
                return (solver.GetPathOfCards(), solver.GetPathOfPositions());
            }
            var aStar = new AStar(game);
            if (cards.HasValue) aStar.ComputePath(cards.Value, heuristic); else aStar.ComputePath(TimeSpan.FromSeconds(10), heuristic);
            return (aStar.GetPathOfCards(), aStar.GetPathOfPositions());
        }

        [Theory]
        [InlineData(false, 0)] [InlineData(false, 1)] [InlineData(false, 2)] [InlineData(false, 3)] [InlineData(false, 4)]
        [InlineData(true, 0)] [InlineData(true, 1)] [InlineData(true, 2)] [InlineData(true, 3)] [InlineData(true, 4)]
        public void SolvesThePuzzleWithEveryHeuristic(bool lessMemory, int heuristic)
        {
            GameContext game = Puzzle();
            var (cards, positions) = Solve(game, lessMemory, Heuristics[heuristic]);

            // Replaying the cards from the initial status must reach the goal with no coins left
            // and must produce exactly the positions the solver reported, starting at (0,4).
            var status = new ExtendedGizmoStatus(game.InitialGizmoStatus, game);
            var replayed = new List<Position> { status.GizmoStatus.PositionGizmo };
            foreach (Card card in cards)
            {
                status = status.ComputeNextStatus(card);
                replayed.Add(status.GizmoStatus.PositionGizmo);
            }
            Assert.True(status.IsGoalStatus());
            Assert.Empty(status.CoinsToBeCollected);
            Assert.Equal(replayed, positions);
            Assert.Equal(new Position(0, 4), positions[0]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CardCountFormStopsAtThatManyCardsOrAtTheGoal(bool lessMemory)
        {
            GameContext game = Puzzle();
            // The puzzle needs five cards, so a limit of two stops at two cards and three
            // positions: the start plus one position per card.
            var (cards, positions) = Solve(game, lessMemory, s => s.GetMoonMonsterHeuristic(), 2);
            Assert.Equal(2, cards.Count);
            Assert.Equal(3, positions.Count);

            // Starting one cell west of the goal, facing East with no coins, the search ends at
            // the goal after a single F1, well under the limit of five.
            game.InitialGizmoStatus.PositionGizmo = new Position(3, 0);
            game.InitialGizmoStatus.DirectionGizmo = Direction.East;
            game.Coins = new HashSet<Position>();
            (cards, positions) = Solve(game, lessMemory, s => s.GetMoonMonsterHeuristic(), 5);
            Assert.Equal(new[] { new Card(Rotation.NoRotation, 1) }, cards);
            Assert.Equal(new[] { new Position(3, 0), new Position(4, 0) }, positions);
        }

        [Fact]
        public void MovesStopAtTheEdgeAndAtObstaclesAndTurnsStayInPlace()
        {
            GameContext game = Puzzle();
            var atStart = new GizmoStatus(new Position(0, 4), Direction.North);
            // Turn cards change only the facing: right gives East, left gives West, and a U-turn
            // gives South, all at (0,4).
            Assert.Equal(new GizmoStatus(new Position(0, 4), Direction.East), game.MoveGizmo(atStart, new Card(Rotation.Right, 0)));
            Assert.Equal(new GizmoStatus(new Position(0, 4), Direction.West), game.MoveGizmo(atStart, new Card(Rotation.Left, 0)));
            Assert.Equal(new GizmoStatus(new Position(0, 4), Direction.South), game.MoveGizmo(atStart, new Card(Rotation.Uturn, 0)));
            // Backward off the bottom edge: stays.
            Assert.Equal(atStart, game.MoveGizmo(atStart, new Card(Rotation.NoRotation, -2)));
            // East along row 1 from (0,1): the obstacle at (1,1) stops it at once.
            var beforeObstacle = new GizmoStatus(new Position(0, 1), Direction.East);
            Assert.Equal(beforeObstacle, game.MoveGizmo(beforeObstacle, new Card(Rotation.NoRotation, 3)));
            // North 3 from (3,1): one cell, then the edge.
            Assert.Equal(new GizmoStatus(new Position(3, 0), Direction.North), game.MoveGizmo(new GizmoStatus(new Position(3, 1), Direction.North), new Card(Rotation.NoRotation, 3)));
            // After all the calls above, atStart still equals (0,4) facing North, so MoveGizmo
            // left its argument as it was.
            Assert.Equal(new GizmoStatus(new Position(0, 4), Direction.North), atStart);
        }

        [Fact]
        public void CoinsPassedOverAreTakenAndForbiddenCellsBlock()
        {
            GameContext game = Puzzle();
            // F3 East from (0,0) passes (1,0) and (2,0) and stops at (3,0). The coin at (2,0) is
            // taken even though the robot does not stop there, while start keeps its own coin set.
            // The only F3 card is used up, so its key is removed rather than left at zero.
            var start = new ExtendedGizmoStatus(new GizmoStatus(new Position(0, 0), Direction.East), game);
            ExtendedGizmoStatus moved = start.ComputeNextStatus(new Card(Rotation.NoRotation, 3));
            Assert.Equal(new Position(3, 0), moved.GizmoStatus.PositionGizmo);
            Assert.DoesNotContain(new Position(2, 0), moved.CoinsToBeCollected);
            Assert.Contains(new Position(2, 0), start.CoinsToBeCollected);
            Assert.False(moved.CardsLeft.ContainsKey(new Card(Rotation.NoRotation, 3)));

            // A forbidden cell on the path makes the whole move invalid, so ComputeNextStatus
            // returns null; the obstacle test above only stopped the robot. A turn in place still
            // yields a status.
            game.ForbiddenPositions.Add(new Position(1, 0));
            Assert.Null(start.ComputeNextStatus(new Card(Rotation.NoRotation, 3)));
            Assert.Null(start.ComputeNextStatus(new Card(Rotation.NoRotation, 1)));
            Assert.NotNull(start.ComputeNextStatus(new Card(Rotation.Right, 0)));
        }

        [Fact]
        public void ANewLifeCardRefillsTheDeckOnlyWhileLivesRemain()
        {
            GameContext game = Puzzle();
            game.NumberOfLives = 1;
            var start = new ExtendedGizmoStatus(game.InitialGizmoStatus, game);
            // With one life, a zero-move card with no rotation counts as one played card and
            // leaves no lives, so a second use of that card is refused with null.
            ExtendedGizmoStatus refilled = start.ComputeNextStatus(new Card(Rotation.NoRotation, 0));
            Assert.Equal((0, 1), (refilled.NumberOfLivesLeft, refilled.NumberOfCardsPlayed));
            Assert.Null(refilled.ComputeNextStatus(new Card(Rotation.NoRotation, 0)));
        }

        [Fact]
        public void InvalidCardsAndMissingCardsAreRefused()
        {
            // The accepted range for moves without a rotation excludes 4 and -3 (-2 is used
            // above), and a turn card must not move.
            Assert.Throws<ArgumentException>(() => new Card(Rotation.NoRotation, 4));
            Assert.Throws<ArgumentException>(() => new Card(Rotation.NoRotation, -3));
            Assert.Throws<ArgumentException>(() => new Card(Rotation.Right, 1));
            var deck = new Dictionary<Card, int> { [new Card(Rotation.Left, 0)] = 1 };
            // Removing a card the deck lacks throws. Removing the last copy returns an empty
            // dictionary and leaves the passed deck with its one entry.
            Assert.Throws<ArgumentException>(() => CardsDictionaries.RemoveCard(deck, new Card(Rotation.Right, 0)));
            Assert.Empty(CardsDictionaries.RemoveCard(deck, new Card(Rotation.Left, 0)));
            Assert.Single(deck);
        }

        [Fact]
        public void StatusAsStringDrawsTheBoard()
        {
            GameContext game = Puzzle();
            string[] lines = new ExtendedGizmoStatus(game.InitialGizmoStatus, game).StatusAsString().Split(Environment.NewLine);
            Assert.Equal(" ", lines[0]);
            Assert.Equal("⬜⬜💰⬜🏆", lines[1]);
            Assert.Equal("⬜🚧⬜⬜⬜", lines[2]);
            Assert.Equal("💰⬜⬜⬜⬜", lines[3]);
            Assert.Equal("⬆️⬜⬜⬜⬜", lines[5]);
        }
    }
}
