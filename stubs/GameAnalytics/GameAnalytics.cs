// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): the GameAnalytics component and its static
// event calls. Nothing is sent anywhere; each event is written to the log.
using UnityEngine;

namespace GameAnalyticsSDK.Setup
{
    /// <summary>
    /// The SDK's settings asset.
    /// </summary>
    public class Settings
    {
        public bool InfoLogEditor = true;
    }
}

namespace GameAnalyticsSDK
{
    using GameAnalyticsSDK.Setup;

    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2,
    }

    public class GameAnalytics : MonoBehaviour
    {
        private static readonly Settings mSettings = new Settings();

        public static Settings SettingsGA
        {
            get { return mSettings; }
        }

        public static void Initialize()
        {
            Debug.Log("GameAnalytics: initialized");
        }

        public static void NewDesignEvent(string iEventName, float iEventValue)
        {
            Debug.Log("GameAnalytics: design event " + iEventName + " " + iEventValue);
        }

        public static void NewResourceEvent(GAResourceFlowType iFlowType, string iCurrency, float iAmount, string iItemType, string iItemId)
        {
            Debug.Log("GameAnalytics: resource event " + iFlowType + " " + iCurrency + " " + iAmount + " " + iItemType + " " + iItemId);
        }

        /// <summary>
        /// The receipt and signature are ignored here and the event is only written to the log,
        /// whereas the GameAnalytics SDK sends the event, with them, to GameAnalytics.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string iCurrency, int iAmount, string iItemType, string iItemId, string iCartType, string iReceipt, string iSignature)
        {
            Debug.Log("GameAnalytics: business event " + iCurrency + " " + iAmount + " " + iItemType + " " + iItemId + " " + iCartType);
        }
    }
}
