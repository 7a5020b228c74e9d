using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// A part of the game that writes its state into the save file and reads it back, in the same order.
/// </summary>
public interface ISaveable
{
    void SaveGame(BinaryFormatter bf, FileStream file);
    void LoadGame(BinaryFormatter bf, FileStream file);
}
