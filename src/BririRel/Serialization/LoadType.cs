/*
 * Sources a load can read from, from file system to text resource.
 */
namespace BririRel.Serialization {

	public enum LoadType {
		FromFileSystem,
		ApplicationData,
		PersistentData,
		StreamingAsset,
		TemporaryCache,

		TextResource
	}
}
