// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUtils: the one local user, its persona name and a blank avatar.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUser
	{
		public static bool BLoggedOn()
		{
			return SteamAPI.IsRunning;
		}

		public static CSteamID GetSteamID()
		{
			return SteamAPI.IsRunning ? SteamAPI.LocalUser : new CSteamID();
		}
	}

	public static class SteamFriends
	{
		private static readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();

		public static string GetPersonaName()
		{
			return SteamAPI.IsRunning ? SteamAPI.LocalPersonaName : string.Empty;
		}

		// Only the local user is known: any other id has no name.
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			return IsLocal(steamIDFriend) ? SteamAPI.LocalPersonaName : string.Empty;
		}

		public static string GetPlayerNickname(CSteamID steamIDPlayer)
		{
			return null;
		}

		// False: there is nothing to download, what is known is known already.
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
		{
			return false;
		}

		public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
		{
			return IsLocal(steamIDFriend) ? SteamUtils.LocalAvatar : 0;
		}

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			richPresence[pchKey] = pchValue;
			return SteamAPI.IsRunning;
		}

		public static void ClearRichPresence()
		{
			richPresence.Clear();
		}

		private static bool IsLocal(CSteamID id)
		{
			return SteamAPI.IsRunning && id.m_SteamID == SteamAPI.LocalUser.m_SteamID;
		}
	}

	public static class SteamUtils
	{
		internal const int LocalAvatar = 1;
		private const int AvatarSize = 64;

		public static AppId_t GetAppID()
		{
			// Steamworks' public test app id.
			return new AppId_t(480);
		}

		// The local avatar is a blank opaque grey square.
		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
		{
			int size = AvatarSize * AvatarSize * 4;
			if (iImage != LocalAvatar || nDestBufferSize < size)
				return false;
			for (int i = 0; i < size; i++)
				pubDest[i] = (byte)(i % 4 == 3 ? 255 : 128);
			return true;
		}
	}
}
