/*
 * An IReactional that plays the sound named by soundName on Activate; Deactivate does nothing.
 */
using BririRel.Audio;
using UnityEngine;

namespace BririRel.SwitcherSystem {
    public class ReactionalAudio : MonoBehaviour, IReactional {
        public string soundName;

        public void Activate() {
            Singleton<AudioManager>.Instance.Play(soundName);
        }

        public void Deactivate() {
        }
    }
}
