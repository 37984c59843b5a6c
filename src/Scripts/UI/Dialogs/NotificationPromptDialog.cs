/*
 * Lets the player turn notifications on or off. Each button calls the matching NotificationManager
 * method and hides the shared generic dialog, and on disable the resulting enabled state is sent
 * as an analytics event.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class NotificationPromptDialog : MonoBehaviour
{
	/// <summary>
	/// Runs on every disable, so the event is sent even when neither button was pressed.
	/// </summary>
	void OnDisable() {
		Singleton<AnalyticsManager>.instance.TagEvent("Notification Permissions", new Dictionary<string, object> {
			{ "Enabled", Singleton<NotificationManager>.instance.NotificationsEnabled() }
		});		
	}

	public void YesPressed() {
		Singleton<NotificationManager>.instance.RegisterForNotifications();
		
		SceneSingleton<DialogManager>.instance.genericDialog.SetDialogVisible(false);		
	}

	public void NoPressed() {
		Singleton<NotificationManager>.instance.UnregisterForNotifications();
			
		SceneSingleton<DialogManager>.instance.genericDialog.SetDialogVisible(false);
	}
}
