/*
 * After an InteractableBehavior is deserialized, completes each interaction entry in turn. "$this"
 * placeholders become ids built from the interactable, interaction and entry keys. A missing audio
 * path is looked up from keywords in the entry's localized text. Requirement and definition keys
 * are scoped to the interactable id. Every id in nextEntries is checked against the entries of the
 * same interaction, and an error is logged for each one that does not exist.
 */
using FullSerializer;
using System;
using BririRel.Serialization.Schema;
using System.Linq;
using BririRel.DialogSystem;
using BririRel.Serialization.Converter;
using BririRel.Interactable;
using BririRel.SkillSystem;

namespace BririRel.Serialization.Processor
{
    public class InteractableBehaviorAutoQualifierProcessor : fsObjectProcessor
    {
        public override Boolean CanProcess(Type type) { return type == typeof(InteractableBehavior); }

        public override void OnAfterDeserialize(Type storageType, Object instance)
        {
            var interactable = instance as InteractableBehavior;
            if (interactable == null)
                return;

            foreach (var interactionPair in interactable.interactions)
            {
                foreach (var interactionEntryPair in interactionPair.Value.interactionEntries)
                {
                    // Speaker "$this" becomes just the interactable id, while phrase and
                    // selectionText get the full path.
                    if (interactionEntryPair.Value.speaker == "$this")
                        interactionEntryPair.Value.speaker = interactable.interactableId;
                    // For interactable "door", interaction "open" and entry "e1" this gives
                    // "door/open/e1". It runs before the audio lookup so that the lookup reads the
                    // expanded key.
                    if (interactionEntryPair.Value.phrase == "$this")
                        interactionEntryPair.Value.phrase = $"{interactable.interactableId}/{interactionPair.Key}/{interactionEntryPair.Key}";
                    // An audio path set in the data is kept, and without a phrase there is no text
                    // to take keywords from.
                    if (interactionEntryPair.Value.audio.IsNullOrEmpty() && !interactionEntryPair.Value.phrase.IsNullOrEmpty())
                    {
                        var text = LocalizationManager.Instance.GetRawText(interactionEntryPair.Value.phrase, false);
                        var keywords = LocalizationManager.Instance.GetKeywords(text);
                        // Phrases keyed "obtained_..." look up audio under "obtained_" plus the
                        // first keyword. When that key is absent, TryGetValue leaves audio null.
                        if (interactionEntryPair.Value.phrase.StartsWith("obtained_"))
                        {
                            InteractionManager.AudioPaths.TryGetValue($"obtained_{keywords[0]}", out interactionEntryPair.Value.audio);
                        }
                        else if (keywords.Count > 0)
                        {
                            // Otherwise audio is the first value GetAvailableValues yields for the
                            // keywords, or null when it yields none.
                            interactionEntryPair.Value.audio = InteractionManager.AudioPaths.GetAvailableValues(keywords).FirstOrDefault();
                        }
                    }
                    if (interactionEntryPair.Value.selectionText == "$this")
                        interactionEntryPair.Value.selectionText = $"{interactable.interactableId}/{interactionPair.Key}/{interactionEntryPair.Key}";

                    // Same key scoping as for phrases, but through QualifyInteractableVariableKey
                    // with the interactable id; ToDictionary throws if two keys end up equal.
                    foreach (var requirement in interactionEntryPair.Value.require)
                    {
                        requirement.counterRequirements = requirement.counterRequirements.ToDictionary(entry => entry.Key.QualifyInteractableVariableKey(interactable.interactableId), entry => entry.Value);
                        requirement.flagRequirements = requirement.flagRequirements.ToDictionary(entry => entry.Key.QualifyInteractableVariableKey(interactable.interactableId), entry => entry.Value);
                        requirement.valueRequirements = requirement.valueRequirements.ToDictionary(entry => entry.Key.QualifyInteractableVariableKey(interactable.interactableId), entry => entry.Value);
                    }
                    if (interactionEntryPair.Value.define != null)
                    {
                        interactionEntryPair.Value.define.counterDefinition = interactionEntryPair.Value.define.counterDefinition.ToDictionary(entry => entry.Key.QualifyInteractableVariableKey(interactable.interactableId), entry => entry.Value);
                        interactionEntryPair.Value.define.flagDefinition = interactionEntryPair.Value.define.flagDefinition.ToDictionary(entry => entry.Key.QualifyInteractableVariableKey(interactable.interactableId), entry => entry.Value);
                        interactionEntryPair.Value.define.valueDefinition = interactionEntryPair.Value.define.valueDefinition.ToDictionary(entry => entry.Key.QualifyInteractableVariableKey(interactable.interactableId), entry => entry.Value);
                    }

                    // nextEntries is optional, and a dangling id is only logged, so loading
                    // continues with the broken reference in place.
                    if (interactionEntryPair.Value.nextEntries != null)
                        foreach (var nextEntryId in interactionEntryPair.Value.nextEntries)
                            if (!interactionPair.Value.interactionEntries.ContainsKey(nextEntryId))
                                UnityEngine.Debug.LogError($"{nameof(InteractionEntry)} with id '{nextEntryId}', referenced in '{interactable.interactableId}/{interactionPair.Key}/{interactionEntryPair.Key}' does not exist on '{interactable.interactableId}/{interactionPair.Key}'");
                }
            }
        }
    }
}
