/*
 * Reads an InteractionEntry from a FullSerializer data dictionary and checks it for fields that
 * cannot be combined. Most members are read without looking at the read's result, so a missing
 * member keeps its default and adds no failure. Only the checks below add failures, and they all
 * go into one fsResult, which is logged to the Unity console and then returned. Writing an entry
 * back out is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FullSerializer;
using BririRel.Serialization.Schema;
using UnityEngine;

namespace BririRel.Serialization.Converter
{
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once InconsistentNaming
    public class DialogEntryConverter : fsDirectConverter<InteractionEntry>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new InteractionEntry();
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref InteractionEntry model)
        {
            var result = fsResult.Success;

            DeserializeMember(data, null, "speaker", out model.speaker);
            DeserializeMember(data, null, "selectionText", out model.selectionText);
            DeserializeMember(data, null, "phrase", out model.phrase);
            DeserializeMember(data, null, "highlight", out model.highlight);
            DeserializeMember(data, null, "audio", out model.audio);
            DeserializeMember(data, null, "music", out model.music);
            DeserializeMember(data, null, "require", out model.require);
            DeserializeMember(data, null, "define", out model.define);
            DeserializeMember(data, null, "events", out model.events);

            // A missing or null list becomes an empty one, so later code can use events without a
            // null check.
            model.events = model.events ?? new List<string>();

            // A missing 'fade' gives 0 and any boolean gives 1; any other value is read with
            // AsDouble and stored as a float, so "fade": 0.5 gives 0.5.
            if (CheckKey(data, "fade", out var fadeData).Failed)
                model.fade = 0;
            else if (CheckType(fadeData, fsDataType.Boolean).Succeeded)
                model.fade = 1;
            else model.fade = (float) fadeData.AsDouble;

            DeserializeMember(data, null, "choice", out model.choice);

            //Überprüfungen
            if (!model.audio.IsNullOrEmpty() && model.phrase.IsNullOrEmpty())
                result += fsResult.Fail($"Audio '{model.audio}' defined without phrase");
            if (!model.music.IsNullOrEmpty() && model.phrase.IsNullOrEmpty())
                result += fsResult.Fail($"Music trigger '{model.music}' defined without phrase");

            List<string> choiceAndNext;
            bool hasChoice;
            bool hasNext;

            // For both 'choices' and 'nextEntries', a list that is absent, null or empty counts as
            // not given.
            hasChoice = DeserializeMember(data, null, "choices", out choiceAndNext).Succeeded &&
                        !(choiceAndNext == null || choiceAndNext.IsEmpty());
            hasNext = DeserializeMember(data, null, "nextEntries", out List<string> nextEntries).Succeeded &&
                      !(nextEntries == null || nextEntries.IsEmpty());

            if (hasChoice & hasNext)
                result += fsResult.Fail($"Both 'choices' and 'nextEntries' is defined");

            // This tests the 'choice' flag as it was read from the data, before the step below can
            // set it.
            if (model.choice && (!hasChoice && !hasNext))
                result += fsResult.Fail($"'choice' is true but neither 'choices' nor 'nextEntries' contain elements");

            // Only 'choices' given: the list is stored as nextEntries and choice is forced on, so
            // {"choices": ["a", "b"]} gives choice = true and nextEntries = ["a", "b"]. If both
            // lists are given, nextEntries keeps its own list.
            if (hasChoice && !hasNext)
            {
                model.choice = true;
                nextEntries = choiceAndNext;
            }

            model.nextEntries = nextEntries;

            // defaultEntry is checked only when it is non-empty, and then it needs one of the two
            // lists to have elements.
            if (DeserializeMember(data, null, "defaultEntry", out model.defaultEntry).Succeeded
                && !model.defaultEntry.IsNullOrEmpty() && !(hasChoice || hasNext))
                result += fsResult.Fail(
                    $"defaultEntry is defined but neither 'choices' nor 'nextEntries' contain elements");


            var containsDialogBattle =
                DeserializeMember(data, null, "dialogBattle", out model.dialogBattle).Succeeded &&
                !model.dialogBattle.IsNullOrEmpty();

            // This runs after the choices step, so a choice switched on by 'choices' also
            // conflicts with a dialog battle.
            if (model.choice & containsDialogBattle)
                result += fsResult.Fail($"dialogBattles should not start on the same entry as a choice");

            // A key such as "hero/act1/intro" passes, with one character segment and then the
            // battle id; only a null dialogBattle skips this check.
            if (model.dialogBattle != null && !Utility.DialogBattleKeyPattern.IsMatch(model.dialogBattle))
                result += fsResult.Fail(
                    $"'dialogBattleKey': {model.dialogBattle} is not in the right format");

            DeserializeMember(data, null, "jumpTo", out model.jumpTo);

            // The failures are logged here so they show in the console even if the caller ignores
            // the returned result.
            if (result.Failed) Debug.LogError(result.FormattedMessages);

            return result;
        }

        // ReSharper disable once UnusedParameter.Global
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override fsResult DoSerialize(InteractionEntry model, Dictionary<string, fsData> serialized)
        {
            // we don't support serialization
            throw new NotSupportedException("Serialization is not supported");
        }
    }
}
