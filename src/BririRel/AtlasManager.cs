using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// Class encapsulating basic functionality for a sprite atlas, <see cref="SpriteAtlas"/>
    /// </summary>
    public class AtlasManager
    {
        private readonly Dictionary<int, Sprite> spritesNumberWise = new Dictionary<int, Sprite>();
        private readonly Dictionary<string, Sprite> spritesStringWise = new Dictionary<string, Sprite>();

        //atlasManagers constructor expects a path, this constant is to ignore path loading
        private const string UnknownSpriteAtlasName = "unknown_sprite_atlas";

        /// <summary>
        /// The name of this atlas.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The name is the last path segment, so "UI/Icons" gives an atlas named "Icons".
        /// </summary>
        public AtlasManager(string atlasPath, bool fallbackOnCounterVariable = true)
            : this(Resources.LoadAll<Sprite>(atlasPath).ToList(), ExtractName(atlasPath), fallbackOnCounterVariable)
        {
        }

        /// <param name="atlasSprite">The list of sprites for the atlas.</param>
        /// <param name="name">The name to give the atlas.</param>
        /// <param name="fallbackOnCounterVariable">Whether the name of the sprite should be checked for numbers too, or only Numbers</param>
        public AtlasManager(List<Sprite> atlasSprite, string name = "unknown sprite atlas", bool fallbackOnCounterVariable = true)
        {
            Name = name;
            int index = 0;
            int spriteNumber = 0;
            foreach (var sprite in atlasSprite)
            {
                //In case it is a number again, or we have a backup plan
#pragma warning disable CS0219
                if (int.TryParse(sprite.name, out spriteNumber))
                {
                    // A numeric name resets the counter past itself: sprites "3", "a", "b" land at
                    // 3, 4 and 5.
                    spritesNumberWise[spriteNumber] = sprite;
                    // If a later sprite lands on an existing number, it replaces the earlier
                    // sprite.
                    index = spriteNumber + 1;
                }
                else if (fallbackOnCounterVariable)
                {
                    spritesNumberWise[index] = sprite;
                    index++;
                }
#pragma warning restore CS0219
                // Every sprite is also stored by name; with duplicate names the last one wins.
                spritesStringWise[sprite.name] = sprite;
            }
        }

        /// <summary>
        /// Tries to get a single sprite with the given name. Added because <see cref="Resources.LoadAll"/> needed resources to be in Resources Folder
        /// </summary>
        /// <param name="spriteName">The name of the sprite.</param>
        /// <param name="sprite">The sprite.</param>
        /// <returns>returns true if the specified sprite was found.</returns>
        public bool TryGetSprite(string spriteName, out Sprite sprite)
        {
            return spritesStringWise.TryGetValue(spriteName, out sprite);
        }

        /// <summary>
        /// Tries to get a single sprite with the id. Added because <see cref="Resources.LoadAll"/> needed resources to be in Resources Folder
        /// </summary>
        /// <param name="spriteId">The sprite identifier (number).</param>
        /// <param name="sprite">The sprite.</param>
        /// <returns>returns true if the specified sprite was found.</returns>
        public bool TryGetSprite(int spriteId, out Sprite sprite)
        {
            return spritesNumberWise.TryGetValue(spriteId, out sprite);
        }

        /// <summary>
        /// Gets the sprite with the given name.
        /// </summary>
        /// <param name="spriteName">The name of the sprite.</param>
        /// <returns>The sprite with the given name. If the sprite is not found it returns null.</returns>
        public Sprite GetSprite(string spriteName)
        {
            // Returns null instead of throwing, unlike the dictionary indexer.
            if (spritesStringWise.ContainsKey(spriteName))
            {
                return spritesStringWise[spriteName];
            }
            return null;
        }

        /// <summary>
        /// Gets the sprite with the given name as a number.
        /// </summary>
        /// <param name="spriteId">The id of the sprite.</param>
        /// <returns>The sprite with the given id.If the sprite is not found it returns null.</returns>
        public Sprite GetSprite(int spriteId)
        {
            // Same as above: a missing id gives null.
            if (spritesNumberWise.ContainsKey(spriteId))
            {
                return spritesNumberWise[spriteId];
            }
            return null;
        }

        /// <summary>
        /// extracts just the final name of the given path
        /// </summary>
        private static string ExtractName(string atlasPath)
        {
            int last = atlasPath.LastIndexOf('/');
            // A path without '/' is already a bare name.
            if (last == -1)
            {
                return atlasPath;
            }

            return atlasPath.Substring(last + 1);
        }
    }
}
