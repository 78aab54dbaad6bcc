using UnityEngine;

/// <summary>
/// Plays the game's sounds: single sounds through one shared AudioSource, picked by clip name or
/// at random from a group of the sound manifest (see SoundDatabase), and loops, each on its own
/// AudioSource. Single sounds are skipped while the profile's sfx option is off; loops follow the
/// sfx or music option themselves.
/// </summary>
public static class SoundSystem
{
    private static GameObject mRoot;
    private static AudioSource mSfxSource;

    /// <summary>
    /// Creates the object that holds the sound sources; the sounds need nothing from the game
    /// manager.
    /// </summary>
    public static void Initialize(GameManager iGameManager)
    {
        mRoot = new GameObject("Sound System");
        mSfxSource = mRoot.AddComponent<AudioSource>();
        mSfxSource.playOnAwake = false;
    }

    /// <summary>
    /// The loop plays a random clip of the group; it is created disabled, under iParent or else
    /// under the sound system's object.
    /// </summary>
    public static SoundLooperSource CreateSoundLoop(string iGroupName, SoundLooperSource.Type iType, Transform iParent = null)
    {
        // Built inactive so the looper wakes only once it is set up and disabled.
        GameObject lLoopObject = new GameObject("Sound Loop " + iGroupName);
        lLoopObject.SetActive(false);
        lLoopObject.transform.parent = iParent != null ? iParent : mRoot.transform;

        AudioSource lAudioSource = lLoopObject.AddComponent<AudioSource>();
        lAudioSource.playOnAwake = false;
        lAudioSource.loop = true;
        lAudioSource.clip = Database.Sound.GetAudioClipInGroup(iGroupName);

        SoundLooperSource lLooper = lLoopObject.AddComponent<SoundLooperSource>();
        lLooper.type = iType;
        lLooper.enabled = false;
        lLoopObject.SetActive(true);
        return lLooper;
    }

    public static void PlayAudioClip(string iClipName, float iVolume = 1f)
    {
        if (!sfxEnabled)
        {
            return;
        }
        mSfxSource.PlayOneShot(Database.Sound.GetAudioClip(iClipName), iVolume);
    }

    public static void PlayAudioClipGroup(string iGroupName, float iVolume = 1f)
    {
        if (!sfxEnabled)
        {
            return;
        }
        mSfxSource.PlayOneShot(Database.Sound.GetAudioClipInGroup(iGroupName), iVolume);
    }

    public static void PlayAudioClipGroup(string iGroupName, string iSubGroupName, float iVolume = 1f)
    {
        if (!sfxEnabled)
        {
            return;
        }
        mSfxSource.PlayOneShot(Database.Sound.GetAudioClipInGroup(iGroupName, iSubGroupName), iVolume);
    }

    /// <summary>
    /// Character voices are the groups CharacterVoice_Man, CharacterVoice_ManHeavy and
    /// CharacterVoice_Woman, with one subgroup per action (Jump_Start, Jump_End, Death, Death_Fall).
    /// </summary>
    public static void PlayAudioCharacterGroup(CharacterData.SoundGroup iSoundGroup, string iSubGroupName, float iVolume)
    {
        PlayAudioClipGroup("CharacterVoice_" + iSoundGroup, iSubGroupName, iVolume);
    }

    private static bool sfxEnabled
    {
        get { return ProfileManager.profile.audioOptions.sfxEnabled; }
    }
}
