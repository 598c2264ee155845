using UnityEngine;

/// <summary>
/// Null-safe helpers over AudioSource, so callers can pass sources left empty in the inspector.
/// The bool is the loop flag throughout. A source without a clip is never played.
/// </summary>
public static class AudioSourceMixer
{
    public static void ConfigureLooping(AudioSource source, bool loop)
    {
        if (source == null)
        {
            return;
        }

        source.loop = loop;
    }

    /// <summary>
    /// Null for a missing or empty array.
    /// </summary>
    public static AudioSource PickRandom(AudioSource[] sources)
    {
        if (sources == null || sources.Length == 0)
        {
            return null;
        }

        return sources[Random.Range(0, sources.Length)];
    }

    /// <summary>
    /// Leaves a source that is already playing running, so an ambience is not restarted.
    /// </summary>
    public static void PlayLooping(AudioSource source, bool loop)
    {
        if (source == null || source.clip == null)
        {
            return;
        }

        source.loop = loop;
        if (!source.isPlaying)
        {
            source.Play();
        }
    }

    /// <summary>
    /// Plays from the start even when the source is already playing, so each event is heard.
    /// </summary>
    public static void PlayOneShot(AudioSource source, bool loop)
    {
        if (source == null || source.clip == null)
        {
            return;
        }

        source.loop = loop;
        source.Play();
    }
}
