/*
 * Restores the saved master volume to the audio listener through one component kept alive across
 * scenes, and stores volumes set later. Instance creates that component on first access if none
 * exists.
 */
using Project.Source.Persistence;
using UnityEngine;

/// <summary>
/// Keeps the global volume setting alive across scene loads.
/// </summary>
public sealed class AudioVolumeController : MonoBehaviour
{
    private const float DefaultVolume = 1f;

    private static AudioVolumeController _instance;

    public static AudioVolumeController Instance => Ensure();

    private void Awake()
    {
        // A second copy destroys its own object, so only the registered instance survives.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
        ApplySavedVolume();
    }

    public static void SetVolume(float volume)
    {
        // For example, 1.5 becomes 1 and -0.2 becomes 0 before the value reaches the listener and
        // storage.
        volume = Mathf.Clamp01(volume);
        AudioListener.volume = volume;
        PlayerPrefsStorage.SetFloat(PlayerSaveKey.MasterVolume, volume);
    }

    public static float GetVolume()
    {
        // Returns 1 when nothing has been saved.
        return PlayerPrefsStorage.GetFloat(PlayerSaveKey.MasterVolume, DefaultVolume);
    }

    private void ApplySavedVolume()
    {
        AudioListener.volume = GetVolume();
    }

    private static AudioVolumeController Ensure()
    {
        if (_instance != null)
        {
            return _instance;
        }

        var go = new GameObject("AudioVolumeController");
        DontDestroyOnLoad(go);
        // AddComponent runs Awake at once, which registers this component and applies the saved
        // volume.
        _instance = go.AddComponent<AudioVolumeController>();
        return _instance;
    }

    private void OnDestroy()
    {
        // A destroyed duplicate leaves the registered instance in place.
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
