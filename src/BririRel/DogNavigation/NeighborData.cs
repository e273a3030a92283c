/*
 * Pairs a grid cell with a Direction; GridData stores a pull field's position and the direction
 * from the pulled cell toward it.
 */
using System;
using UnityEngine;

namespace BririRel.DogNavigation
{
    [Serializable]
    public struct NeighborData
    {
        #region Fields

        public Vector2Int gridPosition;

        public Direction dir;

        #endregion

        #region Constructors

        public NeighborData(Vector2Int gridPosition, Direction dir)
        {
            this.gridPosition = gridPosition;
            this.dir = dir;
        }

        #endregion
    }
}
