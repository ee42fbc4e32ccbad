/*
 * Lists the display's supported resolutions, each tagged with an aspect ratio guessed from its
 * width and height, and formats ratios and resolutions as text. The shared list is filled from
 * Screen.resolutions on the first read of ScreenSettings or by RefreshScreenSettings.
 * GetCurrentScreenSetting returns an index into that list, and SetResolution applies a chosen
 * Resolution.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResolutionUtils
{
	public enum ScreenRatio
	{
		Unknown,
		x4_3,
		x16_10,
		x16_9,
		x5_4,
		x5_3,
		x3_2,
		x17_9
	}

	public class ScreenSetting
	{
		public Resolution resolution;
		public ScreenRatio ratio;
	}

	private static List<ScreenSetting> screenSettings = new List<ScreenSetting>();
	private static bool screenSettingsLoaded = false;
	public static List<ScreenSetting> ScreenSettings
	{
		get
		{
			if(!screenSettingsLoaded)
			{
				RefreshScreenSettings();
				screenSettingsLoaded = true;
			}
			
			return screenSettings;
		}
	}
	/// <summary>
	/// Rebuilds the shared list in place, so a list returned earlier by ScreenSettings shows the
	/// new contents.
	/// </summary>
	public static void RefreshScreenSettings()
	{
		Resolution[] resolutions = Screen.resolutions;
		screenSettings.Clear();
		for(int i = 0; i < resolutions.Length; i++)
		{
			ScreenSetting setting = new ScreenSetting();
			setting.resolution = resolutions[i];
			setting.ratio = GetScreenRatio(resolutions[i].width, resolutions[i].height);
			screenSettings.Add(setting);
		}
	}

	public static string ScreenRatioToString(ScreenRatio sr)
	{
		switch(sr)
		{
			case ScreenRatio.x16_10:
				return "16:10";
			case ScreenRatio.x16_9:
				return "16:9";
			case ScreenRatio.x4_3:
				return "4:3";
			case ScreenRatio.x5_4:
				return "5:4";
			case ScreenRatio.x17_9:
				return "17:9";
			case ScreenRatio.x3_2:
				return "3:2";
			case ScreenRatio.x5_3:
				return "5:3";
		}
		
		// Unknown and any other value map to an empty string.
		return string.Empty;
	}

	public static string ScreenSettingToString(ScreenSetting setting)
	{
		return (setting.resolution.width + "x" + setting.resolution.height + "@" + setting.resolution.refreshRate + "hz");
	}

	/// <summary>
	/// Compares height with width times each ratio, rounded, in a fixed order, and the first match
	/// wins. Example: 1920x1080 fails 4:3 (1440) and 16:10 (1200), then 0.5625 * 1920 = 1080 gives
	/// 16:9.
	/// </summary>
	public static ScreenRatio GetScreenRatio(int width, int height)
	{
		if(Mathf.RoundToInt(0.75f * width) == height)
			return ScreenRatio.x4_3;
		else if(Mathf.RoundToInt(0.625f * width) == height)
			return ScreenRatio.x16_10;
		else if(Mathf.RoundToInt(0.5625f * width) == height)
			return ScreenRatio.x16_9;
		else if(Mathf.RoundToInt(0.8f * width) == height)
			return ScreenRatio.x5_4;
		else if(Mathf.RoundToInt(0.6f * width) == height)
			return ScreenRatio.x5_3;
		else if(Mathf.RoundToInt(0.529412f * width) == height)
			return ScreenRatio.x17_9;
		else if(Mathf.RoundToInt(0.6666f * width) == height)
			return ScreenRatio.x3_2;

		return ScreenRatio.Unknown;
	}

	/// <summary>
	/// Reads the list without loading it, so it returns -1 unless ScreenSettings was read or
	/// refreshed first. Size comes from Screen.width and Screen.height, and the refresh rate is
	/// compared only when asked.
	/// </summary>
	public static int GetCurrentScreenSetting(bool ignoreRefreshRate = true)
	{
		Resolution currentResolution = Screen.currentResolution;
		for(int i = 0; i < screenSettings.Count; i++)
		{
			if(Screen.width == screenSettings[i].resolution.width && Screen.height == screenSettings[i].resolution.height)
			{
				if(ignoreRefreshRate || currentResolution.refreshRate == screenSettings[i].resolution.refreshRate)
				{
					return i;
				}
			}
		}
		
		return -1;
	}

	public static void SetResolution(Resolution res, bool fullscreen)
	{
		Screen.SetResolution(res.width, res.height, fullscreen, res.refreshRate);
	}
}
