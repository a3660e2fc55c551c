using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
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
        FileStream stream = File.Create(destination + dir + fileName);
        formatter.Serialize(stream, dataPackage);
        stream.Close();

        Debug.Log("[SaveLoad] Data Saved! " + fileName);
    }

    public static T Load<T>(string fileName)
    {
        string destination = Application.persistentDataPath;

        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = File.Open(destination + dir + fileName, FileMode.Open);
        T data = (T)formatter.Deserialize(stream);
        stream.Close();

        Debug.Log("[SaveLoad] Data loaded! " + fileName);
        return data;
    }

    public static void Clear(string fileName)
    {
        string destination = Application.persistentDataPath;

        File.Delete(destination + dir + fileName);

        Debug.Log("[SaveLoad] Data deleted! " + fileName);
    }

    public static bool HasData(string fileName)
    {
        string destination = Application.persistentDataPath;
        return File.Exists(destination + dir + fileName);
    }
}
