/*
 * Changes the music the first time the player enters this trigger and records that in a game-state
 * flag named after triggerName, so later entries do nothing. The whole trigger is removed on load
 * when the stamp pad flag is already set.
 */
using System.Collections.Generic;
using BririRel.Audio;
using BririRel.Serialization.Schema;
using BririRel.State;
using UnityEngine;

namespace BririRel.SwitcherSystem {
    public class MusicTrigger : MonoBehaviour {
        public string musicName;
        public string triggerName;

        void Awake(){
            // Checked only once, when the object wakes.
            if (GameState.Instance.GetFlagValue("itm/stamp_pad/wet"))
            {
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter(Collider other) {
            if (other.gameObject.CompareTag("Player")) {
                // With triggerName "hall" the flag is "ia/audio/hall"; setting it through
                // ExecuteDefines makes the trigger fire only once.
                if (!GameState.Instance.GetFlagValue("ia/audio/" + triggerName))
                {
                    Singleton<AudioManager>.Instance.ChangeMusic(musicName);
                    GameState.Instance.ExecuteDefines(new Definitions {
                        flagDefinition = new Dictionary<string, bool> {
                            ["ia/audio/" + triggerName] = true
                        }
                    });
                }
            }
        }

        private void OnTriggerExit(Collider other) {
        }
    }
}
