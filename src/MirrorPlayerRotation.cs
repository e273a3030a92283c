/*
 * Each physics step, turns this object about the y axis to follow the referenced player, using the
 * method chosen in the inspector: a fixed ±90° facing from the sign of DirectionVector.x, the
 * signed angle from the player's forward to DirectionVector, or the signed angle from the player's
 * forward to the distance the player moved since the previous step.
 */
using System;
using BririRel.MainCharacter;
using UnityEngine;

public class MirrorPlayerRotation : MonoBehaviour
{
    public Player player;

    [SerializeField]
    private RotationMirrorCalculationMethod calculationMethod = RotationMirrorCalculationMethod.InputBased;

    private Vector3 lastPosition;


    private void Start()
    {
        // Seeds the previous position so the first velocity-based step measures movement from the
        // spawn point, not from the world origin.
        lastPosition = player.transform.position;
    }

    private void FixedUpdate()
    {
        if (player == null)
        {
            return;
        }

        switch (calculationMethod)
        {
            case RotationMirrorCalculationMethod.Simple:
                // Below a magnitude of 0.1 the facing is left as it was, so a near-zero direction
                // does not snap the object to -90°.
                if (player.DirectionVector.magnitude < 0.1)
                {
                    return;
                }

                // For example, x = 0.5 gives 90°, while x = -0.5, or x = 0 with a large y or z,
                // gives -90°.
                transform.eulerAngles = new Vector3(0, player.DirectionVector.x > 0 ? 90 : -90, 0);
                
                break;
            
            case RotationMirrorCalculationMethod.InputBased:
                var inputBasedEulerAngle = transform.eulerAngles;
                // Only y is overwritten, so any existing x and z rotation is kept.
                inputBasedEulerAngle.y = Vector3.SignedAngle(player.transform.forward, player.DirectionVector, transform.up);
                transform.eulerAngles = inputBasedEulerAngle;
                
                break;
            
            case RotationMirrorCalculationMethod.VelocityBased:
                var direction = player.transform.position - lastPosition;
                
                var velocityBasedEulerAngle = transform.eulerAngles;
                velocityBasedEulerAngle.y = Vector3.SignedAngle(player.transform.forward, direction, transform.up);
                transform.eulerAngles = velocityBasedEulerAngle;
                
                // Stored after use so the next step measures only the movement since this one.
                lastPosition = player.transform.position;
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    public enum RotationMirrorCalculationMethod
    {
        Simple,
        InputBased,
        VelocityBased
    }
}
