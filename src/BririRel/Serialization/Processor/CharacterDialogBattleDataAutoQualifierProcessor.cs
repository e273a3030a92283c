/*
 * After a CharacterDialogBattleData is deserialized, rewrites its phrase keys and its requirement
 * and definition variable keys into forms scoped to their place in the hierarchy. Phrase keys get
 * a prefix made of the character id with "_btl", the dialog battle key and the stage key. Skill
 * options add their id; other phrase lists add their field name. Each list and dictionary is
 * rebuilt and assigned back rather than edited in place.
 */
using BririRel.DialogSystem;
using FullSerializer;
using System;
using System.Linq;
using BririRel.Serialization.Schema;
using BririRel.Serialization.Converter;

namespace BririRel.Serialization.Processor
{
    public class CharacterDialogBattleDataAutoQualifierProcessor : fsObjectProcessor
    {
        public override Boolean CanProcess(Type type) { return type == typeof(CharacterDialogBattleData); }

        public override void OnAfterDeserialize(Type storageType, Object instance)
        {
            // Any other instance is ignored; CanProcess already limits this to the exact type.
            var dialogAndBattle = instance as CharacterDialogBattleData;
            if (dialogAndBattle == null)
                return;

            foreach (var pair in dialogAndBattle.dialogBattles)
            {
                var dialogBattlePhraseQualifier = $"{dialogAndBattle.characterId}_btl/{pair.Key}";
                // With characterId "c1" and battle key "b1", intro phrases are qualified with
                // "c1_btl/b1/introPhrase"; how QualifyPhrase applies that prefix is up to
                // QualifyPhrase.
                pair.Value.introPhrase = pair.Value.introPhrase.Select(phrase => phrase.QualifyPhrase(dialogBattlePhraseQualifier + "/introPhrase")).ToList();
                pair.Value.winPhrase = pair.Value.winPhrase.Select(phrase => phrase.QualifyPhrase(dialogBattlePhraseQualifier + "/winPhrase")).ToList();
                pair.Value.losePhrase = pair.Value.losePhrase.Select(phrase => phrase.QualifyPhrase(dialogBattlePhraseQualifier + "/losePhrase")).ToList();

                foreach (var stagePair in pair.Value.dialogStages)
                {
                    var dialogBattleStagePhraseQualifier = $"{dialogBattlePhraseQualifier}/{stagePair.Key}";
                    stagePair.Value.introPhrase = stagePair.Value.introPhrase.Select(phrase => phrase.QualifyPhrase(dialogBattleStagePhraseQualifier + "/introPhrase")).ToList();
                    stagePair.Value.retryPhrase = stagePair.Value.retryPhrase.Select(phrase => phrase.QualifyPhrase(dialogBattleStagePhraseQualifier + "/retryPhrase")).ToList();

                    foreach (var skillOption in stagePair.Value.skillOptions)
                    {
                        // Continuing the example, stage "s2" and option id "x" give
                        // "c1_btl/b1/s2/x". There is no field suffix because an option has a
                        // single phrase list.
                        var dialogBattleSkillOptionPhraseQualifier = $"{dialogBattleStagePhraseQualifier}/{skillOption.id}";
                        skillOption.phrases = skillOption.phrases.Select(phrase => phrase.QualifyPhrase(dialogBattleSkillOptionPhraseQualifier)).ToList();
                        // require is iterated and action dereferenced without null checks;
                        // SkillOptionConverter fills both with defaults when they are missing.
                        foreach (var requirement in skillOption.require)
                        {
                            // ToDictionary throws if two keys qualify to the same key, so raw keys
                            // that differ must still differ after qualification.
                            requirement.counterRequirements = requirement.counterRequirements.ToDictionary(entry => entry.Key.QualifyDialogBattleVariableKey(), entry => entry.Value);
                            requirement.flagRequirements = requirement.flagRequirements.ToDictionary(entry => entry.Key.QualifyDialogBattleVariableKey(), entry => entry.Value);
                            requirement.valueRequirements = requirement.valueRequirements.ToDictionary(entry => entry.Key.QualifyDialogBattleVariableKey(), entry => entry.Value);
                        }
                        // define may be absent, unlike action itself.
                        if (skillOption.action.define != null)
                        {
                            skillOption.action.define.counterDefinition = skillOption.action.define.counterDefinition.ToDictionary(entry => entry.Key.QualifyDialogBattleVariableKey(), entry => entry.Value);
                            skillOption.action.define.flagDefinition = skillOption.action.define.flagDefinition.ToDictionary(entry => entry.Key.QualifyDialogBattleVariableKey(), entry => entry.Value);
                            skillOption.action.define.valueDefinition = skillOption.action.define.valueDefinition.ToDictionary(entry => entry.Key.QualifyDialogBattleVariableKey(), entry => entry.Value);
                        }
                    }
                }
            }
        }
    }
}
