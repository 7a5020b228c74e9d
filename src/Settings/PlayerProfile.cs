using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// What the player has achieved across games: achievements, records (each keeps its highest
    /// value), record bitfields, and the hats each character wears. It is kept in profile.dat in
    /// the application's data folder, saved whenever it changes.
    /// </summary>
    public class PlayerProfile
    {
        private const string FileName = "profile.dat";

        private Dictionary<string, int> _records = new Dictionary<string, int>();
        private HashSet<string> _achievements = new HashSet<string>();
        private Dictionary<string, string> _currentHats = new Dictionary<string, string>();
        private readonly Dictionary<EGameUnlockType, List<KeyValuePair<string, GameUnlock>>> _unlocks = new Dictionary<EGameUnlockType, List<KeyValuePair<string, GameUnlock>>>();

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        public static PlayerProfile Load()
        {
            var profile = new PlayerProfile();
            if (File.Exists(FilePath))
            {
                using (FileStream file = File.OpenRead(FilePath))
                {
                    var bf = new BinaryFormatter();
                    profile._records = (Dictionary<string, int>)bf.Deserialize(file);
                    profile._achievements = new HashSet<string>((string[])bf.Deserialize(file));
                    profile._currentHats = (Dictionary<string, string>)bf.Deserialize(file);
                }
            }
            return profile;
        }

        public void Save()
        {
            using (FileStream file = File.Create(FilePath))
            {
                var bf = new BinaryFormatter();
                bf.Serialize(file, _records);
                bf.Serialize(file, _achievements.ToArray());
                bf.Serialize(file, _currentHats);
            }
        }

        /// <summary>
        /// Unlocks the achievement once; later calls for the same id do nothing.
        /// </summary>
        public void UnlockAchievement(string id)
        {
            if (!string.IsNullOrEmpty(id) && _achievements.Add(id))
            {
                Debug.Log("Achievement unlocked: " + id);
                Save();
            }
        }

        /// <summary>
        /// Keeps the value when it beats the record so far.
        /// </summary>
        public void AddRecord(string name, int value)
        {
            int record;
            if (!_records.TryGetValue(name, out record) || value > record)
            {
                _records[name] = value;
                Save();
            }
        }

        /// <summary>
        /// The record's value; a missing record gives the default value unless throwIfMissing.
        /// </summary>
        public T GetRecord<T>(string name, bool throwIfMissing)
        {
            int record;
            if (!_records.TryGetValue(name, out record))
            {
                if (throwIfMissing)
                    throw new KeyNotFoundException(name);
                return default(T);
            }
            return (T)System.Convert.ChangeType(record, typeof(T));
        }

        public bool TestRecordBitfield(string name, int bit)
        {
            return (GetRecord<int>(name, false) & (1 << bit)) != 0;
        }

        public void AddRecordBitfield(string name, int bit)
        {
            _records[name] = GetRecord<int>(name, false) | (1 << bit);
            Save();
        }

        /// <summary>
        /// Tests the bits written as the decimal digits of value, read as a binary number: 101
        /// asks for bits 0 and 2. True when all of them are set.
        /// </summary>
        public bool TestRecordBitfieldValue(string name, int value)
        {
            int mask = System.Convert.ToInt32(value.ToString(), 2);
            return (GetRecord<int>(name, false) & mask) == mask;
        }

        /// <summary>
        /// The unlocks of the type that belong to the owner (a character for hats), in the order of
        /// the data table Unlocks/&lt;type&gt;.txt: "owner TAB id TAB unlocked TAB name=value;...".
        /// </summary>
        public bool GetUnlocks(EGameUnlockType type, string owner, out GameUnlock[] unlocks)
        {
            List<KeyValuePair<string, GameUnlock>> all;
            if (!_unlocks.TryGetValue(type, out all))
                _unlocks[type] = all = ReadUnlocks(type);
            unlocks = all.Where(u => u.Key == owner).Select(u => u.Value).ToArray();
            return unlocks.Length > 0;
        }

        private static List<KeyValuePair<string, GameUnlock>> ReadUnlocks(EGameUnlockType type)
        {
            var result = new List<KeyValuePair<string, GameUnlock>>();
            TextAsset table = Resources.Load<TextAsset>("Unlocks/" + type);
            if (table == null)
                return result;
            foreach (string line in table.text.Split('\n'))
            {
                string[] columns = line.TrimEnd('\r').Split('\t');
                if (columns.Length < 3)
                    continue;
                var parameters = new Dictionary<string, string>();
                if (columns.Length > 3)
                {
                    foreach (string pair in columns[3].Split(';'))
                    {
                        int equals = pair.IndexOf('=');
                        if (equals > 0)
                            parameters[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                    }
                }
                result.Add(new KeyValuePair<string, GameUnlock>(columns[0], new GameUnlock(columns[1], bool.Parse(columns[2]), parameters)));
            }
            return result;
        }

        public string GetCurrentHat(string character)
        {
            string hat;
            return _currentHats.TryGetValue(character, out hat) ? hat : null;
        }

        public void SetCurrentHat(string character, string hat)
        {
            if (string.IsNullOrEmpty(hat))
                _currentHats.Remove(character);
            else
                _currentHats[character] = hat;
            Save();
        }
    }
}
