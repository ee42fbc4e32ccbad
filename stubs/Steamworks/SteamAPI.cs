// Stand-in for Steamworks.NET's SteamAPI (no Steam client): one local signed-in user, results queued until RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);
		internal const string LocalPersonaName = "Player";

		// Callback<T> and CallResult<T> objects registered with the client, and results not yet delivered.
		internal static readonly List<object> registered = new List<object>();
		private static readonly List<Action> pending = new List<Action>();
		private static ulong lastCall;

		internal static bool IsRunning { get; private set; }

		public static bool Init()
		{
			IsRunning = true;
			return true;
		}

		public static void Shutdown()
		{
			IsRunning = false;
			registered.Clear();
			pending.Clear();
			SteamUserStats.Forget();
		}

		public static void RunCallbacks()
		{
			if (!IsRunning)
				return;
			Action[] due = pending.ToArray();
			pending.Clear();
			foreach (Action deliver in due)
				deliver();
		}

		// A result that answers one call: delivered to the CallResult<T> set to the returned handle.
		internal static SteamAPICall_t Post<T>(T result)
		{
			if (!IsRunning)
				return new SteamAPICall_t();
			SteamAPICall_t call = new SteamAPICall_t(++lastCall);
			pending.Add(() => CallResult<T>.Deliver(call, result));
			return call;
		}

		// A result that every Callback<T> registered for its type receives.
		internal static void Broadcast<T>(T result)
		{
			if (IsRunning)
				pending.Add(() => Callback<T>.Deliver(result));
		}

		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		internal static string PathOf(string file)
		{
			string folder = Path.Combine(Application.persistentDataPath, "steam");
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, file);
		}

		internal static T Load<T>(string file) where T : class, new()
		{
			string path = PathOf(file);
			return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), options) : new T();
		}

		internal static void Save<T>(string file, T data)
		{
			File.WriteAllText(PathOf(file), JsonSerializer.Serialize(data, options));
		}
	}
}
