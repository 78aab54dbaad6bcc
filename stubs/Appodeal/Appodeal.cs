// Stand-in for the Appodeal ads SDK (AppodealAds.Unity.Api, AppodealAds.Unity.Common). The ad types
// asked for at initialize are loaded at once; showing an ad logs it and calls the listeners at once
// in the SDK's order: shown, (finished with its reward,) closed. Banner show and hide are logged.
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    /// <summary>
    /// Declares the listener interfaces for interstitial, banner and rewarded-video ads, and keeps
    /// two kinds of state: the loaded ad types as bit flags that initialize ORs together, and one
    /// listener for each ad kind. Set the listeners before calling show or showBannerView, or those
    /// calls reach no listener. This stub never calls the loaded, failed-to-load or clicked
    /// callbacks, whereas the SDK calls them when ads load or are tapped.
    /// </summary>
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool iIsPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface IBannerAdListener
    {
        void onBannerLoaded(bool iIsPrecache);
        void onBannerFailedToLoad();
        void onBannerShown();
        void onBannerClicked();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int iAmount, string iName);
        void onRewardedVideoClosed(bool iFinished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int BANNER_VIEW = 64;
        public const int REWARDED_VIDEO = 128;
        public const int BANNER_HORIZONTAL_SMART = -1;

        /// <summary>
        /// The reward a finished rewarded video grants, as set for the placement on the dashboard.
        /// </summary>
        private const int RewardAmount = 1;
        private const string RewardName = "Reward";

        private static int mLoadedAdTypes;
        private static IInterstitialAdListener mInterstitialListener;
        private static IBannerAdListener mBannerListener;
        private static IRewardedVideoAdListener mRewardedVideoListener;

        public static void initialize(string iAppKey, int iAdTypes)
        {
            mLoadedAdTypes |= iAdTypes;
        }

        public static bool isLoaded(int iAdTypes)
        {
            return (mLoadedAdTypes & iAdTypes) == iAdTypes;
        }

        public static bool canShow(int iAdTypes)
        {
            return isLoaded(iAdTypes);
        }

        /// <summary>
        /// Shows the ad and runs its whole course at once; false when that type is not loaded.
        /// </summary>
        public static bool show(int iAdTypes, string iPlacement)
        {
            if (!isLoaded(iAdTypes))
            {
                return false;
            }

            Debug.Log("Appodeal: show " + (iAdTypes == INTERSTITIAL ? "interstitial" : "rewarded video") + " at " + iPlacement);
            if (iAdTypes == INTERSTITIAL && mInterstitialListener != null)
            {
                mInterstitialListener.onInterstitialShown();
                mInterstitialListener.onInterstitialClosed();
            }
            else if (iAdTypes == REWARDED_VIDEO && mRewardedVideoListener != null)
            {
                mRewardedVideoListener.onRewardedVideoShown();
                Debug.Log("Appodeal: rewarded video finished, reward " + RewardAmount + " " + RewardName);
                mRewardedVideoListener.onRewardedVideoFinished(RewardAmount, RewardName);
                mRewardedVideoListener.onRewardedVideoClosed(true);
            }
            return true;
        }

        public static bool showBannerView(int iYAxis, int iXGravity, string iPlacement)
        {
            if (!isLoaded(BANNER_VIEW))
            {
                return false;
            }

            Debug.Log("Appodeal: banner shown at " + iPlacement);
            if (mBannerListener != null)
            {
                mBannerListener.onBannerShown();
            }
            return true;
        }

        public static void hideBannerView()
        {
            Debug.Log("Appodeal: banner hidden");
        }

        public static void showTestScreen()
        {
            Debug.Log("Appodeal: test screen");
        }

        public static void onResume()
        {
        }

        public static void disableLocationPermissionCheck()
        {
        }

        public static void disableNetwork(string iNetwork)
        {
        }

        public static void muteVideosIfCallsMuted(bool iMute)
        {
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener iListener)
        {
            mInterstitialListener = iListener;
        }

        public static void setBannerCallbacks(IBannerAdListener iListener)
        {
            mBannerListener = iListener;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener iListener)
        {
            mRewardedVideoListener = iListener;
        }
    }
}
