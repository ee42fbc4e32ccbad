/*
 * Holds one static analytics provider, created by Init, and a pool of AnalyticsEvent objects;
 * CreateEvent reuses a pooled event when one exists, and DestroyEvent returns an event for reuse.
 */
using System.Collections.Generic;

public class AnalyticsManager {

  static AnalyticsProvider provider = null;
  static List<AnalyticsEvent> pooledEvents = new List<AnalyticsEvent>();

  public static AnalyticsProvider Provider {
    get {
      return provider;
    }
  }

  /// <summary>
  /// Initializes AnalyticsManager.
  /// </summary>
  public static void Init () {
    provider = new SteamAnalyticsProvider();
  }

  public static AnalyticsEvent CreateEvent() {
    if (pooledEvents.Count > 0) {
      AnalyticsEvent evt = pooledEvents[0];
      pooledEvents.RemoveAt(0);
      return evt;
    }
    return new AnalyticsEvent();
  }

  public static void DestroyEvent(AnalyticsEvent evt) {
    pooledEvents.Add(evt);
  }
}
