/*
 * Reduces a 3D vector to one of four animation directions, using only its x and z parts and
 * ignoring height.
 */
using UnityEngine;

namespace BririRel
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Returns the best direction matching current animations for the given vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Direction AsAnimationDirection(this Vector3 vector)
        {
            Vector2 flattenedVector = new Vector2(vector.x, vector.z);
            // An exact 45 degree tie goes to the horizontal side. For example, (1, 0, 1) is 45
            // degrees from right and returns Right.
            if (vector.x > 0 && Vector2.Angle(flattenedVector, Vector2.right) <= 45)
            {
                return Direction.Right;
            }
            else if (Vector2.Angle(flattenedVector, Vector2.left) <= 45)
            {
                return Direction.Left;
            }
            else if (vector.z > 0)
            {
                // Reached only when the vector is more than 45 degrees from both horizontals, so
                // the sign of z decides.
                return Direction.Up;
            }
            else
            {
                return Direction.Down;
            }
        }
    }
}
