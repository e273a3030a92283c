/*
 * Plays effects and background music found by name in sounds, and sets mixer volumes in decibels.
 * Music uses two AudioSources: ChangeMusic restarts a track on whichever one is playing and fades
 * it in, and StopMusic fades it out over 3 seconds. ResetMusic picks a track from the current
 * scene and state flags, then cross-fades to the other source in about 0.7 seconds. currentSong
 * and stopMusicRoutine link these calls, and ChangeMusic cancels a StopMusic fade that is still
 * running.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using BririRel.State;

namespace BririRel.Audio {

	public class AudioManager : Singleton<AudioManager> {
		public Sound[] sounds;
		[SerializeField] private AudioMixer audioMixer;
		[SerializeField] private AudioSource musicAudioSource;
		[SerializeField] private AudioSource musicAudioSource2;
		[SerializeField] private AudioSource effectAudioSource;

		/// <summary>
		/// Fallbacks used by Start when PlayerPrefs holds no saved volume; 0.5 maps to about -6 dB
		/// in SetLevel.
		/// </summary>
		public static readonly Dictionary<string, float> DefaultValues = new Dictionary<string, float> {
			["MusicVolume"] = 0.5f,
			["EffectVolume"] = 0.5f,
		};

		public bool musicTriggerStartAmbienceUsed;

		public bool musicTriggerMainhallThemeUsed;

		/// <summary>
		/// Name of the last track started. StopMusic sets it to "none", which matches neither
		/// prefix that ResetMusic uses to keep the playback position.
		/// </summary>
		public string currentSong;

		/// <summary>
		/// The fade of StopMusic, stopped by a ChangeMusic that comes before it ends.
		/// </summary>
		private Coroutine stopMusicRoutine;

		#region Monobehaviour Methods
		private void Start() {
			SetLevel("MusicVolume", PlayerPrefs.GetFloat("MusicVolume", DefaultValues["MusicVolume"]));
			SetLevel("EffectVolume", PlayerPrefs.GetFloat("EffectVolume", DefaultValues["EffectVolume"]));
		}
		#endregion

		/// <summary>
		/// Converts a linear level to decibels: 1 gives 0 dB, 0.5 gives about -6.02 dB, and 0.1
		/// gives -20 dB.
		/// </summary>
		public void SetLevel(string parameter, float level) {
			audioMixer.SetFloat(parameter, Mathf.Log10(level) * 20); //Decibels range from -100 to 0. The audio mixer ranges from 0 to 1.
		}

		public void Play(string soundName) {
			if (!TryFindSound(soundName, out var foundSound)) {
				Debug.LogWarning("Sound " + soundName + " not found!");
				return;
			}
			effectAudioSource.PlayOneShot(foundSound.clip, foundSound.volume);
		}

		/// <summary>
		/// Each frame, lowers the volume by a fixed share of the starting volume, so the fade lasts
		/// about fadeTime seconds. For example, 0.5 over 3 s drops about 0.0027 per 16 ms frame.
		/// Once the volume is no longer above 0, the source is stopped.
		/// </summary>
		private IEnumerator FadeOut(AudioSource source, float fadeTime) {
			var startVol = source.volume;
			while (source.volume > 0) {
				source.volume -= startVol * Time.deltaTime / fadeTime;
				yield return null;
			}
			source.Stop();
		}

		/// <summary>
		/// Raises the volume by endVolume per 0.7 s of frame time, so a fade-in takes about 0.7 s
		/// whatever the target.
		/// </summary>
		private IEnumerator FadeIn(AudioSource source, float endVolume) {
			while (source.volume < endVolume) {
				source.volume += endVolume * Time.deltaTime / 0.7f;
				yield return null;
			}
		}

		/// <summary>
		/// Fades out whichever source is playing, or the second one if neither is. The coroutine is
		/// kept so that ChangeMusic can cancel it.
		/// </summary>
		public void StopMusic() {
			AudioSource audioSrc;
			if (musicAudioSource.isPlaying) {
				audioSrc = musicAudioSource;
			}
			else {
				audioSrc = musicAudioSource2;
			}
			currentSong = "none";
			stopMusicRoutine = StartCoroutine(FadeOut(audioSrc, 3));
		}

		public void ChangeMusic(string musicName) {
			if (musicName == "stop") {
				StopMusic();
				return;
			}

			// The source may still be fading out; that fade would stop the new track.
			if (stopMusicRoutine != null) {
				StopCoroutine(stopMusicRoutine);
			}

			// Reuses the playing source, so the new clip replaces the old one with no cross-fade.
			// Setting volume 0 and time 0 restarts it silently before FadeIn, and the source's
			// loop setting is left as it was.
			AudioSource audioSrc;
			if (musicAudioSource.isPlaying) {
				audioSrc = musicAudioSource;
			}
			else {
				audioSrc = musicAudioSource2;
			}

			if (!TryFindSound(musicName, out var foundSound)) {
				Debug.LogWarning($"Couldn't find music of name '{musicName}'");
				return;
			}

			// Returns once the counter exceeds 1, for example at 2, leaving the current track and
			// currentSong unchanged.
			if (foundSound.name.Equals("bgm_switch_on") &&
				GameState.Instance.GetCounterValue("ia/mh_light_switch/pressed") > 1) {
				// Playing bgm_switch_on leads to weird bug if played twice
				return;
			}

			audioSrc.clip = foundSound.clip;
			audioSrc.volume = 0;
			audioSrc.time = 0;
			// A failed Play is only logged; the fade-in and the currentSong update still go ahead.
			try {
				audioSrc.Play();
			} catch (System.Exception ex) {
				Debug.LogError("Audio exception: " + ex.Message);
			}
			StartCoroutine(FadeIn(audioSrc, foundSound.volume));
			currentSong = musicName;
		}

		/// <summary>
		/// Chooses a track from GameState.CurrentScene and flags, then cross-fades from the playing
		/// source to the other one. Cases that end in a bare return leave the music unchanged.
		/// </summary>
		public void ResetMusic() {
			AudioSource audioSrc;
			AudioSource otherSrc;
			var newMusic = "";
			var currentScene = GameState.Instance.CurrentScene;
			if (musicAudioSource.isPlaying) {
				audioSrc = musicAudioSource;
				otherSrc = musicAudioSource2;
			}
			else {
				audioSrc = musicAudioSource2;
				otherSrc = musicAudioSource;
			}

			switch (currentScene) {
				case "Mainhall":
					// With the switch active and the pad dry, bgm_maintheme is chosen. A wet pad
					// gives the ghost theme whatever the switch state, and neither condition
					// returns.
					if (GameState.Instance.GetFlagValue("ia/mh_light_switch/active") && !GameState.Instance.GetFlagValue("itm/stamp_pad/wet")) {
						newMusic = "bgm_maintheme";
					}
					else if (GameState.Instance.GetFlagValue("itm/stamp_pad/wet")) {
						newMusic = "bgm_maintheme_ghost";
					}
					else
						return;
					break;
				case "Hallway1":
					if (GameState.Instance.GetFlagValue("skl/charm/learned")) {
						newMusic = "bgm_exploration";
					}
					else {
						newMusic = "bgm_maintheme";
					}
					break;
				case "StorageCloset":
					if (GameState.Instance.GetFlagValue("skl/charm/learned")) {
						newMusic = "bgm_exploration";
					}
					else {
						newMusic = "bgm_maintheme";
					}
					break;
				case "Reception":
					if (GameState.Instance.GetFlagValue("skl/charm/learned")) {
						newMusic = "bgm_exploration";
					}
					else {
						newMusic = "bgm_maintheme";
					}
					break;
				case "Hallway2":
					newMusic = "bgm_exploration";
					break;
				case "Clerk1Office":
					newMusic = "bgm_exploration_clerk1";
					break;
				case "ComputerOffice":
					newMusic = "bgm_exploration";
					break;
				case "Clerk2Office":
					newMusic = "bgm_exploration_clerk2";
					break;
				case "PoliticianOffice":
					newMusic = "bgm_exploration_politician";
					break;
				case "BreakRoom":
					newMusic = "bgm_exploration";
					break;
				case "FinanceOffice":
					newMusic = "bgm_exploration_finance";
					break;
				case "Clerk3Office":
					newMusic = "bgm_exploration_clerk3";
					break;
				case "Hallway3":
					newMusic = "bgm_exploration";
					break;
				case "ClerkTwinOffice":
					newMusic = "bgm_exploration_clerktwin";
					break;
				case "VaseRoom":
					newMusic = "bgm_exploration";
					break;
				case "MaintenanceRoom":
					newMusic = "bgm_exploration";
					break;
				case "TreasureRoom":
					newMusic = "bgm_maintheme";
					break;
				case "CollapseHallway":
					return;
				case "FitnessRoom":
				case "Hallway4":
					if (GameState.Instance.GetFlagValue("ia/player/motivated_himself") && !GameState.Instance.GetFlagValue("ia/dog/follows_player")) {
						newMusic = "bgm_maintheme_somber";
					} else if (GameState.Instance.GetFlagValue("ia/dog/follows_player")) {
						newMusic = "bgm_maintheme_doggo";
					}
					else
						return;
					break;
				case "InnerYard":
				case "Hallway5":
					if (GameState.Instance.GetFlagValue("ia/player/motivated_himself") && !GameState.Instance.GetFlagValue("ia/dog/follows_player")) {
						newMusic = "bgm_maintheme_somber";
					}
					else if (GameState.Instance.GetFlagValue("ia/dog/follows_player")) {
						newMusic = "bgm_maintheme";
					}
					else
						return;
					break;
				case "SecurityRoom1":
				case "SecurityRoom2":
				case "SecurityRoom3":
					newMusic = "bgm_exploration";
					break;
				case "FinalRoom":
					if (!GameState.Instance.GetFlagValue("ia/final_battle/won")) {
						newMusic = "bgm_exploration_politician";
					}
					else
						newMusic = "bgm_maintheme_somber";
					break;
				default:
					Debug.LogWarning($"Could not find music for scene '{currentScene}'. Playing default 'bgm_exploration'");
					newMusic = "bgm_exploration";
					break;
			}

			if (!TryFindSound(newMusic, out var foundSound)) {
				Debug.LogWarning($"Couldn't find music with name '{newMusic}'");
				return;
			}
			
			// Switches only when the chosen clip differs or the source has stopped, so re-entering
			// a scene with the same track keeps it playing.
			if (foundSound.clip != audioSrc.clip || !audioSrc.isPlaying) {
				otherSrc.clip = foundSound.clip;
				otherSrc.volume = 0;
				otherSrc.loop = foundSound.loop;
				otherSrc.Play();
				if (!currentSong.IsNullOrEmpty()) {
					// A track of the same family continues at the same sample, as in
					// bgm_exploration to bgm_exploration_clerk1. Exploration to maintheme starts
					// from the beginning.
					if (newMusic.StartsWith("bgm_exploration") && currentSong.StartsWith("bgm_exploration")) {
						otherSrc.timeSamples = audioSrc.timeSamples;
					}
					else if (newMusic.StartsWith("bgm_maintheme") && currentSong.StartsWith("bgm_maintheme")) {
						otherSrc.timeSamples = audioSrc.timeSamples;
					}
				}
				StartCoroutine(FadeOut(audioSrc, 0.7f));
				StartCoroutine(FadeIn(otherSrc, foundSound.volume));
				currentSong = newMusic;
			}
		}

		/// <summary>
		/// SingleOrDefault returns null when no Sound has the name and throws if two share it.
		/// Callers log their own warning on top of this one.
		/// </summary>
		private bool TryFindSound(string soundName, out Sound sound) {
			sound = sounds.SingleOrDefault(s => s.name.Equals(soundName));
			if (sound is null) {
				Debug.LogWarning("Sound \"" + soundName + "\" not found");
				return false;
			}

			return true;
		}
	}
}
