/*
 * Places a tilted orthographic camera either once, looking at the center of a room, or on every
 * physics step behind a followed transform, with its position clamped to limits taken from
 * roomRoot's bounds and the screen aspect. Start picks the path from mode, and both paths first
 * derive the ground offset from the camera's x tilt. SetNewGoal, FollowPlayerAgain and
 * FollowPlayerImmediatly change the followed transform at runtime and put the camera into
 * FollowTarget mode.
 */
using UnityEngine;

namespace BririRel.Camera {
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class CameraController : MonoBehaviour {
        public RendererBounds roomRoot;
        [SerializeField]
        internal CameraMode mode;
        /// <summary>
        /// Extra travel allowed past the computed limits; bottomSpacing is rescaled once in Start
        /// when it is nonzero.
        /// </summary>
        public float rightSpacing, leftSpacing, bottomSpacing;
        public float cameraHeightRelativToTarget = 20;

        /// <summary>
        /// Clamp limits set by InitializeCameraBorderValues; xMin and xMax stay unset when the room
        /// is narrower than the screen.
        /// </summary>
        private float xMin, xMax, zMin;
        private bool horizontalStatic, verticalStatic;
        private float smoothTime = 0.3f;
        private Transform target { get; set; }
        private Transform player;
        
        /// <summary>
        /// Added to the target's y when the camera height is computed; playerVerticalOffset is half
        /// the player's CharacterController height.
        /// </summary>
        private float targetVerticalOffset;
        private float playerVerticalOffset;
        /// <summary>
        /// Ground distance from the target back to the camera, height / tan(tilt): with height 20
        /// and a 45° tilt it is 20, and with a 60° tilt it is about 11.55.
        /// </summary>
        private float distanceToTarget;

        private UnityEngine.Camera cameraComponent;

        /// <summary>
        /// SmoothDamp velocity, reset whenever the followed transform changes so the move toward a
        /// new goal starts from rest.
        /// </summary>
        private Vector3 transitionSpeed;

        private void Start() {
            cameraComponent = GetComponent<UnityEngine.Camera>();
            cameraComponent.transparencySortMode = TransparencySortMode.Orthographic;
            if (bottomSpacing != 0) {
                // Turns the spacing into a ground distance along z the same way distanceToTarget
                // is found: 2 at a 60° tilt becomes about 1.15. The tilt must lie strictly between
                // 0 and 90 degrees for a finite positive result.
                bottomSpacing = bottomSpacing / Mathf.Tan(ConvertDegreesToRadians(transform.eulerAngles.x));
            }

            switch (mode) {
                case CameraMode.ShowRoomCenter:
                    distanceToTarget = cameraHeightRelativToTarget / Mathf.Tan(ConvertDegreesToRadians(transform.eulerAngles.x));
                    PositionCameraToViewCenterOfRoom();
                    // No player is looked up in this mode, so playerVerticalOffset stays 0 in the
                    // border math.
                    InitializeCameraBorderValues();
                    break;
                case CameraMode.FollowTarget:
                    // The player must be found first, because InitializeCameraBorderValues reads
                    // playerVerticalOffset and GetCameraTargetPosition reads target.
                    if (InitializePlayer()) {
                        distanceToTarget = cameraHeightRelativToTarget / Mathf.Tan(ConvertDegreesToRadians(transform.eulerAngles.x));
                        InitializeCameraBorderValues();
                        // Jumps straight to the first goal instead of smoothing in from the scene
                        // position.
                        transform.position = GetCameraTargetPosition();
                    } else {
                        Debug.LogWarning("Player couldn't be found by camera. Camera will be static. ");
                        // Falling back to None keeps FixedUpdate from reading a null target.
                        mode = CameraMode.None;
                    }

                    break;
                default:
                    break;
            }
            
        }

        private void FixedUpdate() {
            if (mode == CameraMode.FollowTarget) {
                var goal = GetCameraTargetPosition();
                transform.position = Vector3.SmoothDamp(transform.position, goal, ref transitionSpeed, smoothTime);
            }
        }

        private Vector3 GetCameraTargetPosition() {
            // Starts from the current position, so any axis left static keeps its present value.
            Vector3 goal = transform.position;
            goal.y = target.position.y + targetVerticalOffset + cameraHeightRelativToTarget;
            if (!horizontalStatic) {
                goal.x = Mathf.Clamp(target.position.x, xMin - leftSpacing, xMax + rightSpacing);
            }

            if (!verticalStatic) {
                // Stays distanceToTarget behind the target but never goes below zMin minus
                // bottomSpacing.
                goal.z = Mathf.Max(target.position.z - distanceToTarget, zMin - bottomSpacing);
            }

            return goal;
        }

        public void SetNewGoal(Transform newTarget) {
            Debug.Log("follow: " + newTarget.gameObject.name);
            // The height follows the new target's own y, with no offset of its own, unlike the
            // player's half-height offset.
            targetVerticalOffset = 0;
            transitionSpeed = new Vector3();
            target = newTarget;
            mode = CameraMode.FollowTarget;
        }

        public void FollowPlayerAgain() {
            Debug.Log("follow player");
            targetVerticalOffset = playerVerticalOffset;
            transitionSpeed = new Vector3();
            // player is assigned only in InitializePlayer, which Start calls only in FollowTarget
            // mode.
            target = player;
            mode = CameraMode.FollowTarget;
        }

        public void FollowPlayerImmediatly() {
            FollowPlayerAgain();
            // Skips the smoothing by jumping straight to the player's goal.
            transform.position = GetCameraTargetPosition();
        }

        public void SetSmoothTime(float smoothTime) {
            this.smoothTime = smoothTime;
        }

        private bool InitializePlayer() {
            // For the beginning we assume that we will only have singleplayer.
            GameObject playerGameObject = GameObject.FindGameObjectWithTag("Player");

            if (playerGameObject) {
                player = playerGameObject.transform;
                target = player;
                playerVerticalOffset = target.GetComponent<CharacterController>().height / 2;
                targetVerticalOffset = playerVerticalOffset;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the camera cameraHeightRelativToTarget above the bottom of the room bounds and
        /// distanceToTarget behind the room's center.
        /// </summary>
        private void PositionCameraToViewCenterOfRoom() {
            Bounds bounds = roomRoot.bounds;

            transform.position = new Vector3(
                bounds.center.x,
                bounds.center.y - bounds.extents.y + cameraHeightRelativToTarget,
                bounds.center.z - distanceToTarget);
        }

        private void InitializeCameraBorderValues() {
            Bounds bounds = roomRoot.bounds;

            float screenHeightExtents = cameraComponent.orthographicSize;
            // Half the visible width in world units: an orthographicSize of 5 on a 1920×1080
            // screen gives about 8.89.
            float screenWidthExtents = screenHeightExtents * Screen.width / Screen.height;

            float camXRot = transform.eulerAngles.x;
            float camAzimuth = ConvertDegreesToRadians(90 - camXRot);
            float camTiltAngle = ConvertDegreesToRadians(camXRot);

            // With a 45° tilt, height 20, offset 1 and orthographicSize 5, this height is 21 -
            // 0.707×5 ≈ 17.46 and the gap below is 5×0.707 ≈ 3.54, so the pull-back is 17.46/1 -
            // 3.54 ≈ 13.93.
            float cameraYClosestToNearScreenBorder = cameraHeightRelativToTarget + playerVerticalOffset -
                                                     Mathf.Sin(camAzimuth) * screenHeightExtents;
            float cameraZDistFromTargetNear =
                screenHeightExtents * Mathf.Cos(camAzimuth); // calculate horizontal plane gap between screen border and camera
            float distanceToStartWhenLooking90DegreesBottom =
                cameraYClosestToNearScreenBorder / Mathf.Tan(camTiltAngle) -
                cameraZDistFromTargetNear; // how much do i have to move in horizontal plane so that near border is visible
            // A room narrower than the screen leaves x fixed at the room's center. Otherwise the
            // limits keep the screen edges inside the room: room x from -15 to 15 with a
            // half-width of 8.89 gives xMin -6.11 and xMax 6.11.
            if (bounds.extents.x < screenWidthExtents) {
                horizontalStatic = true;
                transform.position = new Vector3(bounds.center.x, transform.position.y, transform.position.z);
            } else {
                xMin = -(bounds.size.x / 2) + bounds.center.x + screenWidthExtents;
                xMax = bounds.size.x / 2 + bounds.center.x - screenWidthExtents;
            }

            // The room's near z edge minus the pull-back: with room z from -5 to 5 and the
            // pull-back above, zMin is about -18.93.
            zMin = bounds.center.z - bounds.size.z / 2 -
                   distanceToStartWhenLooking90DegreesBottom;
        }

        /// <summary>
        /// Multiplies by π/180, so 45 becomes about 0.785.
        /// </summary>
        private float ConvertDegreesToRadians(float angle) {
            return angle * Mathf.PI / 180;
        }
    }
}
