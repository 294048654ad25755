// Stand-in for the device's local notifications (Android LocalNotification plug-in).
// Nothing is posted: it keeps the ids now scheduled and the ids cancelled, and logs each call.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification {
	public static readonly List<int> scheduledIds = new List<int>();
	public static readonly List<int> cancelledIds = new List<int>();

	public static void SendRepeatingNotification(int id, long delay, long interval, string title, string message, Color32 color) {
		Debug.Log("[LocalNotification] schedule " + id + " delay:" + delay + " interval:" + interval + " " + title + " / " + message);
		scheduledIds.Add(id);
	}

	public static void CancelNotification(int id) {
		Debug.Log("[LocalNotification] cancel " + id);
		scheduledIds.Remove(id);
		cancelledIds.Add(id);
	}
}
