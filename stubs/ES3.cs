// A small working replacement for Easy Save (ES3), the game's save library: each save file is a
// JSON object of keys and values in Application.persistentDataPath, so values survive a restart.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class ES3
{
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        return Read(filePath).TryGetValue(key, out JToken token) ? token.ToObject<T>() : defaultValue;
    }

    public static void Save<T>(string key, T value, string filePath)
    {
        JObject file = Read(filePath);
        file[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        Write(filePath, file);
    }

    public static void DeleteKey(string key, string filePath)
    {
        JObject file = Read(filePath);
        if (file.Remove(key))
            Write(filePath, file);
    }

    private static string PathOf(string filePath) => Path.Combine(Application.persistentDataPath, filePath);

    private static JObject Read(string filePath)
    {
        string path = PathOf(filePath);
        return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
    }

    private static void Write(string filePath, JObject file)
    {
        File.WriteAllText(PathOf(filePath), file.ToString(Formatting.Indented));
    }
}
