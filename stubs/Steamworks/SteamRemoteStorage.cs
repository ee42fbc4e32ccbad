// Stand-in for Steamworks.NET's SteamRemoteStorage: cloud files are files under persistentDataPath/steam/remote.
using System;
using System.IO;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		private static string PathOf(string pchFile)
		{
			string path = SteamAPI.PathOf(Path.Combine("remote", pchFile));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
		{
			if (!SteamAPI.IsRunning)
				return new SteamAPICall_t();
			byte[] data = new byte[cubData];
			Array.Copy(pvData, data, cubData);
			// The file is written at once, unlike Steam's background write; only the completion
			// result waits for RunCallbacks.
			File.WriteAllBytes(PathOf(pchFile), data);
			return SteamAPI.Post(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK });
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!SteamAPI.IsRunning || !File.Exists(PathOf(pchFile)))
				return 0;
			byte[] data = File.ReadAllBytes(PathOf(pchFile));
			int length = Math.Min(data.Length, cubDataToRead);
			Array.Copy(data, pvData, length);
			return length;
		}

		public static bool FileDelete(string pchFile)
		{
			if (!SteamAPI.IsRunning || !File.Exists(PathOf(pchFile)))
				return false;
			File.Delete(PathOf(pchFile));
			return true;
		}
	}
}
