/*
 * Replays a time-stamped list of input actions into a sensor, from a given list, an XML string, a
 * Resources text asset, or the inspector asset. Update injects every action whose time has been
 * reached, in list order. Once the list is empty and autoDestroy is set, it re-enables the
 * sensor's own updating, clears its history and removes the component.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class InputQueuePlayback : MonoBehaviour {
    public TextAsset actionQueueAsset;

    public TimeScaleType timeScaleType;

    public InputSensor sensor;
    public List<InputSensor.InputAction> actionQueue = new List<InputSensor.InputAction>();
    public bool autoDestroy = true;

    float currentTime;

    /// <summary>
    /// The list is used as given: its times are not rebased and the sensor's updateActive is left
    /// as it is. The times count from this component's first Update.
    /// </summary>
    public static void PlayQueue(GameObject go, List<InputSensor.InputAction> q, InputSensor sensor, TimeScaleType timeScaleType) {
        InputQueuePlayback iqp = go.AddComponent<InputQueuePlayback>();
        iqp.actionQueue = q;
        iqp.sensor = sensor;
        iqp.timeScaleType = timeScaleType;
    }

    public static void PlayQueue(GameObject go, string xml, InputSensor sensor, TimeScaleType timeScaleType) {
        XmlSerializer xs = new XmlSerializer(typeof(List<InputSensor.InputAction>));
        List<InputSensor.InputAction> q = (List<InputSensor.InputAction>)xs.Deserialize(new StringReader(xml));
        PlayQueue(go, q, sensor, timeScaleType);
    }

    public static void PlayQueueResource(GameObject go, string resourceName, InputSensor sensor, TimeScaleType timeScaleType) {
        UnityEngine.Object resource = Resources.Load(resourceName);
        if (resource != null) {
            PlayQueue(go, ((TextAsset)resource).text, sensor, timeScaleType);
        }
    }

    /// <summary>
    /// Applies only to the inspector asset. The times are shifted so that the first action falls at
    /// 0. For example, 3.0, 3.2 and 4.0 become 0, 0.2 and 1.0.
    /// </summary>
    void Start() {
        if (actionQueueAsset != null) {
            XmlSerializer xs = new XmlSerializer(typeof(List<InputSensor.InputAction>));
            actionQueue = (List<InputSensor.InputAction>)xs.Deserialize(new StringReader(actionQueueAsset.text));
            // adjust action times by whatever the first action time is
            if (actionQueue.Count > 0) {
                float tOffset = actionQueue[0].time;
                for (int i = 0; i < actionQueue.Count; i++) {
                    actionQueue[i].time = actionQueue[i].time - tOffset;
                }
            }
            HeroCharacterInput hci = GetComponent<HeroCharacterInput>();
            if (hci != null) {
                sensor = hci.Sensor;
                // The hero's own sensor stops its normal update while the queue drives it. Update
                // turns it back on when the queue is finished.
                sensor.updateActive = false;
            }
        }
    }

    void Update() {
        currentTime += TimeUtils.GetDeltaTime(timeScaleType);
        if (actionQueue.Count > 0) {
            // Only the head of the list is checked, so the list must be in ascending time order.
            // Several actions fall due in one frame when the frame is long, for example times 0
            // and 0.1 with a 0.2 s frame.
            while (actionQueue.Count > 0 && currentTime >= actionQueue[0].time) {
                Debug.Log("(" + actionQueue[0].time + "): " + actionQueue[0].action + ": " + actionQueue[0].active);
                if (sensor != null) {
                    sensor.InjectInputAction(actionQueue[0].action, actionQueue[0].active);
                }
                actionQueue.RemoveAt(0);
            }
        } else if (actionQueue.Count == 0 && autoDestroy) {
            if (sensor != null) {
                sensor.updateActive = true;
                sensor.HistoryQueue.Clear();
            }
            Destroy(this);
        }
    }
}
