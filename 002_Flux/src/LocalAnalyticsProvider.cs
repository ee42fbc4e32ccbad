/*
 * Writes analytics events straight to player_event_log.txt under the persistent data path instead
 * of queuing them, so HasQueuedEvents is always false and ProcessAllEvents does nothing. Each
 * event opens the file in append mode, writes one comma-separated record and closes it again. The
 * first event written by each provider instance is preceded by a banner holding a fresh GUID,
 * which separates runs in the shared file.
 */
using UnityEngine;
using System;
using System.IO;

public class LocalAnalyticsProvider : AnalyticsProvider
{
    /// <summary>
    /// Generated once per instance, so one provider corresponds to one session block in the log.
    /// </summary>
    private Guid sessionId;
    private bool writeSessionId = true;

    public LocalAnalyticsProvider()
    {
        this.sessionId = Guid.NewGuid();
        this.writeSessionId = true;
    }

    public void QueueEvent(AnalyticsEvent evt)
    {
        try
        {
            string persistentDataPath = System.IO.Path.Combine(Application.persistentDataPath, "player_event_log.txt");
            using (StreamWriter writer = new StreamWriter(persistentDataPath, true))
            {
                if (writeSessionId)
                {
                    writer.WriteLine("============================================================");
                    writer.WriteLine("New session: " + sessionId.ToString());
                    writer.WriteLine("============================================================");
                    // Cleared only after the banner lines are written, so if opening the file
                    // throws, the banner is attempted again with the next event.
                    writeSessionId = false;
                }

                writer.Write(evt.eventType.ToString());
                writer.Write(",");
                // Records start with the event type name. A player kill, for example, is written
                // as type, position, level number, intValue2 in parentheses, then intValue1.
                switch (evt.eventType)
                {
                    case AnalyticsEventType.PlayerKilled:
                        writer.Write(evt.position);
                        writer.Write(",");
                        writer.Write(evt.levelNumber);
                        writer.Write("(" + evt.intValue2 + "),");
                        writer.WriteLine(evt.intValue1);
                        break;
                    case AnalyticsEventType.EnemyKilled:
                        writer.Write(evt.position);
                        writer.Write(",");
                        writer.Write(evt.levelNumber);
                        writer.Write("(" + evt.intValue1 + "),");
                        writer.WriteLine(evt.stringValue1);
                        break;
                    case AnalyticsEventType.LevelLoad:
                        writer.WriteLine(evt.levelNumber);
                        break;
                    case AnalyticsEventType.LevelComplete:
                        writer.Write(evt.levelNumber);
                        writer.Write("(" + evt.intValue1 + "),");
                        writer.Write(evt.intValue2);
                        // A negative intValue3 leaves out the optional third field, so
                        // LevelComplete lines carry either two or three values after the level
                        // number.
                        if (evt.intValue3 >= 0)
                        {
                            writer.Write(",");
                            writer.Write(evt.intValue3);
                        }
                        writer.WriteLine(string.Empty);
                        break;
                    case AnalyticsEventType.SessionStart:
                        writer.WriteLine(string.Empty);
                        break;
                    case AnalyticsEventType.AchievementCompleted:
                        writer.Write(evt.position);
                        writer.Write(",");
                        writer.Write(evt.levelNumber);
                        writer.Write(",");
                        writer.WriteLine(evt.intValue1);
                        break;
                    case AnalyticsEventType.ContinueUsed:
                        writer.Write(evt.position);
                        writer.Write(",");
                        writer.Write(evt.levelNumber);
                        writer.Write(",");
                        writer.WriteLine(evt.intValue1);
                        break;

                    case AnalyticsEventType.RageActivated:
                        writer.Write(evt.position);
                        writer.Write(",");
                        writer.Write(evt.levelNumber);
                        writer.WriteLine("(" + evt.intValue1 + "),");
                        break;

                    case AnalyticsEventType.WolvesUsed:
                        writer.Write(evt.position);
                        writer.Write(",");
                        writer.Write(evt.levelNumber);
                        writer.WriteLine("(" + evt.intValue1 + "),");
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to write local event: " + e.Message);
        }

        // Runs after the try block, so the event is released whether or not the write succeeded.
        AnalyticsManager.DestroyEvent(evt);
    }

    public bool HasQueuedEvents()
    {
        return false;
    }

    public void ProcessAllEvents()
    {
    }
}
