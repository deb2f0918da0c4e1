using System.Collections.Generic;
using QuirkyCircuitsAstar.Enums;

namespace QuirkyCircuitsAstar
{
    /// <summary>
    /// The puzzle: grid size, coins, obstacles, the deck and the robot's start. MoveGizmo moves the
    /// robot the way the robot in the game does.
    /// </summary>
    public class GameContext
    {
        public int Rows { get; }
        public int Columns { get; }
        public HashSet<Position> Coins { get; set; }
        public HashSet<Position> Obstacles { get; }
        public HashSet<Position> ForbiddenPositions { get; } = new HashSet<Position>();
        public Dictionary<Card, int> Cards { get; }
        public int NumberOfLives { get; set; }
        public Position GoalPosition { get; }
        public GizmoStatus InitialGizmoStatus { get; }

        public GameContext(int rows, int columns, HashSet<Position> coins, HashSet<Position> obstacles, Dictionary<Card, int> cards, Position start, Direction startDirection, Position goal)
        {
            Rows = rows;
            Columns = columns;
            Coins = coins;
            Obstacles = obstacles;
            Cards = cards;
            GoalPosition = goal;
            InitialGizmoStatus = new GizmoStatus(start, startDirection);
        }

        public bool IsPositionWithObstacle(Position position)
        {
            return Obstacles.Contains(position);
        }

        /// <summary>
        /// Turns in place (Right is clockwise), or walks the card's steps one cell at a time,
        /// backward for negative steps, stopping on the last free cell before the edge or an
        /// obstacle. Returns a new status.
        /// </summary>
        public GizmoStatus MoveGizmo(GizmoStatus status, Card card)
        {
            switch (card.Rotation)
            {
                case Rotation.Right:
                    return new GizmoStatus(status.PositionGizmo, (Direction)(((int)status.DirectionGizmo + 1) % 4));
                case Rotation.Left:
                    return new GizmoStatus(status.PositionGizmo, (Direction)(((int)status.DirectionGizmo + 3) % 4));
                case Rotation.Uturn:
                    return new GizmoStatus(status.PositionGizmo, (Direction)(((int)status.DirectionGizmo + 2) % 4));
            }

            int stepX = 0, stepY = 0;
            switch (status.DirectionGizmo)
            {
                case Direction.North: stepY = -1; break;
                case Direction.East: stepX = 1; break;
                case Direction.South: stepY = 1; break;
                case Direction.West: stepX = -1; break;
            }
            if (card.ForwardPosition < 0)
            {
                stepX = -stepX;
                stepY = -stepY;
            }

            Position position = status.PositionGizmo;
            for (int i = 0; i < System.Math.Abs(card.ForwardPosition); i++)
            {
                var next = new Position(position.X + stepX, position.Y + stepY);
                if (next.X < 0 || next.Y < 0 || next.X >= Columns || next.Y >= Rows || IsPositionWithObstacle(next))
                {
                    break;
                }
                position = next;
            }
            return new GizmoStatus(position, status.DirectionGizmo);
        }
    }
}
