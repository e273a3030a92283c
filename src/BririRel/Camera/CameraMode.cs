/*
 * Internal camera modes: follow a target, show the room center, or none.
 */
namespace BririRel.Camera
{
    internal enum CameraMode
    {
        FollowTarget,
        ShowRoomCenter,
        None
    }
}
