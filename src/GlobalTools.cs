using UnityEngine;

public static class GlobalTools
{
    /// <summary>
    /// The scene's controller of the type, or null when the scene has none.
    /// </summary>
    public static T GetController<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// Plays the named sound; null when there is no such sound.
    /// </summary>
    public static AudioSource PlaySound(string name, bool loop, float delay, float minDistance, float maxDistance, GameObject source)
    {
        return PlaySound(SoundManager.Instance.Load(name), loop, delay, minDistance, maxDistance, source);
    }

    /// <summary>
    /// Plays the sound from an object of its own, placed under source when one is given, after the
    /// delay. The distances are those within which it is heard fully and at all. Null when there is
    /// no sound.
    /// </summary>
    public static AudioSource PlaySound(AudioEntry entry, bool loop, float delay, float minDistance, float maxDistance, GameObject source)
    {
        if (entry == null || entry.Clip == null)
            return null;
        var soundObject = new GameObject("Sound " + entry.Clip.name);
        if (source != null)
            soundObject.transform.SetParent(source.transform);
        AudioSource audioSource = soundObject.AddComponent<AudioSource>();
        audioSource.clip = entry.Clip;
        audioSource.loop = loop;
        audioSource.minDistance = minDistance;
        audioSource.maxDistance = maxDistance;
        if (delay > 0f)
            audioSource.PlayDelayed(delay);
        else
            audioSource.Play();
        return audioSource;
    }

    /// <summary>
    /// Stops the sound and, with destroy, removes its object. The console has no volume to fade,
    /// so the sound stops at once whatever the fade time.
    /// </summary>
    public static void StopSound(AudioSource source, bool destroy, float fadeTime)
    {
        if (source == null)
            return;
        source.Stop();
        if (destroy)
            Object.Destroy(source.gameObject);
    }
}
