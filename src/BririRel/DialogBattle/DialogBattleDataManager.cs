/*
 * A lazily built singleton holding dialog battle data from resources: per-character entries loaded
 * from the DBData folder and a difficulty table from the "pattern" resource. Both are loaded on
 * the first read of Instance.
 */
using System.Collections.Generic;
using BririRel.Serialization;
using BririRel.Serialization.Schema;

namespace BririRel.DialogBattle {
    public class DialogBattleDataManager {
        private const string dialogBattleDataLocation = "DBData";
        private static DialogBattleDataManager _instance;
        public static DialogBattleDataManager Instance => _instance ?? Initialize();
        public Dictionary<string, CharacterDialogBattleData> CharacterBattleInfo { get; }
        public Dictionary<string, DialogBattleDifficulty> Difficulties { get; }

        private DialogBattleDataManager() {
            CharacterBattleInfo = new Dictionary<string, CharacterDialogBattleData>();
            var battleDatas = SerializationSystem.LoadAllResourceJson<CharacterDialogBattleData>(dialogBattleDataLocation);
            foreach (var battleData in battleDatas) {
                // Keyed by characterId; a later entry with the same id replaces the earlier one.
                CharacterBattleInfo[battleData.characterId] = battleData;
            }
            Difficulties = SerializationSystem.LoadResourceJson<Dictionary<string, DialogBattleDifficulty>>("pattern");
        }

        private static DialogBattleDataManager Initialize() {
            // Stores and returns the new instance; with the constructor private, this is the only
            // way one is made.
            return _instance = new DialogBattleDataManager();
        }
    }
}
