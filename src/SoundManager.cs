using UnityEngine;

/// <summary>
/// The game's sounds: Sounds/&lt;name&gt;.wav, and groups of them in the folders Sounds/&lt;group&gt;/.
/// </summary>
public class SoundManager
{
    private const string SoundsPath = "Sounds/";

    public static readonly SoundManager Instance = new SoundManager();

    /// <summary>
    /// The named sound, or null when there is none.
    /// </summary>
    public AudioEntry Load(string name)
    {
        AudioClip clip = Resources.Load<AudioClip>(SoundsPath + name);
        return clip != null ? new AudioEntry(clip) : null;
    }

    /// <summary>
    /// A random sound of the group, or null when the group has none.
    /// </summary>
    public AudioEntry LoadFromGroup(string group)
    {
        Object[] clips = Resources.LoadAll(SoundsPath + group, typeof(AudioClip));
        if (clips.Length == 0)
            return null;
        return new AudioEntry((AudioClip)clips[Random.Range(0, clips.Length)]);
    }
}
