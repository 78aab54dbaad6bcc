using System;
using System.Collections.Generic;
using System.Linq;
using ProfilePersistence;
using ServerModel.Profile;
using UnityEngine;

/// <summary>
/// Holds the active profile and the pending cloud conflict; cloud text arrives through a callback
/// and is settled later by UpdateResolveProfileConflict.
/// </summary>
public static class ProfileManager {
    private enum ProfileConflictState {
        None,
        FresherProfileReadyToApply,
        OlderMoreProgressProfileConflict,
        DifferentProfileConflict,
        AwaitingPlayerChoice,
    }

    private static PlayerProfile mActiveProfile;
    public static PlayerProfile profile => mActiveProfile;

    public static TutorialController.TutorialState tutorialState {
        get { return profile.tutorialState; }
        set {
            // Setting the same state again is ignored, so each tutorial step is recorded in
            // analytics only once.
            if (profile.tutorialState == value) {
                return;
            }
            profile.tutorialState = value;
            AnalyticsManager.RecordProgression("Tutorial " + profile.tutorialState);
        }
    }
    
    private static ProfilePersistenceController mProfilePersistenceController = new ProfilePersistenceController();

    private static ProfileLoadRequest mLocalRequest;
    private static ProfileLoadRequest mCloudRequest;

    private static Camera mSplashCamera;

    private static float mProfileLoadTime;

    private static PlayerProfile mConflictedProfile;
    private static ProfileConflictState mConflictedProfileState;

    public static event Action ProfileChanged; 
    
    public static void Initialize(Camera iPopupCamera) {
        //Subscribe for platform game service callback (android's google services/ios's game center)
        PlatformGameService.CloudSaveFileStringLoaded += ProcessCloudSaveFile;
        
        //Start local file loading, when that we are going to attempt to synchronize profile with cloud storage
        ProfileLoadRequest localLoadRequest;
        // Local loading runs synchronously here, so a profile, loaded or newly created, is active
        // before Initialize returns.
        mProfilePersistenceController.LoadProfile(out localLoadRequest);

        bool newProfile = false;
        
        PlayerProfile _localProfile;
        if (localLoadRequest.profile != null) {
            _localProfile = localLoadRequest.profile;
            //In case of backup file load attempt - mention it to the user
            if (localLoadRequest.isBackup && iPopupCamera != null) {
                new NotificationPopup(iPopupCamera, "Local Save file was corrupted.\n\nWe were able to successfully restore\nyour profile with backup.", null);
            }
        } else {
            //No local profile, start a new one man
            _localProfile = PlayerProfile.Create();
            //generate temporary challenges for first run gameplay
            ChallengeController.CreateTutorialChallenges(_localProfile);
            newProfile = true;
        }
        //set local profile as current one, start checking for cloud one as well
        mActiveProfile = _localProfile;
        
        // This is the first time player enters game
        if (newProfile) AnalyticsManager.RecordProgression("FirstTimeMenuEnter");
    }

    /// <summary>
    /// A failed cloud parse leaves the local profile and any existing conflict state untouched.
    /// </summary>
    private static void ProcessCloudSaveFile(string iFileString) {
        ProfileLoadRequest cloudLoadRequest = mProfilePersistenceController.ParseCloudFile(iFileString);

        if (cloudLoadRequest.status == ProfileLoadRequest.Status.Failed) {
            return;
        }
        
        //Now we've received actual cloud save file, this one takes greater priority, than locally stored one
        bool guidsMatch;
        // A cloud profile with no guid never matches, so it is handled as a different profile and
        // the player is asked.
        if (string.IsNullOrEmpty(cloudLoadRequest.profile.guid)) {
            guidsMatch = false;
        } else {
            guidsMatch = cloudLoadRequest.profile.guid.Equals(mActiveProfile.guid);
        }
        
        // Freshness compares modification timestamps, and progress compares total distance; the
        // two checks are separate.
        bool isCloudProfileFresher = cloudLoadRequest.profile.mModificationTimestamp > mActiveProfile.mModificationTimestamp;
        bool isCloudProfileMoreProgress = cloudLoadRequest.profile.totalDistance > mActiveProfile.totalDistance;
        
        // When guids match but the cloud copy is not newer, no state is set, so the local profile
        // stays.
        if (guidsMatch) {
            if (isCloudProfileFresher && isCloudProfileMoreProgress) {
                //Looks like cloud save is WAY better than current one so mark it ready to apply
                mConflictedProfileState = ProfileConflictState.FresherProfileReadyToApply;
                mConflictedProfile = cloudLoadRequest.profile;
            }
            
            if (isCloudProfileFresher && !isCloudProfileMoreProgress) {
                //Looks like someone executed cloud profile from another PC. Let's ask a player whether to choose chronologically earlier, but progress wise - better profile
                //or to continue current one.
                mConflictedProfileState = ProfileConflictState.OlderMoreProgressProfileConflict;
                mConflictedProfile = cloudLoadRequest.profile;
            }
            
            //If cloud profile isnt fresher, no matter how much progress it's contained - let's stick to local profile.
        } else {
            mConflictedProfileState = ProfileConflictState.DifferentProfileConflict;
            mConflictedProfile = cloudLoadRequest.profile;
            //Looks like there's a different profile if cloud storage. We cannot simply decide whether to accept one, as player might be running a first instance of game.
            //Anyway, no changes.
        }
        Debug.Log("Profiles guid match " + guidsMatch);
        Debug.Log("Cloud profile is fresher " + isCloudProfileFresher + " " + cloudLoadRequest.profile.mModificationTimestamp.TimeOfDay + " vs " + mActiveProfile.mModificationTimestamp.TimeOfDay);
        Debug.Log("Conflict State " + mConflictedProfileState);
    }

    public static bool hasProfileConflict {
        get {
            // Both a state and a profile are needed; the state is cleared once it is resolved (for
            // the confirmation popups, once the player has answered), but the profile reference is
            // kept.
            return mConflictedProfileState != ProfileConflictState.None && mConflictedProfile != null;
        }
    }

    /// <summary>
    /// Each pending state is handled once per call, and the state is reset at the end, so popups
    /// are not shown again on later calls. A confirmation popup keeps the conflict pending, and the
    /// saves local only, until the player has answered it.
    /// </summary>
    public static void UpdateResolveProfileConflict(Camera iPopupCamera, Action OnProfileChanged) {
        if (mConflictedProfileState == ProfileConflictState.None ||
            mConflictedProfile == null) {
            return;
        }

        if (mConflictedProfileState == ProfileConflictState.AwaitingPlayerChoice) {
            if (!PopupManager.isEnabled) mConflictedProfileState = ProfileConflictState.None;
            return;
        }
        
        //Once user started to see splash, and profile loading is completed, this method gets called on a regular basis.
        //Thus we are able to request for cloud loading synchronization, and mark it is received or still in processing.

        if (mConflictedProfileState == ProfileConflictState.FresherProfileReadyToApply) {
            // This direct replacement skips ValidateProfile, unlike the confirmed outcomes below.
            mActiveProfile = mConflictedProfile;

            // ProfileChanged is raised only when the caller passes a callback.
            if (OnProfileChanged != null) {
                OnProfileChanged();
                if (ProfileChanged != null) ProfileChanged();
            }

            Debug.Log("Profile conflict resolution: Fresher profile override current.");
        }
        if (mConflictedProfileState == ProfileConflictState.OlderMoreProgressProfileConflict) {
            //Two actions here - we create a confirmation popup and preform an assignment, if player hits "Accept".
            Action ConfirmationOutcome = () => {
                mActiveProfile = mConflictedProfile;
                ValidateProfile();
                
                if (OnProfileChanged != null) {
                    OnProfileChanged();
                    if (ProfileChanged != null) ProfileChanged();
                }
            };

            Action Confirmation = () => {
                new ConfirmationPopup(iPopupCamera, TextManager.GetText("Popup_CloudSaveConfirmation"), ConfirmationOutcome);
            };

            string OlderProgressDescription = TextManager.GetText("Popup_CloudSaveOld");
            string profileDescription = mConflictedProfile.GetProfileDescription();
            OlderProgressDescription += profileDescription;
            new ConfirmationPopup(iPopupCamera, OlderProgressDescription, Confirmation);
        }
        
        if (mConflictedProfileState == ProfileConflictState.DifferentProfileConflict) {
            //Same story as with 'fresher but not more progress profile'
            Action ConfirmationOutcome = () => {
                mActiveProfile = mConflictedProfile;
                
                ValidateProfile();
                
                if (OnProfileChanged != null) {
                    OnProfileChanged();
                    if (ProfileChanged != null) ProfileChanged();
                }
            };

            Action Confirmation = () => {
                new ConfirmationPopup(iPopupCamera, TextManager.GetText("Popup_CloudSaveConfirmation"), ConfirmationOutcome);
            };

            string differentProfilesDescription = TextManager.GetText("Popup_CloudSaveDifferent");
            string profileDescription = mConflictedProfile.GetProfileDescription();
            differentProfilesDescription += profileDescription;
            new ConfirmationPopup(iPopupCamera, differentProfilesDescription, Confirmation);
        }
        
        mConflictedProfileState = mConflictedProfileState == ProfileConflictState.FresherProfileReadyToApply ? ProfileConflictState.None : ProfileConflictState.AwaitingPlayerChoice;
    }
    
    /// <summary>
    /// If profile was successfully loaded - marks profile as modified, attempts to save it in local + cloud storage.
    /// If profile is null - logs an error.
    ///
    /// By fact this is just a proxy-method to controller's save method, however in the future
    /// there might be some quests/achievements implemented, that might require callback to be given.
    /// </summary>
    public static void SaveActiveProfile() {
        if (profile == null) {
            Debug.LogError("ProfileManager: Unexpected request to save active profile while no profile has been loaded.");
            return;
        }

        // While a conflict is pending only local saving is done, so the cloud copy the player may
        // still choose is not overwritten.
        bool isLocalOnly = mConflictedProfileState != ProfileConflictState.None;
        mProfilePersistenceController.SaveProfile(profile, isLocalOnly);
    }

    public static int scoreMultiplier {
        get {
            // Example: player characters with multipliers 1 and 2 plus an initial multiplier of 1
            // give 4; with no progressions the result is 1 plus the initial value.
            return mActiveProfile.characterProgressions == null ? 1 + GameConfig.InitialScoreMultiplier : mActiveProfile.characterProgressions.Where(_character => _character.type == CharacterData.CharacterType.Player).Sum(_character => _character.scoreMultiplier) + GameConfig.InitialScoreMultiplier;
        }
    }

    public static void ValidateProfile() {
        // Does nothing until the common objects exist, since the default avatars and the challenge
        // check need them.
        if (CommonObjects.isObjectsInitialized == false) return;
        CommonObjects.challengeController.ValidateChallenges();

        if (profile.audioOptions == null) {
            profile.audioOptions = new AudioOptions();
        }

        if (string.IsNullOrEmpty(profile.activeCharacterAvatar) || !Database.Characters.GetCharacterExist(profile.activeCharacterAvatar)) {
            profile.activeCharacterAvatar = CommonObjects.runnerController.characterAvatar;
        }
        
        if (string.IsNullOrEmpty(profile.activeMonsterAvatar) || !Database.Characters.GetCharacterExist(profile.activeMonsterAvatar)) {
            profile.activeMonsterAvatar = CommonObjects.runnerController.monsterAvatar;
        }

        // Free Mutant and Player characters are granted when they are missing, so repeated
        // validation never adds duplicates.
        foreach (CharacterData _characterData in Database.Characters.mCharacterDatas.Values) {
            if ((_characterData.type == CharacterData.CharacterType.Mutant || _characterData.type == CharacterData.CharacterType.Player) && _characterData.priceType == CharacterData.CharacterPriceType.Free) {
                if (GetCharacterPurchased(_characterData.characterName) == false) {
                    AddPurchasedCharacter(_characterData);
                }
            }
        }

        //resettings to correct time
        if (profile.mProfileCreatedTimestamp < new DateTimeOffset(2017, 11, 29, 0, 0, 0, TimeSpan.Zero)) {
            Debug.Log("Resetting Creation Timestamp " + profile.mProfileCreatedTimestamp);
            profile.mProfileCreatedTimestamp = DateTimeOffset.UtcNow;
        }
    }

    public static bool GetCharacterPurchased(string iName) {
        if (profile == null || profile.characterProgressions == null) return false;
        return profile.characterProgressions.Any(_characterData => _characterData != null && _characterData.avatarName.Equals(iName));
    }

    public static void AddPurchasedCharacter(CharacterData iCharacterData) {
        if (profile.characterProgressions == null) {
            profile.characterProgressions = new CharacterProgression[0];
        }

        CharacterProgression[] _temp = profile.characterProgressions;
        // Grows the array by one and shifts the old entries up, so the new character takes index
        // 0. Example: 3 entries become 4, copied into indexes 1 to 3.
        profile.characterProgressions = new CharacterProgression[profile.characterProgressions.Length + 1];
        Array.Copy(_temp, 0, profile.characterProgressions, 1, profile.characterProgressions.Length - 1);
        CharacterProgression _characterProgression = new CharacterProgression(iCharacterData);
        profile.characterProgressions[0] = _characterProgression;
    }

    public static ICharacterProgression GetCharacterProgression(string iCharacterName) {
        // Returns null for a character that is not owned; the lookup matches on avatar name.
        if (GetCharacterPurchased(iCharacterName) == false) return null;
        CharacterProgression _data = profile.characterProgressions.FirstOrDefault(_data1 => _data1.avatarName.Equals(iCharacterName));
        return _data;
    }

    public static bool UpgradeCharacter(string iCharacterName, CharacterWindowUI.BoostType iBoostType) {
        if (GetCharacterPurchased(iCharacterName) == false) return false;
        CharacterProgression _data = profile.characterProgressions.FirstOrDefault(_data1 => _data1.avatarName.Equals(iCharacterName));
        if (_data == null) return false;
        _data.IncrementBoost(iBoostType);
        return true;
    }

    /// <summary>
    /// Adds each reward to its matching counter; null or empty input changes nothing, and an
    /// unknown resource type throws partway through, so earlier rewards stay applied.
    /// </summary>
    public static void SaveResources(IEnumerable<CastleManager.PriceConstructor> iResources) {
        if (iResources != null && iResources.Any()) {
            foreach (CastleManager.PriceConstructor _reward in iResources) {
                switch (_reward.resourceType) {
                    case Resource.Magnet:
                        profile.resourcesMagnet += _reward.value;
                        break;
                    case Resource.PotionEnchanter:
                        profile.resourcesPotionEnchanter += _reward.value;
                        break;
                    case Resource.Shield:
                        profile.resourcesShield += _reward.value;
                        break;
                    case Resource.ScoreBoost:
                        profile.resourcesScoreBoost += _reward.value;
                        break;
                    case Resource.Eye:
                        profile.resourcesEye += _reward.value;
                        break;
                    case Resource.Brain:
                        profile.resourcesBrain += _reward.value;
                        break;
                    case Resource.Coins:
                        profile.coins += _reward.value;
                        break;
                    case Resource.Gems:
                        profile.gems += _reward.value;
                        break;
                    case Resource.Keys:
                        profile.keys += _reward.value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
