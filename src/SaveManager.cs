/*
 * Keeps all saved game values in memory in the static _saveData and persists them as one base64
 * string of a BinaryFormatter blob in PlayerPrefs under "save". Awake loads it once and keeps the
 * object across scenes. Until that happens _saveData is null, so the static accessors cannot be
 * used. Set and Delete calls change only memory, except DeleteAll, so Save must be called to write
 * anything out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

// Helper class for saving/ loading system
public class SaveManager : MonoBehaviour
{
    public static SaveData _saveData;

    /// <summary>
    /// The three typed maps are separate, so the same key can exist as a string, a float and an int
    /// at once.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public MyDictionary<string, string> Strings = new MyDictionary<string, string>();
        public MyDictionary<string, float> Floats = new MyDictionary<string, float>();
        public MyDictionary<string, int> Ints = new MyDictionary<string, int>();
        public List<PowerUp> PowerUps = new List<PowerUp>();
        public List<Mission> Missions = new List<Mission>();
    }

    /// <summary>
    /// Stores a map as two parallel lists, with keys[i] paired with values[i]. Every lookup is a
    /// linear search, and keys stay unique because Add ignores a key that is already present.
    /// </summary>
    [System.Serializable]
    public class MyDictionary<Key, Value>
    {
        [SerializeField]
        public List<Key> keys = new List<Key>();
        [SerializeField]
        public List<Value> values = new List<Value>();

        public void Add(Key key, Value value)
        {
            if (keys.Contains(key))
                return;
            keys.Add(key);
            values.Add(value);
        }

        public void Remove(Key key)
        {
            if (!keys.Contains(key))
                return;
            // Removing the same index from both lists keeps them aligned.
            int index = keys.IndexOf(key);
            keys.RemoveAt(index);
            values.RemoveAt(index);
        }

        public Value GetValue(Key key)
        {
            // A missing key yields default(Value): 0 for numbers, or null for strings.
            if (!keys.Contains(key))
                return default(Value);
            int index = keys.IndexOf(key);
            return values[index];
        }

        /// <summary>
        /// ChangeValue ignores an absent key and Add ignores a present one, so callers pair
        /// ContainsKey with one of them, as the Set methods do.
        /// </summary>
        public void ChangeValue(Key key, Value value)
        {
            if (!keys.Contains(key))
                return;
            int index = keys.IndexOf(key);
            values[index] = value;
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
        }

        public bool ContainsKey(Key key) { return keys.Contains(key); }

        public int Count() { return keys.Count; }
    }


    public static byte[] ToBytes(SaveData data)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, data);
            return ms.ToArray();
        }
    }

    public static SaveData FromBytes(byte[] data)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            BinaryFormatter bf = new BinaryFormatter();
            // Seeks back to the start after writing, since Deserialize reads from the current
            // position, which is the end after Write.
            ms.Write(data, 0, data.Length);
            ms.Seek(0, SeekOrigin.Begin);
            return (SaveData)bf.Deserialize(ms);
        }
    }


    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Load();
    }

    // Methods for saving and loading

    public void Load()
    {
        if (PlayerPrefs.HasKey("save"))
        {
            try
            {
                // Reverses Save: base64 back to bytes, then deserialization into SaveData.
                _saveData = FromBytes(Convert.FromBase64String(PlayerPrefs.GetString("save")));
            }
            catch (Exception)   // a corrupt save or one of another format: start anew
            {
                _saveData = new SaveData();
            }
        }
        else
        {
            _saveData = new SaveData();
        }
    }

    public static void DeleteAll()
    {
        // Only the three typed maps are cleared; the PowerUps and Missions lists are kept. The
        // result is saved at once.
        _saveData.Strings.Clear();
        _saveData.Floats.Clear();
        _saveData.Ints.Clear();
        Save();
    }

    public static void DeleteKey(string key)
    {
        // Removes the key from whichever typed maps hold it, without saving.
        if (_saveData.Strings.ContainsKey(key))
            _saveData.Strings.Remove(key);
        if (_saveData.Floats.ContainsKey(key))
            _saveData.Floats.Remove(key);
        if (_saveData.Ints.ContainsKey(key))
            _saveData.Ints.Remove(key);
    }

    /// <summary>
    /// The second parameter is the fallback returned when the key is absent.
    /// </summary>
    public static float GetFloat(string key, float value = 0)
    {
        if (_saveData.Floats.ContainsKey(key))
        {
            return _saveData.Floats.GetValue(key);
        }
        else
            return value;
    }

    public static int GetInt(string key, int value = 0)
    {
        if (_saveData.Ints.ContainsKey(key))
        {
            return _saveData.Ints.GetValue(key);
        }
        else
            return value;
    }

    public static string GetString(string key, string value = null)
    {
        if (_saveData.Strings.ContainsKey(key))
        {
            return _saveData.Strings.GetValue(key);
        }
        return value;
    }

    /// <summary>
    /// True if the key exists in any of the three maps, whatever its type.
    /// </summary>
    public static bool HasKey(string key)
    {
        if (_saveData.Strings.ContainsKey(key))
            return true;
        if (_saveData.Floats.ContainsKey(key))
            return true;
        if (_saveData.Ints.ContainsKey(key))
            return true;
        return false;
    }

    public static void Save()
    {
        PlayerPrefs.SetString("save", Convert.ToBase64String(ToBytes(_saveData)));
        PlayerPrefs.Save();
    }

    public static void SetFloat(string key, float value)
    {
        // Updates the value if the key is present and adds it otherwise, so a Set always leaves
        // exactly the given value in memory.
        if (_saveData.Floats.ContainsKey(key))
        {
            _saveData.Floats.ChangeValue(key, value);
            return;
        }
        _saveData.Floats.Add(key, value);
    }

    public static void SetInt(string key, int value)
    {
        if (_saveData.Ints.ContainsKey(key))
        {
            _saveData.Ints.ChangeValue(key, value);
            return;
        }
        _saveData.Ints.Add(key, value);
    }

    public static void SetString(string key, string value)
    {
        if (_saveData.Strings.ContainsKey(key))
        {
            _saveData.Strings.ChangeValue(key, value);
            return;
        }
        _saveData.Strings.Add(key, value);
    }

}
