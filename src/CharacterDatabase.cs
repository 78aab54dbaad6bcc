/*
 * Builds character avatars from data held in a shared resource manifest. Initialize must run
 * first: it copies per-type base animation sets and animator controllers from the manifest into
 * fields, then fills the character dictionary keyed by character name. GetAvatar and
 * GetPreviewAvatar then look a name up, pick clips and a controller by character type, pull the
 * model, diffuse texture and clips out of the character's resources, and wrap them in an override
 * controller and a material copy before AvatarData instantiates the avatar. In-game avatars load
 * resources on each call, while previews use resources already held by the character data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class CharacterDatabase
{
    public const string CharactersPath = "Characters/";
    private const string PlayerCharacterMaterialPath = "Materials/Characters/Player Character Material";
    private const string MonsterCharacterMaterialPath = "Materials/Characters/Monster Character Material";
    private const string PreviewAnimationName = "Idle_02";

    /// <summary>
    /// Per-type clip sets and controllers copied from the manifest by LoadBaseAnimations; they stay
    /// null until Initialize runs, and LoadAvatar returns null when the selected controller is
    /// null.
    /// </summary>
    private AnimationClip[] BaseAnimationsPlayer;
    private AnimationClip[] BaseAnimationsMutant;
    private AnimationClip[] BaseAnimationsCatch;
    private RuntimeAnimatorController AnimatorControllerPlayer;
    private RuntimeAnimatorController AnimatorControllerMutant;
    private RuntimeAnimatorController AnimatorControllerCatch;
    /// <summary>
    /// Shared by every character type for shop and menu previews; its Idle_02 slot receives the
    /// chosen preview clip.
    /// </summary>
    private RuntimeAnimatorController AnimatorControllerPreview;

    // dictionary stores character data
    public Dictionary<string, CharacterData> mCharacterDatas = new Dictionary<string, CharacterData>();

    /// <summary>
    /// Base animations load before character data, and only debug builds log the two durations, in
    /// seconds with three decimals, so 0.12345 s shows as 0.123.
    /// </summary>
    public void Initialize(bool iIgnoreValidity = false)
    {
        Stopwatch watcher = new Stopwatch();
        Stopwatch watcher2 = new Stopwatch();
        watcher.Start();

        LoadBaseAnimations();

        watcher.Stop();

        watcher2.Start();

        LoadCharacterData(mCharacterDatas);

        watcher2.Stop();

        if (Debug.isDebugBuild)
        {
            TimeSpan timeSpan = watcher.Elapsed + watcher2.Elapsed;
            Debug.Log("Character Database Initialization Time\n" +
                      "Total : " + timeSpan.TotalSeconds.ToString("F3") + "\n" +
                      "Animations : " + watcher.Elapsed.TotalSeconds.ToString("F3") + "\n" +
                      "Character Data : " + watcher2.Elapsed.TotalSeconds.ToString("F3"));
        }
    }

    // This one is used for in-game purposes
    public CharacterAvatar GetAvatar(string iName)
    {
        // Null or empty names return null without logging; any other unknown name, or a character
        // whose avatar fails to build, falls back to the first entry the dictionary enumerates,
        // and First() throws when the dictionary is empty.
        if (string.IsNullOrEmpty(iName))
        {
            return null;
        }

        CharacterAvatar avatar = LoadAvatar(iName);

        if ( avatar != null)
        {
            return avatar;
        }
        
        Debug.Log("Unable to locate character with name " + iName + ". Returning First.");
        // The fallback builds a fresh in-game avatar, so a failure there returns null as well.
        return LoadAvatar(mCharacterDatas.First().Value.name);
    }

    // This one is used for in-shop/menu preview purposes
    public CharacterAvatar GetPreviewAvatar(string iName)
    {
        if (string.IsNullOrEmpty(iName))
        {
            return null;
        }

        CharacterAvatar avatar = LoadPreviewAvatar(iName);

        if (avatar != null)
        {
            return avatar;
        }

        Debug.Log("Unable to locate character with name " + iName + ". Returning First.");
        // This fallback goes through LoadAvatar, so the replacement uses the type-specific
        // controller and disk-loaded resources of the first entry rather than the preview path.
        return LoadAvatar(mCharacterDatas.First().Value.name);
    }

    public CharacterData GetCharacterData(string iName)
    {
        // Linear scan comparing characterName; since entries are keyed by that same field it finds
        // the entry a keyed lookup would, but returns null for an unknown name instead of
        // throwing.
        return mCharacterDatas.Values.FirstOrDefault(_data => _data.characterName.Equals(iName));
    }

    public bool GetCharacterExist(string iName)
    {
        // A null name throws ArgumentNullException from the dictionary.
        return mCharacterDatas.ContainsKey(iName);
    }

    public Texture2D GetAvatarIcon(string iCharacterName)
    {
        if (!mCharacterDatas.ContainsKey(iCharacterName))
        {
            return null;
        }

        CharacterData lBaseLoadData = mCharacterDatas[iCharacterName];
        // The icon is an asset named Avatar under characterLocation, which is separate from the
        // sourceLocation used for models; Resources.Load returns null if it is absent.
        Texture2D lIcon = Resources.Load<Texture2D>(lBaseLoadData.characterLocation + "/Avatar");

        return lIcon;
    }

    // Handle character datas, load them from manifest
    private void LoadCharacterData(Dictionary<string, CharacterData> iCharacterDataDict)
    {
        CharacterData[] lCharacterData = ResourceUtils.manifest.characterDatas;

        foreach (CharacterData data in lCharacterData)
        {
            // Entries sharing a characterName are logged and skipped, so the first one in manifest
            // order wins.
            if (iCharacterDataDict.ContainsKey(data.characterName))
            {
                Debug.LogError("CharacterData: Dublicate enty (" + data.name + ")");
            }
            else
            {
                iCharacterDataDict.Add(data.characterName, data);
            }
        }
    }

    // For in-game purpososes
    private CharacterAvatar LoadAvatar(string iName)
    {
        // Builds one in-game avatar: returns null for an unknown name, a missing controller or a
        // missing model, throws ArgumentOutOfRangeException for an unrecognized type, and only
        // warns on a missing texture.
        if (!mCharacterDatas.ContainsKey(iName))
        {
            Debug.Log("Unable to locate character with name " + iName + ". Returning First.");
            return null;
        }

        // Get animations & controller
        AnimationClip[] lBaseClipsSet;
        RuntimeAnimatorController lControllerPrototype;
        CharacterData lBaseLoadData = mCharacterDatas[iName];
        // The type selects both the base clip set used as fallback and the controller that the
        // override wraps.
        switch (lBaseLoadData.type)
        {
            case CharacterData.CharacterType.Player:
                lBaseClipsSet = BaseAnimationsPlayer;
                lControllerPrototype = AnimatorControllerPlayer;
                break;
            case CharacterData.CharacterType.Mutant:
                lBaseClipsSet = BaseAnimationsMutant;
                lControllerPrototype = AnimatorControllerMutant;
                break;
            case CharacterData.CharacterType.Catch:
                lBaseClipsSet = BaseAnimationsCatch;
                lControllerPrototype = AnimatorControllerCatch;
                break;
            case CharacterData.CharacterType.Unrecognized:
            default:
                Debug.LogError("LoadCharacters: Unrecognized character type (" + lBaseLoadData.type + ")");
                throw new ArgumentOutOfRangeException();
        }

        if (lControllerPrototype == null)
        {
            Debug.LogError("LoadCharacters: Unable to load animation controller for " + lBaseLoadData.type + ". Character " + lBaseLoadData.name + " can't be loaded without one.");
            return null;
        }

        // Load resources from the character source location
        // @ - Base Animations ; Diffuse - Textures
        Object[] lResources = Resources.LoadAll(lBaseLoadData.sourceLocation);

        Texture2D lTexture = ExtractTexture(lResources);
        GameObject lModel = ExtractModel(lResources);
        AnimationClip[] lClips = ExtractAnimations(lResources);

        if (lModel == null)
        {
            Debug.LogWarning("LoadCharacters: Unable to locate model for " + lBaseLoadData.name + ". Character could not be loaded.");
            return null;
        }


        if (lTexture == null)
        {
            Debug.LogWarning("LoadCharacters: Unable to locate texture for " + lBaseLoadData.name + ". Make sure character texturew has \"Diffuse\" in its name.");
        }

        AnimatorOverrideController lAnimatorOverride = CreateOverrideAnimationController(lControllerPrototype, lBaseClipsSet, lClips, lBaseLoadData.characterName);
        // Called even when the texture is null, which leaves the material copy with no main
        // texture.
        Material lMaterial = GetCharacterMaterial(lBaseLoadData.type, lBaseLoadData.characterName, lTexture);

        AvatarData lAvatarData = new AvatarData(lBaseLoadData, lModel, lMaterial, lAnimatorOverride);
        CharacterAvatar lAvatar = lAvatarData.Instantiate();
        return lAvatar;
    }

    // For shops/menus purposes
    private CharacterAvatar LoadPreviewAvatar(string iName)
    {
        if (!mCharacterDatas.ContainsKey(iName))
        {
            Debug.Log("Unable to locate character with name " + iName + ". Returning First.");
            return null;
        }

        // Previews ignore the type-specific controllers and always use the single preview
        // controller.
        RuntimeAnimatorController lControllerPrototype = AnimatorControllerPreview;

        CharacterData lBaseLoadData = mCharacterDatas[iName];

        if (lControllerPrototype == null)
        {
            Debug.LogError("LoadCharacters: Unable to load animation controller for " + lBaseLoadData.type + ". Character " + lBaseLoadData.name + " can't be loaded without one.");
            return null;
        }

        // Uses resources already attached to the character data instead of loading from
        // sourceLocation; the same helpers extract model, texture and clips.
        Object[] lResources = lBaseLoadData.preloadedResources;

        Texture2D lTexture = ExtractTexture(lResources);
        GameObject lModel = ExtractModel(lResources);

        AnimationClip lPreviewClip;
        // One predicate tests both names, so the first clip in resource order containing either
        // Idle_02 or Run wins; Idle_02 is not preferred here, e.g. clips ordered Hero@Run,
        // Hero@Idle_02 yield the Run clip.
        AnimationClip lExtractedPreview = ExtractAnimations(lResources).FirstOrDefault(_animation => _animation.name.Contains(PreviewAnimationName) || _animation.name.Contains("Run"));

        if (lExtractedPreview != null)
        {
            lPreviewClip = lExtractedPreview;
        }
        else
        {
            // Alternative animations
            AnimationClip[] lBaseAnimationSet;
            // Reached only when the character has no suitable clip of its own; an unrecognized
            // type throws here before any base set is searched.
            switch (lBaseLoadData.type)
            {
                case CharacterData.CharacterType.Player:
                    lBaseAnimationSet = BaseAnimationsPlayer;
                    break;
                case CharacterData.CharacterType.Mutant:
                    lBaseAnimationSet = BaseAnimationsMutant;
                    break;
                case CharacterData.CharacterType.Catch:
                    lBaseAnimationSet = BaseAnimationsCatch;
                    break;
                case CharacterData.CharacterType.Unrecognized:
                default:
                    Debug.LogError("LoadCharacters: Unrecognized character type (" + lBaseLoadData.type + ")");
                    throw new ArgumentOutOfRangeException();
            }

            // The base set is searched for Idle_02 first and only then for Run; if both fail, the
            // error is logged and the preview clip stays null.
            AnimationClip lDefaultPreview = lBaseAnimationSet.FirstOrDefault(_animation => _animation.name.Contains(PreviewAnimationName));
            if (lDefaultPreview == null)
            {
                lDefaultPreview = lBaseAnimationSet.FirstOrDefault(_animation => _animation.name.Contains("Run"));
            }

            if (lDefaultPreview == null)
            {
                Debug.LogError("CharacterDatabase: Unable to load shop preview animation");
            }

            lPreviewClip = lDefaultPreview;
        }



        // The model check comes after clip selection, so an unrecognized type throws even for a
        // character without a model.
        if (lModel == null)
        {
            Debug.LogWarning("LoadCharacters: Unable to locate model for " + lBaseLoadData.name + ". Character could not be loaded.");
            return null;
        }


        if (lTexture == null)
        {
            Debug.LogWarning("LoadCharacters: Unable to locate texture for " + lBaseLoadData.name + ". Make sure character texturew has \"Diffuse\" in its name.");
        }

        AnimatorOverrideController lAnimatorOverride = CreateOverridePreviewController(lControllerPrototype, lPreviewClip, lBaseLoadData.characterName);
        Material lMaterial = GetCharacterMaterial(lBaseLoadData.type, lBaseLoadData.characterName, lTexture);

        AvatarData lAvatarData = new AvatarData(lBaseLoadData, lModel, lMaterial, lAnimatorOverride);
        CharacterAvatar lAvatar = lAvatarData.Instantiate();
        return lAvatar;
    }

    private AnimatorOverrideController CreateOverridePreviewController(RuntimeAnimatorController iPrototype, AnimationClip iPreviewAnimation, string iCharacterDataCharacterName)
    {
        AnimatorOverrideController lAnimatorOverride = new AnimatorOverrideController();

        lAnimatorOverride.runtimeAnimatorController = iPrototype;

        // Only the Idle_02 slot of the preview controller is replaced, whatever clip was chosen,
        // so a Run clip plays in that slot; a null clip is assigned as is.
        lAnimatorOverride[PreviewAnimationName] = iPreviewAnimation;

        return lAnimatorOverride;
    }

    // Animator Controller uses two sets of animations: Prototype for character type and Override from
    // character pack. If character have matching animation (by name) it will be acquired from Override set.
    // All leftover animations will be taken from Prototype set.
    // If character don't have animations with right names, it will stay in T-Pose forever.
    private AnimatorOverrideController CreateOverrideAnimationController(RuntimeAnimatorController iPrototype, AnimationClip[] iBaseAnimationsSet,
                                                             AnimationClip[] iOverrideAnimationSet, string iCharacterName)
    {

        AnimatorOverrideController lAnimatorOverride = new AnimatorOverrideController();

        lAnimatorOverride.runtimeAnimatorController = iPrototype;

        // Trick that allow to search first in override set, and then in base set.
        // Uses closure.
        Func<string, AnimationClip> lOverrideAnimationFunc = iContainedString =>
        {
            // Matching is by substring and the first hit in array order wins: asking for Punch can
            // return Punch_03_Lifting if it comes first, and Run can match a Run_Start clip. When
            // neither set matches, the slot is assigned null.
            AnimationClip lResult = iOverrideAnimationSet.FirstOrDefault(_clip => _clip.name.Contains(iContainedString));
            if (lResult == null)
            {
                lResult = iBaseAnimationsSet.FirstOrDefault(_clip => _clip.name.Contains(iContainedString));
            }

            return lResult;
        };

        lAnimatorOverride["AwakePose"] = lOverrideAnimationFunc("AwakePose");

        lAnimatorOverride["Run"] = lOverrideAnimationFunc("Run");
        lAnimatorOverride["Slide"] = lOverrideAnimationFunc("Slide");
        lAnimatorOverride["Stumble"] = lOverrideAnimationFunc("Stumble");

        lAnimatorOverride["Jump_Lifting"] = lOverrideAnimationFunc("Jump_Lifting");
        lAnimatorOverride["Jump_Flying"] = lOverrideAnimationFunc("Jump_Flying");
        lAnimatorOverride["Jump_Landing"] = lOverrideAnimationFunc("Jump_Landing");

        lAnimatorOverride["Dead_01"] = lOverrideAnimationFunc("Dead_01");
        lAnimatorOverride["Dead_02"] = lOverrideAnimationFunc("Dead_02");
        lAnimatorOverride["Dead_03"] = lOverrideAnimationFunc("Dead_03");
        lAnimatorOverride["DeadBounce_03"] = lOverrideAnimationFunc("DeadBounce_03");
        lAnimatorOverride["Dead_04"] = lOverrideAnimationFunc("Dead_04");
        lAnimatorOverride["Dead_05"] = lOverrideAnimationFunc("Dead_05");
        lAnimatorOverride["Dead_06"] = lOverrideAnimationFunc("Dead_06");

        // Dead_Falling reuses the jump flying clip rather than a clip of its own name.
        lAnimatorOverride["Dead_Falling"] = lOverrideAnimationFunc("Jump_Flying");

        // The Run_Start_01 slot searches the shorter Run_Start, so a clip such as Run_Start_02 can
        // fill it.
        lAnimatorOverride["Run_Start_01"] = lOverrideAnimationFunc("Run_Start");

        lAnimatorOverride["Awake_01"] = lOverrideAnimationFunc("Awake_01");
        lAnimatorOverride["Idle_01"] = lOverrideAnimationFunc("Idle_01");

        lAnimatorOverride["Punch_03_Lifting"] = lOverrideAnimationFunc("Punch_03_Lifting");
        lAnimatorOverride["Punch_03_Landing"] = lOverrideAnimationFunc("Punch_03_Landing");
        lAnimatorOverride["Punch_03_Falling"] = lOverrideAnimationFunc("Punch_03_Falling");

        lAnimatorOverride["Rest"] = lOverrideAnimationFunc("Rest");
        lAnimatorOverride["Mocking"] = lOverrideAnimationFunc("Mocking");
        lAnimatorOverride["Punch"] = lOverrideAnimationFunc("Punch");

        return lAnimatorOverride;
    }

    private Material GetCharacterMaterial(CharacterData.CharacterType iType, string iName, Texture2D iTexture)
    {
        Material lBaseMaterial;

        // Every type other than Mutant, Catch included, shares the player material.
        if (iType != CharacterData.CharacterType.Mutant)
        {
            lBaseMaterial = Resources.Load(PlayerCharacterMaterialPath) as Material;
        }
        else
        {
            lBaseMaterial = Resources.Load(MonsterCharacterMaterialPath) as Material;
        }

        if (lBaseMaterial == null)
        {
            Debug.LogError("CharacterDatabase: Unable to load material at Materials/Characters/Player Character Material");
            return null;
        }

        // Instantiate material to not change orignal one
        Material lMaterialInstance = new Material(lBaseMaterial);
        // The copy is named after the character and gets the diffuse texture as _MainTex, the
        // standard main texture property.
        lMaterialInstance.name = iName + " Material";
        lMaterialInstance.SetTexture("_MainTex", iTexture);

        return lMaterialInstance;
    }
    private AnimationClip[] ExtractAnimations(Object[] iResources)
    {
        // Keeps only AnimationClip objects in resource order; the capacity is sized to the whole
        // array, an upper bound on the count.
        List<AnimationClip> lClips = new List<AnimationClip>(iResources.Length);
        lClips.AddRange(iResources.OfType<AnimationClip>());
        return lClips.ToArray();
    }
    private GameObject ExtractModel(Object[] iResources)
    {
        foreach (Object resource in iResources)
        {
            // Skips any GameObject whose name has @, the marker for animation files, and returns
            // the first remaining one, or null when none is found.
            if (!resource.name.Contains("@") && resource is GameObject)
            {
                return resource as GameObject;
            }
        }
        return null;
    }
    private Texture2D ExtractTexture(Object[] iResources)
    {
        foreach (Object resource in iResources)
        {
            // Only the capitalized and lowercase spellings match, so a name with DIFFUSE is not
            // found; the first matching Texture2D wins.
            bool isTexture = resource.name.Contains("Diffuse") || resource.name.Contains("diffuse");
            if (isTexture && resource is Texture2D)
            {
                return resource as Texture2D;
            }
        }
        return null;
    }

    private void LoadBaseAnimations()
    {
        // Copies references only; every avatar build reads these fields, which is why Initialize
        // calls this before loading character data.
        BaseAnimationsPlayer = ResourceUtils.manifest.baseAnimationsPlayer;
        BaseAnimationsMutant = ResourceUtils.manifest.baseAnimationsMutant;
        BaseAnimationsCatch = ResourceUtils.manifest.baseAnimationsCatch;
        AnimatorControllerPlayer = ResourceUtils.manifest.animatorControllerPlayer;
        AnimatorControllerMutant = ResourceUtils.manifest.animatorControllerMutant;
        AnimatorControllerCatch = ResourceUtils.manifest.animatorControllerCatch;
        AnimatorControllerPreview = ResourceUtils.manifest.animatorControllerPreview;
    }
}
