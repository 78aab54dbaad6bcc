/*
 * Builds local notification entries, each a message text plus a delay in seconds, for a starter
 * pack nearing expiry and for the free chest finishing its recharge. Each builder returns null
 * when its notification does not apply. GetSweetSpot gives a time of day, as a span from midnight,
 * that depends on the system language.
 */
using System;

public static class NotificationsController
{
    /// <summary>
    /// Pairs a localized message with the number of seconds from now when it should fire.
    /// </summary>
    private class Notification
    {
        public readonly string message;
        public readonly int timeInSeconds;

        public Notification( string iMessage, int iTimeInSeconds )
        {
            this.message = iMessage;
            this.timeInSeconds = iTimeInSeconds;
        }
    }

    private static readonly TimeSpan MinimumTimeBeforeSweetSpot = new TimeSpan( 2, 0, 0 );
    private const string NotificationHeader = "Zombie Run";

    public static void UpdateNotifications()
    {
    }

    /// <summary>
    /// Russian gives 20:50, and every other language gives 19:50.
    /// </summary>
    private static TimeSpan GetSweetSpot()
    {
        var language = TextManager.systemLanguage;

        switch ( language )
        {
            case UnityEngine.SystemLanguage.Russian:
                return new TimeSpan( 20, 50, 0 );
            default:
                return new TimeSpan( 19, 50, 0 );
        }
    }

    /// <summary>
    /// Fires four hours before the pack expires. Example: 10 hours left is 36000 s, minus 14400
    /// gives 21600 s. It returns null if the pack was already recorded or less than four hours
    /// remain.
    /// </summary>
    private static Notification ScheduleStarterPack()
    {
        if ( ProfileManager.profile.GetPackProductRecorded( "starter.1" ) || TimeManager.starterPackTimeLeft < TimeSpan.FromHours( 4 ) )
        {
            return null;
        }

        int fourHoursInSecond = 4 * 60 * 60;
        string message = TextManager.GetText( "Notification_StarterAboutToExpire_0" );
        Notification notification = new Notification( message, (int) TimeManager.starterPackTimeLeft.TotalSeconds - fourHoursInSecond );

        return notification;
    }

    /// <summary>
    /// Fires when the recharge completes, with the delay truncated to whole seconds; returns null
    /// if the chest is already charged.
    /// </summary>
    private static Notification ScheduleFreeChest()
    {
        if ( ProfileManager.profile.freeChestCharged )
        {
            return null;
        }

        int actionInSeconds = (int) TimeManager.freeChestRechargeTimeLeft.TotalSeconds;
        string message = TextManager.GetText( "Notification_FreeChest_0" );

        Notification notification = new Notification( message, actionInSeconds );

        return notification;
    }

    private static void Schedule( Notification iNotification, int iTileInSeconds )
    {
    }

    private static void Schedule7DayNotification()
    {
        string message;

        // Range with integer bounds excludes the upper one, so it yields 0, 1 or 2, and 0 falls
        // into the default case.
        switch ( UnityEngine.Random.Range( 0, 3 ) )
        {
            default:
                message = TextManager.GetText( "Notification_7Days_0" );
                break;
            case 1:
                message = TextManager.GetText( "Notification_7Days_0" );
                break;
            case 2:
                message = TextManager.GetText( "Notification_7Days_0" );
                break;
        }

        TimeSpan timeInSeconds = TimeSpan.FromDays( 7 );
    }
}
