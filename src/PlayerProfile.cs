using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Network.Api.Data;
using ServerModel.Profile;
using UnityEngine;

/// <summary>
/// Everything the game keeps about a player, saved as XML by ProfileSerializer. Timestamps are
/// UTC and are written through their string proxies, since XmlSerializer cannot write
/// DateTimeOffset.
/// </summary>
public class PlayerProfile
{
    private const string StartingCharacter = "Drake";
    private const string StartingMonster = "Mutant_01";
    private const string TimestampFormat = "o";

    public string guid;

    [XmlIgnore]
    public DateTimeOffset mModificationTimestamp;

    [XmlIgnore]
    public DateTimeOffset mProfileCreatedTimestamp;

    /// <summary>
    /// When the player last declined the rate prompt; unset means never.
    /// </summary>
    [XmlIgnore]
    public DateTimeOffset mRateMeRequestTimestamp;

    public float totalPlayTimeMinutes;

    public float totalDistance;

    public int scoreRecord;

    public int coins;

    public int gems;

    public int keys;

    public int resourcesMagnet;

    public int resourcesPotionEnchanter;

    public int resourcesShield;

    public int resourcesScoreBoost;

    public int resourcesEye;

    public int resourcesBrain;

    public int monsterCharges;

    public Challenge[] challenges;

    public AudioOptions audioOptions;

    public string activeCharacterAvatar;

    public string activeMonsterAvatar;

    public CharacterProgression[] characterProgressions;

    public TutorialController.TutorialState tutorialState;

    /// <summary>
    /// Contribution gathered since the last report to the event server.
    /// </summary>
    public int accumulatedEventContribution;

    /// <summary>
    /// Contribution already reported to the event server for the current event.
    /// </summary>
    public int eventPlayerContribution;

    public EventData prodEventData;

    public bool eventNewNotified;

    public bool eventShareToken;

    public bool userRated;

    public bool userLikedFacebook;

    /// <summary>
    /// False steers with the accelerometer, true with swipes.
    /// </summary>
    public bool controlOption;

    public bool firstSessionStarted;

    public bool firstMutation;

    public bool firstIgorCatch;

    public bool freeChestCharged;

    public bool packDealEndNotOffered;

    /// <summary>
    /// Store ids of the bought packs, e.g. "pack.starter.1"; the shop adds one on each pack
    /// purchase.
    /// </summary>
    public List<string> packProducts;

    /// <summary>
    /// Menu states already reported to analytics as first visits.
    /// </summary>
    public List<MainMenuGui.State> analyticsFirstTimeMenu;

    public string modificationTimestamp
    {
        get { return mModificationTimestamp.ToString(TimestampFormat, CultureInfo.InvariantCulture); }
        set { mModificationTimestamp = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }
    }

    public string profileCreatedTimestamp
    {
        get { return mProfileCreatedTimestamp.ToString(TimestampFormat, CultureInfo.InvariantCulture); }
        set { mProfileCreatedTimestamp = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }
    }

    public string rateMeRequestTimestamp
    {
        get { return mRateMeRequestTimestamp.ToString(TimestampFormat, CultureInfo.InvariantCulture); }
        set { mRateMeRequestTimestamp = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// A new player's profile: a fresh guid, no currency, sound on, accelerometer controls, the
    /// controls tutorial next, the free chest charged, and the free starting character and monster owned and selected
    /// (owned only when the character database is loaded). Challenges are left to the caller.
    /// </summary>
    public static PlayerProfile Create()
    {
        PlayerProfile lProfile = new PlayerProfile();
        lProfile.guid = Guid.NewGuid().ToString();
        lProfile.mProfileCreatedTimestamp = DateTimeOffset.UtcNow;
        lProfile.mModificationTimestamp = lProfile.mProfileCreatedTimestamp;
        lProfile.audioOptions = new AudioOptions();
        lProfile.tutorialState = TutorialController.TutorialState.Controls;
        lProfile.packDealEndNotOffered = true;
        lProfile.freeChestCharged = true;
        lProfile.activeCharacterAvatar = StartingCharacter;
        lProfile.activeMonsterAvatar = StartingMonster;
        lProfile.characterProgressions = new[] { StartingCharacter, StartingMonster }
            .Select(_name => Database.Characters.GetCharacterData(_name))
            .Where(_data => _data != null)
            .Select(_data => new CharacterProgression(_data))
            .ToArray();
        return lProfile;
    }

    /// <summary>
    /// Short summary shown when the player must choose between this profile and the current one.
    /// </summary>
    public string GetProfileDescription()
    {
        return "\n\nBest score: " + scoreRecord +
               "\nDistance: " + (int)totalDistance +
               "\nCoins: " + coins + "  Gems: " + gems + "  Keys: " + keys +
               "\nSaved: " + mModificationTimestamp.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC";
    }

    /// <summary>
    /// Banks a finished run: its coins, distance, score record and event contribution. Gems are
    /// banked as they are picked up, keys as challenges complete, rewards by
    /// ProfileManager.SaveResources and play time when the profile is saved.
    /// </summary>
    public void ApplySessionStats(SessionStats iSessionStats)
    {
        coins += iSessionStats.coins;
        totalDistance += iSessionStats.distance;
        scoreRecord = Mathf.Max(scoreRecord, iSessionStats.totalScore);
        accumulatedEventContribution += EventContributionValidator.CalculateContribution(iSessionStats, prodEventData);
    }

    /// <summary>
    /// True when the pack was bought; takes the store id ("pack.starter.1") or the pack name
    /// ("starter.1").
    /// </summary>
    public bool GetPackProductRecorded(string iPackName)
    {
        return packProducts != null && packProducts.Any(_id => _id == iPackName || _id == "pack." + iPackName);
    }
}
