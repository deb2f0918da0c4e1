/*
 * Holds the robot's cell and facing, compared by value: equal when the cells share X and Y and the
 * facings match, with a matching hash, so statuses work as keys.
 */
using System;
using QuirkyCircuitsAstar.Enums;

namespace QuirkyCircuitsAstar
{
    /// <summary>
    /// Where the robot (the gizmo) stands and which way it faces.
    /// </summary>
    public class GizmoStatus
    {
        /// <summary>
        /// Settable yet hashed: changing a status already used as a key loses it.
        /// </summary>
        public Position PositionGizmo { get; set; }
        public Direction DirectionGizmo { get; set; }

        public GizmoStatus(Position position, Direction direction)
        {
            PositionGizmo = position;
            DirectionGizmo = direction;
        }

        public override bool Equals(object obj)
        {
            return obj is GizmoStatus other && Equals(PositionGizmo, other.PositionGizmo) && DirectionGizmo == other.DirectionGizmo;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(PositionGizmo, DirectionGizmo);
        }
    }
}
