// Stand-in for the InternetReachabilityVerifier plugin (a MonoBehaviour in the global namespace):
// it really asks an address on this machine over HTTP, the setting GAME_REACHABILITY_URL (default
// http://127.0.0.1:5080/), and reports NetVerified when any answer comes back, Offline when none
// does. The check runs in the background; Update reads its result on the game's thread and checks
// again every RecheckInterval seconds.
using System;
using UnityEngine;
using UnityEngine.Networking;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status
    {
        Offline,
        PendingVerification,
        Error,
        Mismatch,
        NetVerified,
    }

    public delegate void StatusChangedDelegate(Status iNewStatus);

    public event StatusChangedDelegate statusChangedDelegate;

    public Status status
    {
        get { return mStatus; }
    }

    private static readonly string VerificationUrl = Environment.GetEnvironmentVariable("GAME_REACHABILITY_URL") ?? "http://127.0.0.1:5080/";

    /// <summary>
    /// Seconds of unscaled time between two checks; a check gives up after RequestTimeout seconds.
    /// </summary>
    private const float RecheckInterval = 10f;
    private const int RequestTimeout = 5;

    private Status mStatus = Status.PendingVerification;
    private UnityWebRequest mRequest;
    private float mNextCheckTime;

    private void Update()
    {
        if (mRequest == null)
        {
            if (Time.realtimeSinceStartup >= mNextCheckTime)
            {
                mRequest = UnityWebRequest.Get(VerificationUrl);
                mRequest.timeout = RequestTimeout;
                mRequest.SendWebRequest();
            }
            return;
        }

        if (!mRequest.isDone)
        {
            return;
        }

        Status tStatus = mRequest.isNetworkError ? Status.Offline : Status.NetVerified;
        mRequest = null;
        mNextCheckTime = Time.realtimeSinceStartup + RecheckInterval;

        if (tStatus != mStatus)
        {
            mStatus = tStatus;
            if (statusChangedDelegate != null)
            {
                statusChangedDelegate(mStatus);
            }
        }
    }
}
