/*
 * Wraps one shared FullSerializer instance, configured once in the static constructor, to turn
 * JSON from FileProvider's locations into objects and back. Single loads add ".json" when missing,
 * read the text through FileProvider and deserialize it. The LoadAll variants deserialize each
 * file of a folder lazily. Saving writes compressed JSON to persistent data.
 */
using System.Collections.Generic;
using System.Linq;
using BririRel.Serialization.Converter;
using BririRel.Serialization.Schema;
using fsData = FullSerializer.fsData;
using fsSerializer = FullSerializer.fsSerializer;
using fsJsonParser = FullSerializer.fsJsonParser;
using fsJsonPrinter = FullSerializer.fsJsonPrinter;

namespace BririRel.Serialization
{
    public class SerializationSystem
    {
        public static readonly fsSerializer Serializer = new fsSerializer();

        /// <summary>
        /// A static constructor runs before any member is used, so the converter and processors are
        /// registered before the first load or save.
        /// </summary>
        static SerializationSystem()
        {
            Serializer.AddConverter(new ColorConverter());
            Serializer.AddProcessor(new Processor.AutoListProcessor());
            // phrases can be empty, but we still need to define the lists for each phrase
            Serializer.AddProcessor(new Processor.AutoEmptyListIfNullProcessor<Phrase>());
            // requirements can be empty, but we still need to define the lists for each requirement
            Serializer.AddProcessor(new Processor.AutoEmptyListIfNullProcessor<Requirements>());
        }

        public static T LoadApplicationJson<T>(string filePath) => LoadJson<T>(filePath, LoadType.ApplicationData);

        public static T LoadPersistentJson<T>(string filePath) => LoadJson<T>(filePath, LoadType.PersistentData);
        public static void SavePersistentJson<T>(string fileName, T value)
        {
            var json = Serialize(value);
            FileProvider.Write(json, fileName + (fileName.EndsWith(".json") ? "" : ".json"));
        }

        public static T LoadStreamingJson<T>(string filePath) => LoadJson<T>(filePath, LoadType.StreamingAsset);
        /// <summary>
        /// Lazy: each file is read and parsed only while the caller enumerates, as
        /// LocalizationManager's foreach does.
        /// </summary>
        public static IEnumerable<T> LoadAllStreamingJson<T>(string folderPath) => FileProvider.ReadAll(folderPath, LoadType.StreamingAsset).Select(Deserialize<T>);

        public static T LoadTemporaryJson<T>(string filePath) => LoadJson<T>(filePath, LoadType.TemporaryCache);

        public static T LoadResourceJson<T>(string resourcePath) => LoadJson<T>(resourcePath, LoadType.TextResource);
        public static IEnumerable<T> LoadAllResourceJson<T>(string resourceFolderPath) => FileProvider.ReadAll(resourceFolderPath, LoadType.TextResource).Select(Deserialize<T>);
        
        private static T LoadJson<T>(string filePath, LoadType loadType)
        {
            // "gameState" becomes "gameState.json"; for resources, ReadResource strips the
            // extension again.
            filePath = filePath + (filePath.EndsWith(".json") ? "" : ".json");
            var jsonString = FileProvider.Read(filePath, loadType);
            return Deserialize<T>(jsonString);
        }

        private static string Serialize<T>(T value)
        {
            fsData fsData = null;
            // A failed or warning result throws instead of saving partial data.
            Serializer.TrySerialize(typeof(T), value, out fsData).AssertSuccessWithoutWarnings();
            return fsJsonPrinter.CompressedJson(fsData);
        }

        private static T Deserialize<T>(string jsonString)
        {
            fsData data = fsJsonParser.Parse(jsonString);
            object deserialized = null;
            // As with saving, any warning or failure throws rather than returning a half-filled
            // object.
            Serializer.TryDeserialize(data, typeof(T), ref deserialized).AssertSuccessWithoutWarnings();
            
            return (T)deserialized;
        }
    }
}
