// Stand-in for UTNotifications: local notifications kept in memory (readable by tests), the enabled flag in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	public class ReceivedNotification
	{
		public readonly string title;
		public readonly string text;
		public readonly int id;
		public readonly IDictionary<string, string> userData;
		public readonly string notificationProfile;
		public readonly int badgeNumber;

		public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			this.title = title;
			this.text = text;
			this.id = id;
			this.userData = userData;
			this.notificationProfile = notificationProfile;
			this.badgeNumber = badgeNumber;
		}
	}

	public class ScheduledNotification : ReceivedNotification
	{
		public readonly DateTime triggerDateTime;

		public ScheduledNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
			: base(title, text, id, userData, notificationProfile, badgeNumber)
		{
			this.triggerDateTime = triggerDateTime;
		}
	}

	public class Manager
	{
		private const string EnabledPrefKey = "UTNotifications.Enabled";

		private static Manager instance;

		private bool initialized;

		private readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
		private readonly List<int> cancelled = new List<int>();

		public event Action<ReceivedNotification> OnNotificationClicked;

		public static Manager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Manager();
				}
				return instance;
			}
		}

		public int Badge { get; private set; }

		// Stand-in-only views for tests: what is scheduled now, and the ids cancelled so far.
		public IList<ScheduledNotification> Scheduled
		{
			get { return scheduled.AsReadOnly(); }
		}

		public IList<int> Cancelled
		{
			get { return cancelled.AsReadOnly(); }
		}

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			initialized = true;
			return true;
		}

		public bool NotificationsEnabled()
		{
			return PlayerPrefs.GetInt(EnabledPrefKey, 1) != 0;
		}

		public void SetNotificationsEnabled(bool enabled)
		{
			PlayerPrefs.SetInt(EnabledPrefKey, enabled ? 1 : 0);
			if (!enabled)
			{
				CancelAllNotifications();
			}
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
		{
			if (!initialized || !NotificationsEnabled())
			{
				return;
			}
			scheduled.RemoveAll(n => n.id == id);
			scheduled.Add(new ScheduledNotification(triggerDateTime, title, text, id, userData, notificationProfile, badgeNumber));
		}

		public void CancelNotification(int id)
		{
			scheduled.RemoveAll(n => n.id == id);
			cancelled.Add(id);
		}

		public void CancelAllNotifications()
		{
			foreach (ScheduledNotification notification in scheduled)
			{
				cancelled.Add(notification.id);
			}
			scheduled.Clear();
		}

		public void SetBadge(int badgeNumber)
		{
			Badge = badgeNumber;
		}

		// Stand-in-only: the player taps a scheduled notification.
		public bool Click(int id)
		{
			ScheduledNotification notification = scheduled.Find(n => n.id == id);
			if (notification == null)
			{
				return false;
			}
			scheduled.Remove(notification);
			if (OnNotificationClicked != null)
			{
				OnNotificationClicked(notification);
			}
			return true;
		}
	}
}
