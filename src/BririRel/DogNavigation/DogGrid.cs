/*
 * Lays a GridData layout over the rectangle between the upperLeft and downRight transforms. Each
 * (column, row) cell gets a world position, and a prefab is spawned on each obstacle, return and
 * pull cell. Start first checks the required data and prefabs; if any is missing it logs and
 * stops, leaving coordinates empty and fieldSize at zero. DogControlGame uses GetPosition for
 * world targets, IsWalkable for moves, and fieldSize.
 */
using System.Collections.Generic;
using BririRel.Serialization.Converter;
using UnityEngine;
using Utility = BririRel.Serialization.Converter.Utility;

namespace BririRel.DogNavigation
{
    public class DogGrid : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// A fixed seed picks the same obstacle prefabs for the same cells on every run.
        /// </summary>
        private const int seed = 42;

        [System.NonSerialized]
        public float fieldSize;

        [SerializeField] private Transform upperLeft;

        [SerializeField] private Transform downRight;

        [SerializeField] private GridData grid;

        [SerializeField] private GameObject returnObject;

        [SerializeField] private GameObject pullObject;

        [SerializeField] private GameObject[] obstacles;

        [SerializeField] private Color firstGizmoColor = Color.grey;

        [SerializeField] private Color secondGizmoColor = Color.magenta;

        [SerializeField] private Color obstacleColor = Color.black;

        [SerializeField] private Color returnColor = Color.red;

        [SerializeField] private Color pullColor = Utility.MakeColor(102, 0, 255);

        [SerializeField] private Color pulledColor = Utility.MakeColor(170, 170, 255);

        [SerializeField] private Color startColor = Color.blue;

        [SerializeField] private Color goalColor = Color.green;

        /// <summary>
        /// Keyed by (column, row) and filled only by SpawnObstacles.
        /// </summary>
        private Dictionary<Vector2Int, Vector3> coordinates = new Dictionary<Vector2Int, Vector3>();

        #endregion

        #region Properties

        public GridData Grid
        {
            get { return this.grid; }
            private set { this.grid = value; }
        }

        #endregion

        #region Methods

        private void Start()
        {
            if (this.Grid.obstacleData == null)
            {
                Debug.LogError("Obstacle data was null. DogGrid will not work.");
                return;
            }

            if (this.obstacles == null || this.obstacles.Length == 0)
            {
                Debug.LogError("No obstacle to spawn. DogGrid will not work.");
                return;
            }

            if (this.returnObject == null)
            {
                Debug.LogError("No returnObject to spawn. DogGrid will not work.");
                return;
            }

            if (this.pullObject == null)
            {
                Debug.LogError("No pullObject to spawn. DogGrid will not work.");
                return;
            }

            this.SpawnObstacles();
        }

        public Vector3 GetPosition(Vector2Int gridPosition)
        {
            if (this.coordinates.ContainsKey(gridPosition))
            {
                return this.coordinates[gridPosition];
            }

            // An unknown cell logs an error and falls back to the start cell's position, which
            // must itself be mapped.
            Debug.LogError($"GridPosition {gridPosition} has no mapping to 3-dimensional coordinates.");
            return this.coordinates[this.Grid.startPosition];
        }

        public bool IsWalkable(Vector2Int gridPosition)
        {
            // Bounds are checked first, so IsObstacle is only reached for cells inside the grid.
            return this.Grid.IsInBounds(gridPosition) &&
                   !this.Grid.IsObstacle(gridPosition);
        }

        private void SpawnObstacles()
        {
            // The current Random state is saved here and restored at the end, so the seeding does
            // not change random values used elsewhere.
            Random.State state = Random.state;
            Random.InitState(seed);

            this.fieldSize = this.CalculateBoxSize();
            this.coordinates = this.GetPositionsDictionary(this.fieldSize);
            for (var x = 0; x < this.Grid.numberOfColumns; x++)
            {
                for (var y = 0; y < this.Grid.numberOfRows; y++)
                {
                    // Uses the same row-major index that GridData.GetIndexOfVectorInt computes.
                    var field = this.Grid.obstacleData[y * this.Grid.numberOfColumns + x];
                    var position = this.coordinates[new Vector2Int(x, y)];
                    // Objects sit below the cell centre by half a cell minus 0.1; with fieldSize
                    // 2, a centre at z 9 gives z 8.1, near the cell's lower edge.
                    position.z -= this.fieldSize / 2 - .1f;

                    if (field == GridFieldType.Obstacle)
                    {
                        Instantiate(this.obstacles.PickRandom(),
                            position,
                            Quaternion.identity, this.transform);
                    }
                    else if (field == GridFieldType.Return)
                    {
                        Instantiate(this.returnObject,
                            position,
                            Quaternion.identity, this.transform);
                    }
                    else if (field == GridFieldType.Pull)
                    {
                        Instantiate(this.pullObject,
                            position,
                            Quaternion.identity, this.transform);
                    }
                }
            }

            Random.state = state;
        }

        private Dictionary<Vector2Int, Vector3> GetPositionsDictionary(float boxSize)
        {
            var dictionary = new Dictionary<Vector2Int, Vector3>();
            // Cell (i, j) lies i cells right of and j cells below upperLeft; with size 2 and
            // upperLeft at x = 0, cell 1 has x = 3.
            for (var i = 0; i < this.Grid.numberOfColumns; i++)
            {
                float initialXPosition = this.upperLeft.position.x + boxSize / 2 + i * boxSize;
                for (var j = 0; j < this.Grid.numberOfRows; j++)
                {
                    float initialZPosition = this.upperLeft.position.z - boxSize / 2 - j * boxSize;
                    dictionary.Add(new Vector2Int(i, j),
                        new Vector3(initialXPosition,
                            0,
                            initialZPosition));
                }
            }

            return dictionary;
        }

        private float CalculateBoxSize()
        {
            // Cell size comes from the depth alone and the columns reuse it, so cells are square.
            // For example, upperLeft z 10, downRight z 0 and 5 rows give 2.
            return (this.upperLeft.position.z - this.downRight.position.z) / this.Grid.numberOfRows;
        }

        public Vector3 GetCenterPoint(float boxSize)
        {
            // Midpoint of the grid area; with boxSize 2, 4 columns, 5 rows and upperLeft at (0,
            // 10), it is (4, 0, 5).
            return new Vector3(this.upperLeft.position.x + boxSize * this.Grid.numberOfColumns / 2,
                0,
                this.upperLeft.position.z - boxSize * this.Grid.numberOfRows / 2);
        }

        #endregion
    }
}
