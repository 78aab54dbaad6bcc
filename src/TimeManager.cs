using System;

using Assets.Scripts.Network;
using UnityEngine;

/// <summary>
/// Time values read outside the frame loop, and the profile's timed offers. Times are the verified
/// network time once it has been received, the device's UTC time before. The starter pack lasts
/// StarterPackDuration from the profile's creation; the free chest charges again at the end of
/// each FreeChestRechargePeriod counted from the profile's creation, so a chest opened in one
/// period is charged again when the next one begins.
/// </summary>
public static class TimeManager
{
    private static readonly TimeSpan StarterPackDuration = TimeSpan.FromHours(72);
    private static readonly TimeSpan FreeChestRechargePeriod = TimeSpan.FromHours(24);

    private static PlayerProfile mCheckedProfile;
    private static DateTimeOffset mLastCheckTime;

    /// <summary>
    /// Time.realtimeSinceStartup as of this frame's Update.
    /// </summary>
    public static float realTimeSinceStartup { get; private set; }

    /// <summary>
    /// Negative once the deal has ended.
    /// </summary>
    public static TimeSpan starterPackTimeLeft
    {
        get { return ProfileManager.profile.mProfileCreatedTimestamp + StarterPackDuration - utcNow; }
    }

    /// <summary>
    /// Time until the next recharge period begins.
    /// </summary>
    public static TimeSpan freeChestRechargeTimeLeft
    {
        get
        {
            DateTimeOffset lNow = utcNow;
            return ProfileManager.profile.mProfileCreatedTimestamp + TimeSpan.FromTicks((GetFreeChestPeriod(lNow) + 1) * FreeChestRechargePeriod.Ticks) - lNow;
        }
    }

    /// <summary>
    /// True while the monster has fewer charges than it can hold.
    /// </summary>
    public static bool monsterRechargeInProcess
    {
        get { return ProfileManager.profile.monsterCharges < MonsterComponent.MaxCharges; }
    }

    private static DateTimeOffset utcNow
    {
        get
        {
            NetworkTime lNetworkTime = NetworkController.networkTime;
            return lNetworkTime.timeRecived ? lNetworkTime.verifiedNetworkTime : DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// Charges the free chest when a recharge period has begun since the last check. A profile
    /// seen for the first time (loaded or replaced) was last checked when it was saved.
    /// </summary>
    public static void Update()
    {
        realTimeSinceStartup = Time.realtimeSinceStartup;

        PlayerProfile lProfile = ProfileManager.profile;
        if (lProfile == null)
        {
            return;
        }

        if (lProfile != mCheckedProfile)
        {
            mCheckedProfile = lProfile;
            mLastCheckTime = lProfile.mModificationTimestamp;
        }

        DateTimeOffset lNow = utcNow;
        if (!lProfile.freeChestCharged && GetFreeChestPeriod(lNow) > GetFreeChestPeriod(mLastCheckTime))
        {
            lProfile.freeChestCharged = true;
        }
        mLastCheckTime = lNow;
    }

    private static long GetFreeChestPeriod(DateTimeOffset iTime)
    {
        return (iTime - ProfileManager.profile.mProfileCreatedTimestamp).Ticks / FreeChestRechargePeriod.Ticks;
    }
}
