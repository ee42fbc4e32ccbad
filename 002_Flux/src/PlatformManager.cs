using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Per-platform tuning: values set on the PlatformManager_Data resource override the defaults the
/// callers pass in. A setting applies only on its platform; a missing or unreadable one gives the
/// default.
/// </summary>
public class PlatformManager : SingletonResource<PlatformManager>
{
	[Serializable]
	public class PlatformSetting
	{
		public string name;
		public RuntimePlatform platform;
		public string value;
	}

	public List<PlatformSetting> settings = new List<PlatformSetting>();

	public T GetSetting<T>(string name, T defaultValue)
	{
		for (int i = 0; i < settings.Count; i++)
		{
			PlatformSetting setting = settings[i];
			if (setting.name == name && setting.platform == Application.platform)
			{
				try
				{
					return (T)Convert.ChangeType(setting.value, typeof(T), CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					Debug.LogError("Bad platform setting " + name + " = \"" + setting.value + "\": " + e.Message);
				}
			}
		}
		return defaultValue;
	}
}
