/*
 * Wraps the Appodeal SDK for interstitial, banner and rewarded video ads, and registers itself as
 * listener for all three in Initialize, which Start calls. The show methods store the caller's
 * Action<bool> in an ActionCallback. SDK listener methods only set its result and mark it pending,
 * and Update then invokes and clears it on the next frame. While an interstitial or rewarded video
 * is on screen, listener methods set controlsBlock, and Update creates or ends a blocker popup to
 * match. OnRunningSessionEnd counts finished runs to pace interstitials.
 */
using System;
using UnityEngine;

using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class AdController : MonoBehaviour, IInterstitialAdListener, IBannerAdListener, IRewardedVideoAdListener
{
    public enum Placement
    {
        Unspecified,
        Resurrection,
        AfterRun,
        MenuOffer,
        Suggestion,
        EndGame,
    }

    /// <summary>
    /// Number of earlier run ends needed before OnRunningSessionEnd shows an interstitial.
    /// </summary>
    const int ShowInterstitialAfterRunEndCalls = 3;

    private const string AppKey = "YOUR_APPODEAL_APP_KEY";

    #region public methods
    /// <summary>
    /// Creates a new GameObject holding this component; Unity then calls Start, which initializes
    /// the SDK.
    /// </summary>
    public static AdController CreateAdController()
    {
        // instantiate internal representation
        var gameObject = new GameObject("AdController");
        var adController = gameObject.AddComponent<AdController>();
        return adController;
    }

    public void Start()
    {
        Initialize();
    }

    public void Update()
    {
        if (mRewardVideoLastState != Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
        {
            mRewardVideoLastState = Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
        }

        // Callbacks run here rather than inside the listener methods, so the caller's action runs
        // within Unity's Update loop. Clearing the field afterward makes each stored callback fire
        // once.
        if (mInterstitialCallback != null && mInterstitialCallback.pending)
        {
            mInterstitialCallback.callback(mInterstitialCallback.parameter);
            mInterstitialCallback = null;
        }
        if (mRewardedVideoCallback != null && mRewardedVideoCallback.pending)
        {
            mRewardedVideoCallback.callback(mRewardedVideoCallback.parameter);
            mRewardedVideoCallback = null;
        }

        // Keeps the popup in step with controlsBlock: it is created with the scene camera when ads
        // start blocking controls and ended when they stop.
        if (controlsBlock && controlBlockerPopup == null)
        {
            controlBlockerPopup = new AdvertisementControlBlockerPopup(popupCamera, null);
        }
        else if (!controlsBlock && controlBlockerPopup != null)
        {
            controlBlockerPopup.EndPopup();
            controlBlockerPopup = null;
        }
    }

    public void Initialize()
    {
        // The location permission check and the three named networks are turned off before
        // initialize is called.
        Appodeal.disableLocationPermissionCheck();
        Appodeal.disableNetwork("ogury");
        Appodeal.disableNetwork("startapp");
        Appodeal.disableNetwork("yandex");

        // The flags are OR-ed so one initialize covers all three ad types. The listener
        // registrations below route SDK events to this class's callback methods.
        Appodeal.initialize(AppKey, Appodeal.INTERSTITIAL | Appodeal.BANNER_VIEW | Appodeal.REWARDED_VIDEO);
        Appodeal.setInterstitialCallbacks(this);
        Appodeal.setBannerCallbacks(this);
        Appodeal.setRewardedVideoCallbacks(this);

        Appodeal.muteVideosIfCallsMuted(true);
    }

    /// <summary>
    /// Displays interstitial ad that appear during natural pauses in the game.
    /// </summary>
    /// <param name="OnEndCallback">Notifies caller whether ad was shown</param>
    public void ShowInterstitial(Placement iPlacement, Action<bool> OnEndCallback = null)
    {
        // Returns without calling OnEndCallback when no interstitial can be shown, so the caller
        // gets no notification in that case.
        if (!isInterstitialAvailable)
        {
            return;
        }

        if (OnEndCallback != null)
        {
            // The callback starts with parameter false; it becomes true only if the ad is clicked.
            mInterstitialCallback = new ActionCallback(OnEndCallback);
        }
        Appodeal.show(Appodeal.INTERSTITIAL, iPlacement.ToString());
    }

    /// <summary>
    /// Displays rewarded video ad when player clicked respective menu.
    /// </summary>
    /// <param name="OnEndCallback">Notifies caller whether ad was shown</param>
    public void ShowRewardedVideo(Placement iPlacement, Action<bool> OnEndCallback = null)
    {
        // In the editor no ad is shown, and the callback is reported as successful at once.
        if (Application.isEditor)
        {
            if (OnEndCallback != null)
            {
                OnEndCallback(true);
            }
            return;
        }

	if (!isRewardedVideoAvailable)
        {
            Debug.LogWarning("AdController: Received call to display RV while RV is not loaded.");
            return;
        }

        // The result stays false unless the video finishes or is closed with finished set.
        if (OnEndCallback != null)
        {
            mRewardedVideoCallback = new ActionCallback(OnEndCallback);
        }
        mLastCallRVPlacement = iPlacement;
        Appodeal.show(Appodeal.REWARDED_VIDEO, iPlacement.ToString());
    }

    /// <summary>
    /// Displays banner ad.
    /// </summary>
    /// <param name="iYPixelPosition">Position specified by y pixels from top</param>
    public void ShowBanner(int iYPixelPosition, Placement iPlacement)
    {
        // Shows a smart horizontal banner; the placement name is the enum member's text, e.g.
        // "MenuOffer".
        Appodeal.showBannerView(iYPixelPosition, Appodeal.BANNER_HORIZONTAL_SMART, iPlacement.ToString());
    }

    /// <summary>
    /// Hides banner ad if visible.
    /// </summary>
    public void HideBanner()
    {
        Appodeal.hideBannerView();
    }

    /// <summary>
    /// Can be invoked from menu. Shows Appodeal management screen.
    /// </summary>
    public void ShowTestScreen()
    {
        // The test screen is only reachable in debug builds.
        if (!isDebugBuild)
        {
            return;
        }

        Appodeal.showTestScreen();
    }

    public void OnRunningSessionEnd()
    {
        // With the count starting at 0, calls one to three only raise it to 3. The fourth call
        // shows an ad, resets the count to 0 and then raises it to 1, so later ads come on every
        // third call. If no ad is available, the count keeps growing, and the first call that
        // finds one shows it.
        if (mRunEndInterstitialCalls >= ShowInterstitialAfterRunEndCalls && isInterstitialAvailable)
        {
            ShowInterstitial(Placement.AfterRun);
            mRunEndInterstitialCalls = 0;
        }
        ++mRunEndInterstitialCalls;
    }
    #endregion public methods

    #region properties
    public bool isInterstitialAvailable
    {
        get
        {
            return Appodeal.canShow(Appodeal.INTERSTITIAL);
        }
    }
    public bool isRewardedVideoAvailable
    {
        get
        {
            return Appodeal.canShow(Appodeal.REWARDED_VIDEO);
        }
    }
    private bool controlsBlock
    {
        get { return mControlsBlocked; }
        set { mControlsBlocked = value; }
    }
    private AdvertisementControlBlockerPopup controlBlockerPopup
    {
        get { return mControlBlockerPopup; }
        // Ending any existing popup before storing the new value keeps at most one blocker popup
        // alive.
        set 
        {
            if (mControlBlockerPopup != null)
            {
                mControlBlockerPopup.EndPopup();
                mControlBlockerPopup = null; 
            }

            mControlBlockerPopup = value;
        }
    }
    private Camera popupCamera
    {
        get { return CommonObjects.sceneCamera.camera; }
    }
    #endregion properties

    #region callbacks
    public void onInterstitialLoaded(bool isPrecache) {}
    public void onInterstitialFailedToLoad() {}
    public void onInterstitialShown() { controlsBlock = true; }
    /// <summary>
    /// Marking the callback pending with parameter still false reports a closed interstitial as not
    /// clicked, unless onInterstitialClicked ran first.
    /// </summary>
    public void onInterstitialClosed()
    {
        if (mInterstitialCallback != null)
        {
            mInterstitialCallback.pending = true;
        }
        controlsBlock = false;
    }
    public void onInterstitialClicked() 
    {
        if (mInterstitialCallback != null)
        {
            mInterstitialCallback.parameter = true;
            mInterstitialCallback.pending = true;
        }
    }

    public void onBannerLoaded(bool isPrecache) {}
    public void onBannerFailedToLoad() {}
    public void onBannerShown() {}
    public void onBannerClicked() {}

    public void onRewardedVideoLoaded() {}
    public void onRewardedVideoFailedToLoad() {}
    public void onRewardedVideoShown() {controlsBlock = true;}
    /// <summary>
    /// Reward completion marks the callback ready with a true result, even before the close event
    /// arrives.
    /// </summary>
    public void onRewardedVideoFinished(int amount, string name)
    {
        if (mRewardedVideoCallback != null)
        {
            mRewardedVideoCallback.parameter = true;
            mRewardedVideoCallback.pending = true;
        }
    }
    public void onRewardedVideoClosed(bool finished)
    {
        if (mRewardedVideoCallback != null)
        {
            if (finished)
            {
                mRewardedVideoCallback.parameter = true;
            }
            mRewardedVideoCallback.pending = true;
        }
        controlsBlock = false;
    }
    /// <summary>
    /// Passes focus regain to the SDK so it can resume.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            Appodeal.onResume();
        }
    }
    #endregion callbacks

    // see http://answers.unity3d.com/questions/227153/how-do-i-determine-if-device-is-in-debug-or-releas.html
    private static bool isDebugBuild = UnityEngine.Debug.isDebugBuild;

    /// <summary>
    /// Holds a caller's callback together with the result and ready flag that listener methods
    /// write and Update reads.
    /// </summary>
    private class ActionCallback
    {
        public ActionCallback(Action<bool> iCallback)
        {
            callback = iCallback;
            pending = false;
            parameter = false;
        }
        public Action<bool> callback;
        public bool pending;
        public bool parameter;
    } 

    private AdvertisementControlBlockerPopup mControlBlockerPopup;
    private ActionCallback mInterstitialCallback;
    private ActionCallback mRewardedVideoCallback;
    private bool mControlsBlocked;
    private Placement mLastCallRVPlacement;
    private int mRunEndInterstitialCalls;
    private bool mRewardVideoLastState;
}
