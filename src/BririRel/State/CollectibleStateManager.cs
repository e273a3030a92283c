/*
 * Keeps a fixed catalog of collectibles. The constructor registers one entry per listed ID, each
 * starting with its "collected" flag false, in the inherited changeableStates dictionary. The
 * inherited flag, counter and string accessors split "id/field" at the first '/' and resolve the
 * ID through the overridden GetChangeableState, which throws for unknown IDs where the base class
 * would create a new state. The two public queries read the registered entries back, either all of
 * them or only those whose flag is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace BririRel.State
{
    /// <summary>
    /// The CollectibleStateManager class manages the state of collectibles in the game, it inherits from the
    /// ChangeableStateManager class that manages the state of all ChangeableStates that the ManagedChangeableStates focuses on to hold during the game.
    /// </summary>
    public class CollectibleStateManager : ChangeableStateManager
    {
        #region constructors
        public CollectibleStateManager() : base()
        {
            // Each single-argument entry derives its text and image IDs from its own ID, e.g.
            // "col_vet_bill" gets "col_vet_bill_desc", "col_vet_bill_icon" and
            // "col_vet_bill_view".
            List<CollectibleEntry> collectibles = new List<CollectibleEntry> {
                new CollectibleEntry("col_player_letter"),
                new CollectibleEntry("col_riot_report"),
                new CollectibleEntry("col_kids_pictures"),
                new CollectibleEntry("col_mothers_day_letter"),
                new CollectibleEntry("col_lunch_box_letter"),
                new CollectibleEntry("col_healing_stone_book"),
                new CollectibleEntry("col_newspaper_kataigida"),
                new CollectibleEntry("col_snail_doodle"),
                new CollectibleEntry("col_shredder"),
                new CollectibleEntry("col_poem_julietta"),
                new CollectibleEntry("col_moral_book"),
                new CollectibleEntry("col_ernesto_eulogy"),
                new CollectibleEntry("col_support_hotlines"),
                new CollectibleEntry("col_letter_friend"),
                new CollectibleEntry("col_clerk_todo"),
                new CollectibleEntry("col_guest_book"),
                new CollectibleEntry("col_food_blog"),
                new CollectibleEntry("col_letter_soccer"),
                new CollectibleEntry("col_letter_wife"),
                new CollectibleEntry("col_thank_you_card"),
                new CollectibleEntry("col_restaurant_menu"),
                new CollectibleEntry("col_plantcare_book"),
                new CollectibleEntry("col_ghost_book"),
                new CollectibleEntry("col_letter_vases"),
                new CollectibleEntry("col_secret_note"),
                new CollectibleEntry("col_janitor_love_letter"),
                new CollectibleEntry("col_letter_demotion"),
                new CollectibleEntry("col_newspaper_johnson"),
                new CollectibleEntry("col_dragon_doodle"),
                new CollectibleEntry("col_sketchbook_page"),
                new CollectibleEntry("col_clerk_twin_love_letter"),
                new CollectibleEntry("col_janitor_photo"),
                new CollectibleEntry("col_dog_painting"),
                new CollectibleEntry("col_letter_rejection"),
                new CollectibleEntry("col_vet_bill"),
                new CollectibleEntry("col_letter_dismissal")
            };
            // The list is converted to List<ChangeableState> because AddStatesToDictionary takes
            // that type and List<T> is not covariant. Entries are stored by ID with indexer
            // assignment, so a repeated ID would keep only the later entry.
            AddStatesToDictionary(collectibles.ToList<ChangeableState>());
        }
        #endregion

        #region public methods

        /// <summary>
        /// Looks up and returns all collected collectible IDs
        /// </summary>
        public List<CollectibleEntry> GetCollectedCollectibles()
        {
            return GetCollectibles().Where(collectible => collectible.Collected).ToList();
        }

        public List<CollectibleEntry> GetCollectibles()
        {
            // Every value is cast to CollectibleEntry, and a value of any other type would throw
            // InvalidCastException. The constructor adds only CollectibleEntry objects, and the
            // lookup override below never inserts new ones.
            return changeableStates.Values.Select((ChangeableState entry) => (CollectibleEntry)entry).ToList();
        }
        #endregion

        #region proteced methods
        /// <summary>
        /// This function returns the state which is assigned to the ID passed via parameter.
        /// The method considers only CollectibleEntries.
        /// </summary>
        /// <returns>The change able state.</returns>
        /// <param name="identifier">Identifier.</param>
        protected override ChangeableState GetChangeableState(string identifier)
        {
            // A call such as GameState's "col/col_vet_bill/collected" arrives here as
            // "col_vet_bill", with "collected" kept as the field name.
            if (changeableStates.TryGetValue(identifier, out ChangeableState collectible))
            {
                return collectible;
            }
            else
            {
                // Unknown IDs fail loudly instead of being auto-created, so a misspelled key
                // cannot add an entry that the cast in GetCollectibles would later reject.
                throw new System.Collections.Generic.KeyNotFoundException("No collectible with key '" + identifier + "' found. Please choose valid key or enter collectible data to dictionary.");
            }

        }
        #endregion
    }
}
