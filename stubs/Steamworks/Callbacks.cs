// Stand-in for Steamworks.NET's Callback<T> and CallResult<T>: handlers run from SteamAPI.RunCallbacks; one that throws goes to CallbackDispatcher.ExceptionHandler.
using System;

namespace Steamworks
{
	public sealed class Callback<T>
	{
		private readonly Action<T> func;

		private Callback(Action<T> func)
		{
			this.func = func;
		}

		public static Callback<T> Create(Action<T> func)
		{
			Callback<T> callback = new Callback<T>(func);
			SteamAPI.registered.Add(callback);
			return callback;
		}

		public void Dispose()
		{
			SteamAPI.registered.Remove(this);
		}

		internal static void Deliver(T result)
		{
			foreach (object o in SteamAPI.registered.ToArray())
			{
				Callback<T> callback = o as Callback<T>;
				if (callback == null)
					continue;
				try
				{
					callback.func(result);
				}
				catch (Exception e)
				{
					CallbackDispatcher.ExceptionHandler(e);
				}
			}
		}
	}

	public sealed class CallResult<T>
	{
		private readonly Action<T, bool> func;
		private SteamAPICall_t call;

		private CallResult(Action<T, bool> func)
		{
			this.func = func;
		}

		public static CallResult<T> Create(Action<T, bool> func)
		{
			return new CallResult<T>(func);
		}

		// Waits for the given call's result; a call set earlier and not yet answered is dropped.
		public void Set(SteamAPICall_t hAPICall)
		{
			call = hAPICall;
			if (!SteamAPI.registered.Contains(this))
				SteamAPI.registered.Add(this);
		}

		internal static void Deliver(SteamAPICall_t answered, T result)
		{
			foreach (object o in SteamAPI.registered.ToArray())
			{
				CallResult<T> callResult = o as CallResult<T>;
				if (callResult == null || callResult.call.m_SteamAPICall != answered.m_SteamAPICall)
					continue;
				SteamAPI.registered.Remove(callResult);
				try
				{
					// The I/O failure flag is always false here; Steamworks.NET sets it when the
					// call fails.
					callResult.func(result, false);
				}
				catch (Exception e)
				{
					CallbackDispatcher.ExceptionHandler(e);
				}
			}
		}
	}
}
