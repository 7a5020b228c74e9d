/*
 * Wraps an audio clip that is set when constructed and only read afterwards.
 */
using UnityEngine;

public class AudioEntry
{
    public AudioEntry(AudioClip clip)
    {
        Clip = clip;
    }

    public AudioClip Clip { get; private set; }
}
