/*
 * Builds a SkillOption from a JSON object for FullSerializer and stops early only when id or
 * phrases fail to deserialize. The other members are optional: their results are dropped, and
 * require and action get empty defaults. Code reading a SkillOption can therefore walk them
 * without null checks.
 */
using System;
using UnityEngine;
using BririRel.Serialization.Schema;
using FullSerializer;
using System.Collections.Generic;
using BririRel.SkillSystem;

namespace BririRel.Serialization.Converter
{
    public class SkillOptionConverter : fsDirectConverter<SkillOption>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new SkillOption();
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref SkillOption model)
        {
            var result = fsResult.Success;
            result += DeserializeMember<String>(data, null, "id", out model.id);
            if (result.Failed)
                return result;
            // The id is also the skill name, matched ignoring case. An id that names no SkillType
            // falls back to Empathy rather than failing.
            if (!Enum.TryParse(model.id, true, out model.skill))
                model.skill = SkillType.Empathy;
            result += DeserializeMember(data, null, "phrases", out model.phrases);
            if (result.Failed)
                return result;
            // From here on, results are not added to result, so a missing or malformed optional
            // member never fails the option.
            DeserializeMember(data, null, "color", out model.color);
            DeserializeMember(data, null, "require", out model.require);
            model.require = model.require ?? new List<Requirements>();
            DeserializeMember(data, null, "action", out model.action);
            model.action = model.action ?? new Schema.Action{ damage = 0 };
            DeserializeMember(data, null, "nextStage", out model.nextStage);
            DeserializeMember(data, null, "displayCount", out model.displayCount);
            return result;
        }

        protected override fsResult DoSerialize(SkillOption model, Dictionary<string, fsData> serialized)
        {
            throw new NotSupportedException();
        }
    }
}
