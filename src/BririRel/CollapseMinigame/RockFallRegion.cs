using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    /// <summary>
    /// Base for areas that spawn pooled rocks around the player on a random interval.
    /// </summary>
    [RequireComponent(typeof(ObjectPool))]
    public abstract class RockFallRegion : MonoBehaviour
    {
        [SerializeField]
        protected bool showRegion = true;

        [SerializeField]
        protected GameObject fallingGameObject;

        /// <returns>
        ///     An IEnumerator that when started spawns rocks at a certain height
        /// </returns>
        protected abstract IEnumerator SpawnRocks();

        [SerializeField, Range(0, 1)]
        protected float spawnInterval = .3f;
        [SerializeField, Range(0, 1)]
        protected float spawnIntervalVariance = .2f;

        [SerializeField, Range(0, 3)]
        protected int spawnAmount = 1;

        [SerializeField, Range(0, 20)]
        protected int poolAmount = 20;

        /// <summary>
        /// Starting velocity is set to 0 or below so rocks begin moving downward at once.
        /// </summary>
        [SerializeField, Range(-10, 0)]
        protected float startingDownVelocity = -5;

        /* Properties */

        protected float RockRadius { get; private set; }

        protected Coroutine SpawnRocksCoroutine { get; set; }
        protected ObjectPool RockPool { get; set; }

        /*  Methods */

        protected virtual void OnValidate()
        {
            if (fallingGameObject)
            {
                // Also read in the editor so derived sizes in subclasses update while values are
                // edited.
                RockRadius = fallingGameObject.GetComponentInChildren<SphereCollider>(true).radius;
            }
        }

        protected virtual void Awake()
        {
            RockPool = GetComponent<ObjectPool>();
            RockPool.Prefab = fallingGameObject;
            RockPool.ObjectAmount = poolAmount;

            // The pool is created under the root, so pooled rocks do not inherit this region's
            // rotation.
            RockPool.InitializePool(transform.root);
        }

        protected virtual void Start()
        {
            // Start runs after every Awake, so subclasses must call base.Start before using
            // RockRadius.
            RockRadius = fallingGameObject.GetComponentInChildren<SphereCollider>(true).radius;
        }

        public virtual void StartSpawnRocksCoroutine()
        {
            if (SpawnRocksCoroutine != null)
            {
                Debug.LogWarning("SpawnRocksCoroutine already started!");
                return;
            }

            Debug.Log("Starting SpawnRocksCoroutine");

            // The stored handle lets a later call detect a spawn already running and lets Stop end
            // it.
            SpawnRocksCoroutine = StartCoroutine(SpawnRocks());
        }

        public virtual void StopSpawnRocksCoroutine()
        {
            Debug.Log("Stopping SpawnRocksCoroutine");

            StopCoroutine(SpawnRocksCoroutine);

            SpawnRocksCoroutine = null;
        }

        protected virtual void DrawRaycast(Vector3 start, Vector3 fromCenter, bool hit, bool hit2, int length = 20)
        {
            // Rock 1
            // From worldspace of Rock to ground (up and back)
            Debug.DrawLine(start + fromCenter * RockRadius, start + fromCenter * RockRadius + Vector3.down * length, hit ? Color.cyan : Color.red, 1);
            // From RockRegion to worldspace of Rock (up and back)
            Debug.DrawLine(start, start + fromCenter * RockRadius, hit ? Color.cyan : Color.red, 1);

            // Rock 2
            // From worldspace of Rock to ground (back)
            Debug.DrawLine(start + Vector3.back * RockRadius, start + Vector3.back * RockRadius + Vector3.down * length, hit2 ? Color.cyan : Color.red, 1);
            // From RockRegion to worldspace of Rock (back)
            Debug.DrawLine(start, start + Vector3.back * RockRadius, hit2 ? Color.cyan : Color.red, 1);

            // From the center of this
            Debug.DrawLine(start, transform.position, hit & hit2 ? Color.cyan : Color.red, 1);

            // From start straight down
            Debug.DrawLine(start, start + Vector3.down * length, Color.grey, 1);
        }

        protected virtual void SpawnRock(Vector3 worldPosition)
        {
            // spawnHeight is calculated after the raycast so that it is moved by the same process as the world-position
            var spawnHeight = worldPosition.y;
            // The rock root sits on the ground plane at y = 0; the original height becomes the
            // collider's fall height, so the shadow stays on the ground.
            worldPosition.y = 0;

            // Set new spawnPosition
            GameObject rock = RockPool.GetObject();

            rock.transform.position = worldPosition;
            rock.GetComponent<Rock>().Init(spawnHeight);
            // Velocity is set before activation so the first physics step already falls at the set
            // speed.
            rock.GetComponentInChildren<Rigidbody>(true).velocity = new Vector3(0, startingDownVelocity, 0);

            rock.SetActive(true);
        }
    }
}
