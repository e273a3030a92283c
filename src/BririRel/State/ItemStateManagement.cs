/*
 * Tracks inventory items as flag sets and keeps a running counter that gives each newly collected
 * item its position in the inventory order. ItemStateManager registers every item at construction,
 * routes "collected" flag changes through ItemEntry.SetCollected so the counter stays in step, and
 * passes other flags to the entry itself. Inventory queries return the collected, unused entries,
 * sorted by that order.
 */
using System.Collections.Generic;
using System.Linq;
using FullSerializer;

namespace BririRel.State
{
    public class ItemEntry : ChangeableState, System.IComparable<ItemEntry>
    {
        /// <summary>
        /// -1 means no inventory position; fsProperty includes it in FullSerializer output despite
        /// the private setter.
        /// </summary>
        [fsProperty] public int Order { get; private set; } = -1;

        [fsProperty] public string ResourcePath { get; set; }

        /// <summary>
        /// An item counts as held once collected and until it is marked used.
        /// </summary>
        public bool InInventory => flagState["collected"] && !flagState["used"];


        /// <summary>
        /// Parameterless constructor for deserialization; it sets no flags.
        /// </summary>
        public ItemEntry()
        {
        }

        public ItemEntry(string identifier, string resourcePath) : base(identifier)
        {
            ResourcePath = resourcePath;
            flagState["collected"] = false;
            flagState["used"] = false;
        }

        /// <summary>
        /// Returns the updated counter for the caller to store. Example: with counter 0, collecting
        /// stamp_pad gives Order 0 and returns 1; collecting coins gives Order 1 and returns 2;
        /// uncollecting stamp_pad resets its Order to -1 and returns 1. Passing the current value
        /// again leaves Order and the counter unchanged.
        /// </summary>
        public int SetCollected(bool value, int latestOrderIndex)
        {
            if (!flagState["collected"] & value)
            {
                // Item wasn't in inventory and will be added
                Order = latestOrderIndex++;
            }
            else if (flagState["collected"] && !value)
            {
                Order = -1;
                latestOrderIndex--;
            }

            flagState["collected"] = value;
            return latestOrderIndex;
        }

        public int CompareTo(ItemEntry other)
        {
            if (other == null) return 1;
            // Entries with an Order sort before those with -1; otherwise by ascending Order.
            if (other.Order == -1) return -1;
            if (Order == -1) return 1;
            return Order.CompareTo(other.Order);
        }
    }

    public class ItemStateManager : ChangeableStateManager
    {
        [fsProperty] private int collectedItems;

        public ItemStateManager()
        {
            // Every item starts uncollected and unused; the second argument is its resource path.
            List<ItemEntry> listOfItems = new List<ItemEntry>()
            {
                new ItemEntry("stamp_pad", "inv_stamp_pad"),
                new ItemEntry("coins", "inv_coins"),
                new ItemEntry("tape", "inv_tape"),
                new ItemEntry("keycard", "inv_keycard"),
                new ItemEntry("printouts_complete", "inv_printouts"),
                new ItemEntry("riot_form", "inv_form"),
                new ItemEntry("batteries", "inv_generator"),
                new ItemEntry("soda", "inv_soda"),
                new ItemEntry("warning_letter", "inv_warning_letter"),
                new ItemEntry("treasure_request_form", "inv_treasure_request_form"),
                new ItemEntry("treasure_request_form_1", "inv_treasure_request_form_one_signature"),
                new ItemEntry("treasure_request_form_2", "inv_treasure_request_form_two_signatures"),
                new ItemEntry("vase_key", "inv_vase_key"),
                new ItemEntry("treasure_key", "inv_treasure_room_key"),
                new ItemEntry("copper_coins", "inv_copper_coins"),
                new ItemEntry("sports_bag", "inv_sports_bag"),
                new ItemEntry("jumping_rope", "inv_jumping_rope"),
                new ItemEntry("gear", "inv_gear"),
                new ItemEntry("gears", "inv_gears"),
                new ItemEntry("teddy", "inv_teddy"),
                new ItemEntry("paint_pot", "inv_paint_pot"),
            };

            AddStatesToDictionary(listOfItems.ToList<ChangeableState>());
        }

        public override bool SetFlagValue(string identifier, bool value)
        {
            // The identifier is an item key and flag name joined by GameState.ReferenceSplitter,
            // split into at most two parts; without the splitter, indexing splitKey[1] throws.
            var splitKey = identifier.Split(GameState.ReferenceSplitter, 2);

            if (splitKey[1].Equals("collected"))
            {
                collectedItems = GetItem(splitKey[0]).SetCollected(value, collectedItems);
                // Returns the requested value rather than reading it back from the entry.
                return value;
            }
            else
            {
                return GetChangeableState(splitKey[0]).SetFlagValue(splitKey[1], value);
            }
        }

        public List<ItemEntry> GetInventoryItems()
        {
            // Unordered; GetOrderedInventoryItems gives the display order.
            return changeableStates.Values.Select(item => (ItemEntry) item).Where(item => item.InInventory).ToList();
        }

        public List<ItemEntry> GetOrderedInventoryItems()
        {
            List<ItemEntry> inventoryItems = GetInventoryItems();
            inventoryItems.Sort();
            return inventoryItems;
        }

        protected override ChangeableState GetChangeableState(string identifier)
        {
            ChangeableState item;
            if (changeableStates.TryGetValue(identifier, out item))
            {
                return item;
            }
            else
            {
                throw new KeyNotFoundException(
                    $"No item with key '{identifier}' found. Please choose valid key or enter Item data to dictionary.");
            }
        }

        public ItemEntry GetItem(string identifier)
        {
            // Indexes the dictionary directly, so an unknown key fails without the descriptive
            // message of GetChangeableState.
            return (ItemEntry) changeableStates[identifier];
        }
    }
}
