/*
 * Holds one level's grid as an asset: its size, a row-major list of field types, the start and
 * goal cells, and, for each pulled cell, the neighbouring pull field it leads to. Cells are (x =
 * column, y = row), and every lookup turns them into the index y * numberOfColumns + x.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel.DogNavigation
{
    [CreateAssetMenu(fileName = "Data", menuName = "Data/Grid", order = 1)]
    public class GridData : ScriptableObject
    {
        #region Fields

        public int numberOfRows;

        public int numberOfColumns;

        /// <summary>
        /// Expected to hold one entry per cell, numberOfRows * numberOfColumns long, in row order.
        /// </summary>
        public List<GridFieldType> obstacleData;

        public Vec2IntNeighborDictionary pulledDirections;

        public Vector2Int startPosition;

        public Vector2Int goalPosition;

        #endregion

        #region Methods

        public GridFieldType GetFieldTypeByVector(Vector2Int gridPosition)
        {
            return this.obstacleData[this.GetIndexOfVectorInt(gridPosition)];
        }

        /// <summary>
        /// With 4 columns, cell (1, 2) maps to 2 * 4 + 1 = 9. Out-of-range cells are not rejected,
        /// and (4, 0) lands on (0, 1), so callers check IsInBounds first.
        /// </summary>
        public int GetIndexOfVectorInt(Vector2Int gridPosition)
        {
            return gridPosition.y * this.numberOfColumns + gridPosition.x;
        }

        public bool IsInBounds(Vector2Int gridPosition)
        {
            return gridPosition.x >= 0 &&
                   gridPosition.x < this.numberOfColumns &&
                   gridPosition.y >= 0 &&
                   gridPosition.y < this.numberOfRows;
        }

        public bool IsObstacle(Vector2Int gridPosition)
        {
            return this.obstacleData[this.GetIndexOfVectorInt(gridPosition)] == GridFieldType.Obstacle;
        }

        public bool IsReturnField(Vector2Int gridPosition)
        {
            return this.obstacleData[this.GetIndexOfVectorInt(gridPosition)] == GridFieldType.Return;
        }

        public bool IsPullField(Vector2Int gridPosition)
        {
            return this.obstacleData[this.GetIndexOfVectorInt(gridPosition)] == GridFieldType.Pull;
        }

        public bool IsPulledField(Vector2Int gridPosition)
        {
            return this.obstacleData[this.GetIndexOfVectorInt(gridPosition)] == GridFieldType.Pulled;
        }

        public bool CanBePulled(Vector2Int gridPosition)
        {
            // Unlike the other lookups, this one checks bounds itself and can be called on any
            // neighbour.
            if (!this.IsInBounds(gridPosition))
            {
                return false;
            }

            GridFieldType field = this.obstacleData[this.GetIndexOfVectorInt(gridPosition)];
            return field == GridFieldType.Empty ||
                   field == GridFieldType.Pulled;
        }

        /// Stores the direction to a neighboring pull field and returns whether one exists
        public bool IsPulled(Vector2Int gridPosition)
        {
            // Neighbours are already limited to in-bounds cells. The first one that is a pull
            // field wins, and its position and the direction from this cell toward it overwrite
            // any earlier entry.
            foreach (var neighbor in this.GetNeighbors(gridPosition))
            {
                if (this.IsPullField(neighbor.Key))
                {
                    this.pulledDirections[gridPosition] = new NeighborData(neighbor.Key, neighbor.Value);
                    return true;
                }
            }

            return false;
        }

        private Dictionary<Vector2Int, Direction> GetNeighbors(Vector2Int gridPosition)
        {
            // Maps each of the four orthogonal neighbours to the direction that reaches it, then
            // drops those outside the grid; a corner cell keeps two and an edge cell three.
            return new Dictionary<Vector2Int, Direction>
                {
                    [gridPosition + Direction.Down.AsVector2Int()] = Direction.Down,
                    [gridPosition + Direction.Left.AsVector2Int()] = Direction.Left,
                    [gridPosition + Direction.Right.AsVector2Int()] = Direction.Right,
                    [gridPosition + Direction.Up.AsVector2Int()] = Direction.Up,
                }.Where(k => this.IsInBounds(k.Key))
                .ToDictionary(source => source.Key, source => source.Value);
        }

        #endregion
    }
}
