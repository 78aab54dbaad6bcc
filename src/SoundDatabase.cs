/*
 * Looks up audio clips by name or picks them at random from named groups. Initialize loads every
 * AudioClip under the Sound resources folder into a name-keyed dictionary, then reads groups from
 * a manifest reader and keys them by group name; lookups refuse to run until it has been called.
 * Group lookups resolve to a clip name and go through GetAudioClip for the final dictionary hit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;

public class SoundDatabase
{
    private Dictionary<string, AudioClip> mAudioClipsDictionary;
    private Dictionary<string, AudioGroup> mAudioGroupsDictionary;

    private bool mInitialized = false;

    public void Initialize()
    {
        mAudioClipsDictionary = LoadAudioClipsResourcesDict();

        AudioClipsManifestReader lReader = new AudioClipsManifestReader();
        AudioGroup[] lGroups = lReader.ReadAudioGroupFile();

        if (lGroups != null)
        {
            // ToDictionary throws when two groups share a name; when the reader returns null,
            // groups stay null and every group request logs an error and returns null.
            mAudioGroupsDictionary = lGroups.ToDictionary(_group => _group.name);
        }

        // Set even when groups are missing, so lookups by clip name still work.
        mInitialized = true;
    }

    public AudioClip GetAudioClip(string iClipName)
    {
        if (mInitialized == false)
        {
            Debug.LogError("Sound Database: Reciving AudioClip request while database is not initialized.");
            return null;
        }
        if (mAudioClipsDictionary.ContainsKey(iClipName))
        {
            return mAudioClipsDictionary[iClipName];
        }
        Debug.LogError("Unable to provide AudioClip: no " + iClipName + " key in dictionary.");
        return null;
    }

    public AudioClip GetAudioClipInGroup(string iGroupName)
    {
        if (mInitialized == false)
        {
            Debug.LogError("Sound Database: Reciving AudioClip request while database is not initialized.");
            return null;
        }
        if (mAudioGroupsDictionary == null || !mAudioGroupsDictionary.ContainsKey(iGroupName))
        {
            Debug.LogError("Unable to provide AudioClip: no " + iGroupName + " group in dictionary.");
            return null;
        }

        AudioSubGroup[] lSubGroups = mAudioGroupsDictionary[iGroupName].subGroups;
        // Integer Random.Range excludes the upper bound, so a length of 3 gives 0, 1 or 2. The
        // subgroup is picked first, then a clip inside it, so with subgroups of 1 and 3 clips the
        // lone clip comes back half the time and each other clip a sixth. An empty array gives
        // index 0 and throws.
        AudioSubGroup lRandomSubGroup = lSubGroups[UnityEngine.Random.Range(0, lSubGroups.Length)];
        string[] lClipNames = lRandomSubGroup.clipNames;
        string lRandomClipName = lClipNames[UnityEngine.Random.Range(0, lClipNames.Length)];

        return GetAudioClip(lRandomClipName);
    }

    public AudioClip GetAudioClipInGroup(string iGroupName, string iSubGroupName)
    {
        if (mInitialized == false)
        {
            Debug.LogError("Sound Database: Reciving AudioClip request while database is not initialized.");
            return null;
        }
        if (mAudioGroupsDictionary == null || !mAudioGroupsDictionary.ContainsKey(iGroupName))
        {
            Debug.LogError("Unable to provide AudioClip: no " + iGroupName + " group in dictionary.");
            return null;
        }

        // GetSubGroup resolves the name within the group; a null result is logged and returns
        // null.
        AudioSubGroup lSubGroup = mAudioGroupsDictionary[iGroupName].GetSubGroup(iSubGroupName);

        if (lSubGroup == null)
        {
            Debug.LogError("Unable to provide AudioClip: Unable to get SubGroup (" + iSubGroupName
                           + ") from Group (" + iGroupName + ")");
            return null;
        }
        string[] lClipNames = lSubGroup.clipNames;
        string lRandomClipName = lClipNames[UnityEngine.Random.Range(0, lClipNames.Length)];

        return GetAudioClip(lRandomClipName);
    }

    private Dictionary<string, AudioClip> LoadAudioClipsResourcesDict()
    {
        UnityEngine.Object[] lLoadedObjects = Resources.LoadAll("Sound/");

        if (lLoadedObjects == null || lLoadedObjects.Length == 0)
        {
            Debug.LogError("Unable to load AudioClips Data from Resources.");
            return null;
        }

        List<AudioClip> lAudioClips = lLoadedObjects.OfType<AudioClip>().ToList();
        // Non-clip assets are dropped first, then clips are keyed by asset name; ToDictionary
        // throws if two clips under Sound share a name.
        return lAudioClips.ToDictionary(_clip => _clip.name);
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method from builds that do not define
    /// UNITY_EDITOR; it only logs, one error per clip name missing from the clip dictionary, and
    /// changes no state.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void ValidateAudioGroups(AudioGroup[] iAudioGroups)
    {
        if (iAudioGroups == null || iAudioGroups.Length == 0)
        {
            Debug.LogError("AudioGroup Validation error: Loaded AudioGroups is empty.");
            return;
        }
        if (mAudioClipsDictionary == null || mAudioClipsDictionary.Count == 0)
        {
            Debug.LogError("AudioGroup Validation error: AudioClipsDictionary not initilized.");
            return;
        }
        foreach (AudioGroup lGroup in iAudioGroups)
        {
            foreach (AudioSubGroup subGroup in lGroup.subGroups)
            {
                foreach (string clipName in subGroup.clipNames)
                {
                    if (!mAudioClipsDictionary.ContainsKey(clipName))
                    {
                        Debug.LogError("AudioGroup Validation error: " + lGroup.name + "/" + subGroup + "/" + clipName + " does not exist in Dictionary.");
                    }
                }
            }
        }
    }
}
