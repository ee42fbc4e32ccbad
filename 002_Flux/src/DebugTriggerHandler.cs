/*
 * When triggered, writes the configured message to the Unity console at the info, warning or error
 * level chosen by logType.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Debug/Log")]
public class DebugTriggerHandler : TriggerHandler
{
	public enum DebugLogType
	{
		Info,
		Warning,
		Error
	}

	public DebugLogType logType;

	public string message = string.Empty;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		switch (logType)
		{
		case DebugLogType.Info:
			Debug.Log(message);
			break;
			
		case DebugLogType.Warning:
			Debug.LogWarning(message);
			break;
			
		case DebugLogType.Error:
			Debug.LogError(message);
			break;
		}
	}
}
