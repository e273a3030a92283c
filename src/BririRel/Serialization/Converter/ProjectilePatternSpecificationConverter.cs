/*
 * Reads a ProjectilePatternSpecification from FullSerializer data. Only the read of 'type' adds to
 * the result, so it is the one member whose absence or bad value makes the read fail. Other
 * members keep their default when they cannot be read, except speedMultiplier, which falls back to
 * 1. A failed result is logged to the Unity console before it is returned, and writing a
 * specification back out throws NotSupportedException.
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
    public class ProjectilePatternSpecificationConverter : fsDirectConverter<ProjectilePatternSpecification>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new ProjectilePatternSpecification();
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data,
            ref ProjectilePatternSpecification model)
        {
            var result = fsResult.Success;

            result += DeserializeMember(data, null, "type", out model.type);
            DeserializeMember(data, null, "directionShift", out model.directionShift);
            DeserializeMember(data, null, "timeTillNextSpawn", out model.timeTillNextSpawn);
            // Any failed read of the multiplier, an absent key included, sets it to 1 instead of
            // keeping the default.
            if (DeserializeMember(data, null, "speedMultiplier", out model.speedMultiplier).Failed)
                model.speedMultiplier = 1;
            DeserializeMember(data, null, "projectileSpeed", out model.projectileSpeed);


            if (result.Failed) Debug.LogError(result.FormattedMessages);

            return result;
        }

        // ReSharper disable once UnusedParameter.Global
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override fsResult DoSerialize(ProjectilePatternSpecification model,
            Dictionary<string, fsData> serialized)
        {
            // we don't support serialization
            throw new NotSupportedException("Serialization is not supported");
        }
    }
}
