/*
 * Sends game events to the GameAnalytics SDK through static methods, after Initialize has
 * instantiated its prefab and started the SDK. The session, menu, progression and purchase methods
 * read the current profile from ProfileManager and usually attach total play time in minutes as
 * the event value. First-time events are guarded by flags or a list stored on the profile. Several
 * methods return without recording anything when there is no profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class AnalyticsManager
{
    /// <summary>
    /// Initializes reporting facilities.
    /// </summary>
    public static void Initialize()
    {
        // A null result is tolerated: no object is instantiated, but the SDK is still initialized
        // below.
        var fabAsset = Resources.Load(GameGameAnalyticsPrefabLocation) as GameObject;
        // Editor info logging is turned off before the SDK is initialized.
        GameAnalyticsSDK.GameAnalytics.SettingsGA.InfoLogEditor = false;

        if (fabAsset != null)
        {
            var instantiatedGameObject = UnityEngine.Object.Instantiate(fabAsset);
            // Restores the prefab's own name, since Unity's Instantiate appends "(Clone)".
            instantiatedGameObject.name = fabAsset.name;
            mGameAnalytics = instantiatedGameObject.GetComponent<GameAnalyticsSDK.GameAnalytics>();
        }

        GameAnalyticsSDK.GameAnalytics.Initialize();
    }
    
    public static void RecordResource(FlowType iFlowType, Resource iResource, int iValue, string iTriggerGroup, string iTriggerId)
    {
        // The cast converts by numeric value, so Source = 1 and Sink = 2 must match the SDK's flow
        // type values.
        GameAnalyticsSDK.GameAnalytics.NewResourceEvent((GameAnalyticsSDK.GAResourceFlowType)iFlowType, iResource.ToString(), iValue, iTriggerGroup, iTriggerId);
    }

    /// <summary>
    /// Records new total when simulation session ends
    /// </summary>
    public static void RecordSessionEnd(SessionStats iSessionStats)
    {
        // Coins, gems and each listed extra resource are all recorded as sources under the same
        // trigger group and id.
        RecordResource(FlowType.Source, Resource.Coins, iSessionStats.coins, "Run Session", "Session End");
        RecordResource(FlowType.Source, Resource.Gems, iSessionStats.gems, "Run Session", "Session End");
        if (iSessionStats.resources != null)
        {
            foreach (var resource in iSessionStats.resources)
            {
                RecordResource(FlowType.Source, resource.resourceType, resource.value, "Run Session", "Session End");
            }
        }

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionEnded:Resurrections", iSessionStats.resurrections);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionEnded:ResurrectionsRV", iSessionStats.resurrectionsRV);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionEnded:Mutations", iSessionStats.mutations);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionEnded:Distance", iSessionStats.distance);

        // The milestone events below need the profile; without it, only the resource and counter
        // events above are sent.
        if (ProfileManager.profile != null)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionEnded:MutationsCharges", ProfileManager.profile.monsterCharges);

            // Each first-time flag is set on the profile as its event is sent, so each of these
            // milestones is recorded once per profile. Tutorial runs record their own events every
            // time they qualify and never set the flags.
            if (!iSessionStats.isTutorialRun && !ProfileManager.profile.firstSessionStarted)
            {
                ProfileManager.profile.firstSessionStarted = true;
                RecordProgression("FirstRunSessionStarted");
            }
            if (iSessionStats.isTutorialRun)
            {
                if (iSessionStats.igorCatch > 0)
                {
                    RecordProgression("IgorCapturedInTutorial");
                }

                if (iSessionStats.mutations > 0)
                {
                    RecordProgression("MutationInTutorial");
                }
            }
            else
            {
                if (!ProfileManager.profile.firstIgorCatch && iSessionStats.igorCatch > 0)
                {
                    ProfileManager.profile.firstIgorCatch = true;
                    RecordProgression("FirstIgorCaptured");
                }

                if (!ProfileManager.profile.firstMutation && iSessionStats.mutations > 0)
                {
                    ProfileManager.profile.firstMutation = true;
                    RecordProgression("FirstMutation");
                }
            }
        }
    }

    /// <summary>
    /// Records basic characters
    /// </summary>
    public static void RecordSessionStart()
    {
        var profile = ProfileManager.profile;
        if (profile == null) return;
        try
        {
            float totalPlayTime = ProfileManager.profile.totalPlayTimeMinutes;

            string characterName = profile.activeCharacterAvatar;
            string mutantName = profile.activeMonsterAvatar;
            int charges = profile.monsterCharges;
            int gems = profile.gems;
            // controlOption false maps to "Accelerometer" and true to "Swipe".
            string controller = profile.controlOption == false ? "Accelerometer" : "Swipe";

            // Names are embedded in the event id, e.g. "RunSessionStarted:CharacterName:" plus the
            // active avatar name, with play time as the value.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionStarted:CharacterName:" + characterName, totalPlayTime);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionStarted:MutantName:" + mutantName, totalPlayTime);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionStarted:MutantCharges", charges);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionStarted:Gems", gems);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RunSessionStarted:ControllerType:" + controller, totalPlayTime);
        }
        catch (System.Exception e)
        {
            // A failure while reading the profile or sending is logged, and the remaining events
            // in the block are skipped.
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Records single menu visit
    /// </summary>
    public static void RecordMenuState(MainMenuGui.State iState)
    {
        if (ProfileManager.profile == null)
        {
            return;
        }

        // Each menu state is recorded only the first time it is seen; later visits return here.
        if (ProfileManager.profile.analyticsFirstTimeMenu != null &&
            ProfileManager.profile.analyticsFirstTimeMenu.Any(_item => _item == iState))
        {
            return;
        }

        // The list is created lazily on first use, and the state is added to it before the event
        // is sent.
        if (ProfileManager.profile.analyticsFirstTimeMenu == null)
        {
            ProfileManager.profile.analyticsFirstTimeMenu = new List<MainMenuGui.State>();
        }
        ProfileManager.profile.analyticsFirstTimeMenu.Add(iState);
        float totalPlayTime = ProfileManager.profile.totalPlayTimeMinutes;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstTimeMenuState:" + iState, totalPlayTime);
    }

    /// <summary>
    /// Records total amount of Resources
    /// </summary>
    public static void RecordResources(FlowType iFlowType, IEnumerable<CastleManager.PriceConstructor> iResources, string iTriggerGroup, string iTriggerId)
    {
        // A null collection records nothing.
        if (iResources == null)
        {
            return;
        }

        foreach (var resource in iResources)
        {
            RecordResource(iFlowType, resource.resourceType, resource.value, iTriggerGroup, iTriggerId);
        }
    }

    /// <summary>
    /// Records single progression action
    /// </summary>
    public static void RecordProgression(string iMilestoneName)
    {
        if (ProfileManager.profile == null)
        {
            return;
        }

        float totalPlayTime = ProfileManager.profile.totalPlayTimeMinutes;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Progression:" + iMilestoneName, totalPlayTime);
    }

    /// <summary>
    /// Records single progression action
    /// when done a node on Castle map
    /// </summary>
    public static void RecordCastleProgression(string iNodeName)
    {
        // A null or empty node name is ignored, as is a missing profile.
        if (ProfileManager.profile == null || string.IsNullOrEmpty(iNodeName))
        {
            return;
        }

        float totalPlayTime = ProfileManager.profile.totalPlayTimeMinutes;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CastleProgression:" + iNodeName, totalPlayTime);
    }

    /// <summary>
    /// Records meassured time since start of application to window with menu being rendered
    /// </summary>
    public static void RecordInitializationTime(float iSeconds)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Health:Initialization Time", iSeconds);
    }

    /// <summary>
    /// Records in app purchase, currency value in cents.
    /// </summary>
    internal static void RecordAndroidInApp(InAppProduct iProduct, string iReceipt, string iSignature)
    {
        // The price is scaled to cents and truncated by the int cast, e.g. 2.5 becomes 250. This
        // business event is sent even when there is no profile; only the extra design event below
        // needs one.
        GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(iProduct.currencyCode, (int)(iProduct.price * 100), iProduct.inAppType.ToString(), iProduct.name, "Shop", iReceipt, iSignature);
        if (ProfileManager.profile == null)
        {
            return;
        }
        try
        {
            float totalPlayTime = ProfileManager.profile.totalPlayTimeMinutes;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("InAppExtraData:InAppPurchase:" + iProduct.name, totalPlayTime);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Values are cast straight to the SDK's flow type in RecordResource.
    /// </summary>
    public enum FlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2,
    }

    public enum TestGroup
    {
        Undefined = 0,
        GroupA = 1, // Sandbox, purcahse every bonus, upgade and resurrect multiplier before run
        GroupB = 2, // Sandbox, purcahse everything as normal, but spend few coins
    }

    /// <summary>
    /// Prefab path to game main "GameAnalytics" object
    /// </summary>
    private const string GameGameAnalyticsPrefabLocation = "Various/GameAnalytics/GameAnalytics";

    private static GameAnalyticsSDK.GameAnalytics mGameAnalytics;
}
