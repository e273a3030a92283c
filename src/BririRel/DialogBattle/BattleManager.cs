/*
 * Runs one dialog battle. StartDialogBattle loads the character's battle data, resolves the
 * difficulty and bullet patterns, and shows the intro phrases. After that, rounds alternate
 * between a timed projectile phase in the battle box and a choice phase where the player picks a
 * skill option. A picked option plays its phrases and applies its action to both health bars. It
 * then moves to a next stage, retries the current one, or leaves through SceneChangeManager on a
 * win or a player death. currentStageId, retryingStage and currentOptions carry state between
 * these phases.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BririRel.Audio;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.SceneChange;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using BririRel.State;
using TMPro;
using UnityEngine;
using Action = BririRel.Serialization.Schema.Action;
using Debug = UnityEngine.Debug;

namespace BririRel.DialogBattle
{
    public class BattleManager : MonoBehaviour
    {
        private const string dialogBattleImageLocation = "DBImages";
        /// <summary>
        /// Seconds the projectile phase lasts, on top of the battle box's own startDelay; see
        /// EndSpawningAfterDelay.
        /// </summary>
        [SerializeField] private float battleDuration = 10f;
        [SerializeField] private BattleBoxManager battleBox;

        [SerializeField] private SkillEntryBox skillEntryBox;

        [SerializeField] private Healthbar playerHealth;

        [SerializeField] private BattleActorSpeakerImage playerSpeakerImage;

        [SerializeField] private Healthbar enemyHealth;

        [SerializeField] private BattleActorSpeakerImage opponentSpeakerImage;

        [SerializeField] private TextMeshProUGUI skipBattlesText;

        [SerializeField] private TextMeshProUGUI easyBattleText;

        [SerializeField] private DialogViewController dialogViewController;

        private CharacterDialogBattleData characterBattleInfo;
        private BririRel.Serialization.Schema.DialogBattle dialogBattle;

        /// <summary>
        /// Holds the skill options in the same order and count as the entries last given to the
        /// choice menu, so the index the menu reports maps straight into this list.
        /// </summary>
        private List<SkillOption> currentOptions;

        // caches use for current stage
        private string currentStageId;
        /// <summary>
        /// Set after an option without nextStage, so the next choice phase opens with the stage's
        /// retryPhrase instead of its introPhrase.
        /// </summary>
        private bool retryingStage;

        //cache used for cache and patterns of battle
        private string baseDifficulty;
        /// <summary>
        /// Patterns the battle-level patternSelection yields for the base difficulty. Stages that
        /// keep that difficulty and give no selection reuse them; null when no valid base
        /// difficulty exists.
        /// </summary>
        private string[] basePatterns;

        //used to skip the shooting questions/battlephase
        private bool omitBattleBox;

        private void Start()
        {
            dialogViewController.HideChoice();
        }

        public void StartDialogBattle(string characterId, string battleId)
        {
            // The EasyDB preference counts as on only when it is 1; Update can toggle it during
            // the battle.
            easyBattleText.enabled = PlayerPrefs.GetInt("EasyDB", 0) == 1;
            InputStateManager.Instance.State = InputState.Dialog;
            // Order matters: GetResources sets currentStageId and the battle box setup that
            // PrepareChoices and StartFight read.
            GetResources(characterId, battleId);
            PrepareChoices();
            StartFight();
        }

        public void ReplenishHealth()
        {
            // The Healthbar setter ignores this while invincible, and a bar already at 100 stays
            // untouched without a popup.
            playerHealth.Health = 100;
            enemyHealth.Health = 100;
        }

        private void GetResources(string characterId, string battleId)
        {
            playerSpeakerImage.SetSpeaker("player");
            opponentSpeakerImage.SetSpeaker(characterId);
            characterBattleInfo = DialogBattleDataManager.Instance.CharacterBattleInfo[characterId];
            dialogBattle = characterBattleInfo.dialogBattles[battleId];

            // process and cache difficulty and patterns
            if (!DialogBattleDataManager.Instance.Difficulties.ContainsKey(dialogBattle.difficulty))
            {
                Debug.LogWarning(
                    $"Base difficulty level '{dialogBattle.difficulty}' for dialogBattle '{battleId}' couldn't be found. "+
                     "Every stage has to define it's own difficulty now or errors will occur."
                );
            }
            else
            {
                // baseDifficulty is only set when the name exists, so later code uses it as a key
                // without checking again; null means each stage must name its own difficulty.
                this.baseDifficulty = dialogBattle.difficulty;
            }

            // Entries starting with '-' name patterns to drop. Only plain names are used as given;
            // only '-' entries give the base difficulty's patterns minus the named ones; a mix
            // keeps just the plain names. For example ["-a", "-b"] against patterns a, b, c gives
            // [c].
            if (dialogBattle.patternSelection != null && dialogBattle.patternSelection.Length > 0)
            {
                int numBlacklists = dialogBattle.patternSelection.Count(p => p.StartsWith("-"));
                if (numBlacklists == 0)
                {
                    basePatterns = dialogBattle.patternSelection;
                }
                else if(numBlacklists == dialogBattle.patternSelection.Length)
                {
                    // Without a base difficulty there is nothing to blacklist from; the stages
                    // then bring their own difficulties and patterns.
                    if (baseDifficulty != null)
                        basePatterns = DialogBattleDataManager.Instance.Difficulties[baseDifficulty].patterns.Keys.Except(
                            dialogBattle.patternSelection.Select(s => s.Substring(1))
                        ).ToArray();
                }
                else
                {
                    Debug.LogWarning($"Mix of blacklist and whitelist patterns at battleId: {battleId}. Ignoring all blacklists");
                    basePatterns = dialogBattle.patternSelection.Where(p => !p.StartsWith("-")).ToArray();
                }
            }
            else if (baseDifficulty != null)
            {
                // No selection at all means every pattern of the base difficulty.
                basePatterns = DialogBattleDataManager.Instance.Difficulties[baseDifficulty].patterns.Keys.ToArray();
            }
            // UpdateStage configures the battle box for the root stage and relies on
            // baseDifficulty and basePatterns set above.
            UpdateStage(dialogBattle.root);
            battleBox.easyDB = PlayerPrefs.GetInt("EasyDB", 0) == 1;
            battleBox.Initialize();
        }

        /// <summary>
        /// Builds menu entries for the current stage's options whose requirements GameState
        /// accepts, filling currentOptions in step so both lists keep equal length and order.
        /// </summary>
        private List<SelectionEntry> PrepareChoices()
        {
            HashSet<string> cache = new HashSet<string>();
            List<SelectionEntry> selectionEntries = new List<SelectionEntry>();
            currentOptions = new List<SkillOption>();
            var skillOptions = dialogBattle.dialogStages[currentStageId].skillOptions;
            foreach (var skillOption in skillOptions)
            {
                if (GameState.Instance.CheckRequirementList(skillOption.require))
                {
                    // Empathy options skip the duplicate check; other options are told apart only
                    // by id, so two met options with one id look identical.
                    if (skillOption.skill != SkillType.Empathy)
                    {
                        if (cache.Contains(skillOption.id))
                        {
                            Debug.LogError($"Multiple entries with {skillOption.id} which requirements are met in stage {currentStageId}. The user won't be able to tell them apart." +
                                           $" If this is intended they should behave the same so please use the 'displayCount' option to display them multiple times.");
                        }

                        cache.Add(skillOption.id);
                    }

                    SelectionEntry se = GetSelectionEntry(skillOption);
                    // A displayCount of 0 means once. Otherwise the option and its entry are added
                    // that many times, so 3 gives three identical rows that all map to the same
                    // option; the post-decrement loop runs exactly displayCount times.
                    int displayCount = skillOption.displayCount == 0 ? 1 : skillOption.displayCount;
                    while(displayCount --> 0)
                    {
                        currentOptions.Add(skillOption);
                        selectionEntries.Add(se);
                    }
                }
            }
            return selectionEntries;
        }

        private SelectionEntry GetSelectionEntry(SkillOption skillOption)
        {
            // Empathy options unlock through the learned skill named empathy, every other option
            // through a skill named like its id.
            string skillType =
                skillOption.skill == SkillType.Empathy
                    ? "empathy"
                    : skillOption.id;

            if (GameState.Instance.SkillState.IsSkillLearned(skillType))
            {
                return new SelectionEntry(skillOption.id, skillOption.color, "unknown_key", true);
            }

            // An unlearned option keeps its slot, so indexes stay aligned with currentOptions, but
            // shows as an unselectable placeholder.
            return new SelectionEntry("unlearned_skill", SelectionMarker.notSelectableListEntryColor, "unknown_key", false);
        }

        private void StartFight()
        {
            // The battle's intro phrases come first; the projectile phase starts only after the
            // last one.
            DisplayDialog(dialogBattle.introPhrase, StartBattleMinigame);
        }

        private void StartBattleMinigame()
        {
            playerSpeakerImage.SetSpeaking(false);
            opponentSpeakerImage.SetSpeaking(false);
            // omitBattleBox skips the projectile phase and goes straight to the choice phase.
            if (!omitBattleBox)
            {
                dialogViewController.HideDialog();
                battleBox.gameObject.SetActive(true);
                battleBox.StartSpawningProjectiles();
                // The coroutine ends the phase after its timer and opens the choice phase;
                // EndBattleDueToPlayerDeath cancels it through StopAllCoroutines.
                StartCoroutine(EndSpawningAfterDelay());
            }
            else
            {
                EnterChoicePhase(dialogBattle.dialogStages[currentStageId]);
            }
        }

        private void StopBattleMinigame()
        {
            battleBox.gameObject.SetActive(false);
        }

        private void EnterChoicePhase(DialogStage currentStage)
        {
            // A retry shows the stage's retryPhrase when it has entries, otherwise the intro
            // phrases.
            List<Phrase> phrases = (retryingStage && currentStage.retryPhrase != null && currentStage.retryPhrase?.Count > 0)
                ? currentStage.retryPhrase
                : currentStage.introPhrase;
            // All phrases but the last play in sequence, and the last then stays on screen with
            // the menu. With one phrase the count is 0 and the callback runs at once. With none
            // the count is -1, the range check sends it to the callback, and only the menu
            // appears.
            DisplayDialog(phrases, 0, phrases.Count-1, delegate ()
            {
                if (phrases.Count > 0)
                {
                    Phrase last = phrases.Last();
                    // A null speaker is looked up as an empty key; an unknown speaker falls back
                    // to white.
                    UIResourceManager.Instance.ActorInformations.TryGetValue(last.speaker ?? "", out ActorInformation ai);
                    dialogViewController.ChangeColor(ai != null ? ai.color : Color.white, DialogSection.DialogBattle);
                    dialogViewController.DisplayDialog(last.phrase, last.speaker, false, true, InteractionHighlight.None, null);
                }
                // Choices are rebuilt here so requirements match the current GameState; the chosen
                // index selects from the currentOptions this fills.
                dialogViewController.DisplayChoice(PrepareChoices(), delegate (int index)
                {
                    dialogViewController.HideChoice();
                    ExecuteSkillOption(currentOptions[index]);
                });
            });
        }

        private void UpdateStage(string nextStageId)
        {
            this.currentStageId = nextStageId;
            // The special id @btl/lastStage redirects to the stage id stored in GameState under
            // tmp/lastStage.
            if (currentStageId.Equals("@btl/lastStage"))
            {
                currentStageId = GameState.Instance.GetStringValue("tmp/lastStage");
            }
            ConfigureBattleBoxDifficultyAndPatterns(currentStageId);
        }

        /// <summary>
        /// A stage's own difficulty wins over the base one. usingBaseDifficulty is true when the
        /// stage names the base difficulty or none, and only then are the cached basePatterns
        /// reused.
        /// </summary>
        private void ConfigureBattleBoxDifficultyAndPatterns(string stageId)
        {
            DialogStage stage = dialogBattle.dialogStages[stageId];
            bool usingBaseDifficulty = false;
            if (stage.difficulty != null)
            {
                battleBox.currentDifficulty = DialogBattleDataManager.Instance.Difficulties[stage.difficulty];
                usingBaseDifficulty = stage.difficulty.Equals(baseDifficulty);
            }
            else if(baseDifficulty != null)
            {
                battleBox.currentDifficulty = DialogBattleDataManager.Instance.Difficulties[baseDifficulty];
                usingBaseDifficulty = true;
            }
            else
            {
                Debug.LogError($"No difficulty given for stage '{stageId}' and no base difficulty given as well.");
            }

            // for patterns we can re-process, so need caching and checking
            if (stage.patternSelection != null && stage.patternSelection.Length > 0)
            {
                // Same whitelist and blacklist rules as in GetResources, but blacklists subtract
                // from the difficulty just given to the battle box.
                int numBlacklists = stage.patternSelection.Count(p => p.StartsWith("-"));
                if (numBlacklists == 0)
                {
                    battleBox.currentPatterns = stage.patternSelection;
                }
                else if(numBlacklists == stage.patternSelection.Length)
                {
                    battleBox.currentPatterns = battleBox.currentDifficulty.patterns.Keys.Except(
                        stage.patternSelection.Select(s => s.Substring(1))
                    ).ToArray();
                }
                else
                {
                    Debug.LogWarning($"Mix of blacklist and whitelist patterns at stageId: {stageId}. Ignoring all blacklists");
                    battleBox.currentPatterns = stage.patternSelection.Where(p => !p.StartsWith("-")).ToArray();
                }
                
                
            }
            else if (usingBaseDifficulty)
            {
                // Without a stage selection, the base difficulty's patterns come from the cache
                // GetResources filled.
                battleBox.currentPatterns = basePatterns;
            }
            else
            {
                // A different difficulty without a selection uses all of its patterns.
                battleBox.currentPatterns = battleBox.currentDifficulty.patterns.Keys.ToArray();
            }
        }

        private void ExecuteSkillOption(SkillOption skillOption)
        {
            playerSpeakerImage.SetSkillAnimation(skillOption.skill);
            // The sound name is skill_ plus the lowercased enum name, e.g. skill_empathy.
            string skillString = "skill_" + skillOption.skill.ToString().ToLower();
            Singleton<AudioManager>.Instance.Play(skillString);
            DisplayDialog(skillOption.phrases, delegate
            {
                // ExecuteActions returns false once the battle has ended, and then no new round
                // starts.
                if (ExecuteActions(skillOption.action))
                {
                    // An option with nextStage moves on and clears the retry flag; without it the
                    // same stage repeats, marked as a retry.
                    if (skillOption.nextStage != null)
                    {
                        UpdateStage(skillOption.nextStage);
                        retryingStage = false;
                    }
                    else
                    {
                        retryingStage = true;
                    }
                    StartBattleMinigame();
                }
            });
        }

        /// <summary>
        /// Applies an option's action and reports whether the battle goes on; a null action returns
        /// true. The check order settles ties: forced loss, then player death, then forced win, so
        /// an action that empties both bars is a loss.
        /// </summary>
        private bool ExecuteActions(Action actions)
        {
            if (actions != null)
            {
                if (actions.define != null)
                {
                    GameState.Instance.ExecuteDefines(actions.define);
                }
                if(actions.damage > 0)
                {
                    Singleton<AudioManager>.Instance.Play("stone_breaking2");
                }
                // Subtracting 0 leaves a bar untouched, since the Healthbar setter ignores
                // unchanged values.
                enemyHealth.Health -= actions.damage;
                playerHealth.Health -= actions.selfDamage;
                if (actions.forceLoseNoLosePhrase)
                {
                    playerHealth.Health = 0;
                    EndBattleDueToPlayerDeath(false);
                    return false;
                }
                if (playerHealth.Health <= 0)
                {
                    EndBattleDueToPlayerDeath();
                    return false;
                }
                if (actions.forceWin)
                {
                    enemyHealth.Health = 0;
                }
                // A win plays the optional winPhrase before leaving the battle with false.
                if (enemyHealth.Health <= 0)
                {
                    if (dialogBattle.winPhrase != null)
                    {
                        DisplayDialog(dialogBattle.winPhrase, delegate
                        {
                            Singleton<SceneChangeManager>.Instance.LeaveDialogBattle(false);
                        });
                    }
                    else
                    {
                        Singleton<SceneChangeManager>.Instance.LeaveDialogBattle(false);
                    }
                    return false;
                }

                
            }
            return true;
        }

        /// <summary>
        /// Ends the battle as a loss. It stops the projectile timer, hides the battle box and turns
        /// off the player's blood effect. The lose phrase, when wanted and present, plays before
        /// leaving, and LeaveDialogBattle gets the negated noDying flag on every path.
        /// </summary>
        public void EndBattleDueToPlayerDeath(bool displayLosePhrase = true)
        {
            Singleton<AudioManager>.Instance.Play("battle_failure");
            StopAllCoroutines();
            StopBattleMinigame();
            battleBox.player.bloodEffect.enabled = false;
            if (displayLosePhrase)
            {
                if (dialogBattle.losePhrase != null)
                {
                    DisplayDialog(dialogBattle.losePhrase, delegate
                    {
                        Singleton<SceneChangeManager>.Instance.LeaveDialogBattle(!dialogBattle.noDying);
                    });
                }
                else
                {
                    Singleton<SceneChangeManager>.Instance.LeaveDialogBattle(!dialogBattle.noDying);
                }
            }
            else
            {
                Singleton<SceneChangeManager>.Instance.LeaveDialogBattle(!dialogBattle.noDying);
            }
        }

        private IEnumerator EndSpawningAfterDelay()
        {
            // Waits the battle duration plus the box's start delay, then on StopProjectileSpawning
            // and half a second more before switching to choices.
            yield return new WaitForSeconds(battleDuration + battleBox.startDelay);
            yield return battleBox.StopProjectileSpawning();
            yield return new WaitForSeconds(0.5f);
            StopBattleMinigame();
            EnterChoicePhase(dialogBattle.dialogStages[currentStageId]);
        }

        /// <summary>
        /// The phrase sequence in progress and what runs after its last phrase; each new
        /// DisplayDialog call overwrites both.
        /// </summary>
        private IEnumerator<Phrase> CurrentPhrases { get; set; }

        private System.Action EndOfPhrases { get; set; }

        private void DisplayDialog(List<Phrase> phrases, int index, int count, System.Action callback)
        {
            // Empty or out-of-range slices go straight to the callback instead of reaching
            // GetRange.
            if (count == 0 || index+count > phrases.Count || index+count <= 0)
            {
                callback();
                return;
            }
            DisplayDialog(phrases.GetRange(index, count), callback);
        }

        private void DisplayDialog(IList<Phrase> phrases, System.Action callback)
        {
            if (phrases.Count == 0)
            {
                callback();
                return;
            }
            // DisplayNextPhrase is handed to the dialog view as its continuation, so each finished
            // phrase pulls the next from this enumerator until EndOfPhrases fires.
            CurrentPhrases = phrases.GetEnumerator();
            EndOfPhrases = callback;
            DisplayNextPhrase();
        }

        private void DisplayNextPhrase()
        {
            if (CurrentPhrases.MoveNext())
            {
                Phrase currentPhrase = CurrentPhrases.Current;
                // A phrase's defines and events take effect as it appears.
                GameState.Instance.ExecuteDefines(currentPhrase.define);
                foreach (string eventName in currentPhrase.events)
                {
                    InteractableEventManager.Invoke(eventName);
                }
                UIResourceManager.Instance.ActorInformations.TryGetValue(currentPhrase.speaker ?? "", out ActorInformation ai);
                dialogViewController.ChangeColor(ai != null ? ai.color : Color.white, DialogSection.DialogBattle);
                dialogViewController.DisplayDialog(currentPhrase.phrase, currentPhrase.speaker, false, false, InteractionHighlight.None, DisplayNextPhrase);
            }
            else
            {
                EndOfPhrases();
            }
        }

        private void Update()
        {
            // Toggles the EasyDB preference and applies it at once to the label and the battle
            // box, so it can change mid-battle.
            if (UnityEngine.Input.GetButtonDown("ToggleEasyDB"))
            {
                var old = PlayerPrefs.GetInt("EasyDB", 0) == 1;
                old = !old;
                PlayerPrefs.SetInt("EasyDB", (old) ? 1 : 0);
                Debug.Log("Easy Dialog Battle: " + old);
                easyBattleText.enabled = old;
                battleBox.easyDB = old;
            }
        }
    }
}
