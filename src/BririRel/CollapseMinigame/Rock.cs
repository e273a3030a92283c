/*
 * A pooled falling rock whose collider child starts at a given height above the rock's
 * ground-level root, while a shadow on the ground grows as the collider falls. `Init` must run
 * before each reuse; `ReturnToPool` fades the sprites, hides the rock, waits for the collider's
 * impact particles to finish, then deactivates it and restores alpha and renderers so the next
 * `Init` starts from a visible rock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    public class Rock : MonoBehaviour
    {
        [SerializeField]
        private RockCollider rockCollider;
        [SerializeField]
        private SpriteRenderer rockSpriteRenderer, shadowSpriteRenderer;

        [SerializeField]
        private List<Sprite> rockSprites = new();

        [SerializeField]
        private float minShadowSize = .1f, maxShadowSize = 1;

        /// <summary>
        /// Default used as the divisor in `Update` until `Init` supplies the real height.
        /// </summary>
        private float spawnHeight = 10;

        private SphereCollider sphereCollider;

        private Vector3 minShadowScale, maxShadowScale;

        private void Awake()
        {
            sphereCollider = rockCollider.GetComponent<SphereCollider>();

            minShadowScale = new Vector3(minShadowSize, minShadowSize, minShadowSize);
            maxShadowScale = new Vector3(maxShadowSize, maxShadowSize , maxShadowSize);
        }

        void Update()
        {
            // The fraction is the collider's current height over the spawn height, e.g. 5 of 10
            // gives 0.5 and a shadow halfway between max and min; at height 0 the shadow reaches
            // its maximum scale.
            shadowSpriteRenderer.transform.localScale = Vector3.Lerp(maxShadowScale, minShadowScale, (rockCollider.transform.localPosition.y) / spawnHeight);
        }

        public void Init(float spawnHeight)
        {
            this.spawnHeight = spawnHeight;

            // The collider child is lifted inside the root, which `SpawnRegion` places at y = 0,
            // so the root marks the landing spot.
            rockCollider.transform.localPosition = new Vector3(0f, spawnHeight, 0f);
            shadowSpriteRenderer.transform.localScale = minShadowScale;

            rockSpriteRenderer.sprite = rockSprites.PickRandom();
        }

        /// <summary>
        /// Only a forced call with zero seconds deactivates at once; every other call, including
        /// zero seconds unforced, goes through the fade coroutine and waits for the impact
        /// particles.
        /// </summary>
        public void ReturnToPool(float seconds = 0, bool force = false)
        {
            if (force && seconds == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(ReturnToPoolIn(seconds));
            }
        }

        private IEnumerator ReturnToPoolIn(float seconds)
        {
            yield return SpriteFade(new SpriteRenderer[] { rockSpriteRenderer, shadowSpriteRenderer }, 0, seconds);

            // The rock stays active but invisible and without collision so the impact particles on
            // the collider can keep playing.
            rockSpriteRenderer.enabled = false;
            shadowSpriteRenderer.enabled = false;
            sphereCollider.enabled = false;

            // Polls every 0.25 s until the collider reports its particles are no longer alive.
            while (!rockCollider.FinishedAnimation)
            {
                yield return new WaitForSeconds(0.25f);
            }

            gameObject.SetActive(false);

            // Alpha and renderers are restored after deactivation so a rock taken from the pool
            // again starts fully visible and collidable.
            Color color = rockSpriteRenderer.color;
            color.a = 1;
            rockSpriteRenderer.color = color;

            color = shadowSpriteRenderer.color;
            color.a = 1;
            shadowSpriteRenderer.color = color;

            rockSpriteRenderer.enabled = true;
            shadowSpriteRenderer.enabled = true;
            sphereCollider.enabled = true;
        }

        private static IEnumerator SpriteFade(SpriteRenderer[] sprites, float targetAlpha, float duration)
        {
            // Each sprite gets its own speed so all reach the target together, e.g. alpha 1 to 0
            // over 0.6 s is about 1.67 per second; a zero duration gives an infinite speed, so the
            // first frame jumps straight to the target.
            float[] fadeSpeeds = sprites.Select(s => Mathf.Abs(s.color.a - targetAlpha) / duration).ToArray();

            while (!sprites.All(s => Mathf.Approximately(s.color.a, targetAlpha)))
            {
                for (int i = 0; i < sprites.Length; i++)
                {
                    SpriteRenderer sprite = sprites[i];
                    if (!Mathf.Approximately(sprite.color.a, targetAlpha))
                    {
                        Color color = sprite.color;
                        color.a = Mathf.MoveTowards(color.a, targetAlpha, fadeSpeeds[i] * Time.deltaTime);
                        sprite.color = color;
                    }
                }
                
                yield return null;
            }
        }
    }
}
