/*
 * Tracks skills as flag sets, mirroring the item state: a running counter gives each newly learned
 * skill its place in the learning order. SkillStateManager must have InitializeSkillState called
 * before any lookup, since it registers no skills on construction. Skill lists are returned
 * environmental first, each group ordered by when the skill was learned, with unlearned skills
 * last.
 */
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using BririRel.DialogSystem;
using BririRel.SkillSystem;

namespace BririRel.State
{
    public class SkillEntry : ChangeableState, System.IComparable<SkillEntry>
    {
        [fsProperty] public SkillType SkillType { get; private set; }
        [fsProperty] public bool IsEnvironmentalSkill { get; private set; }

        public string DisplayName
        {
            get
            {
                // A learned skill shows the localized text for its ID; every unlearned one shows
                // the shared "unlearned_skill" text.
                LocalizationManager.Instance.TryGetText((HasBeenLearned?ID:"unlearned_skill") ?? "", out string text, true);
                return text;
            }
        }

        public bool HasBeenLearned => flagState["learned"];
        [fsProperty] public int Order { get; private set; } = -1;

        public SkillEntry()
        {
        }

        public SkillEntry(SkillType skillType, bool isEnvironmentalSkill, string displayNameKey) : base(displayNameKey)
        {
            SkillType = skillType;
            IsEnvironmentalSkill = isEnvironmentalSkill;
            flagState["learned"] = false;
        }


        /// <summary>
        /// Same counter rule as items: with counter 2, learning cry sets Order 2 and returns 3;
        /// unlearning it sets -1 and returns 2.
        /// </summary>
        public int SetLearned(bool value, int latestOrderIndex)
        {
            if (!flagState["learned"] & value)
            {
                // Skill wasn't learned and will be added
                Order = latestOrderIndex++;
            }
            else if (flagState["learned"] && !value)
            {
                Order = -1;
                latestOrderIndex--;
            }

            flagState["learned"] = value;

            return latestOrderIndex;
        }

        public int CompareTo(SkillEntry other)
        {
            if (other == null) return 1;
            // Two unordered entries compare equal; otherwise ordered entries come first, by
            // ascending Order.
            if (other.Order == -1) return Order == -1 ? 0 : -1;
            if (Order == -1) return 1;
            return Order.CompareTo(other.Order);
        }
    }

    public class SkillStateManager : ChangeableStateManager
    {
        [fsProperty] private int learnedSkills;

        public void InitializeSkillState()
        {
            // Empathy is the only skill here that is not environmental, so it is listed after all
            // the others.
            List<SkillEntry> listOfSkills = new List<SkillEntry>()
            {
                new SkillEntry(SkillType.Anger, true, "anger"),
                new SkillEntry(SkillType.Charm, true, "charm"),
                new SkillEntry(SkillType.Cry, true, "cry"),
                new SkillEntry(SkillType.Empathy, false, "empathy"),
                new SkillEntry(SkillType.Intimidate, true, "intimidate"),
                new SkillEntry(SkillType.Motivate, true, "motivate"),
                new SkillEntry(SkillType.Cool, true, "cool"),
                new SkillEntry(SkillType.Silence, true, "silence")
            };

            AddStatesToDictionary(listOfSkills.ToList<ChangeableState>());
        }

        public override bool SetFlagValue(string identifier, bool value)
        {
            var splitKey = identifier.Split(GameState.ReferenceSplitter, 2);


            // Requires the identifier to contain GameState.ReferenceSplitter, as in the item
            // manager; "learned" changes update the counter, and other flags go to the entry.
            if (splitKey[1].Equals("learned"))
            {
                learnedSkills = GetSkill(splitKey[0]).SetLearned(value, learnedSkills);
                return value;
            }
            else
            {
                return GetChangeableState(splitKey[0]).SetFlagValue(splitKey[1], value);
            }
        }

        public bool IsSkillLearned(string skillInQuestion)
        {
            return GetSkill(skillInQuestion).HasBeenLearned;
        }

        public List<SkillEntry> GetOrderedListOfSkillEntries()
        {
            // Example: with cry learned first and anger second, the result starts cry, anger, then
            // the other environmental skills with Order -1, then empathy.
            List<SkillEntry> envSkills = changeableStates.Select(keyPair => (SkillEntry) keyPair.Value)
                .Where(skill => skill.IsEnvironmentalSkill).ToList();
            envSkills.Sort();
            List<SkillEntry> normalSkills = changeableStates.Select(keyPair => (SkillEntry) keyPair.Value)
                .Where(skill => !skill.IsEnvironmentalSkill).ToList();
            normalSkills.Sort();
            envSkills.AddRange(normalSkills);
            return envSkills;
        }

        protected override ChangeableState GetChangeableState(string identifier)
        {
            ChangeableState skill;
            if (changeableStates.TryGetValue(identifier, out skill))
            {
                return skill;
            }

            throw new KeyNotFoundException(
                $"No skill with key '{identifier}' found. Please choose valid key or enter Item data to dictionary.");
        }

        /// <summary>
        /// Unlike the item manager's GetItem, goes through GetChangeableState, so an unknown key
        /// throws its descriptive KeyNotFoundException.
        /// </summary>
        public SkillEntry GetSkill(string identifier)
        {
            return (SkillEntry) GetChangeableState(identifier);
        }
    }
}
