/*
 * Draws a path of grid positions as a LineRenderer line that follows the ground. Each point is
 * dropped onto the first surface in _mask below it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class LineRendererGroundDrawer : MonoBehaviour
    {
        private LineRenderer _lineRenderer;

        [SerializeField]
        private float _height = 0.5f;

        [SerializeField]
        private LayerMask _mask = 0;

        private GridContext _grid = null;

        public void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            // Needs GameManager.Instance and its Grid to exist when this Awake runs.
            _grid = GameManager.Instance.Grid;
        }

        public void DrawLine(List<QuirkyCircuitsAstar.Position> positions)
        {
            _lineRenderer.positionCount = positions.Count;
            for (int i = 0; i < positions.Count; i++)
            {
                // Grid X maps to world x and grid Y to negative world z. Example: with a cell size
                // of 2, position (3, 4) becomes x = 6, z = -8.
                Vector3 worldPosition = new Vector3(positions[i].X * _grid.CellSize.x, 10, -positions[i].Y * _grid.CellSize.z);
                // The ray starts 60 units up (10 plus 50) and reaches 1000 units down, so the
                // ground must be below that height for a hit.
                if (Physics.Raycast(new Ray(worldPosition + Vector3.up * 50, Vector3.down), out RaycastHit hitInfo, 1000, _mask))
                {
                    worldPosition.y = hitInfo.point.y + _height;
                }
                else
                {
                    // With no ground hit, the point sits at _height above world zero.
                    worldPosition.y = _height;
                }
                _lineRenderer.SetPosition(i, worldPosition);
            }
        }

        public void ClearLine()
        {
            _lineRenderer.positionCount = 0;
        }
    }
}
