/*
 * Writes, reads, deletes and probes binary save files under Application.persistentDataPath plus
 * "/Saves/". Save creates the folder when it is missing and overwrites any file of that name. Load
 * opens an existing file and throws when it is absent, so callers check HasData first. Load
 * resolves the types named in the file through SaveBinder, which maps them onto its fixed list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.IO;

public class SaveLoad : MonoBehaviour
{
    private const string dir = "/Saves/";

    public static void Save<T>(T dataPackage, string fileName)
    {
        string destination = Application.persistentDataPath;

        if (!Directory.Exists(destination + dir))
        {
            Directory.CreateDirectory(destination + dir);
        }

        BinaryFormatter formatter = new BinaryFormatter();
        // File.Create truncates an existing file, so each save replaces the previous one whole.
        using (FileStream stream = File.Create(destination + dir + fileName))
        {
            formatter.Serialize(stream, dataPackage);
        }

        Debug.Log("[SaveLoad] Data Saved! " + fileName);
    }

    public static T Load<T>(string fileName)
    {
        string destination = Application.persistentDataPath;

        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new SaveBinder();
        T data;
        // The cast to T throws InvalidCastException if the file holds a different root type.
        using (FileStream stream = File.Open(destination + dir + fileName, FileMode.Open))
        {
            data = (T)formatter.Deserialize(stream);
        }

        Debug.Log("[SaveLoad] Data loaded! " + fileName);
        return data;
    }

    public static void Clear(string fileName)
    {
        string destination = Application.persistentDataPath;

        // File.Delete does nothing when the file is absent.
        File.Delete(destination + dir + fileName);

        Debug.Log("[SaveLoad] Data deleted! " + fileName);
    }

    public static bool HasData(string fileName)
    {
        string destination = Application.persistentDataPath;
        return File.Exists(destination + dir + fileName);
    }

    // Admits only the types a save file holds (GameData and what it keeps); any other type fails the load
    private class SaveBinder : SerializationBinder
    {
        private static readonly Type[] saveTypes =
        {
            typeof(GameData), typeof(LevelData), typeof(List<int>),
            typeof(Dictionary<int, LevelData>), typeof(KeyValuePair<int, LevelData>),
            typeof(Dictionary<int, DateTime>), typeof(KeyValuePair<int, DateTime>),
            EqualityComparer<int>.Default.GetType()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in saveTypes)
            {
                // Names are compared with the assembly parts stripped from both sides, and the
                // first list entry with the same bare name is returned.
                if (WithoutAssemblies(type.FullName) == WithoutAssemblies(typeName))
                    return type;
            }
            throw new SerializationException("[SaveLoad] Not a save type: " + typeName);
        }

        // The type arguments' assembly names differ between runtimes (mscorlib, System.Private.CoreLib)
        private static string WithoutAssemblies(string typeName)
        {
            // The pattern drops each comma and everything after it up to the next bracket. For
            // example, System.Collections.Generic.List`1[[System.Int32, mscorlib, ...]] becomes
            // System.Collections.Generic.List`1[[System.Int32]].
            return Regex.Replace(typeName, @",[^\[\]]*", "");
        }
    }
}
