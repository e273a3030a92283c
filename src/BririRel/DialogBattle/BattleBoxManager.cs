/*
 * Runs the enemy side of a dialog battle. Initialize resets the shared counters and sizes one pool
 * per projectile kind. StartSpawningProjectiles then starts a coroutine that takes the next step
 * of a randomly chosen pattern, checks the caps on circle and shy projectiles, and places the
 * projectile around the player. currentDifficulty and currentPatterns must be set before
 * Initialize. StopProjectileSpawning ends the loop and waits until no projectiles remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BririRel.Serialization.Schema;
using BririRel.Audio;
using Action = System.Action;


namespace BririRel.DialogBattle {
	public class BattleBoxManager: MonoBehaviour {
		/// <summary>
		/// Shared static counts, reset by Initialize and read here for the spawn caps and the
		/// end-of-battle wait.
		/// </summary>
		public static int ActiveProjectiles = 0;
		public static int ActiveCircles = 0;
		public static int ActiveShys = 0;

		public BattleBoxPlayer player;
		private ObjectPool[] projectilePools;
		private float projectileActiveTime;
		private EnemyProjectile lastSpawnedProjectile = null;

		private Coroutine projectileSpawningRoutine;

		/// <summary>Delay before the first projectile spawns</summary>
		public float startDelay = 0.3f;
		/// <summary>In Unity-Units away from player</summary>
		public int spawnDistanceToPlayer = 5;

		public const int DefaultMaxCircles = 2;
		public const int DefaultMaxShys = 2;
		public const int DefaultMaxSpecials = 3; 

		public static event Action ShyDestruct;

		[NonSerialized]
		public DialogBattleDifficulty currentDifficulty;
		[NonSerialized]
		public string[] currentPatterns;
		private PatternEnumerator projectilePatternEnumerator = null;

		public bool easyDB = false;


		public void Initialize() {
			ActiveProjectiles = 0;
			ActiveCircles = 0;
			ActiveShys = 0;

			// Pool order must match the projectiles array below (0 deflectable, 1 shootable, 2
			// circle, 3 shy), and PatternEnumerator relies on the same indices.
			projectilePools = GetComponents<ObjectPool>();
			player = GetComponentInChildren<BattleBoxPlayer>();

			EnemyProjectile[] projectiles = new EnemyProjectile[4] {
				LoadProjectile("DeflectableProjectile"),
				LoadProjectile("ShootableProjectile"),
				LoadProjectile("CircleProjectile"),
				LoadProjectile("ShyProjectile")
			};

			InitializeProjectilePools(projectiles);
		}

		public void StartSpawningProjectiles() {
			projectileSpawningRoutine = StartCoroutine(SpawnProjectiles());
		}

		private IEnumerator SpawnProjectiles() {
			yield return new WaitForSeconds(startDelay);

			while(gameObject.activeSelf) {
				// retries starts at 0 on each pass; if the draw gave up, the loop waits half a
				// second instead of the pattern's interval.
				int retries = 0;
				SpawnProjectileFromPattern(ref retries);

				if(retries >= 5) {
					yield return new WaitForSeconds(0.5f);
					continue;
				}

				var spawnSpec = projectilePatternEnumerator.Current;
				float spawnTime = spawnSpec.timeTillNextSpawn ?? currentDifficulty.defaultSpawnInterval;

				// Easy mode stretches the wait by half, so a 0.4 s interval becomes 0.6 s.
				yield return new WaitForSeconds(easyDB ? spawnTime * 1.5f : spawnTime);
			}
		}

		private void InitializeProjectilePools(EnemyProjectile[] projectiles) {
			// Pool size covers the projectiles that can be in flight at once: distance 5 at speed
			// 5 gives 1 s of flight, and with a 0.5 s interval Ceil(2)+1 gives 3 objects per pool.
			projectileActiveTime = spawnDistanceToPlayer / currentDifficulty.projectileSpeed;
			int maxBullets = (int)Mathf.Ceil(projectileActiveTime / currentDifficulty.defaultSpawnInterval) + 1;

			for(int i = 0; i < projectiles.Length; i++) {
				InitializeProjectilePool(projectilePools[i], maxBullets, projectiles[i].gameObject);
			}
		}

		private void InitializeProjectilePool(ObjectPool objectPool, int maxBullets, GameObject prefab) {
			objectPool.ObjectAmount = maxBullets;
			objectPool.Prefab = prefab;
			objectPool.InitializePool(transform);
		}


		/// <summary>
		/// Draws pattern steps until one passes ApproveProjectileSpawn; retires is incremented
		/// before each draw, so starting from 0 at most four draws happen, and it returns holding 5
		/// when all four are refused.
		/// </summary>
		private void SpawnProjectileFromPattern(ref int retires) {
			EnemyProjectile projectile;

			do {
				if(++retires >= 5) {
					return;
				}

				AdvancePatternEnumerator();
				var obj = projectilePatternEnumerator.CurrentProjectile;
				projectile = obj.GetComponent<EnemyProjectile>();
			} while(!ApproveProjectileSpawn(projectile));

			ProjectilePatternSpecification spawnSpec = projectilePatternEnumerator.Current;

			// A null projectile passes approval through the discard arm and is skipped here.
			if(projectile != null) {
				if(projectile is CircleProjectile circle) {
					circle.transform.position = player.transform.position;
					circle.DistanceToPlayer = spawnDistanceToPlayer;
				} else {
					Direction dir = projectilePatternEnumerator.CurrentDirection;
					projectile.Direction = dir;
					projectile.transform.position = player.transform.position + (spawnDistanceToPlayer * dir.AsVector3());

					if(projectile is ShyProjectile shy) {
						var rotatingChild = shy.transform.GetChild(0);
						Vector3 childRot = rotatingChild.eulerAngles;
						childRot.z = dir.AsRotationDeg();
						rotatingChild.eulerAngles = childRot;
					} else {
						Vector3 rot = projectile.transform.eulerAngles;
						rot.z = dir.AsRotationDeg();
						projectile.transform.eulerAngles = rot;
					}
				}

				projectile.Speed = (spawnSpec.projectileSpeed ?? currentDifficulty.projectileSpeed) * (easyDB ? 0.75f : 1.0f);
				projectile.SpeedMultiplierOverride = spawnSpec.speedMultiplier;
				projectile.gameObject.SetActive(true);
				lastSpawnedProjectile = projectile;
			}
		}

		private void AdvancePatternEnumerator() {
			// A new random pattern starts when none exists or the current one has run out; the
			// extra MoveNext puts it on its first step.
			if(projectilePatternEnumerator == null || !projectilePatternEnumerator.MoveNext()) {
				string patternName = currentPatterns[UnityEngine.Random.Range(0, currentPatterns.Length)];
				ProjectilePatternSpecification[] pattern = currentDifficulty.patterns[patternName];
				projectilePatternEnumerator = new PatternEnumerator(pattern, projectilePools);
				projectilePatternEnumerator.MoveNext();
			}
		}

		private bool ApproveProjectileSpawn(EnemyProjectile projectile) {
			// Only circle and shy spawns are limited. With defaults 2, 2 and 3, a board with 2
			// circles and 0 shys refuses a circle but allows a shy; once circles plus shys reach
			// 3, both are refused.
			if(projectile switch {
				CircleProjectile _ => ActiveCircles >= (currentDifficulty.maxCircles ?? DefaultMaxCircles) || ActiveCircles + ActiveShys >= (currentDifficulty.maxSpecials ?? DefaultMaxSpecials),
				ShyProjectile _ => ActiveShys >= (currentDifficulty.maxShys ?? DefaultMaxShys) || ActiveCircles + ActiveShys >= (currentDifficulty.maxSpecials ?? DefaultMaxSpecials),
				_ => false
			}) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Must be run as a coroutine: it polls every 0.2 s, raises ShyDestruct once when the
		/// active count equals the shy count (zero included), and ends when nothing is active.
		/// </summary>
		public IEnumerator StopProjectileSpawning() {
			StopCoroutine(projectileSpawningRoutine);
			bool activatedShyDestruct = false;

			while(true) {
				if(!activatedShyDestruct && ActiveProjectiles == ActiveShys) {
					ShyDestruct?.Invoke();
					activatedShyDestruct = true;
				}

				if(ActiveProjectiles == 0) {
					yield break;
				}

				yield return new WaitForSeconds(.2f);
			}
		}


		private EnemyProjectile LoadProjectile(string resourcePath) {
			EnemyProjectile projectile = Resources.Load<EnemyProjectile>(resourcePath);
			projectile.gameObject.SetActive(false);

			return projectile;
		}
	}
}
