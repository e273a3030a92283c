/*
 * Plays the sound named by soundName when PlaySkillSound is called; Activate and Deactivate do
 * nothing.
 */
using BririRel.Audio;
using UnityEngine;

namespace BririRel.SwitcherSystem {
    public class SkillSoundBattleTrigger : MonoBehaviour {
        public string soundName;
        public void PlaySkillSound()
        {
            Singleton<AudioManager>.Instance.Play(soundName);
        }

        public void Activate() {
        }

        public void Deactivate() {
        }
    }
}
