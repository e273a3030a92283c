/*
 * Runs a grid minigame in which the dog slides across a DogGrid, and the field it starts from
 * decides how far it goes. Empty fields slide until blocked, Pull fields slide past pulled fields,
 * Return fields go at most two cells, and Pulled fields move onto their pull field.
 * currentPosition and currentDirection are updated first. BlockInputWhileDogIsMoving then walks
 * the NavMeshAgent there with input off, and afterwards either gives input back or chains another
 * MoveDog. Pressing Up on the goal cell sends the dog to the floor button.
 */
using BririRel.Camera;
using BririRel.MainCharacter;
using BririRel.SceneChange;
using BririRel.State;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace BririRel.DogNavigation
{
    public class DogControlGame : MonoBehaviour
    {
        #region Events

        /// <summary>
        /// Static, so listeners hear about any instance; raised in Awake with the instance and in
        /// OnDestroy without one.
        /// </summary>
        public static event Action<DogControlGame> created;

        public static event Action destroyed;

        #endregion

        #region Fields

        [SerializeField] private DogGrid grid;

        [SerializeField] private Transform floorButton;

        private Dog dog;

        private Vector2Int currentPosition;

        private Direction currentDirection;

        private NavMeshAgent dogAgent;

        #endregion

        #region Methods

        private void Awake()
        {
            // Needs a GameObject tagged Dog that has a Dog and a NavMeshAgent; follow is turned
            // off so that only this class steers the dog during the game.
            GameObject dogGameObject = GameObject.FindGameObjectWithTag("Dog");
            this.dog = dogGameObject.GetComponent<Dog>();
            this.dog.follow = false;
            this.currentPosition = this.grid.Grid.startPosition;
            this.dogAgent = this.dog.GetComponent<NavMeshAgent>();
            created?.Invoke(this);
        }

        private void Start()
        {
            this.StartCoroutine(this.StartMinigame());
        }

        private IEnumerator StartMinigame()
        {
            // GetPosition needs the coordinates that DogGrid fills in its Start; the dialog stays
            // paused until the dog has reached the start cell.
            Vector3 goalPosition = this.grid.GetPosition(this.currentPosition);

            InputStateManager.Instance.PauseDialogForAnimation();
            this.dogAgent.SetDestination(goalPosition);

            yield return this.WaitForFinishedMovement();
            InputStateManager.Instance.ContinueDialogAfterAnimation();
        }

        public void MoveDog(Direction direction)
        {
            GridFieldType currentField = this.grid.Grid.GetFieldTypeByVector(this.currentPosition);

            // Winning is checked on the cell the dog already stands on: it must be goalPosition
            // and the pressed direction must be Up.
            if (this.CheckWon(this.currentPosition, direction))
            {
                this.FinishGame();
            }

            switch (currentField)
            {
                case GridFieldType.Return:
                    this.MoveNormally(direction, false, 2);
                    break;
                case GridFieldType.Empty:
                    this.MoveNormally(direction);
                    break;
                case GridFieldType.Pull:
                    this.MoveNormally(direction, true);
                    break;
                case GridFieldType.Pulled:
                    this.MoveTowardsBone();
                    break;
                default:
                    Debug.LogWarning($"Movement from grid field type '{currentField}' not supported.");
                    break;
            }
        }

        private void MoveNormally(Direction direction, bool ignorePull = false, int moveLimit = 0)
        {
            // A limit of 0 means no explicit limit and is replaced by numberOfColumns.
            moveLimit = moveLimit == 0 ? this.grid.Grid.numberOfColumns : moveLimit;
            var (nextPosition, fieldType) = this.GetNextPosition(direction, ignorePull, moveLimit);

            this.currentDirection = direction;
            this.currentPosition = nextPosition;

            // If the pulled field's pull field lies straight ahead, the dog goes on to it in one
            // move. Otherwise it would stop on the pulled field and be moved again by the Pulled
            // case in BlockInputWhileDogIsMoving.
            if (fieldType == GridFieldType.Pulled &&
                this.grid.Grid.pulledDirections[this.currentPosition].dir == this.currentDirection)
            {
                this.MoveTowardsBone();
                return;
            }

            Vector3 goalPosition = this.grid.GetPosition(nextPosition);
            this.StartCoroutine(this.BlockInputWhileDogIsMoving(goalPosition, fieldType));
        }

        private void MoveTowardsBone()
        {
            // The stored neighbour is the pull field, so the dog ends on it facing the stored
            // direction; passing Pull as the goal field gives input back on arrival.
            NeighborData secondNeighbour = this.grid.Grid.pulledDirections[this.currentPosition];

            this.currentPosition = secondNeighbour.gridPosition;
            this.currentDirection = secondNeighbour.dir;

            this.StartCoroutine(this.BlockInputWhileDogIsMoving(
                this.grid.GetPosition(this.currentPosition),
                GridFieldType.Pull));
        }

        /// <summary>
        /// Steps one cell at a time while the next cell is walkable and moveLimit is not reached.
        /// It stops early on a Return field or, unless ignorePull, on a Pulled field. Example: from
        /// (0,0) moving right over (1,0) Empty and (2,0) Return, it returns (2,0) with Return. If
        /// no step is possible, it returns the current cell with its own type.
        /// </summary>
        private (Vector2Int position, GridFieldType fieldType) GetNextPosition(
            Direction direction,
            bool ignorePull, int moveLimit)
        {
            Vector2Int diffVector = direction.AsVector2Int();
            Vector2Int position = this.currentPosition;
            int numberOfWalkedFields = 0;

            var fieldType = this.grid.Grid.GetFieldTypeByVector(this.currentPosition);

            // ReSharper disable once MergeIntoPattern
            while (this.grid.IsWalkable(position + diffVector) && numberOfWalkedFields < moveLimit)
            {
                position += diffVector;
                numberOfWalkedFields++;
                fieldType = this.grid.Grid.GetFieldTypeByVector(position);

                // Ignore Pulled-Field if we ignore a PullField.
                if (ignorePull && fieldType == GridFieldType.Pulled)
                {
                    // A slide that began on a Pull field is not stopped by Pulled fields along its
                    // path.
                    continue;
                }

                if (!ignorePull && fieldType == GridFieldType.Pulled)
                {
                    return (position, fieldType);
                }

                if (fieldType == GridFieldType.Return)
                {
                    return (position, fieldType);
                }
            }

            return (position, fieldType);
        }

        public IEnumerator ResetGame()
        {
            // Input stays off for the whole reset; the logical cell is reset at once, but the dog
            // is teleported only between the two fades.
            InputStateManager.Instance.State = InputState.None;
            this.currentPosition = this.grid.Grid.startPosition;
            yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(1f, .2f);
            this.dog.transform.position = this.grid.GetPosition(this.currentPosition);
            // Pointing the agent at the new position keeps it from heading back to its previous
            // destination after the teleport.
            this.dog.GetComponent<NavMeshAgent>().SetDestination(this.grid.GetPosition(this.currentPosition));
            yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(0f, .2f);
            InputStateManager.Instance.State = InputState.Player;
        }

        private void FinishGame()
        {
            // The main camera must carry a CameraController, which is told to follow the dog while
            // it walks to the floor button.
            UnityEngine.Camera.main.GetComponent<CameraController>().SetNewGoal(this.dog.transform);

            this.dogAgent.SetDestination(this.floorButton.position);
        }

        private bool CheckWon(Vector2Int position, Direction direction)
        {
            return position.Equals(this.grid.Grid.goalPosition) &&
                   direction == Direction.Up;
        }

        /// <summary>
        /// Input stays blocked for the whole move; only Empty and Pull fields give it back, Return and
        /// Pulled chain another automatic move.
        /// </summary>
        private IEnumerator BlockInputWhileDogIsMoving(Vector3 goalPosition, GridFieldType goalField)
        {
            InputStateManager.Instance.State = InputState.None;

            if (goalField == GridFieldType.Return)
            {
                // On a Return field the target is moved by half a fieldSize along the negated
                // direction vector, for example 1 unit when fieldSize is 2, before the dog bounces
                // back.
                goalPosition -= this.currentDirection.AsVector3XZPlane() * (this.grid.fieldSize / 2);
            }

            this.dogAgent.SetDestination(goalPosition);
            yield return this.WaitForFinishedMovement();

            if (this.CheckWon(this.currentPosition, this.currentDirection))
            {
                this.FinishGame();
            }

            switch (goalField)
            {
                case GridFieldType.Empty:
                case GridFieldType.Pull:
                    InputStateManager.Instance.State = InputState.Player;
                    break;
                case GridFieldType.Return:
                    this.MoveDog(this.currentDirection.GetOpposite());
                    break;
                case GridFieldType.Pulled:
                    Debug.Log($"length: {this.grid.Grid.pulledDirections.Count}");

                    var neighbor = this.grid.Grid.pulledDirections[this.currentPosition];

                    Debug.Log($"dir: {neighbor}");

                    // The direction is not used here: from a Pulled field, MoveDog goes straight
                    // to MoveTowardsBone.
                    this.MoveDog(Direction.None);
                    break;
                default:
                    // Any other field type leaves input at None.
                    Debug.LogWarning($"GridFieldType '{goalField}' not supported as goal field.");
                    break;
            }
        }

        private IEnumerator WaitForFinishedMovement()
        {
            yield return this.dog.WaitForFinishedMovement();
            // Adds a 0.1 second pause after the dog reports that its movement is finished.
            yield return new WaitForSeconds(0.1f);
        }

        public void SendDogToPlayer()
        {
            this.StartCoroutine(this.FadeAndSendBack());
        }

        private IEnumerator FadeAndSendBack()
        {
            yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(1f, .75f);

            var dogGameObject = GameObject.FindGameObjectWithTag("Dog");
            var dog = dogGameObject.GetComponent<Dog>();
            Vector3 target = this.grid.GetPosition(this.grid.Grid.startPosition);

            this.dogAgent.SetDestination(target);

            dogGameObject.transform.position = target;
            // Restores the follow flag that Awake turned off.
            dog.follow = true;

            yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(0f, .75f);
            InputStateManagerPlayerContext.Instance.State = InputState.Player;
            InputStateManagerPlayerContext.Instance.PlayerState = PlayerInputState.Default;
            // Deactivating the GameObject does not destroy it, so destroyed is not raised here.
            this.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            destroyed?.Invoke();
        }

        #endregion
    }
}
