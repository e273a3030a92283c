/*
 * Difficulty settings for projectile spawning in a dialog battle. The int? caps may be left null,
 * and named arrays of ProjectilePatternSpecification are read through
 * ProjectilePatternSpecificationConverter.
 */
using System.Collections.Generic;
using FullSerializer;
using BririRel.Serialization.Converter;
using BririRel.SkillSystem;

namespace BririRel.Serialization.Schema
{
    public class DialogBattleDifficulty
    {
        public float defaultSpawnInterval;
        public float projectileSpeed;
        public int? maxCircles;
        public int? maxShys;
        public int? maxSpecials;
        public Dictionary<string, ProjectilePatternSpecification[]> patterns;
    }

    [fsObject(Converter = typeof(ProjectilePatternSpecificationConverter))]
    public class ProjectilePatternSpecification
    {
        public ProjectileTyp type;
        public int directionShift;
        /// <summary>
        /// This field starts at 1 rather than 0 on a newly created instance.
        /// </summary>
        public float speedMultiplier = 1;
        public float? timeTillNextSpawn;
        public float? projectileSpeed;
    }
}
