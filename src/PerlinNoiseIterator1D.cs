/*
 * Yields an endless sequence of Perlin noise samples by moving a 2D sample point by a fixed step
 * on each MoveNext, starting from a seed point. MoveNext always returns true, so a foreach over it
 * never ends on its own.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PerlinNoiseIterator1D : IEnumerator<float> {
    Vector2 currentPosition;
    Vector2 startPosition;
    Vector2 movementVector;

    public PerlinNoiseIterator1D(float seed1, float seed2) {
        startPosition = new Vector2(seed1, seed2);
        currentPosition = startPosition;
        // The default step moves only along x, so the samples follow one line through the noise
        // field.
        movementVector = new Vector2(0.15f, 0);
    }

    public PerlinNoiseIterator1D(float seed1, float seed2, Vector2 movement) {
        startPosition = new Vector2(seed1, seed2);
        currentPosition = startPosition;
        movementVector = movement;
    }

    public bool MoveNext() {
        //Increment the vector automatically
        currentPosition += movementVector;
        return true;
    }

    public void Reset() {
        //This resets back to the starting position
        currentPosition = startPosition;
    }

    object IEnumerator.Current { get { return Current; } }

    /// <summary>
    /// Computed on each read, so repeated reads without MoveNext return the same value; before the
    /// first MoveNext, it samples the seed point itself.
    /// </summary>
    public float Current { get { return Mathf.PerlinNoise(currentPosition.x, currentPosition.y); } }

    public void Dispose() {
    }
}
