/*
 * Maps each LoadType to a base folder and reads, writes, checks and deletes files relative to it.
 * TextResource reads go through Unity's Resources API instead of the file system.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnityEngine;
using static BririRel.CollectionExtensions;

namespace BririRel.Serialization
{
    public class FileProvider
    {
        public static string Read(string filename, LoadType readAs)
        {
            if (readAs == LoadType.TextResource)
            {
                return ReadResource(filename);
            }
            
            string path = GetPathToLocation(readAs);
            // FromFileSystem maps to an empty base, so the filename is used as given with no
            // leading '/'. Other types produce "base/filename".
            path += $"{(path.IsNullOrEmpty() ? string.Empty : "/")}{filename}";
            
            Debug.Log($"Reading file {path}");
            
            return File.ReadAllText(path);
        }

        public static IEnumerable<string> ReadAll(string path, LoadType readAs)
        {
            if (readAs == LoadType.TextResource)
            {
                return ReadAllResources(path);
            }
            
            string fullPath = GetPathToLocation(readAs);
            var directory = new DirectoryInfo(fullPath + $"{(fullPath.IsNullOrEmpty() ? string.Empty : "/")}{path}");
            
            Debug.Log($"Reading all files in {directory.FullName}");

            // Only the top folder is listed, and Unity ".meta" files are skipped. GetFiles runs
            // now, but each file is read only when the sequence is enumerated.
            return directory.GetFiles().Where(file => !file.FullName.EndsWith(".meta")).Select((file, idx) => File.ReadAllText(file.FullName));
        }

        public static string ReadResource(string resourceName)
        {
            if (resourceName.EndsWith(".json"))
            {
                // Resources paths carry no extension, so a ".json" suffix is stripped; other
                // extensions are kept.
                resourceName = resourceName.Substring(0, resourceName.Length - ".json".Length);
            }
            return Resources.Load<TextAsset>(resourceName).ToString();
        }

        public static IEnumerable<string> ReadAllResources(string path) => Resources.LoadAll<TextAsset>(path).Select(textAsset => textAsset.ToString());

        public static void Write(string input, string filename)
        {
            // Always writes under persistent data, whatever folder reads use. CreateText
            // overwrites an existing file.
            using (var outputFile = File.CreateText(Application.persistentDataPath + "/" + filename))
            {
                outputFile.Write(input);
            }
        }
        
        /// <summary>
        /// With the default FromFileSystem, filename is checked as a plain path.
        /// </summary>
        public static bool Exists(string filename, LoadType existsIn = LoadType.FromFileSystem)
        {
            string path = GetPathToLocation(existsIn);

            return File.Exists(path + $"{(path.IsNullOrEmpty() ? string.Empty : "/")}{filename}");
        }

        public static void PurgePersistentData()
        {
            var info = new DirectoryInfo(Application.persistentDataPath);
            Debug.Log($"Deleting all file at {info.FullName}");
            foreach (var file in info.GetFiles())
            {
                // Only gameState.json and temp.json are deleted; any other file in the folder is
                // kept.
                if (file.Name != "gameState.json" && file.Name != "temp.json")
                {
                    continue;
                }
                Debug.Log($"Deleting {file.FullName}");
                file.Delete();
            }
        }

        public static string GetPathToLocation(LoadType type)
        {
            switch (type)
            {
                case LoadType.ApplicationData:
                    return Application.dataPath;
                case LoadType.PersistentData:
                    return Application.persistentDataPath;
                case LoadType.StreamingAsset:
                    return Application.streamingAssetsPath;
                case LoadType.TextResource:
                    // Read and ReadAll handle TextResource before calling this, so only Exists
                    // uses this path.
                    return Application.dataPath + "/Resources";
                case LoadType.TemporaryCache:
                    return Application.temporaryCachePath;
                case LoadType.FromFileSystem:
                    return string.Empty;
                default:
                    throw new InvalidEnumArgumentException("Unknown LogType was passed");
            }
        }
    }
}
