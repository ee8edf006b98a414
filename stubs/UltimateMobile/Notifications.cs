// Stand-in for Ultimate Mobile local notifications: keeps the pending ones and prints each one scheduled.
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class UM_NotificationController : Singleton<UM_NotificationController>
{
    int lastId;
    public readonly SortedDictionary<int, string> Pending = new SortedDictionary<int, string>();

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        int id = ++lastId;
        Pending[id] = title + ": " + message;
        Debug.Log("Notification " + id + " in " + seconds + " s: " + Pending[id]);
        return id;
    }

    public void CancelLocalNotification(int id) => Pending.Remove(id);
    public void CancelAllLocalNotifications() => Pending.Clear();
}
