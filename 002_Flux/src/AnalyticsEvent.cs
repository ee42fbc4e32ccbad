using UnityEngine;

/// <summary>
/// One analytics event, pooled by AnalyticsManager; which values mean what depends on eventType.
/// </summary>
public class AnalyticsEvent
{
	public AnalyticsEventType eventType;
	public int levelNumber;
	public Vector3 position;
	public int intValue1;
	public int intValue2;
	public int intValue3;
	public string stringValue1 = string.Empty;
}
