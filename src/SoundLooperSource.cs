using UnityEngine;

/// <summary>
/// A looping sound made by SoundSystem.CreateSoundLoop. It plays while enabled (it starts
/// disabled) and is muted while the profile's option for its type is off; volume and pitch are
/// applied every frame.
/// </summary>
public class SoundLooperSource : MonoBehaviour
{
    public enum Type
    {
        Music,
        Sfx
    }

    public Type type;

    public float volume = 1f;

    public float pitch = 1f;

    private AudioSource mAudioSource;

    private void Awake()
    {
        mAudioSource = GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        ApplySettings();
        mAudioSource.Play();
    }

    private void OnDisable()
    {
        mAudioSource.Stop();
    }

    private void Update()
    {
        ApplySettings();
    }

    private void ApplySettings()
    {
        AudioOptions lOptions = ProfileManager.profile.audioOptions;

        mAudioSource.mute = type == Type.Music ? !lOptions.musicEnabled : !lOptions.sfxEnabled;
        mAudioSource.volume = volume;
        mAudioSource.pitch = pitch;
    }
}
