/*
 * Handles the player's piece in the battle box. Update turns it toward the stick direction and
 * fires pooled projectiles along its facing, hiding the shield on each shot, and Hit applies
 * damage and ends the battle at zero health. Two coroutines gate this: ShootingTimeOut blocks
 * repeat shots and WaitAndActivateShield brings the shield back later. OnDisable stops both and
 * resets the visuals.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using BririRel.Audio;


namespace BririRel.DialogBattle {
	public class BattleBoxPlayer: MonoBehaviour {
		public Image bloodEffect;
		public Healthbar healthbar;

		public float projectileSpeed = 4f;
		public float projectileDistanceToLive = 4f;
		public float shieldActivationTimeOut = .5f, shootingTimeOut = .4f;

		/// <summary>Amount of trauma added to the camera shake on hit</summary>
		[SerializeField] private float traumaOnHit;

		[SerializeField]
		private ShakeCamera cameraShake;
		private ObjectPool projectilePool;
		private SpriteRenderer sprite;
		private readonly Color redTone = Color.red;
		private GameObject shield;
		private Transform projectileSpawn;

		[NonSerialized]
		public Direction currentDirection = Direction.Up;

		private Coroutine shootingTimeoutRoutine, shieldActivationRoutine;


		private void Start() {
			shield = transform.GetChild(0).gameObject;
			projectileSpawn = transform.Find("ProjectileSpawn");

			projectilePool = GetComponent<ObjectPool>();
			PlayerProjectile projectilePrefab = Resources.Load<PlayerProjectile>("PlayerProjectile");
			InitializeProjectilePool(projectilePrefab);

			sprite = GetComponent<SpriteRenderer>();

			// Keeps the shield down longer than the shot cooldown; for example, with shooting 0.6
			// and shield 0.5, the shield becomes 0.7.
			if(shootingTimeOut >= shieldActivationTimeOut) {
				Debug.LogWarning("Shield activation time out should be longer than shooting timeout. It will be now as long as shooting timeout + 0.1");
				shieldActivationTimeOut = shootingTimeOut + .1f;
			}
		}

		private void Update() {
			float horizontal = Input.GetAxisRaw("Horizontal");
			float vertical = Input.GetAxisRaw("Vertical");

			// Only a stick push beyond 0.7 on either axis changes facing.
			if(Math.Abs(horizontal) > .7 || Math.Abs(vertical) > .7) {
				TurnIntoDirection(DirectionExtension.GetDirection(horizontal, vertical));
			}

			// A non-null shootingTimeoutRoutine marks the cooldown as running.
			if(Input.GetButtonDown("Submit") && shootingTimeoutRoutine == null) {
				Shoot();
			}
		}

		private void Shoot() {
			shootingTimeoutRoutine = StartCoroutine(ShootingTimeOut());

			GameObject projectileInstance = projectilePool.GetObject();
			if(projectileInstance != null) {
				PlayerProjectile projectile = projectileInstance.GetComponent<PlayerProjectile>();
				projectileInstance.transform.position = projectileSpawn.position;
				// Fires along the player's local up, which TurnIntoDirection points at the chosen
				// direction.
				projectile.Direction = transform.up;
				projectile.Speed = projectileSpeed;
				projectile.DistanceToLive = projectileDistanceToLive;
				projectileInstance.SetActive(true);
				shield.SetActive(false);

				AudioManager.Instance.Play("battle_shot_player");

				// Each shot restarts the shield timer, so the shield returns
				// shieldActivationTimeOut after the last shot.
				if(shieldActivationRoutine != null) {
					StopCoroutine(shieldActivationRoutine);
				}

				shieldActivationRoutine = StartCoroutine(WaitAndActivateShield());
			}
		}


		private void InitializeProjectilePool(PlayerProjectile projectile) {
			// With the defaults 4, 4 and 0.4, 1 s of flight over a 0.4 s cooldown gives
			// Ceil(2.5)+1, which is 4 projectiles.
			int maxBullets = (int)Mathf.Ceil(projectileDistanceToLive / projectileSpeed / shootingTimeOut) + 1;
			projectilePool.ObjectAmount = maxBullets;
			projectilePool.Prefab = projectile.gameObject;
			projectilePool.InitializePool(transform.parent);
		}

		private void OnDisable() {
			shield.SetActive(true);
			cameraShake.Trauma = 0f;
			sprite.color = Color.white;
			bloodEffect.enabled = false;

			if(shootingTimeoutRoutine != null) {
				StopCoroutine(shootingTimeoutRoutine);
				shootingTimeoutRoutine = null;
			}

			projectilePool.DeactivateAll();

			if(shieldActivationRoutine != null) {
				StopCoroutine(shieldActivationRoutine);
				shieldActivationRoutine = null;
			}
		}

		private void TurnIntoDirection(Direction direction) {
			Vector3 angles = transform.eulerAngles;
			// Angles run counterclockwise from Up at 0, so Right is 270 and Left is 90.
			switch(direction) {
				case Direction.Right:
					angles.z = 270;
					break;
				case Direction.Down:
					angles.z = 180;
					break;
				case Direction.Left:
					angles.z = 90;
					break;
				case Direction.Up:
					angles.z = 0;
					break;
			}

			currentDirection = direction;

			// Turning to a new facing clears the cooldown marker and allows an immediate shot; the
			// old timer keeps running and clears the marker again later.
			if(Math.Abs(angles.z - transform.eulerAngles.z) > .1) {
				shootingTimeoutRoutine = null;
			}

			transform.eulerAngles = angles;
		}


		private IEnumerator WaitAndActivateShield() {
			yield return new WaitForSeconds(shieldActivationTimeOut);

			shield.SetActive(true);
			shieldActivationRoutine = null;
		}

		private IEnumerator ShootingTimeOut() {
			yield return new WaitForSeconds(shootingTimeOut);

			shootingTimeoutRoutine = null;
		}

		/// <summary>
		/// Each loop shows red for 0.1 s and clears for 0.1 s, so the two loops in Hit last 0.4 s.
		/// </summary>
		private IEnumerator BlinkRed(int loops) {
			for(int i = 0; i < loops; i++) {
				sprite.color = redTone;
				bloodEffect.enabled = true;
				yield return new WaitForSeconds(0.1f);
				sprite.color = Color.white;
				bloodEffect.enabled = false;
				yield return new WaitForSeconds(0.1f);
			}
		}


		public void Hit(int damage) {
			cameraShake.Trauma += traumaOnHit;
			StartCoroutine(BlinkRed(2));
			healthbar.Health -= damage;

			AudioManager.Instance.Play("battle_hit");

			// The battle is ended through the scene object named BattleManager.
			if(healthbar.Health <= 0) {
				GameObject.Find("BattleManager").GetComponent<BattleManager>().EndBattleDueToPlayerDeath(true);
			}
		}
	}
}
