/*
 * Runs the dialog interactions attached to interactables. InteractionManager is a lazily created
 * singleton. It loads every InteractableBehavior from resource JSON and resolves an identifier and
 * action to an Interaction, falling back to the "default" interactable when allowed. It wraps that
 * Interaction in an InteractionTraverser held as CurrentInteraction. Each ContinueInteraction call
 * first finalizes what the previous entry left pending (a jump, battle or end), then asks the
 * traverser to advance and presents the result through the DialogViewController, audio or a fade.
 * Dialog and choice callbacks call ContinueInteraction again, so control cycles between UI and
 * manager until CloseInteraction clears CurrentInteraction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BririRel.Audio;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.SceneChange;
using BririRel.SkillSystem;
using BririRel.State;
using BririRel.Serialization;
using BririRel.Serialization.Converter;
using BririRel.Serialization.Schema;


namespace BririRel.Interactable
{
    /// <summary>
    /// Walks one Interaction's entry graph against GameState. _nextEntries holds the candidates for
    /// the next step and NextEntryIndex the chosen one. CurrentEntry is the last entry executed, so
    /// after TraverseInteraction the On* properties tell the caller what to present or do next.
    /// </summary>
    public class InteractionTraverser
    {
        // ### Properties ### //
        private string InteractableId { get; }
        /// <summary>
        /// When set, defines and requirements are passed through
        /// NumerateDefinitions/NumerateRequirements with InteractableId and this value before they
        /// reach GameState.
        /// </summary>
        private int? NumericValue { get; }
        
        private Interaction Interaction { get; }
        
        /// <summary>
        /// True until the first TraverseInteraction sets CurrentEntry.
        /// </summary>
        public bool InInitialState => CurrentEntry == null;
        
        public IReadOnlyList<InteractionEntry> NextEntries => _nextEntries;
        private List<InteractionEntry> _nextEntries = new List<InteractionEntry>();
        public int NextEntryIndex { get; private set; } = 0;
        public InteractionEntry CurrentEntry { get; private set; }
        /// <summary>
        /// Set by TraverseInteraction from a pending fading candidate, and cleared when the next
        /// call passes that entry.
        /// </summary>
        public float? FadeDuration { get; private set; }
        
        // Type of CurrentEntry
        public bool OnText => CurrentEntry?.Displayable ?? false;
        public bool OnAudio => CurrentEntry?.Audible ?? false;
        public bool OnMusic => CurrentEntry?.Music ?? false;
        /// <summary>
        /// A single successor is never offered as a choice, even on a choice entry.
        /// </summary>
        public bool OnChoice => _nextEntries.Count > 1 && (CurrentEntry?.choice ?? false);
        /// <summary>
        /// Reached when an EndDialog entry cleared the list or no successor passed its requirements
        /// and no default existed.
        /// </summary>
        public bool OnEnd => _nextEntries.Count == 0;
        
        public bool OnBattle => CurrentEntry?.TriggersBattle ?? false;
        public bool OnJump => CurrentEntry?.Jumping ?? false;
        /// <summary>
        /// True only between the two calls a fading candidate needs: its fade is stored in
        /// FadeDuration but the entry has not been executed yet.
        /// </summary>
        public bool OnFade => !OnEnd && _nextEntries[NextEntryIndex].Fading && FadeDuration != null;
        // ### Constructors ### //
        public InteractionTraverser(Interaction interaction, string interactableId, int? numericValue = null)
        {
            Interaction = interaction;
            InteractableId = interactableId;
            NumericValue = numericValue;
            
            // Seeds the candidates so the first TraverseInteraction executes the root entry.
            _nextEntries.Add(interaction.RootEntry);
        }
        
        // ### Public Methods ### //
        public bool TraverseInteraction()
        {
            // Executes entries back to back, starting from the selected candidate, until one is
            // displayable or audible, a choice or end is reached, or a jump or battle stops the
            // chain. Returns whether the caller has something to present, and throws in the end
            // state.
            if (_nextEntries.IsNullOrEmpty())
                throw new InvalidOperationException("No current Entry to operate on");

            // A fading candidate takes two calls. The first only records its fade and returns
            // false without executing anything, which leaves OnFade true for the caller. The
            // second call clears FadeDuration and proceeds. Only the entry this call starts with
            // is checked; entries reached inside the loop run without a fade.
            if (_nextEntries[NextEntryIndex].Fading && !OnFade)
            {
                FadeDuration = _nextEntries[NextEntryIndex].fade;
                return false;
            }

            if (OnFade)
                FadeDuration = null;

            InteractionEntry currentEntry;
            var hasDisplayableSimultaneousEntry = false;
            do
            {
                currentEntry = _nextEntries[NextEntryIndex];
                // Later loop iterations and later calls default to the first candidate unless
                // SelectNextEntry changes it.
                NextEntryIndex = 0;

                // Defines run before successors are chosen, so the requirement checks below see
                // the state this entry just set.
                if (NumericValue != null)
                {
                    var numerateDefine = currentEntry.define.NumerateDefinitions(InteractableId, NumericValue.Value);
                    GameState.Instance.ExecuteDefines(numerateDefine);
                }
                else
                {
                    GameState.Instance.ExecuteDefines(currentEntry.define);
                }

                foreach (var eventCaseIdentifier in currentEntry.events)
                {
                    InteractableEventManager.Invoke(eventCaseIdentifier);
                }

                // Only warns; the self-reference is still followed.
                if (!currentEntry.nextEntries.IsNullOrEmpty() && currentEntry.nextEntries.Contains(currentEntry.key))
                {
                    Debug.LogWarning("nextEntries of the current entry contains itself. This might be an indication of an unintended loop.");
                }

                // Once a displayable or audible entry runs, the loop exits after computing its
                // successors, so that entry becomes CurrentEntry for the caller to present.
                if (currentEntry.Displayable || currentEntry.Audible)
                    hasDisplayableSimultaneousEntry = true;

                // An ending entry empties the candidates, making OnEnd true; its successors are
                // never looked up.
                if (currentEntry.EndDialog) // Enter End State
                {
                    _nextEntries.Clear();
                    break;
                }
            
                // Get next available Entries
                if (NumericValue != null)
                {
                    // Successors are the entries named in nextEntries and found in
                    // interactionEntries whose requirement list passes. In the numeric case each
                    // requirement is numerated first.
                    _nextEntries = Interaction.interactionEntries
                        .GetAvailableValues(currentEntry.nextEntries)
                        .Where(entry =>
                        {
                            var requirements = entry.require.ConvertAll(require => require.NumerateRequirements(InteractableId, NumericValue.Value));
                            return GameState.Instance.CheckRequirementList(requirements);
                        })
                        .ToList();
                }
                else
                {
                    _nextEntries = Interaction.interactionEntries.GetAvailableValues(currentEntry.nextEntries)
                        .Where(entry => GameState.Instance.CheckRequirementList(entry.require))
                        .ToList();
                }

                // Zero successors fall back to defaultEntry or end the dialog. One successor
                // continues the chain unless this entry starts a battle. Several are allowed only
                // on a choice entry and always stop the loop so the choice can be shown.
                switch (_nextEntries.Count)
                {
                    case 0:
                        if (!currentEntry.defaultEntry.IsNullOrEmpty()) // Default Connection
                        {
                            // The default entry is added without checking its requirements.
                            _nextEntries.Add(Interaction.interactionEntries[currentEntry.defaultEntry]);
                            goto case 1;
                        }
                        // No Next Entries available
                        Debug.LogWarning("End dialog through no next Entries fulfilling all requirements:");
                        Interaction.interactionEntries
                            .GetAvailableValues(currentEntry.nextEntries)
                            .ForEach(entry => Debug.Log(entry.key));
                        // Leaves _nextEntries empty, so OnEnd becomes true.
                        goto endLoop;
                    case 1: // One Next Entry
                        // Stops so the caller can enter the battle before the single successor
                        // runs.
                        if (currentEntry.TriggersBattle) // Battle Connection
                            goto endLoop;
                        break;
                    default:
                    {
                        // Without a choice there is no way to pick among several passing
                        // successors. This branch logs each one and, for every passing
                        // requirement, the current flag, counter and string values of its keys,
                        // then throws.
                        if (!currentEntry.choice)
                        {
                            Debug.LogError("######## Not a choice and multiple next entries #########");
                            Debug.LogError("At Entry: " + currentEntry.key);
                            Debug.LogError("############### All Entries that are true ###############");
                            _nextEntries.ForEach(entry =>
                            {
                                Debug.LogError(NumericValue != null ? 
                                    $"Entry: {entry.key} - Require: {GameState.Instance.CheckRequirementList(entry.require.ConvertAll(require => require.NumerateRequirements(InteractableId, NumericValue.Value)))}" : 
                                    $"Entry: {entry.key} - Require: {GameState.Instance.CheckRequirementList(entry.require)}");
                            });
                            Debug.LogError("#############################################");
                            _nextEntries.ForEach(entry =>
                            {
                                Debug.LogError("##### " + entry.key + " #####");
                                if (entry.require.Count == 0)
                                {
                                    Debug.Log("No require");
                                    return;
                                }
                                for (int i = 0; i < entry.require.Count; i++)
                                {
                                    var require = entry.require[i];
                                    if(NumericValue != null)
                                        require = require.NumerateRequirements(InteractableId, NumericValue.Value);
                                    if (GameState.Instance.CheckRequirement(require))
                                    {
                                        if(entry.require.Count > 1)
                                            Debug.LogError($"Require [{i}] {new string('-', 38)}");
                                        require.flagRequirements.ForEach(pair =>
                                        {
                                            Debug.LogError($"{pair.Key} - {GameState.Instance.GetFlagValue(pair.Key)}");
                                        });
                                        require.counterRequirements.ForEach(pair =>
                                        {
                                            Debug.LogError($"{pair.Key} - {GameState.Instance.GetCounterValue(pair.Key)}");
                                        });
                                        require.valueRequirements.ForEach(pair =>
                                        {
                                            Debug.LogError($"{pair.Key} - {GameState.Instance.GetStringValue(pair.Key)}");
                                        });
                                    }
                                }
                            });
                            Debug.LogError("#############################################");
                            throw new InvalidOperationException("Not a choice and multiple next entries");
                        }
                  
                        // Forces the caller to present the choice even when this entry has neither
                        // text nor audio.
                        hasDisplayableSimultaneousEntry = true;
                        goto endLoop;
                    }
                }

                // A jump stops the chain so the caller can resolve jumpTo before any successor
                // runs.
                if (currentEntry.Jumping)
                    break;
            } while (!hasDisplayableSimultaneousEntry);
            // Successors computed alongside a jump are replaced if the caller's jump succeeds, so
            // having both set is only logged.
            endLoop:
            if (currentEntry.Jumping && _nextEntries.Count > 0)
            {
                Debug.LogError(currentEntry.choice ? 
                    $"Jumping to {currentEntry.jumpTo} while also choice was defined to:\n{string.Join("\n", _nextEntries)}" : 
                    $"Jumping to {currentEntry.jumpTo} while also nextEntry was defined to: {_nextEntries.First()}");
            }

            // Only the last entry executed is kept; earlier ones in the chain are not recorded.
            CurrentEntry = currentEntry;
            return hasDisplayableSimultaneousEntry;
        }
        
        /// <summary>
        /// Picks which candidate the next TraverseInteraction executes; an index at or past
        /// NextEntries.Count throws.
        /// </summary>
        public void SelectNextEntry(int index)
        {
            if (index >= _nextEntries.Count)
                throw new ArgumentOutOfRangeException($"{nameof(NextEntries)} does not contain enough entries for selection index '{index}'");
            NextEntryIndex = index;
        }

        /// <summary>
        /// Replaces all candidates with the named entry so the next TraverseInteraction starts
        /// there.
        /// </summary>
        public void JumpToEntryOnNextCall(string interactionEntryId)
        {
            _nextEntries.Clear();
            _nextEntries.Add(Interaction.interactionEntries[interactionEntryId]);
        }
    }
    
    /// <summary>
    /// Per-speaker display data looked up by speaker name from UIResourceManager; only color is
    /// read here.
    /// </summary>
    public class ActorInformation
    {
        public Color color;
        public string dialogBattleImagePath;
    }
    
    /// <summary>
    /// Instance builds the singleton on first access, which loads every interactable and looks up
    /// the DialogViewController in the scene.
    /// </summary>
    public class InteractionManager
    {
        private static InteractionManager _instance;
        public static InteractionManager Instance => _instance ?? Initialize();
        
        private const string InteractionPath = "interactableBehavior";
        /// <summary>
        /// Keyed by each behavior's interactableId and filled once by LoadInteractions.
        /// </summary>
        public Dictionary<string, InteractableBehavior> Interactables { get; }
        
        private const string DefaultInteractableIdentifier = "default";
        /// <summary>
        /// Null when no interaction runs; dialog callbacks reach it through Instance.
        /// </summary>
        public InteractionTraverser CurrentInteraction { get; private set; }
        public bool ActiveInteraction => CurrentInteraction != null;
        
        private const string AudioPathsFileName = "audioPaths";
        /// <summary>
        /// Loaded from the audioPaths resource when the type is first initialized, independent of
        /// the singleton.
        /// </summary>
        public static Dictionary<string, string> AudioPaths { get; } = SerializationSystem.LoadResourceJson<Dictionary<string, string>>(AudioPathsFileName);
        
        private DialogViewController DialogViewController { get; set; }

        // ### Public Methods ### //
        public bool AcquireDialogViewController()
        {
            // Keeps the found controller; ContinueInteraction uses this stored reference. A false
            // result means none was found.
            DialogViewController = UnityEngine.Object.FindObjectOfType<DialogViewController>();
            return DialogViewController != null;
        }

        /// <summary>
        /// Resolves an identifier and action to an interaction and installs a new traverser as
        /// CurrentInteraction. With defaultFallback, a missing interactable or missing action
        /// switches to the "default" interactable. Without it, or when the interaction has no
        /// entries, the current interaction is aborted and false is returned. With startTraversing
        /// false the traverser is only prepared, which is how JumpInteraction uses it.
        /// </summary>
        public bool HandleInteraction(
            string interactableIdentifier,
            ActionType actionType,
            bool defaultFallback = true,
            bool startTraversing = true)
        {
            // The identifier is replaced by the parser's output; numericValue goes into the
            // traverser to numerate defines and requirements.
            if (Utility.TryParseNumericInteractableId(interactableIdentifier, out interactableIdentifier, out var numericValue))
            {
                Debug.Log($"Numeric Interactable: {interactableIdentifier}${numericValue}");
            }
            
            if (!Interactables.ContainsKey(interactableIdentifier))
            {
                if (defaultFallback)
                {
                    Debug.Log($"Interactable with identifier: '{interactableIdentifier}' not found. Fallback to '{DefaultInteractableIdentifier}'...");
                    interactableIdentifier = DefaultInteractableIdentifier;
                }
                else
                {
                    Debug.LogError($"Interactable with identifier: '{interactableIdentifier}' not found");
                    AbortInteraction();
                    return false;
                }
            }
            
            var interactable = Interactables[interactableIdentifier];
            
            if (!interactable.interactions.ContainsKey(actionType))
            {
                if (defaultFallback)
                {
                    Debug.Log($"Interactable with identifier: '{interactableIdentifier}' has no interaction {actionType} defined. Fallback to '{DefaultInteractableIdentifier}/{actionType}'");
                    interactableIdentifier = DefaultInteractableIdentifier;
                    interactable = Interactables[interactableIdentifier];
                }
                else
                {
                    Debug.LogWarning($"Interactable with identifier: '{interactableIdentifier}' has no interaction {actionType} defined");
                    AbortInteraction();
                    return false;
                }
            }

            var interaction = interactable.interactions[actionType];

            if (interaction.interactionEntries.IsNullOrEmpty())
            {
                Debug.LogError($"No interaction entries found for {interactableIdentifier}/{actionType}");
                AbortInteraction();
                return false;
            }
            
            // Set before the temporary save as well, so CurrentInteraction exists even when
            // startTraversing is false.
            CurrentInteraction = new InteractionTraverser(interaction, interactableIdentifier, numericValue);
            if (startTraversing)
            {
                GameState.Instance.CreateTemporaryAutoSaveGame();// Temp-save so we can rollback if the interaction ends badly
                CurrentInteraction = new InteractionTraverser(interaction, interactableIdentifier, numericValue);// Again overwriting CurrentInteraction as 'ExecuteDefines' may trigger 'AbortInteraction'

                // Input switches to Dialog only if an object named InputStateManager exists.
                var inputStateManager = GameObject.Find("InputStateManager")?.GetComponent<InputStateManager>();
                if (inputStateManager != null)
                   inputStateManager.State = InputState.Dialog;
            
                // Finalizing is harmless here: a fresh traverser has no CurrentEntry and still
                // holds the root, so OnJump, OnBattle and OnEnd are all false.
                ContinueInteraction();
            }
            return true;
        }
        
        /// <summary>
        /// Callback target of DisplayChoice. The index is applied only while a choice is pending,
        /// then traversal continues from that candidate.
        /// </summary>
        private void ContinueInteraction(int choice)
        {
            if (CurrentInteraction.OnChoice) 
                CurrentInteraction.SelectNextEntry(choice);
            ContinueInteraction();
        }

        /// <summary>
        /// finalizeLastInteractionEntry handles what the previous CurrentEntry left pending before
        /// advancing. It is false only in the recursive call right after a jump was prepared in the
        /// branch below.
        /// </summary>
        public void ContinueInteraction(bool finalizeLastInteractionEntry = true)
        {
            if (finalizeLastInteractionEntry)
            {
                bool jumped = false;
                // A successful jump skips the battle and end checks, since the candidates now
                // point at the jump target.
                if (CurrentInteraction.OnJump)
                {
                    jumped = PrepareJump();
                }
                if(!jumped)
                {
                    if (CurrentInteraction.OnBattle)
                    {
                        // The battle starts before the next entry. If nothing follows, the
                        // interaction closes now; otherwise the next call resumes with the single
                        // successor.
                        EnterDialogBattle(CurrentInteraction.CurrentEntry.dialogBattle);
                        if(CurrentInteraction.OnEnd) CloseInteraction();
                        return;
                    }
                    
                    if (CurrentInteraction.OnEnd)
                    {
                        CloseInteraction();
                        return;
                    }
                }
            }
            
            // A jump that found no interaction has closed this one already.
            if (!ActiveInteraction) return;

            // True when an entry must be shown or a choice is pending. False means the chain
            // stopped silently on a jump, battle, end or pending fade.
            var displayableSimultaneousEntry = CurrentInteraction.TraverseInteraction();
    
            // The fade is handed to the scene change manager as a coroutine, which calls
            // ContinueInteraction midway to execute the fading entry.
            if (CurrentInteraction.OnFade)
            {
                SceneChangeManager.Instance.InteractionDefineFade(Fade(CurrentInteraction.FadeDuration.Value));
                return;
            }
            
            if (displayableSimultaneousEntry)
            {
                ActorInformation actorInformation;
                // An unknown or null speaker leaves actorInformation null, giving white.
                UIResourceManager.Instance.ActorInformations.TryGetValue(CurrentInteraction.CurrentEntry.speaker ?? "", out actorInformation);
                DialogViewController.ChangeColor(actorInformation?.color ?? Color.white);
            
                if (CurrentInteraction.OnAudio)
                    AudioManager.Instance.Play(CurrentInteraction.CurrentEntry.audio);
                
                if (CurrentInteraction.OnMusic)
                    AudioManager.Instance.ChangeMusic(CurrentInteraction.CurrentEntry.music);
                
                // The third argument marks the final line: the interaction ends here and no jump
                // is pending. The continue callback goes through Instance.
                if (CurrentInteraction.OnText)
                    DialogViewController.DisplayDialog(
                        CurrentInteraction.CurrentEntry.phrase,
                        CurrentInteraction.CurrentEntry.speaker,
                        CurrentInteraction.OnEnd && !CurrentInteraction.OnJump,
                        CurrentInteraction.OnChoice,
                        CurrentInteraction.CurrentEntry.highlight,
                        () => Instance.ContinueInteraction());
                
                // Each candidate shows its selectionText, or its phrase when that is null; the
                // picked index comes back through ContinueInteraction(int).
                if (CurrentInteraction.OnChoice)
                {
                    var selectionTexts = CurrentInteraction.NextEntries.Select(entry => (SelectionEntry)(entry.selectionText ?? entry.phrase));
                    DialogViewController.DisplayChoice(selectionTexts, index =>
                    {
                        DialogViewController.HideChoice();
                        Instance.ContinueInteraction(index);
                    });
                }
            }
            else
            {
                // Nothing was shown, so a pending jump, battle or end is handled now rather than
                // waiting for a later call. After a successful jump, traversal restarts at once
                // without finalizing again.
                bool jumped = false;
                if(CurrentInteraction.OnJump)
                {
                    jumped = PrepareJump();
                    if (jumped)
                        ContinueInteraction(false);
                }
                if(!jumped)
                {
                    // Battle and end may both apply; the battle starts and then the interaction
                    // closes.
                    if (CurrentInteraction.OnBattle)
                    {
                        EnterDialogBattle(CurrentInteraction.CurrentEntry.dialogBattle);
                    }
                    if (CurrentInteraction.OnEnd)
                    {
                        CloseInteraction();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Closes without the log line; HandleInteraction uses this when it cannot resolve an
        /// interaction.
        /// </summary>
        public void AbortInteraction()
        {
            Debug.Log("Aborting Interaction");
            CloseInteraction(false);
        }
        
        // ### Private Methods ### //
        private void CloseInteraction(bool log = true)
        {
            if(log)
                Debug.Log("Closing Interaction");
            // Clearing this makes ActiveInteraction false, which ContinueInteraction checks after
            // a jump whose target was not found.
            CurrentInteraction = null;

            if (DialogViewController != null)
            {
               DialogViewController.CloseDialogCanvasComponents();
            }
            InputStateManager inputStateManager = GameObject.Find("InputStateManager")?.GetComponent<InputStateManager>();
            if (inputStateManager != null)
            {
                // A battle started by the last entry keeps its Battle input state; otherwise
                // control returns to the player.
                if(inputStateManager.State != InputState.Battle)
                    inputStateManager.State = InputState.Player;
            }
            // Resets the tmp/using_item string value on every close or abort.
            GameState.Instance.SetStringValue("tmp/using_item", null);
        }
        
        private bool PrepareJump()
        {
            // jumpTo is split into interactable, action and entry id; without an interactable or
            // action the jump stays inside the current interaction. Returns whether parsing
            // matched, even if the cross-interaction jump then fails.
            var matched = Utility.TryParseFullyQualifiedInteractionEntryIdPattern(CurrentInteraction.CurrentEntry.jumpTo,
                out var interactableId,
                out var actionType,
                out var interactionEntryId);
            if (matched)
            {
                if (interactableId == null || actionType == null)
                {
                    CurrentInteraction.JumpToEntryOnNextCall(interactionEntryId);
                }
                else
                {
                    JumpInteraction(interactableId, actionType.Value, interactionEntryId);
                }
            }
            else
            {
                Debug.LogError($"Parsing of jumpTo '{CurrentInteraction.CurrentEntry.jumpTo}' failed!");
            }

            return matched;
        }

        /// <summary>
        /// Drops the current traverser, then loads the target without fallback and without starting
        /// it, so no new temporary save is made and input state is untouched. On failure
        /// HandleInteraction has already aborted, leaving no active interaction. With no entry id
        /// the target starts at its root.
        /// </summary>
        private void JumpInteraction(string interactableIdentifier, ActionType actionType, string interactionEntryId)
        {
            CurrentInteraction = null;
            if (!HandleInteraction(interactableIdentifier, actionType, false, false))
            {
                Debug.LogError("Jump failed");
                return;
            }
            
            if(interactionEntryId != null)
                CurrentInteraction.JumpToEntryOnNextCall(interactionEntryId);
        }
        
        private void EnterDialogBattle(string dialogBattleKey)
        {
            // A key that does not match the expected pattern throws instead of being skipped.
            if(Utility.TryParseDialogBattleKeyPattern(dialogBattleKey, out var dataFamily, out var monster))
            {
                Debug.Log($"Starting Dialog Battle: {dialogBattleKey}");
                SceneChangeManager.Instance.EnterDialogBattle(dataFamily, monster);
            }
            else
            {
                throw new ArgumentException($"'{nameof(dialogBattleKey)}': {dialogBattleKey} is not in the right format");
            }
        }

        // ### Coroutines ### //
        private IEnumerator Fade(float fadeDuration)
        {
            // Runs the fade with target 1, then calls ContinueInteraction to execute the pending
            // fading entry and whatever follows, then fades back with target 0.
            yield return SceneChangeManager.Instance.CheckFadeRoutineAndStart(1, fadeDuration);
            ContinueInteraction();
            yield return SceneChangeManager.Instance.CheckFadeRoutineAndStart(0, fadeDuration);
        }
        
        private void LoadInteractions(string path)
        {
            var interactableBehaviors = SerializationSystem.LoadAllResourceJson<InteractableBehavior>(path);

            foreach (var interactableBehavior in interactableBehaviors)
            {
                // Dictionary.Add throws if two behaviors share an interactableId.
                Interactables.Add(interactableBehavior.interactableId, interactableBehavior);
            }
        }

        
        /// <summary>
        /// The instance is reachable only through Initialize, which stores it in _instance.
        /// </summary>
        private InteractionManager(string path)
        {
            Interactables = new Dictionary<string, InteractableBehavior>();
            LoadInteractions(path);
            AcquireDialogViewController();
        }
        
        private static InteractionManager Initialize()
        {
            return _instance = new InteractionManager(InteractionPath);
        }
    }
}
