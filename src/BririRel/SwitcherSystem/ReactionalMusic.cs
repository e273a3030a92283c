/*
 * An IReactional that switches the music to musicName on Activate; Deactivate does nothing, so the
 * music stays changed.
 */
using BririRel.Audio;
using UnityEngine;

namespace BririRel.SwitcherSystem {
public class ReactionalMusic : MonoBehaviour,IReactional {
        public string musicName;

        public void Activate() {
            Singleton<AudioManager>.Instance.ChangeMusic(musicName);
        }

        public void Deactivate() {
        }
    }
}
