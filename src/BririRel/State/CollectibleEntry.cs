namespace BririRel.State
{
    /// <summary>
    /// Class to store the state of a collectible.
    /// </summary>
    public class CollectibleEntry : ChangeableState
    {
        /// <summary>
        /// Suffixes appended to the collectible ID, or to an image base, to form text and image
        /// IDs; for example "col_vet_bill" gives "col_vet_bill_desc".
        /// </summary>
        public const string DESCRIPTION_TEXT_SUFFIX = "_desc";
        public const string MENU_ENTRY_IMAGE_SUFFIX = "_icon";
        public const string VIEW_PANEL_IMAGE_SUFFIX = "_view";

        /// <value>
        /// Property <c>DescriptionTextId</c> represents the ID of the description text within the language API.
        /// </value>
        public string DescriptionTextId { get; private set; }

        /// <value>
        /// Property <c>MenuEntryImagePath</c> represents the image ID within the language API.
        /// </value>
        public string MenuEntryImagePath { get; private set; }

        /// <value>
        /// Property <c>ViewPanelImagePath</c> represents the image ID within the language API.
        /// </value>
        public string ViewPanelImagePath { get; private set; }

        /// <summary>
        /// returns if collectible was collected
        /// </summary>
        /// <value>true or false</value>
        public bool Collected => flagState["collected"];

        /// <summary>
        /// paramterless constructor required for the serialization (in ex. FullSerializer)
        /// </summary>
        public CollectibleEntry() : base() { }

        /// <summary>
        /// Uses the identifier as base for both the description and the image IDs.
        /// </summary>
        public CollectibleEntry(string identifier) : this(identifier, identifier + DESCRIPTION_TEXT_SUFFIX, identifier + MENU_ENTRY_IMAGE_SUFFIX, identifier + VIEW_PANEL_IMAGE_SUFFIX) { }

        /// <summary>
        /// The description still derives from the identifier; only the two image IDs use
        /// imagePathBase.
        /// </summary>
        public CollectibleEntry(string identifier, string imagePathBase) : this(identifier, identifier + DESCRIPTION_TEXT_SUFFIX, imagePathBase + MENU_ENTRY_IMAGE_SUFFIX, imagePathBase + VIEW_PANEL_IMAGE_SUFFIX) { }

        /// <summary>
        /// Every constructed entry starts with the collected flag set to false, which Collected
        /// relies on.
        /// </summary>
        public CollectibleEntry(string identifier, string descriptionTextId, string menuEntryImagePath, string viewPanelImagePath) : base(identifier)
        {
            DescriptionTextId = descriptionTextId;
            MenuEntryImagePath = menuEntryImagePath;
            ViewPanelImagePath = viewPanelImagePath;
            // Collected indexes this key directly, so an entry lacking it would throw
            // KeyNotFoundException; the parameterless constructor does not add it.
            flagState["collected"] = false;
        }
    }
}
