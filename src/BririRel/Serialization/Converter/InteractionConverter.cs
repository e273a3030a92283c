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
    public class InteractionConverter : fsDirectConverter<Interaction>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new Interaction();
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Interaction model)
        {
            var result = fsResult.Success;
            // A missing root or interactionEntries fails the result.
            result += DeserializeMember(data, null, "root", out model.root);
            result += DeserializeMember(data, null, "interactionEntries", out model.interactionEntries);

            // Each entry stores its own dictionary key, so an entry can be identified without its
            // map. Without interactionEntries the result has already failed above.
            if (model.interactionEntries != null)
                foreach (var interactionEntryPair in model.interactionEntries)
                    interactionEntryPair.Value.key = interactionEntryPair.Key;

            // The root must name one of the entries, otherwise the interaction has no starting
            // point.
            if (model.RootEntry == null)
                result += fsResult.Fail("root entry: '" + model.root + "' not found!");

            if (result.Failed)
                Debug.LogError(result.FormattedMessages);

            return result;
        }

        // ReSharper disable once UnusedParameter.Global
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override fsResult DoSerialize(Interaction model, Dictionary<string, fsData> serialized)
        {
            // we don't support serialization
            throw new NotSupportedException("Serialization is not supported");
        }
    }
}
