/*
 * Measures how long the game was away. It prefers the difference between the saved Android
 * boot-relative uptime and the current one. It falls back to wall-clock time since a saved exit
 * date when the device has restarted or no uptime was saved. IsHacked compares the two measures
 * and reports a large mismatch to GameAnalytics.
 */
using System;
using UnityEngine;
using GameAnalyticsSDK;

public class IdleTimer : MonoBehaviour
{
    private static double GetAndroidElapsedRealtime()
    {
        AndroidJavaObject jo = new AndroidJavaObject("android.os.SystemClock");
        long elapsedRealtimeMilliSeconds = jo.CallStatic<long>("elapsedRealtime");
        jo.Dispose();
        // Integer division drops the milliseconds, so 12345678 ms becomes 12345 s.
        long elapsedRealtime = elapsedRealtimeMilliSeconds / 1000;
        return Convert.ToDouble(elapsedRealtime);
    }

    private static double GetAppleElapsedRealtime()
    {
        return -1;
    }

    public static double GetIdleTime()
    {
        double currentIdleTime;

        double lastSavedUptime = Convert.ToDouble(SaveManager.GetString("LastSavedUptime", null));
        double currentUptime = GetAndroidElapsedRealtime();
        // Android's elapsedRealtime restarts from zero at boot, so a current value at or below the
        // saved one makes the difference unusable. Example: saved 5000 and now 8600 gives 3600 s
        // idle.
        if (SaveManager.HasKey("LastSavedUptime") && lastSavedUptime < currentUptime)
        {
            currentIdleTime = currentUptime - lastSavedUptime;
        }
        else
        {
            // Without a saved exit date exitTime stays Now, so the idle time comes out as about
            // zero.
            DateTime exitTime = DateTime.Now;
            if (SaveManager.HasKey("ExitTimeYear"))
            {
                exitTime = new DateTime(
                    SaveManager.GetInt("ExitTimeYear", 0),
                    SaveManager.GetInt("ExitTimeMonth", 0),
                    SaveManager.GetInt("ExitTimeDay", 0),
                    SaveManager.GetInt("ExitTimeHour", 0),
                    SaveManager.GetInt("ExitTimeMinute", 0),
                    SaveManager.GetInt("ExitTimeSecond", 0));
            }
            var timeSpan = DateTime.Now - exitTime;
            currentIdleTime = timeSpan.TotalSeconds;
        }

        return currentIdleTime;
    }

    public static bool IsHacked()
    {
        double lastSavedUptime = Convert.ToDouble(SaveManager.GetString("LastSavedUptime", null));
        double currentUptime = GetAndroidElapsedRealtime();
        // No comparison is possible without a saved uptime or after a restart, so these cases
        // report false.
        if (!SaveManager.HasKey("LastSavedUptime") || currentUptime < lastSavedUptime)
        {
            return false;
        }
        else
        {
            DateTime exitTime = DateTime.Now;
            if (SaveManager.HasKey("ExitTimeYear"))
            {
                exitTime = new DateTime(SaveManager.GetInt("ExitTimeYear", 0),
                    SaveManager.GetInt("ExitTimeMonth", 0),
                    SaveManager.GetInt("ExitTimeDay", 0),
                    SaveManager.GetInt("ExitTimeHour", 0),
                    SaveManager.GetInt("ExitTimeMinute", 0),
                    SaveManager.GetInt("ExitTimeSecond", 0));
            }
            
            double currentIdleTime = currentUptime - lastSavedUptime;
            var timeSpan = DateTime.Now - exitTime;

            // Flags when clock time exceeds 1.2 times the uptime difference: 1000 s of uptime
            // against 1300 s of clock time gives true, since 1300 > 1200.
            if (currentIdleTime * 1.2 < timeSpan.TotalSeconds)
            {
                GameAnalytics.NewDesignEvent("IdleTimer.IsHacked=true");
                return true;
            }
            return false;
        }
    }

    public static double GetElapsedTime()
    {
        return GetAndroidElapsedRealtime();
    }
}
