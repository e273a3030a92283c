/*
 * Data for an interactable object, holding one Interaction per ActionType. Each Interaction is a
 * graph of InteractionEntry nodes keyed by name, and root names the starting entry. Entries carry
 * text, audio, requirements, definitions and events, plus links to their next entries. The
 * computed properties turn the optional fields into yes/no checks.
 */
using FullSerializer;
using BririRel.Serialization.Converter;
using BririRel.Serialization.Processor;
using BririRel.SkillSystem;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.Serialization.Schema
{
    [fsObject(Processor = typeof(InteractableBehaviorAutoQualifierProcessor))]
    public class InteractableBehavior
    {
        public string interactableId;

        public Dictionary<ActionType, Interaction> interactions;
    }

    [fsObject(Converter = typeof(InteractionConverter))]
    public class Interaction
    {
        public string root;
        public Dictionary<string, InteractionEntry> interactionEntries;

        /// <summary>
        /// Returns null when interactionEntries is null or has no key equal to root. A null root
        /// with a non-null dictionary makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public InteractionEntry RootEntry
        {
            get
            {
                InteractionEntry rootEntry = null;
                interactionEntries?.TryGetValue(root, out rootEntry);
                return rootEntry;
            }
        }
    }

    [fsObject(Converter = typeof(DialogEntryConverter))]
    public class InteractionEntry
    {
        public string key;
        public string speaker;
        public string selectionText;
        public string phrase;
        public InteractionHighlight highlight;
        public string audio;
        public string music;
        public List<Requirements> require;
        public Definitions define;
        public List<string> events;
        public float fade;
        public bool choice;
        public List<string> nextEntries;
        public string defaultEntry;
        public string dialogBattle;
        public string jumpTo;

        /// <summary>
        /// A null or empty nextEntries list means the dialog ends after this entry.
        /// </summary>
        public bool EndDialog => nextEntries.IsNullOrEmpty();
        public bool Displayable => !string.IsNullOrEmpty(phrase);
        public bool Audible => !string.IsNullOrEmpty(audio);
        public bool Music => !string.IsNullOrEmpty(music);

        public bool TriggersBattle => !dialogBattle.IsNullOrEmpty();
        /// <summary>
        /// A fade of zero or below counts as no fade.
        /// </summary>
        public bool Fading => fade > 0;
        public bool Jumping => !jumpTo.IsNullOrEmpty();
    }
}
