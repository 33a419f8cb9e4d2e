// Stand-in for the device's local notifications (UM_NotificationController): a scheduled notification comes due after
// that many game seconds and raises OnNotificationReceived while the game runs; the in-app popup is printed by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
    private class Scheduled
    {
        public int id;
        public string title;
        public string message;
        public float dueTime;
    }

    private readonly List<Scheduled> scheduled = new List<Scheduled>();
    private int lastId;

    /// <summary>Raised with the title and message when a scheduled notification comes due.</summary>
    public event Action<string, string> OnNotificationReceived;

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        lastId++;
        scheduled.Add(new Scheduled { id = lastId, title = title, message = message, dueTime = Time.time + seconds });
        return lastId;
    }

    public void CancelLocalNotification(int id)
    {
        scheduled.RemoveAll(s => s.id == id);
    }

    public List<int> ScheduledIds()
    {
        return scheduled.Select(s => s.id).ToList();
    }

    public void ShowNotificationPoup(string title, string message)
    {
        Host.Popups.Add(title + ": " + message);
    }

    private void Update()
    {
        foreach (Scheduled due in scheduled.Where(s => s.dueTime <= Time.time).ToList())
        {
            scheduled.Remove(due);
            if (OnNotificationReceived != null) OnNotificationReceived(due.title, due.message);
        }
    }
}
