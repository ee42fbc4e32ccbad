/// <summary>
/// Where AnalyticsManager sends events: QueueEvent takes one, HasQueuedEvents reports events not
/// yet sent, and ProcessAllEvents sends them.
/// </summary>
public interface AnalyticsProvider
{
	void QueueEvent(AnalyticsEvent evt);

	bool HasQueuedEvents();

	void ProcessAllEvents();
}
