using System;
using System.Linq;
using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// A helper class with Extensionmethods for a More expressive use of the enum. <see cref="Direction"/>
    /// </summary>
    // ReSharper disable once CheckNamespace
    public static class DirectionExtension
    {
        /// <summary>
        /// GetValues returns members ordered by value, so an array position matches the enum value
        /// only if values run 0, 1, 2 without gaps.
        /// </summary>
        private static readonly Direction[] enumValues = Enum.GetValues(typeof(Direction)).Cast<Direction>().ToArray();

        /// <summary>
        /// Shifts the specified direction by a specified amount.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <param name="shiftBy">The shift by some integer.</param>
        /// <returns>A new direction</returns>
        public static Direction Shift(this Direction direction, int shiftBy)
        {
            int resultingIndex = (int)direction + shiftBy;
            int amountDirections = enumValues.Length;
            // Results past either end wrap around the four directions 1 to 4, skipping None at 0:
            // Left (4) shifted by 1 gives Up (1), and Up shifted by -1 gives Left.
            if (resultingIndex >= amountDirections || resultingIndex < 1)
            {
                resultingIndex = ((resultingIndex - 1) % (amountDirections - 1) + amountDirections - 1) % (amountDirections - 1);
                resultingIndex++; //Because Non-Direction
            }

            return enumValues[resultingIndex];
        }

        /// <summary>
        /// Returns the vector3 that points in the direction
        /// </summary>
        /// <param name="direction">direction to use as a normed vector</param>
        /// <returns>the vector to return</returns>
        public static Vector3 AsVector3(this Direction direction)
        {
            // None and any other value give the zero vector.
            return direction switch
            {
                Direction.Right => Vector3.right,
                Direction.Down => Vector3.down,
                Direction.Left => Vector3.left,
                Direction.Up => Vector3.up,
                _ => Vector3.zero,
            };
        }

        /// <summary>
        /// Returns the vector3 that points in the direction in the xz plane
        /// </summary>
        /// <param name="direction">direction to use as a normed vector</param>
        /// <returns>the vector to return</returns>
        public static Vector3 AsVector3XZPlane(this Direction direction)
        {
            // Up maps to +z, matching ParseVector3XZPlane.
            return direction switch
            {
                Direction.Right => Vector3.right,
                Direction.Down => Vector3.back,
                Direction.Left => Vector3.left,
                Direction.Up => Vector3.forward,
                _ => Vector3.zero,
            };
        }

        /// <summary>
        /// Returns the vector2int that points in the direction, for grid based movement
        /// </summary>
        /// <param name="direction">direction to use as a normed vector</param>
        /// <returns>the vector to return</returns>
        public static Vector2Int AsVector2Int(this Direction direction)
        {
            // The grid y axis grows downward: Down is +1 and Up is -1, the opposite of AsVector3.
            return direction switch
            {
                Direction.Right => new Vector2Int(1, 0),
                Direction.Down => new Vector2Int(0, 1),
                Direction.Left => new Vector2Int(-1, 0),
                Direction.Up => new Vector2Int(0, -1),
                _ => new Vector2Int(0, 0),
            };
        }

        /// <summary>
        /// Gets the opposite of the direction
        /// </summary>
        /// <param name="direction">The original direction</param>
        /// <returns>The opposite</returns>
        public static Direction GetOpposite(this Direction direction)
        {
            // None and any unlisted value give None.
            return direction switch
            {
                Direction.Down => Direction.Up,
                Direction.Up => Direction.Down,
                Direction.Left => Direction.Right,
                Direction.Right => Direction.Left,
                _ => Direction.None,
            };
        }

        /// <summary>
        /// Converts the direction to a rotation around the vertial axis
        /// Rotates so Direction.Up is depicted straight on
        /// </summary>
        /// <param name="direction">direction to convert</param>
        /// <returns>rotation in degrees</returns>
        public static float AsRotationDeg(this Direction direction) => direction switch
            {
                Direction.None or Direction.Up => 0f,
                Direction.Right => -90,
                Direction.Down => -180,
                Direction.Left => -270,
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null),
            };

        /// <summary>
        /// Parses a direction from horizontal and vertical input axis values
        /// </summary>
        /// <remarks>because of Unitys weird input setup, it should be reversed for the vertical axis</remarks>
        /// <param name="horizontalInput">Input value on the horizontal plane (r/l)</param>
        /// <param name="verticalInput">Input value on the vertical plane (u/d)</param>
        /// <returns>The resulting direction</returns>
        public static Direction GetDirection(float horizontalInput, float verticalInput)
        {
            // Ties, including zero input, take the vertical branch, so (0.5, 0.5) gives Up and (0,
            // 0) gives Down; None is never returned.
            if (Mathf.Abs(horizontalInput) > Mathf.Abs(verticalInput))
            {
                if (horizontalInput > 0)
                {
                    return Direction.Right;
                }
                return Direction.Left;
            }
            else
            {
                if (verticalInput > 0)
                {
                    return Direction.Up;
                }
                return Direction.Down;
            }
        }

        /// <summary>
        /// conversion wrapper to allow for xy vectors
        /// </summary>
        public static Direction ParseVector3(Vector3 vector3) => GetDirection(vector3.x, vector3.y);

        /// <summary>
        /// conversion wrapper to allow for xz vectors
        /// </summary>
        public static Direction ParseVector3XZPlane(Vector3 vector3) => GetDirection(vector3.x, vector3.z);
    }
}
