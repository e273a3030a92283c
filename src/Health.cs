/*
 * Health component that reads and writes through to a Healthbar. Value, Invincible and Dead all
 * use the bar, so Init must supply the bar before any of them is touched. TryReduceHealth ignores
 * damage while the bar is invincible.
 */
using System.Collections;
using BririRel.CollapseMinigame;
using UnityEngine;

public class Health : MonoBehaviour {
    private Healthbar healthbar;
    private Coroutine invincibilityCoroutine;

    public int Value {
        get { return healthbar.Health; }
        set {
            // Negative values are clamped to zero. For example, 3 health minus 5 damage gives 0,
            // and Dead becomes true.
            if (value < 0) {
                value = 0;
            }
            healthbar.Health = value;
        }
    }

    public bool Invincible {
        get { return healthbar.Invincible; }
        set { healthbar.Invincible = value; }
    }

    public bool Dead {
        get { return healthbar.Health <= 0; }
    }

    public void Init(Healthbar healthbar, int startHealth) {
        this.healthbar = healthbar;
        Value = startHealth;
        Invincible = false;
    }

    public void TryReduceHealth(int amount) {
        if (!Invincible) {
            Value -= amount;
        }
    }

    public Coroutine SetInvincibleForDuration(float time) {
        // Each new call restarts the timer. Invincibility then lasts for the latest duration, and
        // an earlier timer cannot end it early.
        if (invincibilityCoroutine != null) {
            StopCoroutine(invincibilityCoroutine);
        }
        return invincibilityCoroutine = StartCoroutine(SetInvincibleCoroutine(time));
    }

    private IEnumerator SetInvincibleCoroutine(float time) {
        Invincible = true;
        yield return new WaitForSeconds(time);
        Invincible = false;
    }
}
