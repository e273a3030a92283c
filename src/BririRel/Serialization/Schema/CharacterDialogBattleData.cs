/*
 * Deserialization shapes for a character's dialog battles, keyed by name, and for a single spoken
 * line. CharacterDialogBattleData is post-processed by
 * CharacterDialogBattleDataAutoQualifierProcessor. A Phrase cannot be reassigned once built.
 */
using System.Collections.Generic;
using FullSerializer;
using BririRel.Serialization.Processor;

namespace BririRel.Serialization.Schema
{
    [fsObject(Processor = typeof(CharacterDialogBattleDataAutoQualifierProcessor))]
    public class CharacterDialogBattleData
    {
        public string characterId;

        public Dictionary<string, DialogBattle> dialogBattles;
    }

    public class Phrase
    {
        public readonly string speaker;
        public readonly string phrase;
        public readonly Definitions define;
        public readonly List<string> events;

        public Phrase(string speaker, string phrase, Definitions define, List<string> events)
        {
            this.speaker = speaker;
            this.phrase = phrase;
            this.define = define;
            // A null events argument becomes an empty list, so readers can iterate events without
            // a null check.
            this.events = events ?? new List<string>();
        }
    }
}
