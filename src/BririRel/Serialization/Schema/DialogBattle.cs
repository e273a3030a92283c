/*
 * Data for one dialog battle: intro, win and lose phrase lists, battle settings, a root string and
 * named DialogStage entries.
 */
using System.Collections.Generic;

namespace BririRel.Serialization.Schema
{
    public class DialogBattle
    {
        public List<Phrase> introPhrase;
        public List<Phrase> winPhrase;
        public List<Phrase> losePhrase;
        public bool noDying;
        public string difficulty;
        public string[] patternSelection;
        public string root;
        public Dictionary<string, DialogStage> dialogStages;
    }
}
