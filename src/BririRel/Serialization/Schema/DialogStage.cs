/*
 * One stage of a dialog battle holds intro and retry phrase lists, the skill options offered and
 * stage difficulty settings. SkillOption is read through SkillOptionConverter. Action holds damage
 * values, a Definitions to apply and win or lose switches.
 */
using System.Collections.Generic;
using FullSerializer;
using BririRel.Serialization.Converter;
using BririRel.SkillSystem;
using UnityEngine;

namespace BririRel.Serialization.Schema
{
    public class DialogStage
    {
        public List<Phrase> introPhrase;
        public List<Phrase> retryPhrase;
        public List<SkillOption> skillOptions;
        public string difficulty;
        public string[] patternSelection;
    }

    [fsObject(Converter = typeof(SkillOptionConverter))]
    public class SkillOption
    {
        public SkillType skill;
        public string id;
        public List<Phrase> phrases;
        public Color color;
        public List<Requirements> require;
        /// <summary>
        /// With no using System in this file, Action here is the class declared below, not
        /// System.Action.
        /// </summary>
        public Action action;
        public string nextStage;
        public int displayCount;
    }

    public class Action
    {
        public int damage;
        public int selfDamage;
        public Definitions define;
        public bool forceWin;
        public bool forceLoseNoLosePhrase;
    }
}
