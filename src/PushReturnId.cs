/*
 * Schedules three localized return reminders for 1, 5 and 7 days ahead, each under its own id made
 * of the prefix plus the day count.
 */
using UnityEngine;
using LocalizationEditor;

public static class PushReturnId
{
	private const string PUSH_IDS = "pushReturnIds.pushIDs.";

	public static void CreatePushNotification()
	{
		// Через 1 день
		LocalNotifier.CreateNotification(PUSH_IDS + 1, LEManager.GetLocString("It_s_time_to_return"), 60 * 60 * 24 * 1); // timeout = 1 day
		// Через 5 дней
		LocalNotifier.CreateNotification(PUSH_IDS + 5, LEManager.GetLocString("It_s_time_to_return"), 60 * 60 * 24 * 5);
		// Через 7 дней
		LocalNotifier.CreateNotification(PUSH_IDS + 7, LEManager.GetLocString("It_s_time_to_return"), 60 * 60 * 24 * 7);
	}
}
