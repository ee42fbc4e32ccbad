/*
 * Passes each analytics call to every provider in its list, in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiAnalyticsProvider : AnalyticsProvider {
    public List<AnalyticsProvider> providers = new List<AnalyticsProvider>();

    public void QueueEvent(AnalyticsEvent evt) {
        try {
            for (int i = 0; i < providers.Count; i++) {
                providers[i].QueueEvent(evt);
            }
        }
        catch (Exception e) {
            Debug.LogError("Error queuing event "+evt.eventType+": \""+e.Message+"\"");
        }
    }

    /// <summary>
    /// False for an empty list; true as soon as any provider reports queued events.
    /// </summary>
    public bool HasQueuedEvents() {
        for (int i = 0; i < providers.Count; i++) {
            if (providers[i].HasQueuedEvents()) {
                return true;
            }
        }
        return false;
    }

    public void ProcessAllEvents() {
        for (int i = 0; i < providers.Count; i++) {
            providers[i].ProcessAllEvents();
        }
    }
}
