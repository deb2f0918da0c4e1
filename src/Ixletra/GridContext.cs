/*
 * Exposes the cell size of the assigned Unity Grid, so grid coordinates can be turned into world
 * distances.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class GridContext : MonoBehaviour
    {
        [SerializeField]
        private Grid _grid = null;

        public Vector3 CellSize
        {
            get
            {
                return _grid.cellSize;
            }
        }
    }
}
