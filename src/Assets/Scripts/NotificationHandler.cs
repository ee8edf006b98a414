/*
 * Schedules localized local notifications through the UM notification controller and keeps one
 * stored id for each kind. Each Send method first cancels the previous notification of its kind by
 * its stored id, then schedules a new one and stores the returned id, so a repeat call replaces
 * the earlier notification instead of adding to it. When SettingsMenu.notificationsAllowed is
 * false, nothing is scheduled and -1 is stored as the id.
 */
using UnityEngine;
using System;
using SA.Common.Pattern;

public class NotificationHandler : MonoBehaviour 
{
	public static int dailyGiftNotifId;
	public static int oneDayIdleNotifId;
	public static int twoDaysIdleNotifId;
	public static int weekIdleNotifId;
	public static int doubleTimeOverId;

	public static NotificationHandler Instance { get; private set; }

	/// <summary>
	/// Keeps the first instance and destroys the GameObject of any later duplicate; the static
	/// methods do not read Instance.
	/// </summary>
	void Awake(){
		if (Instance == null) {	Instance = this; }
		else if (Instance != this) { Destroy (gameObject); }
	}

	public static void SendDailyGiftNotif()
	{
		CancelNotification (dailyGiftNotifId);

		string title = LocalizationText.GetText ("DailyGiftNotifTitle");
		string message = LocalizationText.GetText ("DailyGiftNotifBody");
		DateTime currTime = DateTime.Now;
		DateTime notifTime = DateTime.Now.AddDays (1);
		// Targets 09:00 local time on the next calendar day; called at 22:00, for example, this
		// gives 11 hours, or 39600 seconds.
		notifTime = notifTime.Date + new TimeSpan (9, 00, 0);
		double seconds = (notifTime - currTime).TotalSeconds;

		dailyGiftNotifId = SheduleNotification (title, message, seconds);
	}

	public static void SendDoubleTimeOverNotif()
	{
		CancelNotification (doubleTimeOverId);

		string title = LocalizationText.GetText ("DoubleTimeOverNotifTitle");
		string message = LocalizationText.GetText ("DoubleTimeOverNotifBody");
		// doubleProfitTime is used directly as the delay in seconds.
		double seconds = GameManager.Instance.doubleProfitTime;

		doubleTimeOverId = SheduleNotification (title, message, seconds);
	}

	public static void SendOneDayIdleNotif()
	{
		CancelNotification (oneDayIdleNotifId);

		string title = LocalizationText.GetText ("OneDayIdleNotifTitle");
		string message = LocalizationText.GetText ("OneDayIdleNotifBody");
		// The idle reminders use fixed delays from now: 86400, 172800 and 604800 seconds for one
		// day, two days and a week.
		double seconds = 24 * 60 * 60;

		oneDayIdleNotifId = SheduleNotification (title, message, seconds);
	}

	public static void SendTwoDaysIdleNotif()
	{	
		CancelNotification (twoDaysIdleNotifId);

		string title = LocalizationText.GetText ("TwoDaysIdleNotifTitle");
		string message = LocalizationText.GetText ("TwoDaysIdleNotifBody");
		double seconds = 48 * 60 * 60;

		twoDaysIdleNotifId = SheduleNotification (title, message, seconds);
	}

	public static void SendWeekIdleNotif()
	{
		CancelNotification (weekIdleNotifId);

		string title = LocalizationText.GetText ("WeekIdleNotifTitle");
		string message = LocalizationText.GetText ("WeekIdleNotifBody");
		double seconds = 7 * 24 * 60 * 60;

		weekIdleNotifId = SheduleNotification (title, message, seconds);


	}

	public static void CancelNotification(int id)
	{
		Singleton<UM_NotificationController>.Instance.CancelLocalNotification (id);
	}

	public static void CancelAllNotifications()
	{
		Singleton<UM_NotificationController>.Instance.CancelAllLocalNotifications ();
	}

	public static int SheduleNotification(string title, string message, double seconds)
	{
		if (SettingsMenu.notificationsAllowed) {
			// The cast to int drops any fractional seconds.
			return Singleton<UM_NotificationController>.Instance.ScheduleLocalNotification (title, message, (int)seconds);
		}
		return -1;
	}
}
