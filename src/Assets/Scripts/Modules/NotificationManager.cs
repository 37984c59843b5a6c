/*
 * Schedules the game's local push notifications through UTNotifications and tracks which
 * notification opened the app. When the app pauses, each Schedule method works out a fire time and
 * a localized text and calls CreateNotificationWithConfig. That method clamps the time to the
 * configured hours and stores one pending Notification per NotificationId.
 * SchedulePendingNotifications then hands all pending entries to the library and empties their
 * slots. On start and on resume, the clicked id is only reported once three frames have passed,
 * and the clicked id is cleared on each pause that schedules.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using System;
using System.Globalization;
using PlayFab.ClientModels;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Scene-level singleton that owns the pending-notification slots, the clicked-notification
    /// state and the IAP pause guard; it reads game state from several other Singleton managers
    /// when it schedules.
    /// </summary>
    public class NotificationManager : Singleton<NotificationManager>
    {
        /// <summary>
        /// PlayerPrefs key names; only the OS-permission key is written or read in this class, as a
        /// 0/1 flag.
        /// </summary>
        public const string NOTIFICATION_PREF_KEY = "NotifsEnabled";
        public const string NOTIFICATION_OS_PERM_PREF_KEY = "NotifsOSPerm";

        // ID of the dictionary containing unique user ID. 
        private const string USER_INFO_ID_KEY = "identifier";
        /// <summary>
        /// Values start at 1, and each value doubles as the integer id passed to UTNotifications
        /// and as the slot index in pendingNotifications, so a clicked id casts straight back to
        /// this enum.
        /// </summary>
        public enum NotificationId
        {
            Reminder0 = 1,
            Reminder1,
            Reminder2,
            IdleIncome,
            Spinner,
            StarterPack,
            StarterPackEnding,
            FreePacksAvailable,
            BundleAvailable,
            BundleExpiring,
            LiveEventStarting,
            LiveEventSignupClosing,
            LiveEventEnding,
            LiveEventEnded,
            PerkPointsFull,
            ObjectivesAvailable,
            NewRival,
        }

        /// <summary>
        /// Enum values run 1..17, so the array needs the name count plus one: 17 names give 18
        /// slots, with slot 0 never filled.
        /// </summary>
        private static readonly int NOTIFICATION_ID_COUNT = System.Enum.GetNames(typeof(NotificationId)).Length + 1;
        /// <summary>
        /// One nullable slot per NotificationId, so a second notification created for the same id
        /// before scheduling overwrites the first.
        /// </summary>
        private readonly Notification?[] pendingNotifications = new Notification?[NOTIFICATION_ID_COUNT];

        /// <summary>
        /// True while an in-app purchase transaction is running, so the pause caused by the store
        /// dialog does not reschedule notifications or reset the clicked id.
        /// </summary>
        private bool disableNotificationRegistration;

        /// <summary>
        /// Allowed window for fire times, in hours of the day, read from ConfigManager on every
        /// access and used only by ClampedFireDate.
        /// </summary>
        private int minimumHour
        {
            get { return Singleton<ConfigManager>.instance.NotificationMinHour; }
        }
        private int maximumHour
        {
            get { return Singleton<ConfigManager>.instance.NotificationMaxHour; }
        }
        /// <summary>
        /// Set by OnNotificationClicked and reset to null on each pause that schedules; only read
        /// through GetClickedNotification.
        /// </summary>
        private NotificationId? clickedNotificationId { get; set; }
        public bool isClickedNotificationIdValid { get; private set; }

        private const string GoogleProjectId = "YOUR_GOOGLE_PROJECT_ID";

        private string AndroidToken;

        /// <summary>
        /// Captured once in Start and compared with the saved spinner-notification date to tell if
        /// that date was written before this launch.
        /// </summary>
        private DateTime startupTime;

        /// <summary>
        /// Unity runs this as a coroutine: it hooks library and IAP events, enables notifications
        /// if already allowed, then waits three frames before the clicked id may be read.
        /// </summary>
        private IEnumerator Start()
        {
            startupTime = DateTime.Now;

            var notificationManager = UTNotifications.Manager.Instance;
            notificationManager.OnNotificationClicked += OnNotificationClicked;
            // The click handler is attached before Initialize so a click that launched the app can
            // be delivered to OnNotificationClicked.
            notificationManager.Initialize(false, 0, true);

            Singleton<IAPManager>.instance.OnIAPTransactionStarted += OnIAPTransactionStarted;
            Singleton<IAPManager>.instance.OnIAPTransactionFinished += OnIAPTransactionFinished;

            if (NotificationsEnabled())
            {
                RegisterForNotifications();
            }

            // Wait a few frames before reading the clicked notification id
            // This is necessary because another module must first read it

            yield return null;
            yield return null;
            yield return null;

            // From here on GetClickedNotification returns the stored id instead of logging an
            // error.
            isClickedNotificationIdValid = true;

            ClearBadge();
        }

        /// <summary>
        /// On pause, builds and schedules all notifications and forgets the clicked id; on resume,
        /// waits three frames, marks the id readable and cancels everything scheduled. While a
        /// purchase is running, a pause takes the resume branch.
        /// </summary>
        private IEnumerator OnApplicationPause(bool paused)
        {
            if (paused && !disableNotificationRegistration)
            {
                ScheduleLocalNotifications();

                // Both are reset so a later resume without a click does not report the previous
                // click.
                isClickedNotificationIdValid = false;
                clickedNotificationId = null;
            }
            else
            {
                // Wait a few frames before reading the clicked notification id
                // This is necessary because another module must first read it

                yield return null;
                yield return null;
                yield return null;

                isClickedNotificationIdValid = true;

                // Cancelling on resume means notifications only fire while the app is in the
                // background; they are rebuilt at the next pause.
                ClearNotifications();
            }
        }

        private void OnIAPTransactionStarted()
        {
            // Paired with OnIAPTransactionFinished; the flag is cleared whether or not the
            // purchase was canceled.
            disableNotificationRegistration = true;
        }

        private void OnIAPTransactionFinished(bool canceled)
        {
            disableNotificationRegistration = false;
        }

        public void ClearNotifications()
        {
            UTNotifications.Manager.Instance.CancelAllNotifications();
            ClearBadge();
        }

        /// <summary>
        /// Enables the library, then returns false when the library still reports notifications off
        /// after an earlier OS prompt (on iOS only, see HasAskedOSForPermission); otherwise records
        /// that the OS was asked and returns true.
        /// </summary>
        public bool RegisterForNotifications()
        {
            UTNotifications.Manager.Instance.SetNotificationsEnabled(true);
            if (!NotificationsEnabled() && HasAskedOSForPermission()) {
              // There was a bug where UTNotifications package would say it was possible to register for notifications when it wasn't,
              // because the player had previously said no. We can't call OnUserResponseToNotification like the package documents, 
              // because it seems buggy and can only execute once per apps installation. I saw another technique on Unity forums, but it 
              // only seemed to work once as well, unless it had a 1 second delay after approving. This uses a PlayerPref to keep track of
              // whether we've been through this whole process before.
              return false;
            }
            // Marks that the OS permission prompt has been reached, so later calls on iOS can
            // detect a refusal.
            PlayerPrefs.SetInt(NOTIFICATION_OS_PERM_PREF_KEY, 1);
            return true;
        }
        public void UnregisterForNotifications()
        {
            UTNotifications.Manager.Instance.SetNotificationsEnabled(false);
        }

        /// <summary>
        /// Requires both the library flag and NotifsEnabledOS; as NotifsEnabledOS returns true, the
        /// result follows the library flag alone.
        /// </summary>
        public bool NotificationsEnabled()
        {
            return UTNotifications.Manager.Instance.NotificationsEnabled() && NotifsEnabledOS();
        }

        /// <summary>
        /// Off iOS this is false, so RegisterForNotifications on other platforms always returns
        /// true.
        /// </summary>
        public bool HasAskedOSForPermission()
        {
          if (Application.platform == RuntimePlatform.IPhonePlayer) {
            // If NotificationsEnabled is false, we check if we should ask for notification permission again
            // On iOS it's checking if we asked for notifications before.
            return PlayerPrefs.GetInt(NOTIFICATION_OS_PERM_PREF_KEY, 0) > 0;
          }
          return false;
        }
        private bool NotifsEnabledOS()
        {
            return true;
        }

        /// <summary>
        /// Forwards to SendAndroidTokenToPlayfab on every platform.
        /// </summary>
        public void SendDeviceTokenToPlayfab()
        {
          SendAndroidTokenToPlayfab();
        }

        /// <summary>
        /// Returns null and logs an error if called in the three frames after start or resume, or
        /// after a pause that cleared the flag; a click sets the flag at once.
        /// </summary>
        public NotificationId? GetClickedNotification()
        {
            if (isClickedNotificationIdValid)
            {
                return clickedNotificationId;
            }

            Debug.LogError("You must wait a frame after resuming to read the clicked notification id");
            return null;
        }

        public void ClearBadge()
        {
            UTNotifications.Manager.Instance.SetBadge(0);
        }

        /// <summary>
        /// Clamps the time into the allowed hours, drops it if it is already past, optionally
        /// removes pending notifications within 2.5 minutes of it, then stores it in its id's slot.
        /// The action text is accepted but not stored in the Notification.
        /// </summary>
        public void CreateNotificationWithConfig(NotificationId notificationId, DateTime fireDate, string alertBody, string action, bool replaceIfDuplicateFireDate = true, int badgeNumber = 1)
        {
            fireDate = ClampedFireDate(fireDate);

            // Checked after clamping, so a time moved to the next morning survives while one
            // clamped back to an earlier, already passed hour is dropped.
            if (fireDate < DateTime.Now)
            {
                return;
            }

            if (replaceIfDuplicateFireDate)
            {
                // A five-minute window removes pending entries within 2.5 minutes either side.
                // Because Schedule methods run in a fixed order, a later one replaces an earlier
                // one that lands at nearly the same time.
                CancelPendingNotificationsWithFireDate(fireDate, TimeSpan.FromMinutes(5.0));
            }

            var notification = new Notification(
                fireDate,
                alertBody,
                (int)notificationId
            );
            // Badge defaults to 1; without this call the struct's -1 would be passed to the
            // library.
            notification.SetBadgeNumber(badgeNumber);
            pendingNotifications[(int)notificationId] = notification;
        }

        /// <summary>
        /// Sends each filled slot to UTNotifications in enum order and empties it, so each pending
        /// notification is scheduled once per call.
        /// </summary>
        public void SchedulePendingNotifications()
        {
            for (int i = 0; i < pendingNotifications.Length; i++)
            {
                if (pendingNotifications[i] != null)
                {
                    Notification notification = pendingNotifications[i].Value;
                    // The title is looked up in localization at this moment; the null argument is
                    // passed in the library's parameter between user data and badge number.
                    UTNotifications.Manager.Instance.ScheduleNotification(notification.triggerTime, notification.title, 
                                                                            notification.text, notification.id, 
                                                                            notification.userData, null, notification.badgeNumber);
                    // The slot index is cast back to the enum only to log a readable name.
                    string id = ((NotificationId)i).ToString();
                    EditorLog.Log("Scheduling notification with identifier \"" + id + "\" and fire date \"" + notification.triggerTime.ToString() + "\":\n" + notification.text);
                    pendingNotifications[i] = null;
                }
            }
        }

        /// <summary>
        /// Cancels an already scheduled notification in the library; pending slots are not touched.
        /// </summary>
        public void CancelNotificationWithIdentifier(NotificationId notificationId)
        {
            UTNotifications.Manager.Instance.CancelNotification((int)notificationId);
        }

        /// <summary>
        /// Removes pending entries whose trigger lies strictly inside fireDate ± half the interval;
        /// entries exactly on a bound are kept. Example: fire 10:00 with 5 minutes removes anything
        /// from 09:57:31 to 10:02:29.
        /// </summary>
        public void CancelPendingNotificationsWithFireDate(DateTime fireDate, TimeSpan roundingInterval)
        {
            var halfRoundingInterval = new TimeSpan(roundingInterval.Ticks / 2);
            DateTime lowerFireDateBound = fireDate - halfRoundingInterval;
            DateTime upperFireDateBound = fireDate + halfRoundingInterval;

            for (int i = 0; i < pendingNotifications.Length; i++)
            {
                if (pendingNotifications[i] != null)
                {
                    // Note that `triggerTime` needs to have kind `utc` here since the comparison will otherwise fail
                    var registeredFireDate = pendingNotifications[i].Value.triggerTime;

                    // All three times are converted to UTC so Local and Utc kinds compare on the
                    // same clock.
                    if (lowerFireDateBound.ToUniversalTime() < registeredFireDate.ToUniversalTime()
                        && registeredFireDate.ToUniversalTime() < upperFireDateBound.ToUniversalTime())
                    {
                        pendingNotifications[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the fire time within [minimumHour, maximumHour] on the fire date's own day,
        /// keeping its DateTimeKind. With hours 9 and 21: 07:00 becomes 09:00; 22:30 becomes the
        /// next day's 09:00 if 21:00 that day has already passed, else 21:00 that day.
        /// </summary>
        private DateTime ClampedFireDate(DateTime fireDate)
        {
            var minimumFireDate = new DateTime(fireDate.Year, fireDate.Month, fireDate.Day,
                                               minimumHour, 0, 0, 0,
                                               fireDate.Kind);

            var maximumFireDate = new DateTime(fireDate.Year, fireDate.Month, fireDate.Day,
                                               maximumHour, 0, 0, 0,
                                               fireDate.Kind);

            if (fireDate < minimumFireDate)
            {
                // Before miminum hour -> clamp to miminum hour
                return minimumFireDate;
            }
            else if (fireDate > maximumFireDate)
            {
                // The check is against the current time, not the fire date, so a late-evening time
                // on a future day is pulled back to that day's maximum hour instead of rolled
                // forward.
                if (maximumFireDate < DateTime.Now)
                {
                    // After maximum hour and after now -> clamp to next day's minimum hour
                    return minimumFireDate.AddDays(1.0);
                }
                else
                {
                    // After maximum hour, but not after now -> clamp to maximum hour
                    return maximumFireDate;
                }
            }


            // Within correct time range -> no change
            return fireDate;
        }

        /// <summary>
        /// Casts the library id straight to the enum, which works because ids were scheduled as the
        /// enum's integer values; the id is readable at once, without the three-frame wait.
        /// </summary>
        private void OnNotificationClicked(UTNotifications.ReceivedNotification notification)
        {
            clickedNotificationId = (NotificationId)notification.id;
            isClickedNotificationIdValid = true;
        }

        /// <summary>
        /// Value type held in the nullable slots; reading .Value yields a copy, so changes to it do
        /// not reach the array.
        /// </summary>
        private struct Notification
        {
            public DateTime triggerTime;
            public string text;
            public int id;
            public IDictionary<string, string> userData;
            public int badgeNumber;

            public Notification(DateTime triggerTime, string text, int id, IDictionary<string, string> userData = null)
            {
                this.triggerTime = triggerTime;
                this.text = text;
                this.id = id;
                this.userData = userData;
                // -1 marks no badge until SetBadgeNumber is called; CreateNotificationWithConfig
                // always calls it.
                this.badgeNumber = -1;
            }

            /// <summary>
            /// Evaluated on each read, so the title follows the current localization language.
            /// </summary>
            public string title
            {
                get { return LocalizationManager.GetTermTranslation("Notifs/Title"); }
            }

            public void SetBadgeNumber(int badgeNumber)
            {
                this.badgeNumber = badgeNumber;
            }
        }

        /// <summary>
        /// Sends the stored AndroidToken to PlayFab's Android push registration and logs success or
        /// the error message; there is no retry and the result value is not used.
        /// </summary>
        public void SendAndroidTokenToPlayfab()
        {
          AndroidDevicePushNotificationRegistrationRequest regParams = new AndroidDevicePushNotificationRegistrationRequest();
          regParams.DeviceToken = AndroidToken;
          PlayFab.PlayFabClientAPI.AndroidDevicePushNotificationRegistration(regParams,
            result => {
            EditorLog.Log("Success!");
            },
            error => {
            EditorLog.Log("ERROR registering android device token:");
            EditorLog.Log(error.ErrorMessage);
            },
            null,
            null
          );
        }

        /// <summary>
        /// Runs on pause: clears everything if notifications are off, otherwise fills the pending
        /// slots through each Schedule method, adds reminders only when nothing else is pending (or
        /// in debug), schedules the slots, then saves PlayerPrefs. In debug, every fire time
        /// becomes a few seconds from now and duplicate replacement is turned off.
        /// </summary>
        public void ScheduleLocalNotifications(bool debug = false)
        {
            if (!NotificationsEnabled())
            {
                ClearNotifications();
                return;
            }

            // Order matters: with replacement on, a notification created later removes earlier
            // pending ones within 2.5 minutes of its fire time.
            ScheduleBundleAvailableNotification(debug);
            ScheduleLiveEventStartingNotification(debug);
            ScheduleIdleEarningsNotification(debug);
            ScheduleSpinnerNotification(debug);
            ScheduleBundleExpiringNotification(debug);
            ScheduleLiveEventEndedNotification(debug);
            ScheduleLiveEventEndingNotification(debug);
            ScheduleLiveEventSignupEndingNotification(debug);
            ScheduleStarterPackEndingNotification(debug);
            ScheduleStarterPackNotification(debug);
            ScheduleFreePacksAvailableNotification(debug);
            SchedulePerkPointsFullNotification(debug);
            ScheduleObjectivesAvailableNotification(debug);
            ScheduleNewRivalNotification(debug);

            var hasNotification = false;
            for (int i = 0; i < pendingNotifications.Length; i++)
            {
                if (pendingNotifications[i] != null)
                {
                    hasNotification = true;
                    break;
                }
            }

            // Reminders are a fallback, so at most one of the two groups is scheduled outside
            // debug.
            if (!hasNotification || debug)
            {
                ScheduleReminderNotification(debug);
            }

            SchedulePendingNotifications();

            // Persists the spinner date written by ScheduleSpinnerNotification along with the
            // permission flag.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Creates up to three reminders at 1, 7 and 14 days after install, skipping any whose day
        /// is today or earlier. Example: installed on the 1st and paused on the 4th, the day-1
        /// reminder is skipped and the others fire on the 8th and 15th at 11:30.
        /// </summary>
        private void ScheduleReminderNotification(bool debug)
        {
            int[] daysAfterRelease = new int[] { 1, 7, 14 };
            for (var i = 0; i < daysAfterRelease.Length; i++)
            {
                var fireDate = Singleton<AchievementManager>.instance.installDate.AddDays(daysAfterRelease[i]);

                if (fireDate.Date <= DateTime.Now.Date)
                {
                    continue;
                }

                if (debug)
                {
                    // Debug keeps the install-based day but offsets the reminders by 10, 20 and 30
                    // seconds from each computed date.
                    fireDate = fireDate.AddSeconds(10 + (i * 10));
                }
                else
                {
                    fireDate = new DateTime(fireDate.Year, fireDate.Month, fireDate.Day, 11, 30, 0);
                }

                // Index 0 builds the term Notifs/Reminder0/, to which GetPlatformTranslation
                // appends the platform suffix.
                string locKey = string.Format("Notifs/Reminder{0}/", i.ToString(CultureInfo.InvariantCulture));
                string text = GetPlatformTranslation(locKey);
                NotificationId notificationId;
                // Maps the loop index to the enum; the default branch stops the loop if the day
                // list grows past three entries.
                switch (i)
                {
                    case 0:
                        notificationId = NotificationId.Reminder0;
                        break;
                    case 1:
                        notificationId = NotificationId.Reminder1;
                        break;
                    case 2:
                        notificationId = NotificationId.Reminder2;
                        break;
                    default:
                        Debug.LogError("Unknown notification id for reminder " + i);
                        return;
                }
                CreateNotificationWithConfig(notificationId, fireDate, text, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);
            }
        }

        /// <summary>
        /// Asks OpponentManager what two days (172,800 seconds) of time warp would earn and, if
        /// positive, schedules a notice two days out quoting the formatted amount.
        /// </summary>
        private void ScheduleIdleEarningsNotification(bool debug)
        {
            TimeSpan forwardedTimeSpan = TimeSpan.FromDays(2);
            double earnedMoney = Singleton<OpponentManager>.instance.TimeWarp(forwardedTimeSpan.TotalSeconds, true, false);

            if (earnedMoney > 0)
            {
                DateTime fireDate = DateTime.Now;

                if (debug)
                {
                    fireDate = fireDate.AddSeconds(10);
                }
                else
                {
                    fireDate = fireDate.Add(forwardedTimeSpan);
                }

                string text = string.Format(GetPlatformTranslation("Notifs/CashEarned/"), Singleton<InventoryManager>.instance.FormatValueString(earnedMoney));
                CreateNotificationWithConfig(NotificationId.IdleIncome, fireDate, text, LocalizationManager.GetTermTranslation("Notifs/Action/Collect"), !debug);
            }
        }

        private void ScheduleSpinnerNotification(bool debug)
        {
            // Loads the last scheduled spinner fire date; a missing or unreadable value makes
            // lastNotifDateExists false.
            var lastNotifDate = PlayerPrefs.GetString("last_spinner_notif_date");
            bool lastNotifDateExists = DateTime.TryParse(lastNotifDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedLastNotifDate);
            bool lastNotifDateWasToday = lastNotifDateExists && parsedLastNotifDate.Date.Equals(DateTime.Now.Date);
            bool lastNotifDateWasBeforeLaunch = lastNotifDateExists && parsedLastNotifDate < startupTime;

            // Skips only when a saved date exists, falls today and is earlier than this launch;
            // debug always schedules.
            if (debug || !lastNotifDateExists || !lastNotifDateWasToday || !lastNotifDateWasBeforeLaunch)
            {
                DateTime fireDate = DateTime.Now;

                string text;
                // Event has either never been initialized, or has run out
                IdleEngine.Models.Boost boost = Singleton<BoostManager>.instance.GetRunningBoost("jeritron", "jeritron", "bonus_knockout_cash");

                if (boost == null)
                {
                    if (debug)
                    {
                        fireDate = fireDate.AddSeconds(10);
                    }
                    else
                    {
                        fireDate = fireDate.AddMinutes(30);
                    }

                    text = GetPlatformTranslation("Notifs/SpinnerNotSet/");
                }
                else
                {
                    if (debug)
                    {
                        fireDate = fireDate.AddSeconds(10);
                    }
                    else
                    {
                        fireDate = fireDate.AddSeconds(boost.TimeRemaining());
                    }

                    text = GetPlatformTranslation("Notifs/SpinnerRanOut/");
                }

                CreateNotificationWithConfig(NotificationId.Spinner, fireDate, text, LocalizationManager.GetTermTranslation("Notifs/Action/Spin"), !debug);
                // Saves the unclamped fire time in invariant culture to match the invariant parse
                // above, even if CreateNotificationWithConfig later dropped it.
                PlayerPrefs.SetString("last_spinner_notif_date", fireDate.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Outputs the currently running scheduled package whose known identifier starts with
        /// starter_pack and that ends soonest; both outputs stay null when there is none.
        /// </summary>
        private void GetStarterPack(out SchedulerItem resultTimes, out Package resultPackage)
        {
            resultTimes = null;
            resultPackage = null;

            List<SchedulerItem> schedule = Singleton<InventoryManager>.instance.scheduledPackages;
            if (schedule == null || schedule.Count == 0) {
                return;
            }

            for (int index = 0; index < schedule.Count; index++) {
                var pack = schedule[index];

                Package details;
                
                if (!Singleton<InventoryManager>.instance.packages.TryGetValue(pack.identifier, out details)) {
                    continue;
                }
                

                // The window is open on both ends and measured in UTC, as the scheduler times are
                // compared with DateTime.UtcNow.
                if (pack.start < DateTime.UtcNow && DateTime.UtcNow < pack.end) {
                    if (resultTimes == null || pack.end < resultTimes.end) {
                        if (details.Identifier.StartsWith("starter_pack")) {
                            resultTimes = pack;
                            resultPackage = details;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Fires only on the calendar day one day after install, five minutes from now, if a
        /// starter pack is running and still purchasable.
        /// </summary>
        private void ScheduleStarterPackNotification(bool debug) {

            var fireDate = Singleton<AchievementManager>.instance.installDate.AddDays(1);
            bool onFirstDay = DateTime.Now.Date == fireDate.Date;
            if (!onFirstDay) {
                return;
            }
            
            SchedulerItem times;
            Package pack;

            GetStarterPack(out times, out pack);

            if (pack == null || pack.GlobalPurchaseLimitExceeded()) {
                return;
            }
            DateTime time = DateTime.Now;
           
            if (debug) {
                time = time.AddSeconds(10);
            }
            else {
                time = time.AddMinutes(5);
            }
                
            string locKey = GetPlatformTranslation("Notifs/StarterPack/");
            CreateNotificationWithConfig(NotificationId.StarterPack, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Buy"), !debug);
            
        }

        /// <summary>
        /// Fires two hours before the running starter pack ends; if that moment has passed,
        /// CreateNotificationWithConfig discards it.
        /// </summary>
        private void ScheduleStarterPackEndingNotification(bool debug) {
            SchedulerItem times;
            Package pack;

            GetStarterPack(out times, out pack);

            if (pack == null || pack.GlobalPurchaseLimitExceeded()) {
                return;
            }
            DateTime time = DateTime.Now;

            if (debug) {
                time = time.AddSeconds(10);
            }
            else {
                // times is non-null here, since GetStarterPack sets both outputs together.
                time = times.end.ToLocalTime().AddHours(-2);
            }

            string locKey = GetPlatformTranslation("Notifs/StarterPackEnding/");
            CreateNotificationWithConfig(NotificationId.StarterPackEnding, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Buy"), !debug);

        }

        /// <summary>
        /// Uses the last entry of UnlockTimes, converted to local time, as the moment free packs
        /// are available; an empty list schedules nothing.
        /// </summary>
        private void ScheduleFreePacksAvailableNotification(bool debug) {
            List<DateTime> unlockTimes = Singleton<RechargingCardManager>.instance.UnlockTimes();
            if (unlockTimes.Count == 0) {
                return;
            }
            DateTime fireDate = unlockTimes[unlockTimes.Count - 1].ToLocalTime();

            DateTime time = DateTime.Now;
            if (debug) {
                time = time.AddSeconds(10);
            } else {
                time = fireDate;
            }
            string locKey = GetPlatformTranslation("Notifs/FreePacksAvailable/");
            CreateNotificationWithConfig(NotificationId.FreePacksAvailable, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Collect"), !debug);

        }

        /// <summary>
        /// Estimates when the cached perk points reach their cap, from the smallest spawn amount
        /// and longest spawn time.
        /// </summary>
        private void SchedulePerkPointsFullNotification(bool debug) {
            int amount = Singleton<ConfigManager>.instance.PerkPointCachedMax - Singleton<PerkManager>.instance.GetCachedPerkPoints();

            if (amount <= 0) {
                return;
            }

            // Casting to double avoids integer division. Example: 7 points missing with a minimum
            // of 2 per spawn gives ceil(3.5) = 4 spawns; at 3,600 seconds each that is 14,400
            // seconds, four hours from now.
            double timeInSeconds = Math.Ceiling((double)amount / (double)Singleton<ConfigManager>.instance.PerkPointSpawnAmountMin) *
                        Singleton<ConfigManager>.instance.PerkPointSpawnTimeMax;
            DateTime spawnTime = DateTime.Now.AddSeconds(timeInSeconds);

            DateTime time = DateTime.Now;
            if (debug)
            {
                time = time.AddSeconds(10);
            }
            else
            {
                time = spawnTime;
            }
            string locKey = GetPlatformTranslation("Notifs/PerkPointsFull/");
            CreateNotificationWithConfig(NotificationId.PerkPointsFull, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Collect"), !debug);

        }


        /// <summary>
        /// Picks the scheduled package whose start is soonest in the future and, if its details are
        /// known, announces it at its start time with the package's localized name.
        /// </summary>
        private void ScheduleBundleAvailableNotification(bool debug) {

            List<SchedulerItem> schedule = Singleton<InventoryManager>.instance.scheduledPackages;
            if (schedule == null || schedule.Count == 0) {
                return;
            }

            SchedulerItem pack = null;
            for (int index = 0; index < schedule.Count; index++) {
                var tmp = schedule[index];

                if (tmp.start > DateTime.UtcNow) {
                    if (pack == null || tmp.start < pack.start) {
                        pack = tmp;
                    }
                }
            }

            Package details;
            if (pack == null || !Singleton<InventoryManager>.instance.packages.TryGetValue(pack.identifier, out details)) {
                return;
            }

            DateTime time = DateTime.Now;
            if (debug) {
                time = time.AddSeconds(10);
            } else {
                time = pack.start.ToLocalTime();
            }
            // The PACK_NAME placeholder is not in the EMOJI table, so it survives
            // GetPlatformTranslation and is filled here.
            string locKey = GetPlatformTranslation("Notifs/BundleAvailable/").Replace("{[PACK_NAME]}", LocalizationManager.GetTermTranslation(details.GetNameTerm()));
            CreateNotificationWithConfig(NotificationId.BundleAvailable, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Buy"), !debug);

        }

         /// <summary>
         /// Picks the not-yet-ended scheduled package that ends soonest and warns two hours before
         /// its end.
         /// </summary>
         private void ScheduleBundleExpiringNotification(bool debug) {

            List<SchedulerItem> schedule = Singleton<InventoryManager>.instance.scheduledPackages;
            if (schedule == null || schedule.Count == 0) {
                return;
            }

            SchedulerItem pack = null;
            for (int index = 0; index < schedule.Count; index++) {
                var tmp = schedule[index];

                if (tmp.end > DateTime.UtcNow) {
                    if (pack == null || tmp.end < pack.end) {
                        pack = tmp;
                    }
                }
            }

            Package details;
            if (pack == null || !Singleton<InventoryManager>.instance.packages.TryGetValue(pack.identifier, out details)) {
                return;
            }

            DateTime time = DateTime.Now;
            if (debug) {
                time = time.AddSeconds(10);
            } else {
                time = pack.end.ToLocalTime().AddHours(-2);
            }

            string locKey = GetPlatformTranslation("Notifs/BundleExpiring/").Replace("{[PACK_NAME]}", LocalizationManager.GetTermTranslation(details.GetNameTerm()));
            CreateNotificationWithConfig(NotificationId.BundleExpiring, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Buy"), !debug);

        }

        /// <summary>
        /// Skips null entries and announces, at its start time, the live event that starts soonest
        /// in the future.
        /// </summary>
        private void ScheduleLiveEventStartingNotification(bool debug) {
            List<LiveEvent> events = Singleton<LiveEventsManager>.instance.GetSortedEvents();

            LiveEvent liveEvent = null;
            for (int index = 0; index < events.Count; index++) {
                var e = events[index];
                
                if (e == null) {
                    continue;
                }

                if (e.start > DateTime.UtcNow) {
                    if (liveEvent == null || e.start < liveEvent.start) {
                        liveEvent = e;
                    }
                }
            }

            if (liveEvent == null) {
                return;
            }

            DateTime time = DateTime.Now;
            if (debug) {
                time = time.AddSeconds(10);
            } else {
                time = liveEvent.start.ToLocalTime();
            }
            string locKey = GetPlatformTranslation("Notifs/LiveEventStarting/").Replace("{[EVENT_NAME]}", LocalizationManager.GetTermTranslation(liveEvent.config.GetNameTerm()));
            CreateNotificationWithConfig(NotificationId.LiveEventStarting, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);
        }

        /// <summary>
        /// Considers only events whose end is still ahead and schedules nothing if the player has
        /// already joined the chosen one; the warning fires two hours before that event's end.
        /// </summary>
        private void ScheduleLiveEventSignupEndingNotification(bool debug) {
            List<LiveEvent> events = Singleton<LiveEventsManager>.instance.GetSortedEvents();

            LiveEvent liveEvent = null;
            for (int index = 0; index < events.Count; index++) {
                var tmp = events[index];
               
                if (tmp.end > DateTime.UtcNow) {
                    if (liveEvent == null || tmp.end < liveEvent.start) {
                        liveEvent = tmp;
                    }
                }
            }

            if (liveEvent == null || liveEvent.HasJoined()) {
                return;
            }

            DateTime time = DateTime.Now;
            if (debug) {
                time = time.AddSeconds(10);
            } else {
                time = liveEvent.end.ToLocalTime().AddHours(-2);
            }
            string locKey = GetPlatformTranslation("Notifs/LiveEventSignupEnding/").Replace("{[EVENT_NAME]}", LocalizationManager.GetTermTranslation(liveEvent.config.GetNameTerm()));
            CreateNotificationWithConfig(NotificationId.LiveEventSignupClosing, time, locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);

        }

         /// <summary>
         /// For the active event the player has joined, warns two hours before TimeLeft runs out,
         /// counted from now.
         /// </summary>
         private void ScheduleLiveEventEndingNotification(bool debug) {
            LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
            if (liveEvent == null || !liveEvent.HasJoined()) {
                return;
            }
            DateTime fireTime = DateTime.Now;

            if (debug) {
                fireTime = fireTime.AddSeconds(10);
            } else {
                fireTime = fireTime.AddSeconds(liveEvent.TimeLeft()).AddHours(-2);
            }

            string locKey = GetPlatformTranslation("Notifs/LiveEventEnding/").Replace("{[EVENT_NAME]}", LocalizationManager.GetTermTranslation(liveEvent.config.GetNameTerm()));
            CreateNotificationWithConfig(NotificationId.LiveEventEnding, fireTime , locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);
            
        }

        /// <summary>
        /// Same event as the ending warning, but fires when TimeLeft runs out.
        /// </summary>
        private void ScheduleLiveEventEndedNotification(bool debug) {
            LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
            if (liveEvent == null || !liveEvent.HasJoined()) {
                return;
            }
            DateTime fireTime = DateTime.Now;

            if (debug) {
                fireTime = fireTime.AddSeconds(10);
            } else {
                fireTime = fireTime.AddSeconds(liveEvent.TimeLeft());
            }

            string locKey = GetPlatformTranslation("Notifs/LiveEventEnded/").Replace("{[EVENT_NAME]}", LocalizationManager.GetTermTranslation(liveEvent.config.GetNameTerm()));
            CreateNotificationWithConfig(NotificationId.LiveEventEnded, fireTime , locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);
            
        }


        /// <summary>
        /// AllSlotsFullTime reports whether a fill time exists and returns it; that time is
        /// converted to local before clamping.
        /// </summary>
        private void ScheduleObjectivesAvailableNotification(bool debug)
        {
            DateTime fireTime;
            bool allSlotsFull = Singleton<ObjectiveManager>.instance.AllSlotsFullTime(out fireTime);

            if (!allSlotsFull) {
                return;
            }

            if (debug) {
                fireTime = DateTime.Now.AddSeconds(10);
            }

            string locKey = GetPlatformTranslation("Notifs/ObjectivesAvailable/");
            CreateNotificationWithConfig(NotificationId.ObjectivesAvailable, fireTime.ToLocalTime(), locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);
        }

        /// <summary>
        /// Announces the next rival at NextRivalAt; debug here turns off duplicate replacement but
        /// keeps the real fire time.
        /// </summary>
        private void ScheduleNewRivalNotification(bool debug) {
            Teammate rival = Singleton<RivalsManager>.instance.NextRival();
            if (rival == null) {
                return;
            }

            string locKey = GetPlatformTranslation("Notifs/NewRival/").Replace("{[Rival]}", LocalizationManager.GetTermTranslation(rival.GetNameTerm()));

            DateTime fireTime = Singleton<RivalsManager>.instance.NextRivalAt();
            
            CreateNotificationWithConfig(NotificationId.NewRival, fireTime.ToLocalTime(), locKey, LocalizationManager.GetTermTranslation("Notifs/Action/Play"), !debug);

        }
        
        /// <summary>
        /// Maps emoji placeholders found in translations to emoji; GetPlatformTranslation uses only
        /// the keys, to strip them.
        /// </summary>
        private static readonly Dictionary<string, string> EMOJI = new Dictionary<string, string>() {
            { "{[ALARM_CLOCK]}", "⏰" },
            { "{[BELLHOP]}", "🛎" },
            { "{[CLAP]}", "👏" },
            { "{[COFFIN]}", "⚰" },
            { "{[DOLLAR]}", "💵" },
            { "{[EXCLAMATION]}", "❗" },
            { "{[FUNERAL_URN]}", "⚱" },
            { "{[MICROPHONE]}", "🎤" },
            { "{[MUSCLE]}", "💪" },
            { "{[ROCK_MUSCLE]}", "💪🏾" },
            { "{[OK_HAND]}", "👌" },
            { "{[POINT_UP]}", "☝" },
            { "{[TROPHY]}", "🏆" },
            { "{[STAR]}", "⭐\uFE0F" },

        };


        /// <summary>
        /// Appends the Android suffix to the term on every platform, translates it, then removes
        /// each EMOJI placeholder and turns double spaces into single ones, so the text carries
        /// neither placeholder nor emoji.
        /// </summary>
        string GetPlatformTranslation(string term) {
          term += "Android";

           string translatedString = I2.Loc.LocalizationManager.GetTermTranslation(term);
            foreach (var replacement in EMOJI) {
                // The space fix runs once per table entry, so the gap left by a removed
                // placeholder between two words shrinks back to one space.
                translatedString = translatedString.Replace(replacement.Key, string.Empty).Replace("  ", " ");
            }

            return translatedString;
        }
    }
}
